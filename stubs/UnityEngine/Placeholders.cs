// Blank placeholders for art the project does not have (sprites, textures, sounds, ...).
using System;

namespace UnityEngine
{
    internal static class Placeholders
    {
        internal static Object Create(Type type, string name)
        {
            if (type.IsAbstract || !typeof(Object).IsAssignableFrom(type)) return null;
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }
    }
}
