using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Contract to let gameplay goop know if they are trying to path within bounds of built / baked NavMesh
    /// Useful when recalculating paths when Bowser players leave a room - as a NavMesh agent might be
    /// going to a destination that no has been removed
    /// </summary>
    public interface INavMeshProximityHandler
    {
        /// <summary>
        /// The bool result tells whether a NavMesh point was found for searchPosition, and that
        /// point is written to foundPosition.
        /// </summary>
        bool GetPointInAreaOnNavMesh(Vector3 searchPosition, out Vector3 foundPosition);
    }
}
