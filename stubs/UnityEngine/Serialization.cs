// Stand-in for Unity's serialization: the serialized fields of a new component are never null,
// Instantiate clones a hierarchy and remaps references inside it, and JSON data assets are read
// into those same fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> AllFields(Type type, Type stop)
        {
            for (var t = type; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }

        /// <summary>
        /// The field's type is not checked, so a public Dictionary or interface field counts as
        /// serialized here, though Unity would skip it.
        /// </summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));

        /// <summary>The fields Unity would serialize on a script, a data asset or a [Serializable] class.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type) =>
            AllFields(type, typeof(Object)).Where(IsSerialized).Where(f => !IsStandIn(f.DeclaringType));

        static bool IsStandIn(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>A stand-in component's own state, below the object and behaviour bookkeeping.</summary>
        static IEnumerable<FieldInfo> StandInFields(Type type)
        {
            for (var t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null && t != typeof(string);

        static Type ListElement(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>Creates what Unity's deserializer would: empty strings, arrays, lists, events and nested classes.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            // Nested [Serializable] classes are filled only for depth 0 to 7, eight levels, while
            // Unity's serializer goes down to ten.
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null)
                {
                    if (t == typeof(string)) value = "";
                    else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (ListElement(t) != null || typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) value = Activator.CreateInstance(t);
                    else if (IsSerializableClass(t)) { value = Activator.CreateInstance(t); InitFields(value, depth + 1); }
                    if (value != null) f.SetValue(target, value);
                }
                else if (t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.IsDefined(typeof(SerializableAttribute), false) && !IsStandIn(t))
                {
                    InitFields(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        // ---- Instantiate ----

        internal static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject root = null;
            Loop.Build(() =>
            {
                root = CloneObjects(source, map);
                foreach (var pair in map.ToArray())
                {
                    if (pair.Key is Transform t) ((Transform)pair.Value).CopyLocal(t);
                    else if (pair.Key is Component c) CopyComponent(c, (Component)pair.Value, map);
                }
                if (parent != null) root.transform.SetParent(parent, false);
            });
            return root;
        }

        static GameObject CloneObjects(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name + (map.Count == 0 ? "(Clone)" : ""));
            map[source] = clone;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.selfActive = source.selfActive;
            if (source.transform is RectTransform) clone.AddComponent(typeof(RectTransform));
            map[source.transform] = clone.transform;
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = clone.AddComponentInternal(c.GetType());
                map[c] = copy;
                Loop.Created(copy);   // inside CloneHierarchy's Build: Awake/OnEnable once every field is copied
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneObjects(child.gameObject, map);
                childClone.transform.SetParent(clone.transform, false);
            }
            return clone;
        }

        static void CopyComponent(Component from, Component to, Dictionary<object, object> map)
        {
            var fields = (IsStandIn(from.GetType())
                ? StandInFields(from.GetType()).Where(f => !f.IsInitOnly || typeof(UnityEventBase).IsAssignableFrom(f.FieldType) || ListElement(f.FieldType) != null)
                : SerializedFields(from.GetType()))
                .Concat(from is Behaviour ? AllFields(typeof(Behaviour), typeof(Component)) : new FieldInfo[0]);
            foreach (var f in fields)
            {
                var value = f.GetValue(from);
                if (f.IsInitOnly && value != null)
                {
                    CopyInto(value, f.GetValue(to), map);
                    continue;
                }
                f.SetValue(to, CopyValue(value, f.FieldType, map));
            }
        }

        static void CopyInto(object from, object to, Dictionary<object, object> map)
        {
            if (from is UnityEventBase e) ((UnityEventBase)to).CopyPersistent(e, o => Map(o, map));
            else if (from is IList list && to is IList target)
            {
                target.Clear();
                foreach (var item in list) target.Add(CopyValue(item, item?.GetType() ?? typeof(object), map));
            }
        }

        static object Map(object o, Dictionary<object, object> map) => o != null && map.TryGetValue(o, out var m) ? m : o;

        static object CopyValue(object value, Type type, Dictionary<object, object> map)
        {
            if (value == null || value is string || type.IsPrimitive || type.IsEnum) return value;
            if (value is Object || map.ContainsKey(value)) return Map(value, map);
            if (value is UnityEventBase e)
            {
                var copy = (UnityEventBase)Activator.CreateInstance(value.GetType());
                copy.CopyPersistent(e, o => Map(o, map));
                return copy;
            }
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), arr.GetType().GetElementType(), map), i);
                return copy;
            }
            if (ListElement(value.GetType()) is Type el)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in (IList)value) copy.Add(CopyValue(item, el, map));
                return copy;
            }
            var vt = value.GetType();
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !IsStandIn(vt) && (vt.IsValueType || vt.GetConstructor(Type.EmptyTypes) != null))
            {
                var copy = vt.IsValueType ? value : Activator.CreateInstance(vt);
                foreach (var f in SerializedFields(vt)) f.SetValue(copy, CopyValue(f.GetValue(value), f.FieldType, map));
                return copy;
            }
            // Any other value, such as an instance of a class without [Serializable], goes to the
            // clone as the same object, while Unity would not serialize that field and the copy
            // would keep its own initial value.
            return value;
        }

        internal static T CloneAsset<T>(T original) where T : Object
        {
            var copy = (T)Activator.CreateInstance(original.GetType(), true);
            // Every instance field below Object is copied, serialized or not, while Unity's
            // Instantiate copies only the serialized fields of an asset.
            foreach (var f in AllFields(original.GetType(), typeof(object)).Where(f => f.DeclaringType != typeof(Object)))
                f.SetValue(copy, CopyValue(f.GetValue(original), f.FieldType, new Dictionary<object, object>()));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // ---- JSON data ----

        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            Converters = { new AssetReferenceConverter() },
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>Unity's rules: public fields and [SerializeField] fields, no properties.</summary>
        sealed class UnityContractResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                if (type.Assembly == typeof(Object).Assembly && type.IsValueType) return base.GetSerializableMembers(type);
                return AllFields(type, typeof(Object)).Where(IsSerialized).GroupBy(f => f.DeclaringType).Reverse().SelectMany(g => g).Cast<MemberInfo>().ToList();
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        /// <summary>An asset reference in a data file is its Resources path: art comes back blank, data and prefabs load.</summary>
        sealed class AssetReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type t) => typeof(Object).IsAssignableFrom(t);
            public override bool CanWrite => true;
            public override object ReadJson(JsonReader reader, Type t, object existing, JsonSerializer serializer) =>
                reader.TokenType == JsonToken.String ? Resources.Load((string)reader.Value, t) : null;
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(((Object)value)?.name);
        }
    }
}
