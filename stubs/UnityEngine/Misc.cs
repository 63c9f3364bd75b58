// Stand-in for Unity's small utilities: JsonUtility, ColorUtility, LayerMask, RectTransformUtility,
// the drawing calls (Gizmos, GL, Graphics: they draw nothing), ScreenCapture (a blank PNG), and the
// services that reach nothing: WWW (only file:// URLs are read; a download fails as offline) and
// RemoteSettings (empty).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>Unity's rules: public and [SerializeField] fields.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Serialization.JsonSettings);
        public static T FromJson<T>(string json) =>
            string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, Serialization.JsonSettings);
    }

    public static class ColorUtility
    {
        /// <summary>#RRGGBB or #RRGGBBAA.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (htmlString == null || htmlString.Length != 7 && htmlString.Length != 9 || htmlString[0] != '#') return false;
            if (!uint.TryParse(htmlString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (htmlString.Length == 7) v = v << 8 | 0xFF;
            color = new Color((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    public struct LayerMask
    {
        /// <summary>Unity's built-in layers; the project's own layers from 8 up; -1 for an unknown name.</summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
            ["Item"] = 8,
        };
        public static int NameToLayer(string layerName) => layerName != null && layers.TryGetValue(layerName, out int l) ? l : -1;
    }

    public static class RectTransformUtility
    {
        /// <summary>Without a camera the rect's world corners are screen pixels; with one, the point is seen through it.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            var p = cam == null ? screenPoint : (Vector2)cam.ScreenToWorldPoint(screenPoint);
            return Physics2D.Inside(Array.ConvertAll(corners, c => (Vector2)c), p);
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void LoadPixelMatrix(float left, float right, float bottom, float top) { }
    }

    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        /// <summary>As the engine: the target becomes RenderTexture.active.</summary>
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a blank PNG of the screen's size; a relative name is under persistentDataPath.</summary>
        public static void CaptureScreenshot(string filename) =>
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, filename), Png.Blank(Screen.width, Screen.height));
    }

    /// <summary>Reaches nothing: a file:// URL is read from disk, any other download fails as offline (no bytes, an error).</summary>
    public sealed class WWW
    {
        readonly byte[] data = new byte[0];
        Texture2D tex;
        internal readonly string error;

        public WWW(string url)
        {
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = Uri.UnescapeDataString(url.Substring("file://".Length));
                if (File.Exists(path)) data = File.ReadAllBytes(path);
                else error = "Couldn't open file " + path;
            }
            else error = "Cannot resolve destination host";
        }

        public byte[] bytes => data;

        /// <summary>The image downloaded (PNG), or null when there is none.</summary>
        public Texture2D texture
        {
            get
            {
                if (tex == null && error == null)
                {
                    var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    if (t.LoadImage(data)) tex = t;
                }
                return tex;
            }
        }

        /// <summary>Holds nothing native: nothing to release.</summary>
        public void Dispose() { }
    }

    /// <summary>Nothing reaches the server: the settings stay empty and no request ever completes, so the events are never raised.</summary>
    public static class RemoteSettings
    {
        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;
        public static event Action<bool, bool, int> Completed;
        public static int GetCount() => 0;
        public static string GetString(string key, string defaultValue) => defaultValue;
        internal static void Reset() { Updated = null; Completed = null; }
    }

    /// <summary>Resets the stand-ins' own static state (called by Loop.Init).</summary>
    internal static class StandIns
    {
        internal static void Reset()
        {
            Screen.Reset();
            Physics2D.Reset();
            EventSystems.EventSystem.Reset();
            RemoteSettings.Reset();
        }
    }
}
