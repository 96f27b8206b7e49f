// Stand-in for UnityEngine.Physics: the layer collision matrix, gravity, the step that moves rigidbodies and
// sends trigger and collision messages, and ray, sphere-cast and overlap queries over the scene's colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value { get; set; }
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        private const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        private static bool[,] ignoredLayerCollisions = new bool[32, 32];
        private static Dictionary<(int, int), (Collider, Collider)> triggerPairs = new Dictionary<(int, int), (Collider, Collider)>();
        private static Dictionary<(int, int), (Collider, Collider)> contactPairs = new Dictionary<(int, int), (Collider, Collider)>();

        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignoredLayerCollisions[layer1, layer2] = ignore;
            ignoredLayerCollisions[layer2, layer1] = ignore;
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayerCollisions[layer1, layer2];

        internal static void Reset()
        {
            ignoredLayerCollisions = new bool[32, 32];
            gravity = new Vector3(0, -9.81f, 0);
            triggerPairs.Clear();
            contactPairs.Clear();
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0, direction, results, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>A collider the sphere already overlaps at the start is hit at distance 0 with point zero, as in Unity.</summary>
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, results, maxDistance, layerMask, queryTriggerInteraction);

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (Collider c in Queried(layerMask, queryTriggerInteraction))
            {
                if (count < results.Length && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[count++] = c;
            }
            return count;
        }

        private static IEnumerable<Collider> Live() =>
            Engine.AllGameObjects().SelectMany(g => g.GetComponents<Collider>()).Where(c => c.Live);

        /// <summary>Colliders in the mask; triggers too unless asked to ignore them (UseGlobal: Unity's default, queries hit triggers).</summary>
        private static IEnumerable<Collider> Queried(int layerMask, QueryTriggerInteraction q) =>
            Live().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore));

        private static int Cast(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return 0;
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Queried(layerMask, q))
            {
                // March along the ray by the gap to the (convex) collider: never past its surface; a growing gap means it is passed.
                float t = c.Entry(origin, dir, radius), previous = float.PositiveInfinity;
                for (int i = 0; i < 1000 && t <= maxDistance; i++)
                {
                    Vector3 at = origin + dir * t, closest = c.ClosestPoint(at);
                    float gap = (closest - at).magnitude - radius;
                    if (gap <= 1e-4f)
                    {
                        if (t == 0 && radius == 0) break; // a ray does not hit the collider it starts in
                        Vector3 from = radius > 0 ? at : at - dir * 0.01f; // a ray stops on the surface: step back to see which way it faces
                        hits.Add(t == 0 ? new RaycastHit { collider = c, normal = -dir }
                            : new RaycastHit { collider = c, point = closest, distance = t, normal = (from - c.ClosestPoint(from)).normalized });
                        break;
                    }
                    if (gap >= previous) break;
                    previous = gap;
                    t += gap;
                }
            }
            int count = 0;
            foreach (RaycastHit hit in hits.OrderBy(h => h.distance).Take(results.Length)) results[count++] = hit;
            return count;
        }

        /// <summary>How deep a reaches into b (negative: the gap between them) and the direction that pushes a out of b,
        /// by separating axes: the line between the shapes' nearest core points, their centres, face normals and edge crosses.</summary>
        internal static float Penetration(Collider a, Collider b, out Vector3 normal)
        {
            Vector3 pb = b.Core(a.Centre), pa = a.Core(pb);
            for (int i = 0; i < 8; i++) { pb = b.Core(pa); pa = a.Core(pb); }
            List<Vector3> axes = new List<Vector3> { pa - pb, a.Centre - b.Centre };
            foreach (Vector3 u in a.Axes) { axes.Add(u); axes.AddRange(b.Axes.Select(v => Vector3.Cross(u, v))); }
            axes.AddRange(b.Axes);
            float depth = float.PositiveInfinity;
            normal = Vector3.up;
            foreach (Vector3 axis in axes)
            {
                if (axis.sqrMagnitude < 1e-8f) continue;
                Vector3 n = axis.normalized;
                float aMax = Reach(a, n), aMin = -Reach(a, -n), bMax = Reach(b, n), bMin = -Reach(b, -n);
                if (aMax - bMin < depth) { depth = aMax - bMin; normal = -n; }
                if (bMax - aMin < depth) { depth = bMax - aMin; normal = n; }
            }
            return float.IsPositiveInfinity(depth) ? a.Radius + b.Radius : depth;
        }

        private static float Reach(Collider c, Vector3 n) => Vector3.Dot(c.Support(n), n) + c.Radius;

        internal static (int, int) Key(Collider a, Collider b) =>
            a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());

        /// <summary>One physics step (Engine.RunFrame, after FixedUpdate): moves the non-kinematic bodies, then sends
        /// OnCollisionEnter for pairs that started touching and OnTriggerEnter/OnTriggerExit for trigger overlaps that
        /// began or ended (a trigger and another collider, one of them on a rigidbody, layers not ignoring each other).</summary>
        internal static void Step(float dt)
        {
            Collider[] all = Live().ToArray();
            var contacts = new Dictionary<(int, int), (Collider, Collider)>();
            foreach (Rigidbody body in Engine.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).Where(b => !b.isKinematic).ToArray())
                body.Simulate(dt, all, contacts);
            var triggers = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    Rigidbody ra = a.Body, rb = b.Body;
                    if ((a.isTrigger || b.isTrigger) && (ra != null || rb != null) && ra != rb && !GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)
                        && Penetration(a, b, out _) >= 0) triggers[Key(a, b)] = (a, b);
                }
            }
            var previousContacts = contactPairs;
            var previousTriggers = triggerPairs;
            contactPairs = contacts;
            triggerPairs = triggers;
            foreach (var pair in contacts.Where(p => !previousContacts.ContainsKey(p.Key)).Select(p => p.Value))
            {
                Send(pair.Item1, "OnCollisionEnter", new Collision { collider = pair.Item2 });
                Send(pair.Item2, "OnCollisionEnter", new Collision { collider = pair.Item1 });
            }
            foreach (var (a, b) in triggers.Where(p => !previousTriggers.ContainsKey(p.Key)).Select(p => p.Value)) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
            foreach (var (a, b) in previousTriggers.Where(p => !triggers.ContainsKey(p.Key)).Select(p => p.Value)) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
        }

        /// <summary>Unity sends these to every script (enabled or not) on the collider's rigidbody object, else the collider's own.</summary>
        private static void Send(Collider to, string message, object argument)
        {
            GameObject target = to.Body?.gameObject ?? to.gameObject;
            if (target.destroyed) return;
            foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>()) { if (!mb.destroyed) Engine.Call(mb, message, argument); }
        }
    }
}
