using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a new process would: a fresh persistentDataPath and the host's scenes.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Scenes.Register();
        Loop.Init(dataPath);
    }

    protected static PlayerData PD => ServiceCenter.Instance.playerData;
    protected string SavePath => Path.Combine(dataPath, "DataGame", "PlayerData.json");

    /// <summary>Loads a scene as the start does and runs its first frame.</summary>
    protected static void Start(string scene = "FactoryScene")
    {
        Loop.Load(scene);
        Loop.Tick(0.02f);
    }

    /// <summary>Quits, then starts again on the same data folder, as a second run of the game.</summary>
    protected void Restart()
    {
        Loop.Quit();
        Assert.Empty(Loop.Errors);
        Loop.Init(dataPath);
        Start();
    }

    /// <summary>Starts on the default save (past the tutorial, orders on), changed as given.</summary>
    protected void StartWith(Action<PlayerData> change)
    {
        Start();
        change(PD);
        Restart();
    }

    /// <summary>What Debug.Log printed while the action ran.</summary>
    protected static string Logged(Action action)
    {
        var old = Console.Out;
        var writer = new StringWriter();
        Console.SetOut(writer);
        try { action(); }
        finally { Console.SetOut(old); }
        return writer.ToString();
    }

    public virtual void Dispose()
    {
        Loop.Quit();
        Assert.Empty(Loop.Errors);
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}
