// Stand-in for the Facebook SDK (Facebook.Unity): nothing is sent anywhere; app events are logged.
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>Called by the FBManager stand-in, as the SDK's initialisation would be.</summary>
        public static void Init() => IsInitialized = true;

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) =>
            Debug.Log("FB.LogAppEvent: " + logEvent);
    }
}
