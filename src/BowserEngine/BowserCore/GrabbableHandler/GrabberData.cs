/*
 * Holds per-hand grab settings: the attachPoint where held objects are placed in LateTick, and
 * tuning values for choosing which object a hand grabs.
 */
using UnityEngine;

namespace Bowser.Core
{
    public class GrabberData : MonoBehaviour
    {
        public Transform attachPoint;
        public Transform grabRoot;

        [Tooltip("Raycast grab radius.")]
        public float grabRadius = .1f;

        [Tooltip("Only distance grabbing is considered beyond this range.")]
        public float maxNoneDistanceGrab = .2f;

        [Tooltip("Bellow this value the distance will be used to determine grabbing score. Above this, direction will prevail.")]
        public float forceUseDistanceThreshold = .03f;

        [Tooltip("Max range from the closest target to the last that will be considered.")]
        public float maxDistanceRange = .07f;

        [HideInInspector]
        public GrabbablesWidget grabbableDebugWidget;

        /// <summary>
        /// Drops the debug widget reference when the grabber is shut down.
        /// </summary>
        public void Stop()
        {
            grabbableDebugWidget = null;
        }
    }
}
