// Stand-in for Input and Screen: no input unless the host or a test sets it (Loop.SetMouse, Loop.SetKey).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { H = 104, J = 106, N = 110 }

    public struct Touch
    {
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
    }

    public static class Input
    {
        static bool mouse, mousePrev, mouseNext;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => new Touch();
        public static bool GetMouseButton(int button) => button == 0 && mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouse && !mousePrev;
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouse && mousePrev;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && keysPrev.Contains(key);

        internal static void Set(Vector3 position, bool pressed) { mousePosition = position; mouseNext = pressed; }
        internal static void SetKey(KeyCode key, bool pressed) { if (pressed) keysNext.Add(key); else keysNext.Remove(key); }

        /// <summary>Takes the state set since the last frame, before the frame's Update.</summary>
        internal static void Step()
        {
            mousePrev = mouse; mouse = mouseNext;
            keysPrev.Clear(); keysPrev.UnionWith(keys);
            keys.Clear(); keys.UnionWith(keysNext);
        }

        internal static void Reset()
        {
            mouse = mousePrev = mouseNext = false;
            keys.Clear(); keysPrev.Clear(); keysNext.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }
}
