/*
 * Defines an editor-created asset that holds an array of achievements. Each achievement has a type
 * from a fixed enum, display text, a sibling index and a set of rewards, and each reward pairs a
 * target count with a reward kind and an amount. The asset only stores this data and has no logic.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementScriptable", menuName = "Inventory/Achievement Scriptable", order = 1)]
public class AchievementScriptable : ScriptableObject
{
    public Achievement[] achievements;
}

[System.Serializable]
public class Achievement
{
    /// <summary>
    /// Unity serializes this enum as the member's integer position, so inserting or reordering
    /// members changes what existing assets refer to.
    /// </summary>
    public enum AchievementType
    {
        BuyMachine,
        UpgradeMachine1,
        UpgradeMachine2,
        UpgradeMachine3,
        UpgradeMachine4,
        UpgradeMachine5,
        UpgradeMachine6,
        UpgradeMachine7,
        UpgradeMachine8,
        ProduceMaterial1,
        ProduceMaterial2,
        ProduceMaterial3,
        ProduceMaterial4,
        ProduceMaterial5,
        ProduceMaterial6,
        ProduceMaterial7,
        ProduceMaterial8,
        FulfillNormalOrder,
        DeliverSpecialOrder,
        UpgradeGarden1,
        UpgradeGarden2,
        UpgradeGarden3,
        UpgradeGarden4,
        UseBoosterCard,
        WatchAds,
        InviteFriends,
        LoginFacebook,
        Share
    }

    public string name;
    public string description;
    public AchievementType achievementType;
    /// <summary>
    /// Each entry carries its own target, reward kind and amount, so one achievement can list
    /// several reward tiers.
    /// </summary>
    public AchievementReward[] achievementReward;
    public int siblingIndex;
}

[System.Serializable]
public class AchievementReward
{
    public enum AchievementRewardType
    {
        Gem,
        Booster1,
        Booster2,
        Booster3,
        Booster4
    }

    public int target;
    public AchievementRewardType achievementRewardType;
    public int rewardNumber;
}
