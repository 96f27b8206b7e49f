/*
 * Inspector-set references and tuning read by Teleport: the rig and camera it moves, arrow and
 * beam prefabs and materials, beam curve shape, arc debug display, and NavMesh and trigger limits.
 */
using UnityEngine;

namespace Bowser
{
    public class TeleportData : MonoBehaviour
    {
        [Header("References")]
        public GameObject xrRig;
        public GameObject mainCamera;

        public GameObject arrowPrefab;
        public Material beamMaterial;
        public Material badPositionBeamMaterial;

        [Header("Beam Visuals")]
        public LineRenderer teleportBeamPrefab;
        /// <summary>
        /// Teleport samples this curve at the pointer's angle from straight down divided by 180 and
        /// scales it by angleToHeightScalar to lift the beam's middle.
        /// </summary>
        public AnimationCurve angleToHeightCurve;
        public float angleToHeightScalar = 1;
        public int bezierCurvePoints = 100;
        public bool debugShowRaycast;
        public Material debugRaycastMaterial;
        public LayerMask teleportTriggersLayerMask;

        [Header("Settings")]
        public bool restrictedToNavMesh = true;
        [Tooltip("How much is the nav mesh position allowed to deviate from the hit point we got based on colliders?")]
        public float maxNavMeshAdjustment = 0.5f;
        [Tooltip("How close a teleportation trigger has to the teleportation marker to be highlighted")]
        public float teleportTriggerRadius = 0.15f;
    } 
}
