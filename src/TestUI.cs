/*
 * Provides buttons for trying out the game client: each public method reads the input fields,
 * makes one XGameClient request and logs the response message when the response reports an error.
 * AddProfile instead loads an image from the persistent data folder in a coroutine and uploads it
 * as a profile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TestUI : MonoBehaviour
{
    public Text logText;
    public InputField username;
    public InputField userid;
    public InputField leaderboardid;
    public InputField score;
    public InputField location;
    public ServiceCenter services;
    public TrackingService trackingService;
    public IDataService dataService;
    public PlayerData playerData;
    // Start is called before the first frame update
    void Start()
    {
    }

    public void RegisterUser()
    {
        // The user id and name go straight from the input fields; nothing here checks that they
        // are filled in.
        XGameClient.Instance.RegisterUser(userid.text,
            username.text, (XClientResponse response) =>
        { 
            if(response.error)
            {
                Debug.Log(response.message);
            }
        });
    }
    public void GetUserdata()
    {
        // Only the error flag and message of the response are read here; the returned data is not
        // used.
        XGameClient.Instance.GetUserData(
         userid.text,
         delegate (XClientResponse response)
         {
             if (response.error)
             {
                 Debug.Log(response.message);
             }
         }
     );
    }
    public void UpdateUserdata()
    {
        // Sends null and an empty string as the two further arguments, along with the id and name.
        XGameClient.Instance.UpdateUserData(
          userid.text,
          username.text, null, "",
          delegate (XClientResponse response)
          {
              if (response.error)
              {
                  Debug.Log(response.message);
              }
          }
      );
    }
    /// <summary>
    /// An empty location field is sent as "world". score.text is read with double.Parse under the
    /// current culture, which throws on text that is not a number before any request is made.
    /// </summary>
    public void PostScore()
    {
        if (location.text.Length > 0)
        {
            XGameClient.Instance.PostScore(
                userid.text,
                leaderboardid.text,
                double.Parse(score.text),
                location.text, false,
             delegate (XClientResponse response)
             {
                 if (response.error)
                 {
                     Debug.Log(response.message);
                 }
             }
         );
        }
        else
        {
            XGameClient.Instance.PostScore(
                userid.text,
                leaderboardid.text,
                double.Parse(score.text),
                "world", false,
             delegate (XClientResponse response)
             {
                 if (response.error)
                 {
                     Debug.Log(response.message);
                 }
             }
         );
        }
    }
    public void GetLeaderboard() 
    {
        // Unlike PostScore, an empty location field is sent here as an empty string. Both calls
        // ask for the LARGER order with a final argument of 0.
        if (location.text.Length > 0)
        {
            XGameClient.Instance.GetLeaderboard(
                userid.text, // userid
                leaderboardid.text, // leaderboardId
                location.text, // location
                false, // social
                XGameClient.Order.LARGER, // order
                0,
             delegate (XClientResponse response)
             {
                 if (response.error)
                 {
                     Debug.Log(response.message);
                 }
             }
         );
        }
        else 
        {
            XGameClient.Instance.GetLeaderboard(
                userid.text, // userid
                leaderboardid.text, // leaderboardId
                "", // location
                false, // social
                XGameClient.Order.LARGER, // order
                0,
             delegate (XClientResponse response)
             {
                 if (response.error)
                 {
                     Debug.Log(response.message);
                 }
             }
         );
        }
    }

    public void AddProfile()
    {
        StartCoroutine(loadfile());
    }

    /// <summary>
    /// The coroutine yields on the WWW request until it finishes. The upload happens only when a
    /// texture could be decoded, and the request is disposed in either case.
    /// </summary>
    IEnumerator loadfile()
    {
        WWW www = new WWW("file://" + Application.persistentDataPath + "/Room1_shot.png");
        yield return www;
        if (www.texture)
        {
            // Uploads the raw file bytes, not the decoded texture, under a fixed profile id and
            // file name.
            XGameClient.Instance.AddUserProfile("123456787", www.bytes, "Room1_shot.png", (XClientResponse response) =>
            {
                if (response.error)
                {
                    Debug.Log(response.message);
                }
            });
        }
        www.Dispose();
    }
}
