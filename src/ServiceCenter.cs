/*
 * Loads the player's save when the game starts, keeps it in playerData for the rest of the game,
 * and writes it back through the data services. On enable it builds two services and initializes
 * them, then loads PlayerData through the one that is an IDataService. If a PlayerPrefs backup has
 * a larger on-screen timer than the loaded data, that backup is copied field by field into the
 * loaded object. While the app has focus, the backup is rewritten every five seconds. A full save
 * runs on each scene change after the first, on losing focus and on destroy. It also derives
 * experience and house-value levels with their progress values, and forwards analytics events to
 * Facebook and Firebase, waiting for either one that is not ready yet.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Other code reaches this through Instance and reads or changes the shared playerData object
/// directly; the level caches below change only when a Calculate method runs.
/// </summary>
public class ServiceCenter : MonoBehaviour
{
    
    #region Singleton Implementation
    /// <summary>
    /// Gold and gem amounts copied from playerData once in OnEnable; later changes to playerData do
    /// not update these copies.
    /// </summary>
    [SerializeField] public double tempGold;
    [SerializeField] public int tempGem;
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys itself without replacing it, and
    /// Instance is null until that first Awake has run.
    /// </summary>
    private static ServiceCenter _instance;
    public static ServiceCenter Instance
    {
        get
        {
            return _instance;
        }
    }
    #endregion

    private static bool Service = true;
    
    /// <summary>
    /// Whatever the inspector holds is replaced in OnEnable by a fresh list, data provider first
    /// and tracking second, and that order is what GetService, InitData and Save search.
    /// </summary>
    [SerializeField]
    private List<IService> services;
    /// <summary>
    /// The one loaded save object; RestorePlanB writes into this same instance rather than swapping
    /// it, so references taken from it stay valid.
    /// </summary>
    [HideInInspector]
    public PlayerData playerData;
    [HideInInspector]
    public TrackingService trackingService;

    /// <summary>
    /// Handle for saving game event
    /// </summary>
    [HideInInspector]
    public UnityEvent OnSavingEvent;

    //Exp+Level
    private double currentExp;
    /// <summary>
    /// Caches written by CalculateExpLevel: currentExp is the exp left over inside the current
    /// level and currentMaxExp is the size of that level, so their ratio is the progress value.
    /// </summary>
    private double currentMaxExp;
    private int currentLevel = 1;
    //House value + Level
    private double currentMinHouseValue;
    /// <summary>
    /// Caches written by CalculateHouseValueLevel: the total house value at which the current level
    /// starts and the one at which the next level begins.
    /// </summary>
    private double currentMaxHouseValue;
    private int currentHouseValueLevel = 1;

    #region Handle focusing/self-saving
    /// <summary>
    /// Countdown in seconds to the next PlayerPrefs backup; Update sets it back to 5 each time it
    /// reaches zero.
    /// </summary>
    float fTimer = 5;
    /// <summary>
    /// Follows application focus; while false, Update neither advances the on-screen timer nor
    /// writes backups.
    /// </summary>
    bool IsFocus = true;

    /// <summary>
    /// Set only on a duplicate instance so that its OnEnable and OnDestroy return at once: Unity
    /// calls OnEnable right after Awake and removes the object only later in the frame, so without
    /// this flag the duplicate would load data and then save it again.
    /// </summary>
    bool bSkipDestroy = false;
    #endregion

    private void Awake()
    {
        // Any second ServiceCenter removes its whole game object, including other components on
        // it, and leaves the first instance in charge.
        if (_instance != null && _instance != this)
        {
            bSkipDestroy = true;
            Destroy(this.gameObject);
        }
        else
        {
            _instance = this;
            // Keeps this object, and with it the loaded playerData, alive across scene loads.
            DontDestroyOnLoad(this.gameObject);
        }
        
    }

    private void OnEnable()
    {
        if (bSkipDestroy) return;
        // Services must be initialized before InitData, which looks up the data service and loads
        // through it; playerData stays null until InitData returns, so the temp copies come after
        // it.
        services = new List<IService>();
        services.Add(new DataProviderService());
        services.Add(new TrackingService());
        InitServices();
        InitData();
        tempGold = playerData.gold.value;
        tempGem = playerData.gem.value;
        // The scene-change handler is added on every enable and removed on disable.
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged += SceneManager_activeSceneChanged;
    }
    /// <summary>
    /// Removing a handler that was never added, as happens on a duplicate instance, does nothing.
    /// </summary>
    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.activeSceneChanged -= SceneManager_activeSceneChanged;
    }

    private void Update()
    {
        // Only focused time counts toward onscreenTimer, and InitData later compares it with the
        // timer saved beside the backup to choose the fresher data.
        if (IsFocus)
        {
            playerData.onscreenTimer += Time.deltaTime;
            fTimer -= Time.deltaTime;
            // Example: at 60 frames per second, fTimer falls from 5 to zero after about 300
            // frames, SavePlanB runs and the countdown starts again; any amount below zero is
            // dropped.
            if (fTimer <= 0)
            {
                fTimer = 5f;
                SavePlanB();
            }
        }
    }

    /// <summary>
    /// Lets the first activeSceneChanged event this instance receives pass without saving; every
    /// later one saves.
    /// </summary>
    bool IsFirstScene = true;

    private void SceneManager_activeSceneChanged(UnityEngine.SceneManagement.Scene arg0, UnityEngine.SceneManagement.Scene arg1)
    {
        if(IsFirstScene )
        {
            IsFirstScene = false;
            return;
        }
        Debug.Log("Save on switch scene");
        // Writes the PlayerPrefs backup first, then asks the services to persist through Save.
        SavePlanB();
        Save();
    }

    private void InitServices()
    {
        // Runs Init on each service in list order.
        services.ForEach(x =>
        {
            x.Init();
        });
    }
    private void InitData()
    {
        // Takes the first service in list order that implements IDataService.
        IDataService dataService = services.Find(x => x is IDataService) as IDataService;
        // The same "PlayerData" key is used both to load the single record and to fetch it right
        // after.
        dataService.LoadSingleData<PlayerData>(new DataMapping("PlayerData", "PlayerData", "PlayerData"));
        playerData = dataService.GetSingleData<PlayerData>("PlayerData");
        // An empty id gets a new one from GenerateId, and that id is also written under the
        // UNIQUEID PlayerPrefs key.
        if (playerData.uniqueID.Length == 0)
        {
            playerData.uniqueID = GenerateId();
            PlayerPrefs.SetString("UNIQUEID", playerData.uniqueID);
        }

        //if Plan B is fresher
        double pref = double.Parse(PlayerPrefs.GetString("OnscreenTimer", "0"));
        // pref is the onscreenTimer that SavePlanB last wrote, or 0 if none. The backup wins only
        // with strictly more on-screen time: for example, loaded data at 120.5 seconds against a
        // backup at 125 seconds restores the backup, while equal timers keep the loaded data.
        if (playerData.onscreenTimer < pref)
        {
            // A bad or empty backup string, or a backup that fails partway through the restore, is
            // logged and ignored, and the normally loaded data is kept (put back from its copy).
            // The timer string read just above sits outside this guard.
            string loadedData = JsonConvert.SerializeObject(playerData);
            try
            {
                Debug.Log("Try to parse plan B data json. This is safe work.");
                PlayerData pData = JsonConvert.DeserializeObject<PlayerData>(PlayerPrefs.GetString("SAVE_PLANB", ""));
                if (pData != null)
                {
                    RestorePlanB(pData);
                }
            }
            catch
            {
                // With Replace, the snapshot's values go back into the same playerData object, and
                // its collections and nested objects are replaced rather than merged into the
                // partly restored ones.
                JsonConvert.PopulateObject(loadedData, playerData, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
                Debug.Log("Can't restore plan B data.");
            }
        }

        // Order ids below 1000 are moved up by 1000, so 37 becomes 1037; 1000 and above are left
        // as they are.
        if(playerData.prevOrderId < 1000)
        {
            playerData.prevOrderId += 1000;
        }
        // Both level caches are filled from the final data, whichever source it came from.
        // CalculateHouseValueLevel also writes playerData.houseValue.level.
        CalculateExpLevel(playerData.exp);
        CalculateHouseValueLevel(playerData.houseValue.value);
    }
    /// <summary>
    /// Returns the first registered service that is a T, in list order; when none matches, Find
    /// yields null before the cast.
    /// </summary>
    public T GetService<T>() where T : IService
    {
        return (T)services.Find(x => x is T);
    }
    private void OnDestroy()
    {
        // A duplicate instance never loaded data, so it must not save.
        if (bSkipDestroy) return;
        Debug.Log("Save on destroy");
        Save();
    }
    /// <summary>
    /// Losing focus pauses Update's timer and backups, sends data to the server through
    /// PlayFabLogin when that object exists, then runs a full local save; regaining focus only
    /// resumes the timer.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        this.IsFocus = hasFocus;
        if (!hasFocus)
        {
            if (PlayFabLogin.Instance != null)
            {
                PlayFabLogin.Instance.UpdateDataToServer(false);
            }
            Save();
        }
    }
    public void Save()
    {
        // GetPersistentEventCount counts only listeners assigned in the inspector, so listeners
        // added with AddListener at runtime fire here only when at least one inspector listener
        // also exists. Listeners run before the services save, so any change they make to
        // playerData is included.
        if (OnSavingEvent != null && OnSavingEvent.GetPersistentEventCount() > 0)
            OnSavingEvent.Invoke();
        // Each service that also implements IDataPersistence writes all its data; the others are
        // skipped.
        for (int i = 0; i < services.Count; i++)
        {
            if (services[i] is IDataPersistence)
            {
                (services[i] as IDataPersistence).SaveAll();
            }
        }
    }
    /// <summary>
    /// Writes the quick backup that InitData checks on the next start: the whole playerData as
    /// JSON, its onscreenTimer as text, and the current local time as text for RestorePlanB to use
    /// as the offline timer. PlayerPrefs.Save then writes all three to disk at once.
    /// </summary>
    public void SavePlanB()
    {
        PlayerPrefs.SetString("SAVE_PLANB", JsonConvert.SerializeObject(playerData));
        PlayerPrefs.SetString("OnscreenTimer", playerData.onscreenTimer.ToString());
        PlayerPrefs.SetString("factoryOfflineTimer", System.DateTime.Now.ToString());
        PlayerPrefs.Save();
    }
    /// <summary>
    /// Turns total exp into a level by subtracting each table step in turn until the remainder is
    /// smaller than the next step. Example: exp 100 leaves 60 after 40 and 14 after 46; 14 is under
    /// 74, so the result is level 3 with currentExp 14 and currentMaxExp 74. An exp of 1720 or
    /// more, the sum of the table, ends at level 9 with the rest as currentExp and 910 as
    /// currentMaxExp.
    /// </summary>
    public int CalculateExpLevel(double exp)
    {
        int level = 1;
        double[] expTable = new double[] { 40, 46, 74, 110, 155, 210, 276, 354, 455 };
        int requireIndex = -1;
        currentExp = exp;
        //Invalid exp -> return min level
        currentMaxExp = expTable[0];
        // A negative exp stops at the first step, giving level 1 with a negative currentExp, which
        // GetExpProgress clamps to 0.
        for (int i = 0; i < expTable.Length; i++)
        {
            if (exp < expTable[i])
            {
                requireIndex = i;
                break;
            }
            exp -= expTable[i];
        }
        currentExp = exp;
        if (requireIndex == -1)
        {
            currentMaxExp = 2 * expTable[expTable.Length - 1];
            level = expTable.Length;
        }
        else
        {
            currentMaxExp = expTable[requireIndex];
            level = requireIndex + 1;
        }
        currentLevel = level;
        return level;
    }
    public double GetCurrentExp()
    {
        return currentExp;
    }
    public double GetCurrentMaxExp()
    {
        return currentMaxExp;
    }
    public float GetExpProgress()
    {
        // Clamped to the range 0 to 1; at level 9 past the table, currentExp can exceed 910, and
        // the value then stays at 1.
        return Mathf.Clamp01((float)(currentExp / currentMaxExp));
    }
    public int GetCurrentLevel()
    {
        return currentLevel;
    }
    /// <summary>
    /// Compares two saved levels, not the exp-based currentLevel. The gap counts house-value levels
    /// gained since ResetLevelUp last copied houseValue.level into playerData.level.
    /// </summary>
    public bool IsLevelUp()
    {
        return playerData.level < playerData.houseValue.level;
    }
    public int GetLevelUp()
    {
        // For example, level 3 against house level 5 gives 2; the result is negative if
        // playerData.level is ahead.
        return playerData.houseValue.level - playerData.level;
        
    }
    public void ResetLevelUp()
    {
        playerData.level = playerData.houseValue.level;
    }
    public double GetHouseValueFromMachine(int machineId, int machineLevel)
    {
        // 12, plus 50 for each machine id above 1, plus the machine level; for example, machine 3
        // at level 7 gives 12 + 100 + 7 = 119. AddHouseValueFromMachine repeats the same formula
        // inline, so the two must change together.
        return 12 + ((machineId - 1) * 50) + machineLevel;
    }
    public void AddHouseValueFromMachine(int machineId, int machineLevel)
    {
        double houseValue = 12 + ((machineId - 1) * 50) + machineLevel;
        // Adds to the saved house value and recomputes the house level, which can raise
        // playerData.houseValue.level and so make IsLevelUp true.
        playerData.houseValue.value += houseValue;
        CalculateHouseValueLevel(playerData.houseValue.value);
    }
    public void AddHouseValueFromGarden(int gardenUpgradeId, int gardenUpgradeLevel)
    {
        // Garden amount: 20, plus 5 for each upgrade id above 1, plus the upgrade level; for
        // example, id 2 at level 4 gives 20 + 5 + 4 = 29.
        double houseValue = 20 + ((gardenUpgradeId - 1) * 5) + gardenUpgradeLevel;
        playerData.houseValue.value += houseValue;
        CalculateHouseValueLevel(playerData.houseValue.value);
    }
    /// <summary>
    /// Levels are bands of house value that widen each time: 150, then 450, 1050, 1950, each wider
    /// than the last by 300 times the level being left. Example: 500 passes the first band of 150,
    /// leaving 350, which is below 450, so the result is level 2 with bounds 150 and 600; exactly
    /// 600 reaches level 3 with bounds 600 and 1650.
    /// </summary>
    public int CalculateHouseValueLevel(double value)
    {
        int level = 1;
        double bandSize = 150;
        int gapIncreaseCoefficient = 1;
        double currentMinValue = 0;
        double currentMaxValue = bandSize;
        // Inside the loop, "value" becomes the remainder within the band, while currentMinValue
        // and currentMaxValue keep running totals. Only those totals are stored as the band's bounds.
        while (value >= bandSize)
        {
            value -= bandSize;
            currentMinValue += bandSize;
            bandSize += 300 * gapIncreaseCoefficient;
            currentMaxValue += bandSize;
            ++gapIncreaseCoefficient;
        }
        // The coefficient is one more than the number of bands passed, which makes it the level.
        level = gapIncreaseCoefficient;
        currentMinHouseValue = currentMinValue;
        currentMaxHouseValue = currentMaxValue;
        currentHouseValueLevel = level;
        // Writes the level into the save as well as the caches, and the save copy is what
        // IsLevelUp and GetCurrentHouseValueLevel read.
        playerData.houseValue.level = level;
        return level;
    }
    public double GetCurrentMinHouseValue()
    {
        return currentMinHouseValue;
    }
    public double GetCurrentMaxHouseValue()
    {
        return currentMaxHouseValue;
    }
    public float GetHouseValueProgress(double value)
    {
        // Position of a value inside the cached band, clamped to the range 0 to 1; for example,
        // 375 with bounds 150 and 600 gives 225 / 450 = 0.5. The bounds come from the last
        // CalculateHouseValueLevel call, so a value outside that band shows as 0 or 1.
        return Mathf.Clamp01((float)((value - currentMinHouseValue) / (currentMaxHouseValue - currentMinHouseValue)));
    }
    public int GetCurrentHouseValueLevel()
    {
        // Reads the saved level, not the currentHouseValueLevel cache; CalculateHouseValueLevel
        // sets both together.
        return playerData.houseValue.level;
    }

    public float GetCurrentFactoryUpgrade1Value()
    {
        // Upgrade levels become fractions at 1.2, 1.5 and 2 percent per level for upgrades 1, 2
        // and 4; for example, upgrade 1 at level 10 gives 10 * 1.2 * 0.01 = 0.12. Each Next method
        // uses level + 1 to show the following step.
        return (Instance.playerData.factoryUpgrade1Level.value * 1.2f) * 0.01f;
    }
    public float GetNextFactoryUpgrade1Value()
    {
        return ((Instance.playerData.factoryUpgrade1Level.value + 1) * 1.2f) * 0.01f;
    }
    public float GetCurrentFactoryUpgrade2Value()
    {
        return (Instance.playerData.factoryUpgrade2Level.value * 1.5f) * 0.01f;
    }
    public float GetNextFactoryUpgrade2Value()
    {
        return ((Instance.playerData.factoryUpgrade2Level.value + 1) * 1.5f) * 0.01f;
    }
    public float GetCurrentFactoryUpgrade4Value()
    {
        return (Instance.playerData.factoryUpgrade4Level.value * 2f) * 0.01f;
    }
    public float GetNextFactoryUpgrade4Value()
    {
        return ((Instance.playerData.factoryUpgrade4Level.value + 1) * 2f) * 0.01f;
    }

    /// <summary>
    /// Copies a backup field by field into the live playerData object. Lists of orders, boosters
    /// and achievements are cleared and rebuilt from new objects, so they share no entries with the
    /// backup. The offline timer is taken from the time SavePlanB stored beside the backup, not
    /// from the backup's own field, and that stored time is cleared at the end.
    /// </summary>
    public void RestorePlanB(PlayerData _playerData)
    {
        Debug.Log("Restore Plan B");
        if (_playerData != null)
        {
            // This local hides the field of the same name and always points at the singleton's
            // data, whichever instance this runs on.
            PlayerData playerData = ServiceCenter.Instance.playerData;
            playerData.version = _playerData.version;
            playerData.uniqueID = _playerData.uniqueID;
            playerData.level = _playerData.level;
            // gold and houseValue keep their own objects and take only the value, while gem below
            // takes the backup's object itself.
            playerData.gold.value = _playerData.gold.value;
            playerData.houseValue.value = _playerData.houseValue.value;
            playerData.houseValue.level = _playerData.houseValue.level;
            playerData.gem = _playerData.gem;
            playerData.exp = _playerData.exp;
            playerData.fbid = _playerData.fbid;
            playerData.playerName = _playerData.playerName;
            playerData.playfabId = _playerData.playfabId;
            //Offline timer
            playerData.factoryOfflineTimer = PlayerPrefs.GetString("factoryOfflineTimer", "");
            //
            playerData.isViewOrder = _playerData.isViewOrder;
            playerData.canGenerateOrder = _playerData.canGenerateOrder;
            playerData.activeAchievement = _playerData.activeAchievement;
            playerData.hasStarter = _playerData.hasStarter;
            playerData.hasSpecial = _playerData.hasSpecial;
            playerData.tutorialLevel5 = _playerData.tutorialLevel5;
            playerData.currentRoom = _playerData.currentRoom;
            playerData.tutorialStep = _playerData.tutorialStep;
            playerData.latestMissionId = _playerData.latestMissionId;
            playerData.dailyOrderCount = _playerData.dailyOrderCount;
            playerData.lastDay = _playerData.lastDay;
            playerData.prevOrderId = _playerData.prevOrderId;
            playerData.prevRandOrderId = _playerData.prevRandOrderId;
            playerData.totalOrderFinish = _playerData.totalOrderFinish;
            playerData.currentSelectOrder = _playerData.currentSelectOrder;
            playerData.currentMapOrder = _playerData.currentMapOrder;
            playerData.currentInListOrder = _playerData.currentInListOrder;
            //Prestige
            playerData.prestigeCount = _playerData.prestigeCount;
            playerData.prestigeX = _playerData.prestigeX;
            playerData.totalAchievement = _playerData.totalAchievement;
            //Player Timer
            playerData.onscreenTimer = _playerData.onscreenTimer;
            //Garden house value
            playerData.factoryUpgrade1Level.value = _playerData.factoryUpgrade1Level.value;
            playerData.factoryUpgrade2Level.value = _playerData.factoryUpgrade2Level.value;
            playerData.factoryUpgrade3Level.value = _playerData.factoryUpgrade3Level.value;
            playerData.factoryUpgrade4Level.value = _playerData.factoryUpgrade4Level.value;
            //Wood
            for (int i = 0; i < 8; i++)
            {
                // Copies into the existing arrays, so both sides need at least 8 entries for
                // materials, storage levels, stored materials and unlocked flags.
                playerData.material.materials[i] = _playerData.material.materials[i];
                playerData.machineStorage.level[i] = _playerData.machineStorage.level[i];
                playerData.machineStorage.materials[i] = _playerData.machineStorage.materials[i];
                playerData.machineStorage.unlocked[i] = _playerData.machineStorage.unlocked[i];
            }
            //FactoryOrderData
            playerData.factoryOrderDatas.Clear();
            for (int i = 0; i < _playerData.factoryOrderDatas.Count; i++)
            {
                FactoryOrderData data = _playerData.factoryOrderDatas[i];
                // Tasks are added straight to newData.factoryOrderTaskDatas, so a new
                // FactoryOrderData must start with a non-null task list.
                FactoryOrderData newData = new FactoryOrderData();
                newData.coin = data.coin;
                newData.customerId = data.customerId;
                newData.gem = data.gem;
                newData.houseValue = data.houseValue;
                newData.id = data.id;
                newData.roomName = data.roomName;
                newData.shipping = data.shipping;
                newData.theme = data.theme;
                for (int j = 0; j < data.factoryOrderTaskDatas.Count; j++)
                {
                    FactoryOrderTaskData dataTask = data.factoryOrderTaskDatas[j];
                    FactoryOrderTaskData newTask = new FactoryOrderTaskData();
                    newTask.finished = dataTask.finished;
                    newTask.itemId = dataTask.itemId;
                    newTask.itemRealId = dataTask.itemRealId;
                    // Each task gets its own array of 8 materials, so the source task must hold at
                    // least 8 values.
                    newTask.materials = new double[8];
                    for (int k = 0; k < 8; k++)
                    {
                        newTask.materials[k] = dataTask.materials[k];
                    }
                    newTask.timeDate = dataTask.timeDate;
                    newData.factoryOrderTaskDatas.Add(newTask);
                }
                playerData.factoryOrderDatas.Add(newData);
            }
            //FactoryRandOrderData
            playerData.randOrderDatas.Clear();
            // Random orders are rebuilt in the same way as the orders above.
            for (int i = 0; i < _playerData.randOrderDatas.Count; i++)
            {
                FactoryOrderData data = _playerData.randOrderDatas[i];
                FactoryOrderData newData = new FactoryOrderData();
                newData.coin = data.coin;
                newData.customerId = data.customerId;
                newData.gem = data.gem;
                newData.houseValue = data.houseValue;
                newData.id = data.id;
                newData.roomName = data.roomName;
                newData.shipping = data.shipping;
                newData.theme = data.theme;
                for (int j = 0; j < data.factoryOrderTaskDatas.Count; j++)
                {
                    FactoryOrderTaskData dataTask = data.factoryOrderTaskDatas[j];
                    FactoryOrderTaskData newTask = new FactoryOrderTaskData();
                    newTask.finished = dataTask.finished;
                    newTask.itemId = dataTask.itemId;
                    newTask.itemRealId = dataTask.itemRealId;
                    newTask.materials = new double[8];
                    for (int k = 0; k < 8; k++)
                    {
                        newTask.materials[k] = dataTask.materials[k];
                    }
                    newTask.timeDate = dataTask.timeDate;
                    newData.factoryOrderTaskDatas.Add(newTask);
                }
                playerData.randOrderDatas.Add(newData);
            }
            //Boosters
            playerData.usingBoosters.Clear();
            // Active boosters, and owned boosters in the next loop, are rebuilt as new BoosterData
            // objects with the same six fields.
            for (int i = 0; i < _playerData.usingBoosters.Count; i++)
            {
                BoosterData data = _playerData.usingBoosters[i];
                BoosterData newData = new BoosterData();
                newData.directUse = data.directUse;
                newData.timeRemaining = data.timeRemaining;
                newData.dRemainingSeconds = data.dRemainingSeconds;
                newData.type = data.type;
                newData.x = data.x;
                newData.id = data.id;
                playerData.usingBoosters.Add(newData);
            }
            playerData.haveBoosters.Clear();
            for (int i = 0; i < _playerData.haveBoosters.Count; i++)
            {
                BoosterData data = _playerData.haveBoosters[i];
                BoosterData newData = new BoosterData();
                newData.directUse = data.directUse;
                newData.timeRemaining = data.timeRemaining;
                newData.dRemainingSeconds = data.dRemainingSeconds;
                newData.type = data.type;
                newData.x = data.x;
                newData.id = data.id;
                playerData.haveBoosters.Add(newData);
            }
            //Achievement
            playerData.achievements.Clear();
            for (int i = 0; i < _playerData.achievements.Count; i++)
            {
                AchievementData data = _playerData.achievements[i];
                AchievementData newData = new AchievementData();
                newData.rewarded = data.rewarded;
                newData.count = data.count;
                newData.id = data.id;
                playerData.achievements.Add(newData);
            }
            //Fame
            playerData.fameCount = _playerData.fameCount;
            //Map Order
            playerData.mapOrderData = new MapOrderData();
            // mapOrderData is replaced by a new object, so only the fields copied here survive,
            // and the backup's mapOrderData must not be null.
            playerData.mapOrderData.currentOrder = _playerData.mapOrderData.currentOrder;
            playerData.mapOrderData.timeRemaining = _playerData.mapOrderData.timeRemaining;
            playerData.mapOrderData.order1Cancelled = _playerData.mapOrderData.order1Cancelled;
            playerData.mapOrderData.order2Cancelled = _playerData.mapOrderData.order2Cancelled;
            playerData.mapOrderData.order3Cancelled = _playerData.mapOrderData.order3Cancelled;
            playerData.mapOrderData.vOrder1Position = _playerData.mapOrderData.vOrder1Position;
            playerData.mapOrderData.vOrder2Position = _playerData.mapOrderData.vOrder2Position;
            playerData.mapOrderData.vOrder3Position = _playerData.mapOrderData.vOrder3Position;

            // All three slots start as new orders, and a null source slot is read as an empty
            // FactoryOrderData, so the copy code below needs no null checks.
            playerData.mapOrderData.order1Data = new FactoryOrderData();
            playerData.mapOrderData.order2Data = new FactoryOrderData();
            playerData.mapOrderData.order3Data = new FactoryOrderData();
            FactoryOrderData mapData = _playerData.mapOrderData.order1Data ?? new FactoryOrderData();
            playerData.mapOrderData.order1Data.coin = mapData.coin;
            playerData.mapOrderData.order1Data.customerId = mapData.customerId;
            playerData.mapOrderData.order1Data.gem = mapData.gem;
            playerData.mapOrderData.order1Data.houseValue = mapData.houseValue;
            playerData.mapOrderData.order1Data.id = mapData.id;
            playerData.mapOrderData.order1Data.roomName = mapData.roomName;
            playerData.mapOrderData.order1Data.shipping = mapData.shipping;
            playerData.mapOrderData.order1Data.theme = mapData.theme;
            for (int j = 0; j < mapData.factoryOrderTaskDatas.Count; j++)
            {
                FactoryOrderTaskData dataTask = mapData.factoryOrderTaskDatas[j];
                FactoryOrderTaskData newTask = new FactoryOrderTaskData();
                newTask.finished = dataTask.finished;
                newTask.itemId = dataTask.itemId;
                newTask.itemRealId = dataTask.itemRealId;
                newTask.materials = new double[8];
                for (int k = 0; k < 8; k++)
                {
                    newTask.materials[k] = dataTask.materials[k];
                }
                newTask.timeDate = dataTask.timeDate;
                playerData.mapOrderData.order1Data.factoryOrderTaskDatas.Add(newTask);
            }
            mapData = _playerData.mapOrderData.order2Data ?? new FactoryOrderData();
            playerData.mapOrderData.order2Data.coin = mapData.coin;
            playerData.mapOrderData.order2Data.customerId = mapData.customerId;
            playerData.mapOrderData.order2Data.gem = mapData.gem;
            playerData.mapOrderData.order2Data.houseValue = mapData.houseValue;
            playerData.mapOrderData.order2Data.id = mapData.id;
            playerData.mapOrderData.order2Data.roomName = mapData.roomName;
            playerData.mapOrderData.order2Data.shipping = mapData.shipping;
            playerData.mapOrderData.order2Data.theme = mapData.theme;
            for (int j = 0; j < mapData.factoryOrderTaskDatas.Count; j++)
            {
                FactoryOrderTaskData dataTask = mapData.factoryOrderTaskDatas[j];
                FactoryOrderTaskData newTask = new FactoryOrderTaskData();
                newTask.finished = dataTask.finished;
                newTask.itemId = dataTask.itemId;
                newTask.itemRealId = dataTask.itemRealId;
                newTask.materials = new double[8];
                for (int k = 0; k < 8; k++)
                {
                    newTask.materials[k] = dataTask.materials[k];
                }
                newTask.timeDate = dataTask.timeDate;
                playerData.mapOrderData.order2Data.factoryOrderTaskDatas.Add(newTask);
            }
            mapData = _playerData.mapOrderData.order3Data ?? new FactoryOrderData();
            playerData.mapOrderData.order3Data.coin = mapData.coin;
            playerData.mapOrderData.order3Data.customerId = mapData.customerId;
            playerData.mapOrderData.order3Data.gem = mapData.gem;
            playerData.mapOrderData.order3Data.houseValue = mapData.houseValue;
            playerData.mapOrderData.order3Data.id = mapData.id;
            playerData.mapOrderData.order3Data.roomName = mapData.roomName;
            playerData.mapOrderData.order3Data.shipping = mapData.shipping;
            playerData.mapOrderData.order3Data.theme = mapData.theme;
            for (int j = 0; j < mapData.factoryOrderTaskDatas.Count; j++)
            {
                FactoryOrderTaskData dataTask = mapData.factoryOrderTaskDatas[j];
                FactoryOrderTaskData newTask = new FactoryOrderTaskData();
                newTask.finished = dataTask.finished;
                newTask.itemId = dataTask.itemId;
                newTask.itemRealId = dataTask.itemRealId;
                newTask.materials = new double[8];
                for (int k = 0; k < 8; k++)
                {
                    newTask.materials[k] = dataTask.materials[k];
                }
                newTask.timeDate = dataTask.timeDate;
                playerData.mapOrderData.order3Data.factoryOrderTaskDatas.Add(newTask);
            }
            // A slot left empty (by a prestige or a refresh with fewer ids) stays empty.
            if (_playerData.mapOrderData.order1Data == null) playerData.mapOrderData.order1Data = null;
            if (_playerData.mapOrderData.order2Data == null) playerData.mapOrderData.order2Data = null;
            if (_playerData.mapOrderData.order3Data == null) playerData.mapOrderData.order3Data = null;
            //END MAP CLASSES

            //Reset Timer
            PlayerPrefs.SetString("factoryOfflineTimer", "");
        }
    }
    /// <summary>
    /// Multiplies one plus each of the 16 GUID bytes into a long, subtracts the current local time
    /// in ticks, and formats the result as lowercase hex. A negative result prints as its 16-digit
    /// two's-complement form.
    /// </summary>
    private string GenerateId()
    {
        long i = 1;
        foreach (byte b in System.Guid.NewGuid().ToByteArray())
        {
            i *= (b + 1);
        }
        return string.Format("{0:x}", i - System.DateTime.Now.Ticks);
    }

    /// <summary>
    /// Checks every 2 seconds until the Facebook SDK is initialized, then logs the event once.
    /// Coroutines started on this object stop without logging if it is destroyed or deactivated
    /// first.
    /// </summary>
    IEnumerator LateFBAnalyticTracking(string eventName)
    {
        while (!FB.IsInitialized)
        {
            yield return new WaitForSeconds(2f);
        }
        FB.LogAppEvent(eventName);
    }

    /// <summary>
    /// The same waiting for Firebase, until FBManager exists and has a firebaseApp.
    /// </summary>
    IEnumerator LateFirebaseAnalyticTracking(string eventName)
    {
        while ((FBManager.Instance == null || FBManager.Instance.firebaseApp == null))
        {
            yield return new WaitForSeconds(2f);
        }
        Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
    }

    /// <summary>
    /// Facebook and Firebase are handled separately: each logs the event at once if ready, or else
    /// gets a waiting coroutine. A single call therefore sends the event once to each.
    /// </summary>
    public void AnalyticTracking(string eventName)
    {
        if (FB.IsInitialized)
        {
            FB.LogAppEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFBAnalyticTracking(eventName));
        }

        if (FBManager.Instance != null && FBManager.Instance.firebaseApp != null)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFirebaseAnalyticTracking(eventName));
        }
    }

    public void AnalyticTracking(TRACKINGEVENTS trackEvent)
    {
        // Sends the enum member's name as the event name, through the same two paths as the string
        // overload.
        string eventName = trackEvent.ToString();
        if (FB.IsInitialized)
        {
            FB.LogAppEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFBAnalyticTracking(eventName));
        }

        if (FBManager.Instance != null && FBManager.Instance.firebaseApp != null)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFirebaseAnalyticTracking(eventName));
        }
    }

    public void AnalyticTracking(Step.TUTORIALTRACKINGEVENTS trackEvent)
    {
        // The same as the other overloads, for tutorial events; only the enum type differs.
        string eventName = trackEvent.ToString();
        if (FB.IsInitialized)
        {
            FB.LogAppEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFBAnalyticTracking(eventName));
        }

        if (FBManager.Instance != null && FBManager.Instance.firebaseApp != null)
        {
            Firebase.Analytics.FirebaseAnalytics.LogEvent(eventName);
        }
        else
        {
            StartCoroutine(LateFirebaseAnalyticTracking(eventName));
        }
    }

    /// <summary>
    /// Each member's name is sent as the event name, so renaming a member changes what the
    /// analytics services record; the numeric values are never sent.
    /// </summary>
    public enum TRACKINGEVENTS
    {
        TUT1_Completed,
        TUT2_Completed,
        TUT3_Completed,
        TUT4_Completed,
        Sawmill_Map1_Unlocked,
        PaintMixer_Map1_Unlocked,
        Loom_Map1_Unlocked,
        BlackSmith_Map1_Unlocked,
        CottonMaking_Map1_Unlocked,
        Glassworks_Map1_Unlocked,
        BambooBend_Map1_Unlocked,
        GreenHouse_Map1_Unlocked,
        Sawmill_Map2_Unlocked,
        PaintMixer_Map2_Unlocked,
        Loom_Map2_Unlocked,
        BlackSmith_Map2_Unlocked,
        CottonMaking_Map2_Unlocked,
        Glassworks_Map2_Unlocked,
        BambooBend_Map2_Unlocked,
        GreenHouse_Map2_Unlocked,
        Sawmill_Map3_Unlocked,
        PaintMixer_Map3_Unlocked,
        Loom_Map3_Unlocked,
        BlackSmith_Map3_Unlocked,
        CottonMaking_Map3_Unlocked,
        Glassworks_Map3_Unlocked,
        BambooBend_Map3_Unlocked,
        GreenHouse_Map3_Unlocked,
        Sawmill_Lv50_Map1,
        Sawmill_Lv100_Map1,
        Sawmill_Lv150_Map1,
        Sawmill_Lv200_Map1,
        Sawmill_Lv50_Map2,
        Sawmill_Lv100_Map2,
        Sawmill_Lv150_Map2,
        Sawmill_Lv200_Map2,
        Sawmill_Lv50_Map3,
        Sawmill_Lv100_Map3,
        Sawmill_Lv150_Map3,
        Sawmill_Lv200_Map3,
        PaintMixer_Lv50_Map1,
        PaintMixer_Lv100_Map1,
        PaintMixer_Lv150_Map1,
        PaintMixer_Lv200_Map1,
        PaintMixer_Lv50_Map2,
        PaintMixer_Lv100_Map2,
        PaintMixer_Lv150_Map2,
        PaintMixer_Lv200_Map2,
        PaintMixer_Lv50_Map3,
        PaintMixer_Lv100_Map3,
        PaintMixer_Lv150_Map3,
        PaintMixer_Lv200_Map3,
        Loom_Lv50_Map1,
        Loom_Lv100_Map1,
        Loom_Lv150_Map1,
        Loom_Lv200_Map1,
        Loom_Lv50_Map2,
        Loom_Lv100_Map2,
        Loom_Lv150_Map2,
        Loom_Lv200_Map2,
        Loom_Lv50_Map3,
        Loom_Lv100_Map3,
        Loom_Lv150_Map3,
        Loom_Lv200_Map3,
        Blacksmith_Lv50_Map1,
        Blacksmith_Lv100_Map1,
        Blacksmith_Lv150_Map1,
        Blacksmith_Lv200_Map1,
        Blacksmith_Lv50_Map2,
        Blacksmith_Lv100_Map2,
        Blacksmith_Lv150_Map2,
        Blacksmith_Lv200_Map2,
        Blacksmith_Lv50_Map3,
        Blacksmith_Lv100_Map3,
        Blacksmith_Lv150_Map3,
        Blacksmith_Lv200_Map3,
        CottonMaking_Lv50_Map1,
        CottonMaking_Lv100_Map1,
        CottonMaking_Lv150_Map1,
        CottonMaking_Lv200_Map1,
        CottonMaking_Lv50_Map2,
        CottonMaking_Lv100_Map2,
        CottonMaking_Lv150_Map2,
        CottonMaking_Lv200_Map2,
        CottonMaking_Lv50_Map3,
        CottonMaking_Lv100_Map3,
        CottonMaking_Lv150_Map3,
        CottonMaking_Lv200_Map3,
        Glassworks_Lv50_Map1,
        Glassworks_Lv100_Map1,
        Glassworks_Lv150_Map1,
        Glassworks_Lv200_Map1,
        Glassworks_Lv50_Map2,
        Glassworks_Lv100_Map2,
        Glassworks_Lv150_Map2,
        Glassworks_Lv200_Map2,
        Glassworks_Lv50_Map3,
        Glassworks_Lv100_Map3,
        Glassworks_Lv150_Map3,
        Glassworks_Lv200_Map3,
        BambooBend_Lv50_Map1,
        BambooBend_Lv100_Map1,
        BambooBend_Lv150_Map1,
        BambooBend_Lv200_Map1,
        BambooBend_Lv50_Map2,
        BambooBend_Lv100_Map2,
        BambooBend_Lv150_Map2,
        BambooBend_Lv200_Map2,
        BambooBend_Lv50_Map3,
        BambooBend_Lv100_Map3,
        BambooBend_Lv150_Map3,
        BambooBend_Lv200_Map3,
        GreenHouse_Lv50_Map1,
        GreenHouse_Lv100_Map1,
        GreenHouse_Lv150_Map1,
        GreenHouse_Lv200_Map1,
        GreenHouse_Lv50_Map2,
        GreenHouse_Lv100_Map2,
        GreenHouse_Lv150_Map2,
        GreenHouse_Lv200_Map2,
        GreenHouse_Lv50_Map3,
        GreenHouse_Lv100_Map3,
        GreenHouse_Lv150_Map3,
        GreenHouse_Lv200_Map3,
        Prestige_Map1_to_Map2,
        Prestige_Map2_to_Map3,
        SpecialOrder_1_Completed,
        SpecialOrder_2_Completed,
        SpecialOrder_3_Completed,
        SpecialOrder_4_Completed,
        SpecialOrder_5_Completed,
        SpecialOrder_6_Completed,
        SpecialOrder_7_Completed,
        SpecialOrder_8_Completed,
        SpecialOrder_9_Completed,
        SpecialOrder_10_Completed,
        SpecialOrder_11_Completed,
        SpecialOrder_12_Completed,
        SpecialOrder_13_Completed,
        SpecialOrder_14_Completed,
        SpecialOrder_15_Completed,
        SpecialOrder_16_Completed,
        SpecialOrder_17_Completed,
        SpecialOrder_18_Completed,
        SpecialOrder_19_Completed,
        SpecialOrder_20_Completed,
        SpecialOrder_21_Completed,
        SpecialOrder_22_Completed,
        SpecialOrder_23_Completed,
        SpecialOrder_24_Completed,
        SpecialOrder_25_Completed,
        SpecialOrder_26_Completed,
        SpecialOrder_27_Completed,
        SpecialOrder_28_Completed,
        SpecialOrder_29_Completed,
        SpecialOrder_30_Completed,
        UpgradeCost_Max_Map1,
        UpgradeCost_Max_Map2,
        UpgradeCost_Max_Map3,
        OrderValue_Max_Map1,
        OrderValue_Max_Map2,
        OrderValue_Max_Map3,
        WoodOutput_Max_Map1,
        WoodOutput_Max_Map2,
        WoodOutput_Max_Map3,
        OfflineEarning_Max_Map1,
        OfflineEarning_Max_Map2,
        OfflineEarning_Max_Map3,
        Use_Booster_1_1,
        Use_Booster_1_2,
        Use_Booster_1_3,
        Use_Booster_1_4,
        Use_Booster_1_5,
        Use_Booster_1_6,
        Use_Booster_2_1,
        Use_Booster_2_2,
        Use_Booster_2_3,
        Use_Booster_2_4,
        Use_Booster_3_1,
        Use_Booster_3_2,
        Use_Booster_3_3,
        Use_Booster_4_1,
        Use_Booster_4_2,
        Use_Booster_4_3,
        Buy_Booster_1_1,
        Buy_Booster_1_2,
        Buy_Booster_1_3,
        Buy_Booster_1_4,
        Buy_Booster_1_5,
        Buy_Booster_1_6,
        Buy_Booster_2_1,
        Buy_Booster_2_2,
        Buy_Booster_2_3,
        Buy_Booster_2_4,
        Buy_Booster_3_1,
        Buy_Booster_3_2,
        Buy_Booster_3_3,
        Buy_Booster_4_1,
        Buy_Booster_4_2,
        Buy_Booster_4_3,
        OfflineEarning_Claim,
        OfflineEarning_X2_Watch_Video,
        OfflineEarning_X2_Gem,
        OfflineEarning_Popup_show,
        WatchAds_Bank_FreeGems,
        StarterPack_Bank_Tap,
        SpecialPack_Bank_Tap,
        MostPopular_Bank_Tap,
        BestValue_Bank_Tap,
        Pack1_Bank_Tap,
        Pack2_Bank_Tap,
        Pack3_Bank_Tap
    }
}
