// Stand-in for the game's Facebook/Firebase sign-in manager (compiled with the game). Nothing
// reaches Facebook: sign-in answers "not logged in" and game requests answer "cancelled".
using Facebook.Unity;
using UnityEngine;

public class FBManager : MonoBehaviour
{
    private static FBManager _instance;
    public static FBManager Instance { get { return _instance; } }

    /// <summary>Set once the Firebase stand-in is ready (Start).</summary>
    public Firebase.FirebaseApp firebaseApp;

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
        FB.Init();
    }

    private void Start()
    {
        firebaseApp = Firebase.FirebaseApp.DefaultInstance;
    }

    public void Login()
    {
        Debug.Log("FBManager.Login: not logged in");
    }

    public void FacebookGameRequest()
    {
        Debug.Log("FBManager.FacebookGameRequest: cancelled");
    }

    public void FacebookGameRequest2()
    {
        Debug.Log("FBManager.FacebookGameRequest2: cancelled");
    }

    public void FacebookGameRequest3()
    {
        Debug.Log("FBManager.FacebookGameRequest3: cancelled");
    }
}
