// Stand-in for UnityEngine.AI.NavMesh: the walkable surface is the horizontal rectangles the host part registers.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        private static readonly List<(Vector3 centre, float halfX, float halfZ, int area)> areas = new List<(Vector3, float, float, int)>();

        /// <summary>Host part: a walkable rectangle at centre's height, sizeX by sizeZ, of area type area (0 = Walkable).</summary>
        public static void AddArea(Vector3 centre, float sizeX, float sizeZ, int area = 0) => areas.Add((centre, sizeX / 2, sizeZ / 2, area));

        /// <summary>Host part: removes every area (Engine.Reset does this too).</summary>
        public static void ClearAreas() => areas.Clear();

        /// <summary>The nearest point on any area in areaMask, if it is no farther than maxDistance.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            if (!Nearest(sourcePosition, areaMask, out Vector3 point, out _) || maxDistance < 0) return false;
            float distance = Vector3.Distance(sourcePosition, point);
            if (distance > maxDistance) return false;
            hit = new NavMeshHit { position = point, normal = Vector3.up, distance = distance, hit = true };
            return true;
        }

        /// <summary>The nearest point on the edge of the area nearest to sourcePosition; the normal points into the area.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = default;
            if (!Nearest(sourcePosition, areaMask, out Vector3 p, out var a)) return false;
            Vector3 c = a.centre;
            (float gap, Vector3 edge, Vector3 inward)[] sides =
            {
                (c.x + a.halfX - p.x, new Vector3(c.x + a.halfX, p.y, p.z), Vector3.left),
                (p.x - (c.x - a.halfX), new Vector3(c.x - a.halfX, p.y, p.z), Vector3.right),
                (c.z + a.halfZ - p.z, new Vector3(p.x, p.y, c.z + a.halfZ), Vector3.back),
                (p.z - (c.z - a.halfZ), new Vector3(p.x, p.y, c.z - a.halfZ), Vector3.forward),
            };
            var side = sides[0];
            foreach (var s in sides) { if (s.gap < side.gap) side = s; }
            hit = new NavMeshHit { position = side.edge, normal = side.inward, distance = side.gap, hit = true };
            return true;
        }

        private static bool Nearest(Vector3 from, int areaMask, out Vector3 nearest, out (Vector3 centre, float halfX, float halfZ, int area) nearestArea)
        {
            nearest = default;
            nearestArea = default;
            float best = float.PositiveInfinity;
            foreach (var a in areas)
            {
                if ((areaMask & (1 << a.area)) == 0) continue;
                Vector3 p = new Vector3(Mathf.Clamp(from.x, a.centre.x - a.halfX, a.centre.x + a.halfX), a.centre.y, Mathf.Clamp(from.z, a.centre.z - a.halfZ, a.centre.z + a.halfZ));
                float d = (p - from).sqrMagnitude;
                if (d < best) { best = d; nearest = p; nearestArea = a; }
            }
            return best < float.PositiveInfinity;
        }
    }
}
