// Stand-in for UnityEngine.Collider, SphereCollider, CapsuleCollider (along local Y) and BoxCollider:
// each keeps its shape in plain fields and computes its world shape from its transform (position,
// rotation, lossy scale) when a query or the contact step (Physics.cs) asks.
namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        /// <summary>
        /// This stub declares center on the base Collider, so code can read it through any
        /// Collider. Unity declares center only on SphereCollider, CapsuleCollider and BoxCollider,
        /// so such code compiles here but not under Unity.
        /// </summary>
        public Vector3 center;

        static Collider() { Physics.Start(); }

        /// <summary>The point of the world shape nearest to p (p itself when inside).</summary>
        internal abstract Vector3 Closest(Vector3 p);

        /// <summary>A sphere holding the world shape.</summary>
        internal abstract void Bounding(out Vector3 c, out float r);

        internal float Gap(Vector3 p) { return (Closest(p) - p).magnitude; }

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal static float MaxAbs(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }

        internal static Vector3 Clamp(Vector3 p, Vector3 c, float r)
        {
            Vector3 d = p - c;
            return d.sqrMagnitude <= r * r ? p : c + d.normalized * r;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public float radius = 0.5f;

        float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z)); }
        }

        internal override Vector3 Closest(Vector3 p) { return Clamp(p, WorldCenter, WorldRadius); }

        internal override void Bounding(out Vector3 c, out float r) { c = WorldCenter; r = WorldRadius; }
    }

    public sealed class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale, c = WorldCenter, axis = transform.rotation * Vector3.up;
            r = radius * MaxAbs(s.x, s.z);
            float half = Mathf.Max(height * Mathf.Abs(s.y) * 0.5f - r, 0f);
            a = c - axis * half;
            b = c + axis * half;
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
            return Clamp(p, a + ab * t, r);
        }

        internal override void Bounding(out Vector3 c, out float r)
        {
            Segment(out Vector3 a, out Vector3 b, out r);
            c = (a + b) * 0.5f;
            r += (b - a).magnitude * 0.5f;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        Vector3 HalfSize
        {
            get { Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Quaternion rot = transform.rotation;
            Vector3 c = WorldCenter, h = HalfSize, l = Quaternion.Inverse(rot) * (p - c);
            return c + rot * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
        }

        internal override void Bounding(out Vector3 c, out float r) { c = WorldCenter; r = HalfSize.magnitude; }
    }
}
