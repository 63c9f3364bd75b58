// The scenes the game loads, built as the engine's scene files would hold them: the objects, their
// components, the references and named children the scripts read.
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Loop.SceneBuilders["FactoryScene"] = FactoryScene.Build;
    }

    /// <summary>A new object under a parent (or at the root).</summary>
    public static GameObject Add(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }
}
