// The scenes the game loads, built as the engine's scene files would hold them: the objects, their
// components, the references and named children the scripts read. The helpers below make the
// scenes' plain pieces; on a ScreenSpaceOverlay canvas a UI position is in screen pixels.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        Loop.SceneBuilders["FactoryScene"] = FactoryScene.Build;
        Loop.SceneBuilders["RoomScene"] = RoomScene.Build;
    }

    /// <summary>A new object under a parent (or at the root).</summary>
    public static GameObject Add(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A UI object (with a RectTransform) under a parent, at x, y from the parent.</summary>
    public static RectTransform UI(string name, Transform parent, float x = 0, float y = 0)
    {
        var rt = Add(name, parent).AddComponent<RectTransform>();
        rt.localPosition = new Vector3(x, y, 0);
        return rt;
    }

    /// <summary>A UI object with one component.</summary>
    public static T UI<T>(string name, Transform parent, float x = 0, float y = 0) where T : Component =>
        UI(name, parent, x, y).gameObject.AddComponent<T>();

    public static Text Text(string name, Transform parent, float x = 0, float y = 0) => UI<Text>(name, parent, x, y);

    public static Image Image(string name, Transform parent, float x = 0, float y = 0) => UI<Image>(name, parent, x, y);

    /// <summary>A button drawn by an Image, so a tap on it reaches it.</summary>
    public static Button Button(string name, Transform parent, float x = 0, float y = 0) =>
        Image(name, parent, x, y).gameObject.AddComponent<Button>();

    /// <summary>An object that the scene holds switched off.</summary>
    public static T Hidden<T>(T component) where T : Component
    {
        component.gameObject.SetActive(false);
        return component;
    }

    /// <summary>A flying effect's template: switched off, and it never takes a tap.</summary>
    public static T Effect<T>(T graphic) where T : Graphic
    {
        graphic.raycastTarget = false;
        return Hidden(graphic);
    }

    /// <summary>A root canvas drawn over the screen.</summary>
    public static Canvas Canvas(string name, int sortingOrder = 0)
    {
        var canvas = Add(name).AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = sortingOrder;
        return canvas;
    }

    /// <summary>A prefab asset the scene refers to: built by the host as the engine keeps it, and cloned by Instantiate.</summary>
    public static GameObject Prefab(string path, System.Func<Component> build)
    {
        Loop.AssetBuilders[path] = () => build().gameObject;
        return Asset<GameObject>(path);
    }

    /// <summary>An asset from Resources: a data asset's JSON, or blank art.</summary>
    public static T Asset<T>(string path) where T : Object => Resources.Load<T>(path);

    /// <summary>Sets a field by name, for the scripts' numbered fields (cost1Text … cost4Text).</summary>
    public static void Set(object target, string field, object value) => target.GetType().GetField(field).SetValue(target, value);
}
