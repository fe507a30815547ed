// Stand-in for the engine's 2D physics queries (UnityEngine.Physics2D): rays and circles against
// axis-aligned box colliders, filtered by the object's layer.
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        internal abstract (Vector2 min, Vector2 max) Box { get; }
    }

    /// <summary>An axis-aligned box of the given size around its transform.</summary>
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override (Vector2 min, Vector2 max) Box
        {
            get { Vector2 c = transform.position; return (c - size / 2f, c + size / 2f); }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
    }

    public static class Physics2D
    {
        static Collider2D[] Colliders(int layerMask)
            => Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0).ToArray();

        /// <summary>The nearest box that the ray meets within distance; a ray that starts inside a box meets it at once.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            var d = direction.normalized;
            foreach (var c in Colliders(layerMask))
            {
                var (min, max) = c.Box;
                // Slab test: the ray is inside the box between the largest entry and the
                // smallest exit over both axes.
                float enter = 0f, exit = distance;
                Vector2 normal = -d;
                bool miss = false;
                for (int axis = 0; axis < 2 && !miss; axis++)
                {
                    float o = axis == 0 ? origin.x : origin.y, v = axis == 0 ? d.x : d.y;
                    float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                    if (Mathf.Abs(v) < 1e-7f) { miss = o < lo || o > hi; continue; }
                    float t1 = (lo - o) / v, t2 = (hi - o) / v;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > enter)
                    {
                        enter = t1;
                        normal = axis == 0 ? new Vector2(-Mathf.Sign(v), 0f) : new Vector2(0f, -Mathf.Sign(v));
                    }
                    exit = Mathf.Min(exit, t2);
                    miss = enter > exit;
                }
                if (!miss && enter < best.distance)
                    best = new RaycastHit2D { collider = c, distance = enter, point = origin + d * enter, normal = normal };
            }
            return best.collider == null ? default : best;
        }

        /// <summary>The first box that the circle touches, or null.</summary>
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
            => Colliders(layerMask).FirstOrDefault(c =>
            {
                var (min, max) = c.Box;
                var nearest = new Vector2(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y));
                return Vector2.Distance(point, nearest) <= radius;
            });
    }
}
