// Stand-in for UnityEngine.Physics, RaycastHit, Collision and ContactPoint. No physics engine: the
// queries test the colliders' world shapes by their nearest points, on the layers of the mask, and
// skip triggers unless QueryTriggerInteraction.Collide asks for them (the project's setting). Each
// fixed step moves the rigidbodies, then sends OnTriggerEnter/OnTriggerExit and OnCollisionEnter to
// both objects when two shapes start or stop overlapping and one of them has a Rigidbody.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
    }

    public static class Physics
    {
        const int AllLayers = -1, DefaultRaycastLayers = ~(1 << 2);
        const float Eps = 1e-3f;
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static Dictionary<(int, int), (Collider a, Collider b)> touching = new Dictionary<(int, int), (Collider, Collider)>();

        internal static void Start()
        {
            Engine.Hook(Engine.Phase.Fixed, Step);
            Engine.Hook(Engine.Phase.Reset, Forget);
        }

        static void Forget()
        {
            ignored.Clear();
            touching.Clear();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Count > 0;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(start, end - start, (end - start).magnitude, layerMask, queryTriggerInteraction);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction).Where(c => c.Gap(position) <= radius).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(OverlapSphere(position, radius, layerMask, queryTriggerInteraction), results);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Key(collider1, collider2)); else ignored.Remove(Key(collider1, collider2));
        }

        static int Fill<T>(IList<T> found, T[] results)
        {
            int n = Mathf.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            foreach (GameObject go in Engine.Live())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Collider c in go.GetComponents<Collider>())
                        if (c.enabled && (!c.isTrigger || q == QueryTriggerInteraction.Collide)) yield return c;
        }

        /// <summary>What a sphere of radius r (0: a ray) moving from o along dir up to max meets, in no
        /// order. A collider it starts in gives distance 0 and point zero to a sphere, nothing to a ray.</summary>
        static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float r, float max, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = dir.normalized;
            if (d == Vector3.zero) return hits;
            foreach (Collider c in Colliders(layerMask, q))
            {
                if (c.Gap(o) <= r + Eps)
                {
                    if (r > 0f) hits.Add(new RaycastHit { collider = c });
                    continue;
                }
                float t = Sweep(c, o, d, r, max);
                if (t >= 0f) hits.Add(new RaycastHit { collider = c, distance = t, point = c.Closest(o + d * t) });
            }
            return hits;
        }

        /// <summary>The first distance along d at which the sphere touches c, or -1. The gap to a convex
        /// shape along a line is convex: find its least value, then the first point that reaches r.</summary>
        static float Sweep(Collider c, Vector3 o, Vector3 d, float r, float max)
        {
            c.Bounding(out Vector3 bc, out float br);
            br += r;
            float tc = Vector3.Dot(bc - o, d), h2 = br * br - ((bc - o).sqrMagnitude - tc * tc);
            if (h2 < 0f) return -1f;
            float lo = Mathf.Max(tc - Mathf.Sqrt(h2), 0f), hi = Mathf.Min(tc + Mathf.Sqrt(h2), max);
            if (lo > hi) return -1f;
            float a = lo, b = hi;
            for (int i = 0; i < 60; i++)
            {
                float m1 = a + (b - a) / 3f, m2 = b - (b - a) / 3f;
                if (c.Gap(o + d * m1) < c.Gap(o + d * m2)) b = m2; else a = m1;
            }
            if (c.Gap(o + d * a) > r + Eps) return -1f;
            b = a;
            a = lo;
            for (int i = 0; i < 40; i++)
            {
                float m = (a + b) * 0.5f;
                if (c.Gap(o + d * m) <= r + Eps) b = m; else a = m;
            }
            return b;
        }

        /// <summary>Whether two shapes overlap, by projecting a point onto each in turn: it settles on a
        /// common point when they meet and on the nearest pair of points when they do not.</summary>
        static bool Touch(Collider a, Collider b, out Vector3 point)
        {
            a.Bounding(out Vector3 ca, out float ra);
            b.Bounding(out Vector3 cb, out float rb);
            point = Vector3.zero;
            if ((ca - cb).magnitude > ra + rb) return false;
            Vector3 p = ca;
            for (int i = 0; i < 64; i++)
            {
                point = b.Closest(p);
                Vector3 next = a.Closest(point);
                if ((next - point).magnitude <= Eps) return true;
                if ((next - p).sqrMagnitude <= 1e-12f) return false;
                p = next;
            }
            return false;
        }

        static void Step()
        {
            var all = new List<Collider>();
            foreach (GameObject go in Engine.Live())
                if (go.activeInHierarchy)
                {
                    foreach (Rigidbody rb in go.GetComponents<Rigidbody>()) rb.Integrate(Time.fixedDeltaTime);
                    all.AddRange(go.GetComponents<Collider>().Where(c => c.enabled));
                }
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            var entered = new List<(Collider, Collider, Vector3)>();
            // Each collider's body and bounding sphere, once a step.
            Rigidbody[] bodies = all.Select(c => c.GetComponentInParent<Rigidbody>()).ToArray();
            var spheres = new (Vector3 c, float r)[all.Count];
            for (int i = 0; i < all.Count; i++) all[i].Bounding(out spheres[i].c, out spheres[i].r);
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Unity null: skips two static colliders as well as two parts of one body.
                    if (bodies[i] == bodies[j] || (spheres[i].c - spheres[j].c).magnitude > spheres[i].r + spheres[j].r
                        || ignored.Contains(Key(a, b)) || !Touch(a, b, out Vector3 point)) continue;
                    now[Key(a, b)] = (a, b);
                    if (!touching.ContainsKey(Key(a, b))) entered.Add((a, b, point));
                }
            var left = touching.Where(p => !now.ContainsKey(p.Key) && !ignored.Contains(p.Key)).Select(p => p.Value).ToArray();
            touching = now;
            foreach (var (a, b, point) in entered)
                if (a.isTrigger || b.isTrigger)
                {
                    Send(a, "OnTriggerEnter", b);
                    Send(b, "OnTriggerEnter", a);
                }
                else
                {
                    Send(a, "OnCollisionEnter", new Collision { collider = b, contacts = new[] { new ContactPoint { point = point } } });
                    Send(b, "OnCollisionEnter", new Collision { collider = a, contacts = new[] { new ContactPoint { point = point } } });
                }
            // A collider that was disabled, deactivated or destroyed leaves without OnTriggerExit.
            foreach (var (a, b) in left)
                if ((a.isTrigger || b.isTrigger) && all.Contains(a) && all.Contains(b))
                {
                    Send(a, "OnTriggerExit", b);
                    Send(b, "OnTriggerExit", a);
                }
        }

        /// <summary>To the behaviours of the collider's object and of its body's, disabled ones too, as Unity does.</summary>
        static void Send(Collider self, string message, object arg)
        {
            Rigidbody rb = self.GetComponentInParent<Rigidbody>();
            foreach (GameObject go in new[] { self.gameObject, rb != null ? rb.gameObject : null }.Distinct())
                if (go != null && go.activeInHierarchy)
                    foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
                        Engine.Send(mb, message, arg);
        }
    }
}
