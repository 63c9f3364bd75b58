// FactoryScene, the first scene.
using UnityEngine;

public static class FactoryScene
{
    public static void Build()
    {
        // The persistent managers. Test and Test2 sit on the ServiceCenter's object and use it.
        var services = Scenes.Add("ServiceCenter");
        var serviceCenter = services.AddComponent<ServiceCenter>();
        services.AddComponent<Test>().services = serviceCenter;
        services.AddComponent<Test2>().services = serviceCenter;
        Scenes.Add("FBManager").AddComponent<FBManager>();
        Scenes.Add("PlayFabLogin").AddComponent<PlayFabLogin>();
    }
}
