/*
 * Keeps everything saved for one player in a single serializable object: currencies and level,
 * collected materials and machine storage, upgrade levels, orders, boosters and achievements,
 * prestige, tutorial progress, and identity and timer strings. Because it implements ITracking,
 * TrackingService listeners can watch the whole save through this one reference. The order preview
 * reads mapOrderData and factoryOrderDatas, and writes currentInListOrder when a map order is
 * accepted.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The whole save. Order ids of -1 mean none; every coin reward is multiplied by prestigeX.
/// </summary>
[Serializable]
public class PlayerData : ITracking
{
    //Currencies
    public DoubleTracking gold = new DoubleTracking();
    public IntTracking gem = new IntTracking();
    public HouseValue houseValue = new HouseValue();
    public double exp;
    public int level = 1;
    //Materials
    public MaterialData material = new MaterialData();
    public MachineStorage machineStorage = new MachineStorage();
    //Garden upgrades
    public IntTracking factoryUpgrade1Level = new IntTracking();
    public IntTracking factoryUpgrade2Level = new IntTracking();
    public IntTracking factoryUpgrade3Level = new IntTracking();
    public IntTracking factoryUpgrade4Level = new IntTracking();
    //Orders
    public List<FactoryOrderData> factoryOrderDatas = new List<FactoryOrderData>();
    public List<FactoryOrderData> randOrderDatas = new List<FactoryOrderData>();
    public MapOrderData mapOrderData = new MapOrderData();
    public int prevOrderId;
    public int prevRandOrderId;
    public int currentSelectOrder = -1;
    public int currentMapOrder;
    /// <summary>
    /// Set to the accepted map slot (1 to 3) when a map order is taken from the preview.
    /// </summary>
    public int currentInListOrder = -1;
    public int totalOrderFinish;
    public bool isViewOrder;
    public bool canGenerateOrder;
    //Boosters + Achievements
    public List<BoosterData> usingBoosters = new List<BoosterData>();
    public List<BoosterData> haveBoosters = new List<BoosterData>();
    public List<AchievementData> achievements = new List<AchievementData>();
    public bool activeAchievement;
    //Prestige
    public int prestigeCount;
    public int fameCount;
    public float prestigeX = 1;
    //Tutorial
    public int tutorialStep;
    public bool tutorialLevel5;
    //Identity + social
    public string uniqueID = "";
    public string playerName = "";
    public string avatarUrl = "";
    public string factoryOfflineTimer = "";
    public string fbid = "";
    public string playfabId = "";
    public string version = "";
    public string currentRoom = "";
    public string latestMissionId = "";
    public int dailyOrderCount;
    public string lastDay = "";
    public int totalAchievement;
    public bool hasStarter;
    public bool hasSpecial;
    public double onscreenTimer;
}
