/*
 * Checks how the player save is created, written, backed up and restored around restarts, scene
 * switches, focus changes and quits. ReadSave reads the save file itself, so those asserts see
 * what was written to disk rather than the live PD. Backup tests write SAVE_PLANB and
 * OnscreenTimer into PlayerPrefs between Loop.Quit and Loop.Init, so the next start finds them.
 * The remaining tests call ServiceCenter's level math, TrackingService listeners,
 * DataProviderService loading, ObjectReferenceService lookups and analytics logging directly.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

/// <summary>A. Start and save: ServiceCenter, DataProviderService, TrackingService.</summary>
public class SaveTests : GameTest
{
    static PlayerData ReadSave(string path) => JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(path));

    [Fact]
    public void FirstRunCreatesTheSaveFromTheDefaultAndTheNextRunReadsIt()
    {
        Start();
        Assert.True(File.Exists(SavePath));
        // A first run gives 20 gold, prevOrderId 1000 and a non-empty unique id.
        Assert.Equal(20, PD.gold.value);
        string id = PD.uniqueID;
        Assert.NotEmpty(id);
        Assert.Equal(1000, PD.prevOrderId);
        PD.gem.value = 7;

        // The same id and the changed gems come back after a restart.
        Restart();

        Assert.Equal(id, PD.uniqueID);
        Assert.Equal(7, PD.gem.value);
    }

    [Fact]
    public void BackupIsWrittenEveryFiveFocusedSeconds()
    {
        Start();
        // Unfocused for 6 s, no backup is written even past five seconds.
        Loop.Focus(false);
        PlayerPrefs.DeleteKey("SAVE_PLANB");
        Loop.Run(6);
        Assert.False(PlayerPrefs.HasKey("SAVE_PLANB"));

        Loop.Focus(true);
        PD.gold.value = 321;
        // 5.1 s focused writes a backup with the current gold and a timer of at least 5.
        Loop.Run(5.1f);

        Assert.Equal(321, JsonConvert.DeserializeObject<PlayerData>(PlayerPrefs.GetString("SAVE_PLANB")).gold.value);
        Assert.True(double.Parse(PlayerPrefs.GetString("OnscreenTimer")) >= 5);
    }

    /// <summary>Quits with a fresher backup of the save as it is, changed as given, then starts again.</summary>
    void RestartWithAFresherBackup(System.Action<PlayerData> change)
    {
        // A JSON round trip copies the player data, so changing the backup leaves PD as it is.
        var backup = JsonConvert.DeserializeObject<PlayerData>(JsonConvert.SerializeObject(PD));
        // 100 more on-screen seconds make the backup fresher than the save.
        backup.onscreenTimer = PD.onscreenTimer + 100;
        change(backup);
        // The keys are written after Quit, so they are what the next start finds.
        Loop.Quit();
        PlayerPrefs.SetString("SAVE_PLANB", JsonConvert.SerializeObject(backup));
        PlayerPrefs.SetString("OnscreenTimer", backup.onscreenTimer.ToString());
        PlayerPrefs.Save();

        // Init on the same data folder keeps the save file for the new start.
        Loop.Init(dataPath);
        Start();
    }

    [Fact]
    public void AFresherBackupIsRestoredOntoTheLoadedSave()
    {
        Start();
        RestartWithAFresherBackup(backup =>
        {
            backup.gold.value = 999;
            backup.factoryOrderDatas.Add(new FactoryOrderData { id = 1005, customerId = 1, coin = 40 });
            backup.mapOrderData.order3Data = null;   // a map slot left empty
        });

        // The backup's values replace the save's, the empty map slot included.
        Assert.Equal(999, PD.gold.value);
        Assert.Equal(1005, PD.factoryOrderDatas.Single().id);
        Assert.Null(PD.mapOrderData.order3Data);
    }

    [Fact]
    public void ABackupThatCannotBeRestoredWholeLeavesTheLoadedSaveAsItWas()
    {
        Start();
        PD.factoryOrderDatas.Add(new FactoryOrderData { id = 1001, customerId = 1, coin = 40 });
        RestartWithAFresherBackup(backup =>
        {
            backup.gold.value = 999;
            var task = new FactoryOrderTaskData { materials = new double[] { 1, 2, 3 } };   // shorter than the 8 materials
            backup.factoryOrderDatas.Insert(0, new FactoryOrderData { id = 1005, factoryOrderTaskDatas = { task } });
        });

        // The short materials array rejects the whole backup: gold stays the default 20 and only
        // order 1001 remains.
        Assert.Equal(20, PD.gold.value);
        Assert.Equal(1001, PD.factoryOrderDatas.Single().id);
    }

    [Fact]
    public void AStaleBackupIsIgnored()
    {
        Start();
        PD.onscreenTimer = 50;
        Loop.Quit();
        // The backup text is not valid JSON, with a timer of 60 above the saved 50; the start
        // keeps the default gold.
        PlayerPrefs.SetString("SAVE_PLANB", "{ not json");
        PlayerPrefs.SetString("OnscreenTimer", "60");
        PlayerPrefs.Save();

        Loop.Init(dataPath);
        Start();

        Assert.Equal(20, PD.gold.value);
    }

    static void SceneManagerLoad(string scene)
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
        // One tick lets the load finish, as LoadScene completes on a later frame.
        Loop.Tick(0.02f);
    }

    [Fact]
    public void SceneSwitchFocusLossAndQuitWriteTheSave()
    {
        Start();
        PD.gold.value = 111;
        // A frame alone writes nothing: the file still holds 20.
        Loop.Tick(0.02f);
        Assert.Equal(20, ReadSave(SavePath).gold.value);

        // A scene load, a focus loss and a quit each write the current gold to the file.
        SceneManagerLoad("FactoryScene");
        Assert.Equal(111, ReadSave(SavePath).gold.value);

        PD.gold.value = 222;
        Loop.Focus(false);
        Assert.Equal(222, ReadSave(SavePath).gold.value);

        PD.gold.value = 333;
        Loop.Quit();
        Assert.Equal(333, ReadSave(SavePath).gold.value);
    }

    [Fact]
    public void AServiceCenterEnabledAgainSavesOncePerSceneSwitch()
    {
        Start();
        var center = ServiceCenter.Instance.gameObject;
        // The service center is turned off and on before the scene switch.
        center.SetActive(false);
        center.SetActive(true);

        string log = Logged(() => SceneManagerLoad("FactoryScene"));

        // Exactly one line equals "Save on switch scene".
        Assert.Single(Lines(log), "Save on switch scene");
    }

    [Fact]
    public void LevelsFollowExpAndHouseValue()
    {
        Start();
        var sc = ServiceCenter.Instance;

        // The exp getters read back the last calculation: 100 exp is level 3, 14 into a level of
        // 74; 5000 is level 9, max 910, full progress.
        Assert.Equal(3, sc.CalculateExpLevel(100));
        Assert.Equal(14, sc.GetCurrentExp());
        Assert.Equal(74, sc.GetCurrentMaxExp());
        Assert.Equal(9, sc.CalculateExpLevel(5000));
        Assert.Equal(910, sc.GetCurrentMaxExp());
        Assert.Equal(1f, sc.GetExpProgress());

        // House value 200 is level 2, spanning 150 to 600; 375 gives (375 − 150) / (600 − 150) =
        // 225 / 450 = 0.5; 149 stays level 1.
        Assert.Equal(2, sc.CalculateHouseValueLevel(200));
        Assert.Equal(150, sc.GetCurrentMinHouseValue());
        Assert.Equal(600, sc.GetCurrentMaxHouseValue());
        Assert.Equal(0.5f, sc.GetHouseValueProgress(375));
        Assert.Equal(1, sc.CalculateHouseValueLevel(149));

        PD.houseValue.value = 0;
        // From 0, machine 3 at level 10 adds 122 and the garden 29 more, reaching 151: past 150
        // into level 2, one level up until reset.
        sc.AddHouseValueFromMachine(3, 10);
        Assert.Equal(122, PD.houseValue.value);
        sc.AddHouseValueFromGarden(2, 4);
        Assert.Equal(151, PD.houseValue.value);
        Assert.Equal(122, sc.GetHouseValueFromMachine(3, 10));
        Assert.True(sc.IsLevelUp());
        Assert.Equal(1, sc.GetLevelUp());
        sc.ResetLevelUp();
        Assert.False(sc.IsLevelUp());
        Assert.Equal(2, sc.GetCurrentHouseValueLevel());

        // At upgrade level 10 the values are 0.12 (next 0.132), 0.15 and 0.2 (next 0.22).
        PD.factoryUpgrade1Level.value = 10;
        PD.factoryUpgrade2Level.value = 10;
        PD.factoryUpgrade4Level.value = 10;
        Assert.Equal(0.12f, sc.GetCurrentFactoryUpgrade1Value(), 4);
        Assert.Equal(0.132f, sc.GetNextFactoryUpgrade1Value(), 4);
        Assert.Equal(0.15f, sc.GetCurrentFactoryUpgrade2Value(), 4);
        Assert.Equal(0.2f, sc.GetCurrentFactoryUpgrade4Value(), 4);
        Assert.Equal(0.22f, sc.GetNextFactoryUpgrade4Value(), 4);
    }

    [Fact]
    public void TrackingCallsTheListenersOfTheUpdatedObject()
    {
        Start();
        var tracking = ServiceCenter.Instance.GetService<TrackingService>();

        // The first update of PD logs 2 then 1, the second only 1; an update of gold logs nothing.
        string first = Logged(() => tracking.UpdateObject(PD));
        string second = Logged(() => tracking.UpdateObject(PD));
        string other = Logged(() => tracking.UpdateObject(PD.gold));

        Assert.Equal(new[] { "2", "1" }, Lines(first));
        Assert.Equal(new[] { "1" }, Lines(second));
        Assert.Empty(Lines(other));
    }

    /// <summary>
    /// Splits log text into trimmed, non-empty lines.
    /// </summary>
    static string[] Lines(string s) => s.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();

    [Fact]
    public void MultipleDataIsCopiedOnceAndReadBackFromTheSavedFolder()
    {
        Start();
        var first = new DataProviderService();
        first.Init();
        // Levels loads Chair and Lamp; asking for the same key as PlayerData gives null.
        first.LoadMultipleData<RoomItemData>(new DataMapping("Levels", "Levels", "Levels"));
        var items = first.GetDataArray<RoomItemData>("Levels");
        Assert.Equal(new[] { "Chair", "Lamp" }, items.Select(i => i.itemid).OrderBy(x => x));
        Assert.Null(first.GetDataArray<PlayerData>("Levels"));

        string saved = Path.Combine(dataPath, "DataGame", "Levels", "Chair.json");
        // A second provider reads the edited Chair file from the saved folder, so the copy is not
        // made again over it.
        File.WriteAllText(saved, "{ \"itemid\": \"Chair\", \"data\": \"blue\" }");
        var second = new DataProviderService();
        second.Init();
        second.LoadMultipleData<RoomItemData>(new DataMapping("Levels", "Levels", "Levels"));

        Assert.Equal("blue", second.GetDataArray<RoomItemData>("Levels").Single(i => i.itemid == "Chair").data);

        var references = new ObjectReferenceService();
        references.Init();
        references.AddReference("player", PD);
        // A reference comes back only as the type it was stored as.
        Assert.Same(PD, references.GetObject<PlayerData>("player"));
        Assert.Null(references.GetObject<MaterialData>("player"));
    }

    [Fact]
    public void AnalyticsReachFacebookAndFirebaseOnceTheyAreReady()
    {
        Loop.Load("FactoryScene");

        // The Facebook event is logged at once; Firebase only after 2.1 s.
        string now = Logged(() => ServiceCenter.Instance.AnalyticTracking(ServiceCenter.TRACKINGEVENTS.TUT1_Completed));
        string later = Logged(() => Loop.Run(2.1f));

        Assert.Contains("FB.LogAppEvent: TUT1_Completed", now);
        Assert.DoesNotContain("FirebaseAnalytics", now);
        Assert.Contains("FirebaseAnalytics.LogEvent: TUT1_Completed", later);
    }
}
