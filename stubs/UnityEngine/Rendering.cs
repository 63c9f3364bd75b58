// Stand-in for what renders, plays sound or draws: it keeps its values and draws or plays nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class Texture : Object
    {
        internal int w = 100, h = 100;
        public int width => w;
        public int height => h;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { w = width; h = height; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int width, int height) { w = width; h = height; return true; }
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
                return new Bounds(transform.TransformPoint(b.center), new Vector3(b.size.x * Mathf.Abs(s.x), b.size.y * Mathf.Abs(s.y), b.size.z));
            }
        }
    }

    public sealed class Canvas : Behaviour, IRequiresRectTransform
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class ParticleSystem : Component
    {
        public void Play() { }
    }

    public sealed class AudioClip : Object
    {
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
        public void PlayOneShot(AudioClip clip) { }
    }

    public sealed class Animator : Behaviour { }

    public sealed class Grid : Component { }
}
