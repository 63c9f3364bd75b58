// Stand-in for Camera: an orthographic view whose screen/viewport/world mapping is computed from
// its transform, orthographicSize and rect on the screen (or its target texture). It renders nothing.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;

        // The project is 2D: its cameras are orthographic (the mapping below is the orthographic one).
        [SerializeField] bool cameraOrthographic = true;
        [SerializeField] float cameraOrthographicSize = 5f;
        [SerializeField] float cameraFieldOfView = 60f;
        [SerializeField] Rect cameraRect = new Rect(0, 0, 1, 1);
        [SerializeField] RenderTexture cameraTargetTexture;

        /// <summary>The first enabled camera tagged "MainCamera" in the loaded scenes.</summary>
        public static Camera main =>
            Loop.SceneObjects().Where(o => o.activeInHierarchy && o.tag == "MainCamera")
                .SelectMany(o => o.components.OfType<Camera>()).FirstOrDefault(c => c.enabled && !c.destroyed);

        public bool orthographic { get => cameraOrthographic; set => cameraOrthographic = value; }
        public float orthographicSize { get => cameraOrthographicSize; set => cameraOrthographicSize = value; }
        public float fieldOfView { get => cameraFieldOfView; set => cameraFieldOfView = value; }
        public Rect rect { get => cameraRect; set => cameraRect = value; }
        public RenderTexture targetTexture { get => cameraTargetTexture; set => cameraTargetTexture = value; }

        /// <summary>The part of the screen (or target texture) the camera draws to, in pixels.</summary>
        internal Rect pixelRect
        {
            get
            {
                float w = cameraTargetTexture != null ? cameraTargetTexture.width : Screen.width;
                float h = cameraTargetTexture != null ? cameraTargetTexture.height : Screen.height;
                return new Rect(cameraRect.x * w, cameraRect.y * h, cameraRect.width * w, cameraRect.height * h);
            }
        }

        public float aspect
        {
            get
            {
                var r = pixelRect;
                return r.height == 0 ? 1f : r.width / r.height;
            }
        }

        public void Render() { }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = cameraOrthographicSize, w = h * aspect;
            return transform.position + transform.rotation * new Vector3((v.x * 2 - 1) * w, (v.y * 2 - 1) * h, v.z);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            float h = cameraOrthographicSize, w = h * aspect;
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3(w == 0 ? 0 : local.x / w * 0.5f + 0.5f, h == 0 ? 0 : local.y / h * 0.5f + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var r = pixelRect;
            return ViewportToWorldPoint(new Vector3(r.width == 0 ? 0 : (p.x - r.x) / r.width, r.height == 0 ? 0 : (p.y - r.y) / r.height, p.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var r = pixelRect;
            var v = WorldToViewportPoint(p);
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        /// <summary>A ray from the screen point on the near plane, straight ahead (+z when unrotated).</summary>
        public Ray ScreenPointToRay(Vector3 p) =>
            new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, NearClipPlane)), transform.rotation * new Vector3(0, 0, 1));
    }
}
