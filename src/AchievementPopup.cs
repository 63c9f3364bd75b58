using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lists the achievements of FactorySceneUI's achievementScriptable, one row each, with the count
/// and the next reward. A row is its own claim button and is named after its AchievementType.
/// </summary>
public class AchievementPopup : MonoBehaviour
{
    public static AchievementPopup Instance
    {
        get { return _instance; }
    }

    public BoosterScriptable boosterScriptable;
    public Transform achievementContent;
    /// <summary>
    /// Row template: a Button with the children Name, Description, Progress, Reward (Text) and
    /// RewardImage (Image).
    /// </summary>
    public GameObject achievementItemPref;
    public Sprite gemSprite;

    private TrackingService trackingService;
    private static AchievementPopup _instance;

    private void Awake()
    {
        _instance = this;
    }

    private void Start()
    {
        trackingService = ServiceCenter.Instance.GetService<TrackingService>();
    }

    public void ShowPopup()
    {
        RefreshPopup();
        gameObject.SetActive(true);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    public void ClosePopup()
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);
        gameObject.SetActive(false);
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.popupSound);
    }

    /// <summary>
    /// The row of that achievement, or null before the popup has been shown once.
    /// </summary>
    public Transform GetAchievementTransform(string achievementType)
    {
        return achievementContent.Find(achievementType);
    }

    /// <summary>
    /// Rows are made once, in scriptable order, and refilled on every call. Their click listener
    /// is added only at creation, so listeners others add to a row stay.
    /// </summary>
    private void RefreshPopup()
    {
        Achievement[] achievements = FactorySceneUI.Instance.achievementScriptable.achievements;
        for (int i = 0; i < achievements.Length; i++)
        {
            Achievement achievement = achievements[i];

            Transform row;
            if (i < achievementContent.childCount)
            {
                row = achievementContent.GetChild(i);
            }
            else
            {
                row = Instantiate(achievementItemPref).transform;
                row.SetParent(achievementContent);
                row.localScale = Vector3.one;
                row.name = achievement.achievementType.ToString();
                row.GetComponent<Button>().onClick.AddListener(() =>
                {
                    Claim(achievement);
                });
            }

            AchievementData achievementData = GetAchievementData(achievement);
            // Once every reward is claimed the last one stays on show and the row is done.
            bool bDone = achievementData.rewarded >= achievement.achievementReward.Length;
            AchievementReward reward = achievement.achievementReward[bDone ? achievement.achievementReward.Length - 1 : achievementData.rewarded];

            row.Find("Name").GetComponent<Text>().text = achievement.name;
            row.Find("Description").GetComponent<Text>().text = achievement.description;
            row.Find("Progress").GetComponent<Text>().text = FactorySceneUI.Instance.templateList.ParseToString(achievementData.count) + "/" + FactorySceneUI.Instance.templateList.ParseToString(reward.target);
            row.Find("Reward").GetComponent<Text>().text = "x" + reward.rewardNumber;
            row.Find("RewardImage").GetComponent<Image>().sprite = GetRewardSprite(reward);
            row.GetComponent<Button>().interactable = !bDone && achievementData.count >= reward.target;
        }
    }

    /// <summary>
    /// Grants the next reward of the achievement and moves on to the one after it.
    /// </summary>
    private void Claim(Achievement achievement)
    {
        SoundManager.Instance.PlaySoundEfx(SoundManager.Instance.buttonSound);

        AchievementData achievementData = GetAchievementData(achievement);
        AchievementReward reward = achievement.achievementReward[achievementData.rewarded];
        achievementData.rewarded++;

        if (reward.achievementRewardType == AchievementReward.AchievementRewardType.Gem)
        {
            ServiceCenter.Instance.playerData.gem.value += reward.rewardNumber;
            trackingService.UpdateObject(ServiceCenter.Instance.playerData.gem);
        }
        else
        {
            // Each copy is timed from now, as a bought booster is.
            Booster booster = GetBooster(reward);
            DateTime currentTime = DateTime.Now;
            for (int j = 0; j < reward.rewardNumber; j++)
            {
                var boosterData = new BoosterData();
                boosterData.directUse = booster.directUse;
                boosterData.id = booster.id;
                boosterData.timeRemaining = currentTime.AddSeconds(booster.time).ToString();
                boosterData.dRemainingSeconds = booster.time;
                boosterData.x = booster.x;
                ServiceCenter.Instance.playerData.haveBoosters.Add(boosterData);
            }
        }

        FactorySceneUI.Instance.OnAchievementChanged();
        RefreshPopup();
    }

    private AchievementData GetAchievementData(Achievement achievement)
    {
        string id = achievement.achievementType.ToString();
        for (int i = 0; i < ServiceCenter.Instance.playerData.achievements.Count; i++)
        {
            if (ServiceCenter.Instance.playerData.achievements[i].id == id)
            {
                return ServiceCenter.Instance.playerData.achievements[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Booster1 to Booster4 are the rewards 1 to 4 and give "Booster_1.1" to "Booster_4.1".
    /// </summary>
    private Booster GetBooster(AchievementReward reward)
    {
        string id = "Booster_" + (int)reward.achievementRewardType + ".1";
        for (int i = 0; i < boosterScriptable.boosters.Count; i++)
        {
            if (boosterScriptable.boosters[i].id == id)
            {
                return boosterScriptable.boosters[i];
            }
        }

        return null;
    }

    private Sprite GetRewardSprite(AchievementReward reward)
    {
        if (reward.achievementRewardType == AchievementReward.AchievementRewardType.Gem)
        {
            return gemSprite;
        }

        return GetBooster(reward).sprite;
    }
}
