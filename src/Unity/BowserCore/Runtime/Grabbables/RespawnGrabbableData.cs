/*
 * Holds respawn settings and runtime state for a grabbable, plus a Photon RPC entry point that
 * forwards to a delegate. The settings cover a reset timeout, snapping back when placed near the
 * start, effect names, and resetting when moved away without being grabbed. Timers, the original
 * pose and callbacks sit in hidden fields.
 */
using Bowser.Core;
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    public class RespawnGrabbableData : MonoBehaviour
    {
        #region Fields
        [Tooltip("How many seconds before this grabbable is reset")]
        public float resetTimeout = 300.0f;
        public bool timeoutEnabled = true;
        
        [Header("Snap Back")]
        [Tooltip("If enabled, an object snaps back to its original position immediately if placed close enough (under snapDistance)")]
        public bool snapBack = false;
        public bool keepYRotationOnSnapBack = false;

        [Header("Effects")]
        public bool playSpawnEffects = true;
        public string despawnEffect = "PdespawnParea";
        public string respawnEffect = "PspawnParea";
        
        [Header("Reset If Moved")]
        [Tooltip("If enabled, an object respawns if moved far enough away from its original position without being grabbed.")]
        public bool resetIfMoved = false;

        public float snapDistance = 0.2f;
        public float resetIfMovedDistance = 0.5f;

        /// <summary>
        /// Runtime state hidden from the Inspector. This component never reads these fields and
        /// writes only the two callbacks, in Stop.
        /// </summary>
        [HideInInspector]
        public float resetTimer;
        [HideInInspector]
        public bool needsToResetPosition;
        [HideInInspector]
        public bool hasBeenGrabbedFromOriginalPosition;
        [HideInInspector]
        public Vector3 originalPosition;
        [HideInInspector]
        public Rigidbody rigidBody;
        [HideInInspector]
        public Quaternion originalRotation;
        [HideInInspector]
        public Action<Vector3, bool> resetPositionRPC;
        [HideInInspector]
        public Action onResetCallback;
        [HideInInspector]
        public bool playOneTimeResetParticles;
        #endregion

        #region PUN_RPCS
        /// <summary>
        /// Photon invokes this by name through the object's PhotonView on each receiving client,
        /// and with no delegate assigned the call does nothing.
        /// </summary>
        [PunRPC]
        public void BowserResetPositionRPC(Vector3 positionBeforeReset, bool playParticles)
        {
            resetPositionRPC?.Invoke(positionBeforeReset, playParticles);
        }
        #endregion
        /// <summary>
        /// Drops both callbacks so later RPCs no longer reach their former owner.
        /// </summary>
        public void Stop()
        {
            resetPositionRPC = null;
            onResetCallback = null;
        }
    }
}
