// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour and MonoBehaviour: a hierarchy
// of objects whose MonoBehaviour messages are sent by reflection by the player loop (Loop.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName = "";
        internal bool destroyed;
        internal bool destroyQueued;
        internal float destroyAt;
        /// <summary>Destroy was called and its time has come: no more messages before the frame ends.</summary>
        internal bool Dying => destroyQueued && destroyAt <= Time.time;

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !IsNull(o);
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.destroyQueued) return;
            obj.destroyQueued = true;
            obj.destroyAt = Time.time + t;
            Loop.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target is Component c ? c.gameObject : target as GameObject;
            if (go == null) return;
            go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyHandle;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Loop.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (typeof(T) == typeof(GameObject)) { list.Add(go as T); continue; }
                foreach (var c in go.components)
                    if (c is T t) list.Add(t);   // a disabled component of an active object too, as the engine
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return Serialization.CloneHierarchy(go, parent) as T;
            if (original is Component comp)
            {
                var clone = Serialization.CloneHierarchy(comp.gameObject, parent);
                int index = comp.gameObject.components.IndexOf(comp);
                return clone.components[index] as T;
            }
            return Serialization.CloneAsset(original);
        }
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        internal TextAsset(string name, string text) { this.name = name; this.text = text; }
        public string text { get; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool selfActive = true;
        internal bool isAsset;
        internal int sceneHandle;
        string tagValue = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            isAsset = Loop.buildingAsset;
            sceneHandle = SceneManager.BuildHandle;
            AddComponentInternal(typeof(Transform));
            Loop.Register(this);
        }

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is kept as the tag, while Unity throws for a tag that is not defined in the
        /// project.
        /// </summary>
        public string tag { get => tagValue; set => tagValue = value; }
        /// <summary>
        /// Any int is kept, while Unity rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => SceneManager.SceneOf(transform.root.gameObject.sceneHandle);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            bool before = activeInHierarchy;
            selfActive = value;
            Loop.ActiveChanged(this, before);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type.IsSubclassOf(typeof(RectTransform)))
            {
                var old = transform;
                if (!(old is RectTransform)) ((Transform)AddComponentInternal(type)).ReplaceTransform(old);
                return transform;
            }
            // A second Transform is not refused here: it is added and becomes the object's
            // transform, while Unity refuses such an add with an error.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!req.type.IsAbstract && GetComponent(req.type) == null) AddComponent(req.type);
            var c = AddComponentInternal(type);
            if (c is Collider2D collider) collider.FitToSprite();
            Loop.Created(c);
            return c;
        }

        internal Component AddComponentInternal(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serialization.InitFields(c);
            if (c is Transform t) transform = t;
            components.Add(c);
            if (c is IRequiresRectTransform && !(transform is RectTransform)) AddComponent(typeof(RectTransform));
            return c;
        }

        internal Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        /// <summary>Its own component first, active or not, as the engine does; then the active children's.</summary>
        public T GetComponentInChildren<T>()
        {
            var own = GetComponent<T>();
            return own != null ? own : GetComponentsInChildren<T>(false).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(this, list, includeInactive);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            list.AddRange(go.GetComponents<T>());
            foreach (var child in go.transform.children.ToArray()) Collect(child.gameObject, list, includeInactive);
        }
    }

    /// <summary>Marks components that, as in Unity's UI, live on a RectTransform.</summary>
    internal interface IRequiresRectTransform { }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;
        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                Loop.EnabledChanged(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                co.done = true;
                return co;
            }
            coroutines.Add(co);
            co.Step(Loop.Phase.Start);
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time) => Loop.AddInvoke(this, methodName, time);
    }
}
