/*
 * Snaps world positions onto the Unity NavMesh and rejects hits whose height differs from the
 * reference point by the maximum height change or more. One lookup samples from a point shifted
 * vertically by the scan offset. The area lookup also tries four points spread horizontally around
 * the target and averages whichever are valid.
 */
using Bowser;
using UnityEngine;
using UnityEngine.AI;

namespace Bowser
{
    public class NavMeshProximityHandler : MonoBehaviour, INavMeshProximityHandler
    {
        [Header("NavMesh")]
        [SerializeField] private float navMeshDistanceScanOffset = -0.5f;
        [SerializeField] private float navMeshDistanceScan = 2.0f;
        [SerializeField] private float maxNavMeshHeightChange = 1.0f;
        [SerializeField] private float navMeshSpreadScan = 0.33f;
        /// <summary>
        /// Unit directions for the four spread samples, and NonSerialized keeps Unity from saving
        /// this array.
        /// </summary>
        [System.NonSerialized]
        public readonly Vector3[] NAVMESH_SCAN_OFFSETS = new[] 
        { 
            Vector3.forward,
            Vector3.right,
            Vector3.back,
            Vector3.left,
        };

        public float NavMeshDistanceScanOffset => navMeshDistanceScanOffset;
        
        public float NavMeshDistanceScan => navMeshDistanceScan;
        
        public bool GetPointOnNavMesh(Vector3 searchPosition, out Vector3 foundPosition)
        {
            return GetPointOnNavMesh(searchPosition, navMeshDistanceScan, out foundPosition);
        }

        /// <summary>
        /// With the defaults the scan starts 0.5 below searchPosition and the sample radius is -0.5
        /// + 2.0 = 1.5. The height check compares against the shifted scan point, and on failure
        /// foundPosition is zero.
        /// </summary>
        public bool GetPointOnNavMesh(Vector3 searchPosition, float scanRange,  out Vector3 foundPosition)
        {
            // Find navMeshLocation
            Vector3 scan = searchPosition + Vector3.up * navMeshDistanceScanOffset;
            if (NavMesh.SamplePosition(scan, out var navMeshHit, navMeshDistanceScanOffset + scanRange, NavMesh.AllAreas))
            {
                if (WithinHeightRange(scan, navMeshHit.position))
                {
                    foundPosition = navMeshHit.position;
                    return true;
                }
            }
            
            foundPosition = Vector3.zero;
            return false;
        }

        public bool GetPointInAreaOnNavMesh(Vector3 searchPosition, out Vector3 foundPosition)
        {
            // Unlike GetPointOnNavMesh, the radius here is navMeshDistanceScan alone and the
            // height check uses the unshifted searchPosition.
            if (NavMesh.SamplePosition(searchPosition + Vector3.up * navMeshDistanceScanOffset, out NavMeshHit navMeshHit, navMeshDistanceScan, NavMesh.AllAreas))
            {
                if (WithinHeightRange(searchPosition, navMeshHit.position))
                {
                    foundPosition = navMeshHit.position;
                    return true;
                }
            }

            Vector3 averagePosition = Vector3.zero;
            int numNavMeshPoints = 0;
            // Each sample is offset 0.33 along forward, right, back and left. Valid hits at
            // (1,0,0) and (0,0,1) average to (0.5,0,0.5).
            foreach (var scanOffset in NAVMESH_SCAN_OFFSETS)
            {
                if (NavMesh.SamplePosition(searchPosition + Vector3.up * navMeshDistanceScanOffset + (scanOffset * navMeshSpreadScan), out NavMeshHit navMeshAreaHit, navMeshDistanceScan, NavMesh.AllAreas))
                {
                    if (WithinHeightRange(searchPosition, navMeshAreaHit.position))
                    {
                        averagePosition += navMeshAreaHit.position;
                        numNavMeshPoints++;
                    }
                }
            }

            if (numNavMeshPoints == 0)
            {
                // Deprecated fallback, should not be hit anymore
                if (NavMesh.SamplePosition(searchPosition, out NavMeshHit fallbackNavMeshHit, 10.0f, NavMesh.AllAreas))
                {
                    foundPosition = new Vector3(fallbackNavMeshHit.position.x, fallbackNavMeshHit.position.y, fallbackNavMeshHit.position.z);
                }
                else
                {
                    foundPosition = searchPosition;
                }

                // Both fallback outcomes return false, so callers must not treat foundPosition as
                // a validated point here.
                return false;
            }

            averagePosition /= numNavMeshPoints;

            foundPosition = averagePosition;
            return true;
        }

        private bool WithinHeightRange(Vector3 a, Vector3 b)
        {
            // The comparison is strict, so with the default of 1.0 a height difference of exactly
            // 1.0 is rejected.
            return Mathf.Abs(a.y - b.y) < maxNavMeshHeightChange;
        }
    }
}
