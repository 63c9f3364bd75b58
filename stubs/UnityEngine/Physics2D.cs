// Stand-in for Unity's 2D physics queries: colliders are shapes in the x/y plane at their
// transform's z; point, ray and overlap queries test those shapes, and each fixed step sends the
// trigger messages. No bodies move.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            float m = direction.magnitude;
            this.direction = m > 0 ? direction / m : Vector3.zero;
        }
        public Vector3 origin { get; set; }
        public Vector3 direction { get; set; }
    }

    public struct RaycastHit2D
    {
        internal float distance;
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    /// <summary>
    /// Only the trigger filter exists here; Unity's ContactFilter2D can also filter by layer mask,
    /// depth and normal angle.
    /// </summary>
    public struct ContactFilter2D
    {
        public bool useTriggers;
    }

    public abstract class Collider2D : Behaviour
    {
        [SerializeField] bool colliderIsTrigger;
        [SerializeField] Vector2 colliderOffset;
        public bool isTrigger { get => colliderIsTrigger; set => colliderIsTrigger = value; }
        public Vector2 offset { get => colliderOffset; set => colliderOffset = value; }

        /// <summary>The shape's outline in local space, offset included.</summary>
        internal abstract Vector2[] LocalShape();
        /// <summary>Sets the shape to the sprite's bounds, as Unity does when the collider is added beside a SpriteRenderer.</summary>
        internal abstract void FitTo(Bounds spriteBounds);

        internal void FitToSprite()
        {
            var sr = GetComponent<SpriteRenderer>();
            if (sr == null || sr.sprite == null) return;
            var b = sr.sprite.bounds;
            if (sr.flipX) b.center = new Vector3(-b.center.x, b.center.y, b.center.z);
            FitTo(b);
        }

        internal Vector2[] WorldShape() => LocalShape().Select(p => (Vector2)transform.TransformPoint(p)).ToArray();

        internal bool Active => enabled && !destroyed && !Dying && gameObject.activeInHierarchy && !gameObject.Dying;

        /// <summary>The world box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                if (s.Length == 0) return new Bounds(transform.position, Vector3.zero);
                float x0 = s.Min(p => p.x), x1 = s.Max(p => p.x), y0 = s.Min(p => p.y), y1 = s.Max(p => p.y);
                return new Bounds(new Vector3((x0 + x1) / 2, (y0 + y1) / 2, transform.position.z), new Vector3(x1 - x0, y1 - y0, 0));
            }
        }

        public bool OverlapPoint(Vector2 point) => Active && Physics2D.Inside(WorldShape(), point);

        /// <summary>Fills results with the other active colliders whose shapes overlap this one; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            if (!Active) return 0;
            int n = 0;
            foreach (var other in Physics2D.Colliders())
            {
                if (n >= results.Length) break;
                if (other == this || other.isTrigger && !contactFilter.useTriggers) continue;
                if (Physics2D.Overlap(this, other)) results[n++] = other;
            }
            return n;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 boxSize = new Vector2(1, 1);
        public Vector2 size { get => boxSize; set => boxSize = value; }

        internal override Vector2[] LocalShape()
        {
            float hx = boxSize.x / 2, hy = boxSize.y / 2;
            var o = offset;
            return new[] { o + new Vector2(-hx, -hy), o + new Vector2(-hx, hy), o + new Vector2(hx, hy), o + new Vector2(hx, -hy) };
        }

        internal override void FitTo(Bounds b)
        {
            boxSize = new Vector2(b.size.x, b.size.y);
            offset = new Vector2(b.center.x, b.center.y);
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] Vector2[] polygonPoints =
            { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) };
        /// <summary>The outline in local space (a copy, as in Unity).</summary>
        public Vector2[] points
        {
            get => (Vector2[])polygonPoints.Clone();
            set => polygonPoints = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        internal override Vector2[] LocalShape() => polygonPoints.Select(p => p + offset).ToArray();

        /// <summary>
        /// The polygon becomes the four corners of the sprite's bounds, while Unity fits a
        /// PolygonCollider2D to the sprite's outline.
        /// </summary>
        internal override void FitTo(Bounds b)
        {
            float x0 = b.center.x - b.extents.x, x1 = b.center.x + b.extents.x, y0 = b.center.y - b.extents.y, y1 = b.center.y + b.extents.y;
            polygonPoints = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
        }
    }

    public static class Physics2D
    {
        const int IgnoreRaycastLayer = 2;
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static IEnumerable<Collider2D> Colliders() =>
            Loop.SceneObjects().SelectMany(o => o.components.OfType<Collider2D>()).Where(c => c.Active).ToArray();

        static IEnumerable<Collider2D> Queryable() => Colliders().Where(c => c.gameObject.layer != IgnoreRaycastLayer);

        /// <summary>A 2D ray in the x/y plane: the nearest collider it meets (one holding the origin at distance 0).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            var best = new RaycastHit2D();
            float m = direction.magnitude;
            var d = m > 0 ? direction * (1 / m) : Vector2.zero;
            foreach (var c in Queryable())
            {
                var shape = c.WorldShape();
                float t;
                if (Inside(shape, origin)) t = 0;
                else if (m == 0 || !Cast(shape, origin, d, out t)) continue;
                if (!best || t < best.distance || t == best.distance && c.transform.position.z < best.collider.transform.position.z)
                    best = new RaycastHit2D { collider = c, point = origin + d * t, distance = t };
            }
            return best;
        }

        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results) => GetRayIntersectionNonAlloc(ray, results, float.PositiveInfinity);

        /// <summary>The colliders a 3D ray passes through at their z, nearest first.</summary>
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance)
        {
            var hits = new List<RaycastHit2D>();
            var o = ray.origin;
            var d = ray.direction;
            if (d.z == 0) return 0;
            foreach (var c in Queryable())
            {
                float t = (c.transform.position.z - o.z) / d.z;
                if (t < 0 || t > distance) continue;
                var p = o + d * t;
                if (Inside(c.WorldShape(), p)) hits.Add(new RaycastHit2D { collider = c, point = p, distance = t });
            }
            int n = 0;
            foreach (var h in hits.OrderBy(h => h.distance))
            {
                if (n >= results.Length) break;
                results[n++] = h;
            }
            return n;
        }

        /// <summary>Once per fixed step: OnTriggerEnter2D/Stay2D/Exit2D to both objects of each pair touching a trigger.</summary>
        internal static void Step()
        {
            // Every overlapping pair with a trigger counts, whatever their layers, and no
            // Rigidbody2D is needed. Unity raises trigger messages only when one of the two has a
            // Rigidbody2D and the layer collision matrix lets their layers meet.
            var cols = Colliders().ToArray();
            var shapes = cols.Select(c => c.WorldShape()).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    if (!cols[i].isTrigger && !cols[j].isTrigger || cols[i].gameObject == cols[j].gameObject) continue;
                    if (!Overlap(shapes[i], shapes[j])) continue;
                    now.Add(cols[i].GetInstanceID() < cols[j].GetInstanceID() ? (cols[i], cols[j]) : (cols[j], cols[i]));
                }
            var before = touching;
            touching = now;
            foreach (var pair in before.Where(p => !now.Contains(p))) Notify(pair, "OnTriggerExit2D");
            foreach (var pair in now) Notify(pair, before.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        static void Notify((Collider2D a, Collider2D b) pair, string message)
        {
            Send(pair.a, pair.b, message);
            Send(pair.b, pair.a, message);
        }

        static void Send(Collider2D to, Collider2D other, string message)
        {
            if (to.destroyed || to.gameObject.destroyed || !to.gameObject.activeInHierarchy) return;
            foreach (var mb in to.gameObject.components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed) Loop.Send(mb, message, other);
        }

        internal static void Reset() => touching.Clear();

        // ---- shapes ----

        internal static bool Overlap(Collider2D a, Collider2D b) => Overlap(a.WorldShape(), b.WorldShape());

        static bool Overlap(Vector2[] p, Vector2[] q)
        {
            if (p.Length == 0 || q.Length == 0) return false;
            if (p.Max(v => v.x) < q.Min(v => v.x) || q.Max(v => v.x) < p.Min(v => v.x)
                || p.Max(v => v.y) < q.Min(v => v.y) || q.Max(v => v.y) < p.Min(v => v.y)) return false;
            if (p.Any(v => Inside(q, v)) || q.Any(v => Inside(p, v))) return true;
            for (int i = 0; i < p.Length; i++)
                for (int j = 0; j < q.Length; j++)
                    if (Cross(p[i], p[(i + 1) % p.Length], q[j], q[(j + 1) % q.Length])) return true;
            return false;
        }

        /// <summary>Point in polygon (edges count as inside).</summary>
        internal static bool Inside(Vector2[] poly, Vector2 p)
        {
            if (poly.Length < 3) return false;
            bool inside = false;
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
            {
                Vector2 a = poly[i], b = poly[j];
                if (OnSegment(a, b, p)) return true;
                if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
            }
            return inside;
        }

        static float Det(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        static bool OnSegment(Vector2 a, Vector2 b, Vector2 p) =>
            Math.Abs(Det(b - a, p - a)) <= 1e-6f * Math.Max(1f, (b - a).sqrMagnitude)
            && p.x >= Math.Min(a.x, b.x) - 1e-6f && p.x <= Math.Max(a.x, b.x) + 1e-6f
            && p.y >= Math.Min(a.y, b.y) - 1e-6f && p.y <= Math.Max(a.y, b.y) + 1e-6f;

        static bool Cross(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Det(b - a, c - a), d2 = Det(b - a, d - a), d3 = Det(d - c, a - c), d4 = Det(d - c, b - c);
            return (d1 > 0) != (d2 > 0) && (d3 > 0) != (d4 > 0) && d1 != 0 && d2 != 0 && d3 != 0 && d4 != 0;
        }

        /// <summary>Where a 2D ray from o along unit d first meets the outline.</summary>
        static bool Cast(Vector2[] poly, Vector2 o, Vector2 d, out float best)
        {
            best = float.PositiveInfinity;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 a = poly[i], e = poly[(i + 1) % poly.Length] - a;
                float den = Det(d, e);
                if (den == 0) continue;
                float t = Det(a - o, e) / den, u = Det(a - o, d) / den;
                if (t >= 0 && u >= 0 && u <= 1 && t < best) best = t;
            }
            return !float.IsPositiveInfinity(best);
        }
    }
}
