// Stand-in for Input and Screen: no input unless the host or a test sets it (Loop.SetMouse, Loop.SetKey,
// Loop.SetTouches, Loop.SetScreen). Each frame, before Update, it sends the OnMouse* messages to the 2D collider under the mouse.
using System.Collections.Generic;
using System.Linq;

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
        static GameObject mouseDownHit;
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysPrev = new HashSet<KeyCode>(), keysNext = new HashSet<KeyCode>();

        static Touch[] touches = new Touch[0];
        static Vector2[] touchesNext = new Vector2[0];

        public static Vector3 mousePosition { get; internal set; }
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetMouseButton(int button) => button == 0 && mouse;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouse && !mousePrev;
        public static bool GetMouseButtonUp(int button) => button == 0 && !mouse && mousePrev;
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !keys.Contains(key) && keysPrev.Contains(key);

        internal static void Set(Vector3 position, bool pressed) { mousePosition = position; mouseNext = pressed; }
        internal static void SetKey(KeyCode key, bool pressed) { if (pressed) keysNext.Add(key); else keysNext.Remove(key); }
        internal static void SetTouches(Vector2[] positions) => touchesNext = positions ?? new Vector2[0];

        /// <summary>Takes the state set since the last frame, before the frame's Update.</summary>
        internal static void Step()
        {
            mousePrev = mouse; mouse = mouseNext;
            keysPrev.Clear(); keysPrev.UnionWith(keys);
            keys.Clear(); keys.UnionWith(keysNext);
            var before = touches;
            touches = touchesNext.Select((p, i) => new Touch { position = p, deltaPosition = i < before.Length ? p - before[i].position : Vector2.zero }).ToArray();
            SendMouseEvents();
        }

        /// <summary>As Unity: OnMouseDown on the collider pressed, OnMouseDrag to it while held, on release
        /// OnMouseUp to it and OnMouseUpAsButton if the mouse is still over it.</summary>
        static void SendMouseEvents()
        {
            if (GetMouseButtonDown(0))
            {
                mouseDownHit = MouseHit();
                SendMouse(mouseDownHit, "OnMouseDown");
            }
            else if (GetMouseButtonUp(0))
            {
                var down = mouseDownHit;
                mouseDownHit = null;
                bool over = down != null && down == MouseHit();
                SendMouse(down, "OnMouseUp");
                if (over) SendMouse(down, "OnMouseUpAsButton");
            }
            else if (mouse) SendMouse(mouseDownHit, "OnMouseDrag");
        }

        /// <summary>The object of the nearest collider under the mouse, seen through the main camera.</summary>
        static GameObject MouseHit()
        {
            var cam = Camera.main;
            if (cam == null || !cam.pixelRect.Contains(mousePosition)) return null;
            var hits = new RaycastHit2D[1];
            return Physics2D.GetRayIntersectionNonAlloc(cam.ScreenPointToRay(mousePosition), hits) > 0 ? hits[0].collider.gameObject : null;
        }

        static void SendMouse(GameObject go, string message)
        {
            if (go == null || !go.activeInHierarchy) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) Loop.Send(mb, message);
        }

        internal static void Reset()
        {
            mouse = mousePrev = mouseNext = false;
            keys.Clear(); keysPrev.Clear(); keysNext.Clear();
            touches = new Touch[0]; touchesNext = new Vector2[0];
            mousePosition = Vector3.zero;
            mouseDownHit = null;
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        internal static void Reset() { width = 1080; height = 1920; }
    }
}
