// Stand-in for Unity's runtime services: coroutines and yield instructions, Time, Debug,
// Application, PlayerPrefs (kept in a file under persistentDataPath), Resources (files under
// Resources/ beside the program; prefabs from the host; art as blank placeholders) and the attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class YieldInstruction { internal YieldInstruction() { } }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public class AsyncOperation : YieldInstruction { internal AsyncOperation() { } }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        object waitFor;
        int frame;
        float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal bool Ready(Loop.Phase phase)
        {
            if (!owner || !owner.gameObject.activeInHierarchy) { done = true; return false; }
            switch (waitFor)
            {
                case WaitForEndOfFrame _: return phase == Loop.Phase.EndOfFrame;
                case WaitForFixedUpdate _: return phase == Loop.Phase.Fixed && Loop.Frame > frame;
                case WaitForSeconds _: return phase == Loop.Phase.Update && Time.time >= until;
                case Coroutine c: return c.done;
                default: return phase == Loop.Phase.Update && Loop.Frame > frame;
            }
        }

        internal void Step(Loop.Phase phase)
        {
            while (!done)
            {
                if (stack.Count == 0) { Finish(); return; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Loop.Report(e); Finish(); return; }
                if (!more) { stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { stack.Push(nested); continue; }
                waitFor = y;
                frame = Loop.Frame;
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                return;
            }
        }

        void Finish() { done = true; owner.coroutines.Remove(this); }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static float unscaledDeltaTime { get; private set; }
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            deltaTime = dt * timeScale;
            time += deltaTime;
            realtimeSinceStartup += dt;
        }
        internal static void Reset() { deltaTime = 0; time = 0; realtimeSinceStartup = 0; timeScale = 1; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Writes a line with an Error prefix to standard output, whereas Unity records it as an
        /// error entry in its console and player log.
        /// </summary>
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, LinuxPlayer = 13 }

    public static class Application
    {
        public static string persistentDataPath { get; internal set; } = Path.GetFullPath("data");
        /// <summary>
        /// A fixed value in this stub, whereas Unity gives the version set in the project's player
        /// settings.
        /// </summary>
        public static string version => "1.0.0";
        public static string identifier => "com.example.factoryidle";
        /// <summary>
        /// Always LinuxPlayer in this stub, whereas Unity reports the platform the player is
        /// actually running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>Opens nothing: the URL is only logged.</summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    /// <summary>Kept in PlayerPrefs.json under persistentDataPath; Save writes the file.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values = new Dictionary<string, object>();
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        internal static void Load()
        {
            values = File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
                : new Dictionary<string, object>();
        }

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static void DeleteKey(string key) => values.Remove(key);
        public static void SetString(string key, string value) => values[key] = value;
        public static void SetInt(string key, int value) => values[key] = value;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) =>
            values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
    }

    /// <summary>
    /// Reads Resources/&lt;path&gt;.json or .txt beside the program. A ScriptableObject is read from its
    /// JSON; a GameObject (prefab) is asked of the host (Loop.AssetBuilders); art comes back blank.
    /// </summary>
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void Reset() => cache.Clear();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        internal static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var cached)) return cached;
            Object result = null;
            if (type == typeof(GameObject))
            {
                if (Loop.AssetBuilders.TryGetValue(path, out var builder)) result = Loop.BuildAsset(builder);
            }
            else if (type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var file = new[] { ".json", ".txt" }.Select(e => Path.Combine(Root, path + e)).FirstOrDefault(File.Exists);
                if (file != null) result = FromFile(file, type);
            }
            else result = Placeholders.Create(type, Path.GetFileName(path));
            if (result != null) cache[key] = result;
            return result;
        }

        static Object FromFile(string file, Type type)
        {
            string text = File.ReadAllText(file);
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset)) return new TextAsset(name, text);
            var asset = (Object)Activator.CreateInstance(type, true);
            Serialization.InitFields(asset);
            JsonConvert.PopulateObject(text, asset, Serialization.JsonSettings);
            asset.name = name;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).Where(f => f.EndsWith(".json") || f.EndsWith(".txt")).OrderBy(f => f)
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(T)))
                .OfType<T>().ToArray();
        }

        /// <summary>
        /// Unloads nothing in this stub, whereas Unity frees the assets that are no longer
        /// referenced before the operation completes.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    [AttributeUsage(AttributeTargets.All)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class TooltipAttribute : PropertyAttribute
    {
        /// <summary>
        /// The text is dropped in this stub, whereas Unity keeps it in the attribute's tooltip
        /// field so the Inspector can show it.
        /// </summary>
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
}
