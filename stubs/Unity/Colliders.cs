// Stand-in for UnityEngine.Collider, SphereCollider, BoxCollider and CapsuleCollider: convex shapes placed,
// rotated and scaled by their transform. Each shape is a core (a point, a segment or a box) grown by a radius.
using System.Collections.Generic;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The point of the collider nearest to position (position itself when it is inside).</summary>
        public Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 core = Core(position), d = position - core;
            float r = Radius;
            return d.sqrMagnitude <= r * r ? position : core + d.normalized * r;
        }

        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
        internal Rigidbody Body => GetComponentInParent<Rigidbody>();
        internal abstract Vector3 Centre { get; }
        internal abstract float Radius { get; }
        /// <summary>The point of the core nearest to p.</summary>
        internal abstract Vector3 Core(Vector3 p);
        /// <summary>The point of the core farthest along n.</summary>
        internal abstract Vector3 Support(Vector3 n);
        /// <summary>The directions of the shape's faces and edges, for separating-axis tests.</summary>
        internal virtual IEnumerable<Vector3> Axes => new Vector3[0];
        /// <summary>How far along the ray a sphere of the radius can get before it can first touch the collider (infinity: never).</summary>
        internal virtual float Entry(Vector3 origin, Vector3 direction, float radius) => 0;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 Centre => transform.TransformPoint(center);
        internal override float Radius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override Vector3 Core(Vector3 p) => Centre;
        internal override Vector3 Support(Vector3 n) => Centre;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        private Vector3 Half { get { Vector3 h = Vector3.Scale(size, transform.lossyScale) * 0.5f; return new Vector3(Mathf.Abs(h.x), Mathf.Abs(h.y), Mathf.Abs(h.z)); } }
        internal override Vector3 Centre => transform.TransformPoint(center);
        internal override float Radius => 0;
        internal override IEnumerable<Vector3> Axes { get { Quaternion q = transform.rotation; return new[] { q * Vector3.right, q * Vector3.up, q * Vector3.forward }; } }

        internal override Vector3 Core(Vector3 p)
        {
            Quaternion q = transform.rotation;
            Vector3 l = Quaternion.Inverse(q) * (p - Centre), h = Half;
            return Centre + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
        }

        /// <summary>Where the ray enters the box grown by radius on every side.</summary>
        internal override float Entry(Vector3 origin, Vector3 direction, float radius)
        {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 o = inverse * (origin - Centre), d = inverse * direction, h = Half;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { h.x + radius, h.y + radius, h.z + radius };
            float near = 0, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(ds[i]) < 1e-9f) { if (Mathf.Abs(os[i]) > hs[i]) return float.PositiveInfinity; continue; }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if (near > far) return float.PositiveInfinity;
            }
            return near;
        }

        internal override Vector3 Support(Vector3 n)
        {
            Quaternion q = transform.rotation;
            Vector3 l = Quaternion.Inverse(q) * n, h = Half;
            return Centre + q * new Vector3(Mathf.Sign(l.x) * h.x, Mathf.Sign(l.y) * h.y, Mathf.Sign(l.z) * h.z);
        }
    }

    /// <summary>A capsule along the transform's up axis.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Vector3 Centre => transform.TransformPoint(center);
        internal override float Radius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.z)); } }
        private Vector3 HalfSegment => transform.rotation * Vector3.up * Mathf.Max(0, height * Mathf.Abs(transform.lossyScale.y) / 2 - Radius);
        internal override IEnumerable<Vector3> Axes => new[] { transform.rotation * Vector3.up };
        internal override Vector3 Support(Vector3 n) => Centre + HalfSegment * Mathf.Sign(Vector3.Dot(n, HalfSegment));

        internal override Vector3 Core(Vector3 p)
        {
            Vector3 h = HalfSegment;
            float t = h.sqrMagnitude < 1e-12f ? 0 : Mathf.Clamp(Vector3.Dot(p - Centre, h) / h.sqrMagnitude, -1, 1);
            return Centre + h * t;
        }
    }

    /// <summary>What OnCollisionEnter receives: the other collider.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
    }
}
