// Stand-in for Unity's player loop. Not a Unity API: the host (and tests) drive it. It sends the
// MonoBehaviour messages by reflection in Unity's order, runs coroutines, Invoke and the tweens,
// advances Time, loads scenes through the builders the host registers, and quits as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Loop
    {
        internal enum Phase { Start, Fixed, Update, EndOfFrame }

        /// <summary>Scene builders by scene name: create the scene's objects and set their references.</summary>
        public static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        /// <summary>Prefab builders by Resources path (without "Resources/"), asked by Resources.Load&lt;GameObject&gt;.</summary>
        public static readonly Dictionary<string, Func<GameObject>> AssetBuilders = new Dictionary<string, Func<GameObject>>();
        /// <summary>Every exception a message, coroutine or callback threw (Unity logs them and goes on).</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        public static int Frame { get; private set; }
        public static float FixedStep = 0.02f;

        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        static readonly List<(MonoBehaviour mb, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static List<Component> building;
        internal static bool buildingAsset;
        internal static bool IsBuilding => building != null || buildingAsset;
        static float fixedTime;
        static string pendingScene;

        /// <summary>Sets Application.persistentDataPath and starts from a clean state, as a new process would.</summary>
        public static void Init(string persistentDataPath)
        {
            DestroyAll(false);
            objects.Clear(); destroyQueue.Clear(); invokes.Clear(); Errors.Clear();
            pendingScene = null; building = null; buildingAsset = false;
            Frame = 0; fixedTime = 0;
            Time.Reset();
            Input.Reset();
            StandIns.Reset();
            SceneManager.Reset();
            Resources.Reset();
            DG.Tweening.TweenRunner.Clear();
            UnityEngine.Purchasing.StandInStore.Reset();
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
            PlayerPrefs.Load();
        }

        /// <summary>Loads the scene at once (as Unity loads the first scene).</summary>
        public static void Load(string sceneName) { pendingScene = null; LoadNow(sceneName); }

        /// <summary>Runs the loop for the given seconds at a fixed step.</summary>
        public static void Run(float seconds, float step = 1f / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += step) Tick(step);
        }

        /// <summary>One frame.</summary>
        public static void Tick(float dt)
        {
            Frame++;
            Time.Advance(dt);
            if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
            RunStarts();
            fixedTime += Time.deltaTime;
            if (fixedTime >= FixedStep)
            {
                fixedTime = 0;
                Resume(Phase.Fixed);
                Physics2D.Step();
            }
            Input.Step();
            ForEachBehaviour(mb => mb.started && mb.enabled, "Update");
            Resume(Phase.Update);
            RunInvokes();
            DG.Tweening.TweenRunner.Tick(Time.deltaTime);
            ForEachBehaviour(mb => mb.started && mb.enabled, "LateUpdate");
            Resume(Phase.EndOfFrame);
            RunDestroys();
        }

        // ---- input, as a player's hand or a device would give it ----

        /// <summary>A tap: on the top-most UI object under the point (pointer down, a frame, click on the first
        /// IPointerClickHandler up its parents), or, where no UI is hit, a mouse press and release (OnMouse*).
        /// A tap or drag that starts off the screen reaches nothing.</summary>
        public static void Click(Vector2 screenPoint) => EventSystems.PointerInput.Click(screenPoint);

        /// <summary>A drag from one screen point to another in the given number of frames: on the UI object hit
        /// at `from` (pointer down, begin drag, drag each step, end drag on the first IDragHandler up its
        /// parents), or, where no UI is hit, the mouse held down and moved (OnMouse*, Input).</summary>
        public static void Drag(Vector2 from, Vector2 to, int steps) => EventSystems.PointerInput.Drag(from, to, steps);

        /// <summary>Mouse position and left button, taken at the start of the next frame.</summary>
        public static void SetMouse(Vector3 position, bool pressed) => Input.Set(position, pressed);
        /// <summary>A key held or released, taken at the start of the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed) => Input.SetKey(key, pressed);
        /// <summary>Fingers on the screen at these points (none: all lifted), taken at the start of the next frame;
        /// each touch's deltaPosition is its move since the frame before.</summary>
        public static void SetTouches(params Vector2[] positions) => Input.SetTouches(positions);
        /// <summary>The screen's size in pixels.</summary>
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        /// <summary>Focus gained or lost (OnApplicationFocus to every active behaviour).</summary>
        public static void Focus(bool hasFocus) => ForEachBehaviour(mb => mb.awoken, "OnApplicationFocus", hasFocus);

        /// <summary>Quits the way Unity does: focus lost, OnApplicationQuit, PlayerPrefs saved, every object destroyed.</summary>
        public static void Quit()
        {
            Focus(false);
            ForEachBehaviour(mb => mb.awoken, "OnApplicationQuit");
            PlayerPrefs.Save();
            DestroyAll(true);
        }

        // ---- objects and messages ----

        internal static void Register(GameObject go)
        {
            if (!go.isAsset) objects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects() => objects.Where(o => !o.destroyed && !o.isAsset).ToArray();

        /// <summary>Runs a builder: the objects it creates get Awake/OnEnable once all of it is built.</summary>
        public static void Build(Action builder)
        {
            if (building != null) { builder(); return; }
            var mine = building = new List<Component>();
            try { builder(); }
            finally { building = null; }
            foreach (var c in mine)
                if (c is MonoBehaviour mb && !mb.destroyed && mb.gameObject.activeInHierarchy) Awaken(mb);
        }

        /// <summary>Builds a prefab: its objects are assets and get no messages; Instantiate clones them.</summary>
        internal static GameObject BuildAsset(Func<GameObject> builder)
        {
            var outer = buildingAsset;
            buildingAsset = true;
            try { return builder(); }
            finally { buildingAsset = outer; }
        }

        internal static void Created(Component c)
        {
            if (c.gameObject.isAsset || !(c is MonoBehaviour mb)) return;
            if (building != null) { building.Add(c); return; }
            if (mb.gameObject.activeInHierarchy) Awaken(mb);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy && !mb.onEnableCalled)
            {
                mb.onEnableCalled = true;
                Send(mb, "OnEnable");
            }
        }

        static void Disable(MonoBehaviour mb, bool stopCoroutines)
        {
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                Send(mb, "OnDisable");
            }
            if (stopCoroutines) mb.StopAllCoroutines();
        }

        internal static void ActiveChanged(GameObject go, bool before)
        {
            if (go.isAsset || before == go.activeInHierarchy) return;
            bool now = go.activeInHierarchy;
            foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb.gameObject.activeInHierarchy != now) continue;
                if (now) { if (building == null || mb.awoken) Awaken(mb); }
                else Disable(mb, true);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || b.gameObject.isAsset || !mb.awoken || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Awaken(mb); else Disable(mb, false);
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 10; pass++)
            {
                var due = Behaviours().Where(mb => Live(mb) && mb.awoken && !mb.started && mb.enabled).ToList();
                if (due.Count == 0) return;
                foreach (var mb in due)
                {
                    if (!Live(mb) || mb.started || !mb.enabled) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        static IEnumerable<MonoBehaviour> Behaviours() =>
            SceneObjects().SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();

        static void ForEachBehaviour(Func<MonoBehaviour, bool> when, string message, params object[] args)
        {
            foreach (var mb in Behaviours())
                if (Live(mb) && when(mb)) Send(mb, message, args);
        }

        static bool Live(MonoBehaviour mb) => !mb.destroyed && !mb.Dying && !mb.gameObject.Dying && mb.gameObject.activeInHierarchy;

        /// <summary>Calls a message by reflection, as Unity does: any visibility; one returning IEnumerator runs as a coroutine.</summary>
        internal static void Send(MonoBehaviour mb, string message, params object[] args)
        {
            var m = Find(mb.GetType(), message);
            if (m == null || m.GetParameters().Length != args.Length) return;
            try
            {
                var result = m.Invoke(mb, args);
                if (result is IEnumerator routine) mb.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        internal static MethodInfo Find(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name);
                if (found != null) break;
            }
            return methods[(type, name)] = found;
        }

        /// <summary>Logs an exception as Unity's console would, and keeps it in Errors.</summary>
        public static void Report(Exception e)
        {
            Errors.Add(e);
            Console.Error.WriteLine(e);
        }

        // ---- coroutines and Invoke ----

        static void Resume(Phase phase)
        {
            foreach (var mb in Behaviours())
                foreach (var co in mb.coroutines.ToArray())
                    if (!co.done && co.Ready(phase)) co.Step(phase);
        }

        internal static void AddInvoke(MonoBehaviour mb, string method, float time) => invokes.Add((mb, method, Time.time + time));

        static void RunInvokes()
        {
            foreach (var inv in invokes.Where(i => i.time <= Time.time).ToArray())
            {
                invokes.Remove(inv);
                if (!inv.mb) continue;
                var m = Find(inv.mb.GetType(), inv.method);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + inv.mb.GetType().Name + "." + inv.method + " couldn't be called."); continue; }
                try { m.Invoke(inv.mb, null); }
                catch (TargetInvocationException e) { Report(e.InnerException); }
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay) => destroyQueue.Add((obj, Time.time + delay));

        static void RunDestroys()
        {
            foreach (var d in destroyQueue.Where(x => x.time <= Time.time).ToArray())
            {
                destroyQueue.Remove(d);
                DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var mb in go.GetComponentsInChildren<MonoBehaviour>(true)) Disable(mb, true);
                foreach (var t in go.GetComponentsInChildren<Transform>(true).Reverse())
                {
                    foreach (var c in t.gameObject.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Send(mb, "OnDestroy");
                        c.destroyed = true;
                    }
                    t.gameObject.destroyed = true;
                }
                go.transform.DetachFromParent();
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Disable(mb, true);
                    if (mb.awoken) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        internal static void DestroyScene(int handle)
        {
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null && o.sceneHandle == handle))
                DestroyNow(go);
            objects.RemoveAll(o => o.destroyed);
        }

        static void DestroyAll(bool messages)
        {
            foreach (var go in SceneObjects().Where(o => o.transform.parent == null))
            {
                if (messages) DestroyNow(go);
                else foreach (var t in go.GetComponentsInChildren<Transform>(true))
                    {
                        foreach (var c in t.gameObject.components) c.destroyed = true;
                        t.gameObject.destroyed = true;
                    }
            }
            objects.RemoveAll(o => o.destroyed);
        }

        // ---- scenes ----

        internal static void RequestLoad(string sceneName) => pendingScene = sceneName;

        static void LoadNow(string sceneName)
        {
            if (!SceneBuilders.TryGetValue(sceneName, out var builder))
                throw new ArgumentException("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            var old = SceneManager.GetActiveScene();
            DestroyScene(old.handle);
            var scene = SceneManager.Open(sceneName);
            Build(builder);
            SceneManager.RaiseActiveSceneChanged(old, scene);
        }
    }
}
