// Stand-in for the game's rewarded-video ads manager (compiled with the game). No ad network:
// every request answers "no ad".
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    private static AdsManager _instance;
    public static AdsManager Instance { get { return _instance; } }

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

    /// <summary>The shop's free gems: no ad, so no reward.</summary>
    public void ShowRewardBasedVideo()
    {
        Debug.Log("AdsManager: no ad");
    }

    public void ShowVideoReward(Action onRewarded, Action onFailed)
    {
        Debug.Log("AdsManager: no ad");
        onFailed?.Invoke();
    }
}
