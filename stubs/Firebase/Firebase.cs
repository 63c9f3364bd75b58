// Stand-in for Firebase (app and analytics): nothing is sent anywhere; events are logged.
using UnityEngine;

namespace Firebase
{
    public sealed class FirebaseApp
    {
        FirebaseApp() { }
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();
    }
}

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name) => Debug.Log("FirebaseAnalytics.LogEvent: " + name);
    }
}
