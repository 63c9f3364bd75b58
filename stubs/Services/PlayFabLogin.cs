// Stand-in for the game's PlayFab cloud save (compiled with the game). The "cloud" is a file under
// persistentDataPath: an upload stores the save's JSON there, UpdateDataLocal copies it back.
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public class PlayFabLogin : MonoBehaviour
{
    private static PlayFabLogin _instance;
    public static PlayFabLogin Instance { get { return _instance; } }

    static string CloudPath { get { return Path.Combine(Application.persistentDataPath, "PlayFabCloud.json"); } }

    private void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>Stores the current save as the cloud copy.</summary>
    public void UpdateDataToServer(bool force)
    {
        File.WriteAllText(CloudPath, JsonConvert.SerializeObject(ServiceCenter.Instance.playerData));
        Debug.Log("PlayFabLogin.UpdateDataToServer: stored");
    }

    /// <summary>Copies the cloud copy onto the live save.</summary>
    public void UpdateDataLocal()
    {
        if (!File.Exists(CloudPath))
        {
            Debug.Log("PlayFabLogin.UpdateDataLocal: no cloud data");
            return;
        }
        ServiceCenter.Instance.RestorePlanB(JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(CloudPath)));
        Debug.Log("PlayFabLogin.UpdateDataLocal: restored");
    }
}
