// Stand-in for what renders, plays sound or draws: it keeps its values and draws or plays nothing.
// Textures have a size and no pixels: they encode as a blank PNG of that size.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode { Bilinear = 1, Trilinear = 2 }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum SpriteMaskInteraction { None, VisibleInsideMask }

    public class Texture : Object
    {
        internal Texture() { }
        internal int w = 100, h = 100;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        /// <summary>
        /// The textureFormat and mipChain arguments are ignored here, while Unity allocates pixel
        /// storage in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; }
        /// <summary>
        /// Both Apply overloads do nothing because no pixels are kept, whereas Unity uploads the
        /// texture's changed pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int width, int height) { w = width; h = height; return true; }
        /// <summary>
        /// Copies nothing and leaves the texture's size unchanged, whereas Unity reads these pixels
        /// from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        /// <summary>
        /// Gives a fully transparent PNG of the texture's width and height, at least 1×1, instead
        /// of the pixels Unity would encode.
        /// </summary>
        public byte[] EncodeToPNG() => Png.Blank(w, h);

        /// <summary>Takes the size of a PNG; false (and the texture unchanged) for anything else.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!Png.Size(data, out int width, out int height)) return false;
            w = width; h = height;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; }
        public static RenderTexture active { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
    }

    /// <summary>A sprite: its rect in pixels, its pivot in pixels, 100 pixels per unit.</summary>
    public class Sprite : Object
    {
        internal Sprite() { }
        internal Rect rect = new Rect(0, 0, 100, 100);
        Vector2 pivotPixels = new Vector2(50, 50);
        public Vector2 pivot => pivotPixels;
        public Bounds bounds => new Bounds(new Vector3((rect.width / 2 - pivotPixels.x) / 100f, (rect.height / 2 - pivotPixels.y) / 100f),
            new Vector3(rect.width / 100f, rect.height / 100f, 0.2f));

        /// <summary>pivot is relative (0..1), as in Unity.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { rect = rect, pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture != null ? texture.name : "" };
    }

    public class Material : Object
    {
        internal Material() { }
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] Material rendererMaterial;
        public Material material
        {
            // Unlike Unity, which copies the shared material on first read, this getter returns
            // the stored material itself and only makes a new blank one when none is set.
            get => rendererMaterial ?? (rendererMaterial = new Material { name = gameObject.name + " (Instance)" });
            set => rendererMaterial = value;
        }
        public int sortingLayerID { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public SpriteMaskInteraction maskInteraction { get; set; }

        /// <summary>The sprite's bounds, scaled and moved with the transform.</summary>
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return base.bounds;
                var b = sprite.bounds;
                var s = transform.lossyScale;
                // Only the center follows the transform's rotation, and the size is the sprite's
                // size scaled, so a rotated sprite keeps an unrotated box, while Unity encloses
                // the rotated sprite.
                return new Bounds(transform.TransformPoint(b.center), new Vector3(b.size.x * Mathf.Abs(s.x), b.size.y * Mathf.Abs(s.y), b.size.z));
            }
        }
    }

    public sealed class Canvas : Behaviour, IRequiresRectTransform
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        /// <summary>The camera that draws a ScreenSpaceCamera canvas (and takes its events).</summary>
        public Camera worldCamera { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip() { }
        internal float clipLength = 1f;
        public float length => clipLength;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public void Play() { }
        public void Stop() { }
        /// <summary>Plays nothing: the clip's name is only logged.</summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log("AudioSource.PlayOneShot: " + (clip != null ? clip.name : "null"));
    }

    public sealed class Animator : Behaviour { }

    public sealed class Grid : Behaviour { }

    /// <summary>Blank RGBA PNG files, and the size read from a PNG's header.</summary>
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static byte[] Blank(int width, int height)
        {
            width = Math.Max(1, width); height = Math.Max(1, height);
            var header = new byte[13];
            BigEndian(header, 0, width);
            BigEndian(header, 4, height);
            header[8] = 8; header[9] = 6;   // 8 bits per channel, RGBA
            var pixels = new MemoryStream();
            using (var z = new ZLibStream(pixels, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        internal static bool Size(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return width > 0 && height > 0;
        }

        static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var b in new ArraySegment<byte>(head, 4, 4)) crc = Crc(crc, b);
            foreach (var b in data) crc = Crc(crc, b);
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ crc >> 1 : crc >> 1;
            return crc;
        }
    }
}
