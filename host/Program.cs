// The start: plays Unity's part. Sets persistentDataPath, registers the scene builders, loads
// FactoryScene, runs the player loop for the seconds asked, then quits as Unity does.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "data");
        float seconds = args.Length > 1 ? float.Parse(args[1], CultureInfo.InvariantCulture) : 10f;
        Scenes.Register();
        Loop.Init(dataPath);
        Loop.Load("FactoryScene");
        Loop.Run(seconds);
        Loop.Quit();
        Console.WriteLine(Loop.Errors.Count == 0 ? "Quit." : "Quit with " + Loop.Errors.Count + " exception(s).");
        return Loop.Errors.Count == 0 ? 0 : 1;
    }
}
