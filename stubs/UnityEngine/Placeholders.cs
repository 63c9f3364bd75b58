// Blank placeholders for art the project does not have: a Sprite of 100×100 pixels (1×1 unit at
// 100 pixels per unit), a 100×100 Texture2D, a one-second AudioClip, a Material, a SpriteAtlas whose
// sprites are blank, and likewise any other asset type of the outside libraries. Components and
// GameObjects (prefabs) are never made up.
using System;
using System.Reflection;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal static Object Create(Type type, string name)
        {
            if (type == typeof(Texture)) type = typeof(Texture2D);
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type)
                || type == typeof(GameObject) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }
}
