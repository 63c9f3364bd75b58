// Stand-in for the game's rewarded-video ads manager (compiled with the game). No ad network:
// every request answers "no ad" unless a test has made one ad available (AdAvailable).
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
    private static AdsManager _instance;
    public static AdsManager Instance { get { return _instance; } }

    /// <summary>
    /// Test hook, not part of the game's manager: true makes the next rewarded video play to the
    /// end and reward; showing it uses it up. False (the start) answers "no ad".
    /// </summary>
    public static bool AdAvailable;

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

    static bool PlayAd()
    {
        if (!AdAvailable)
        {
            Debug.Log("AdsManager: no ad");
            return false;
        }
        AdAvailable = false;
        Debug.Log("AdsManager: ad watched, rewarded");
        return true;
    }

    /// <summary>The shop's free gems: on a reward the shop confirms them.</summary>
    public void ShowRewardBasedVideo()
    {
        if (PlayAd()) ShopPopup.Instance.ConfirmFree();
    }

    public void ShowVideoReward(Action onRewarded, Action onFailed)
    {
        if (PlayAd()) onRewarded?.Invoke();
        else onFailed?.Invoke();
    }
}
