/*
 * Sends grabbables with a RespawnGrabbableData back to the pose they had when registered.
 * RegisterInstance records that pose and the rigidbody, wires ResetPosition in as the data's
 * resetPositionRPC delegate and hooks grab begin and end. TickActiveGrabbable, called each frame,
 * acts only on the owning client while nothing holds the object, and sends BowserResetPositionRPC
 * to all clients once a rule fires. Snap-back on drop moves the object only on the client that
 * raised OnGrabEnd, with no RPC.
 */
using System;
using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Puts grabbables with a RespawnGrabbableData back where they started: after lying ungrabbed for the reset timeout,
    /// when pushed too far, or at once when dropped close to their place. The owner decides; every client resets.
    /// </summary>
    public class RespawnGrabbableHandler
    {
        /// <summary>
        /// May be null; ResetPosition then moves the object without effects.
        /// </summary>
        private readonly IPlayEffect particlePool;

        public RespawnGrabbableHandler(IPlayEffect particlePool)
        {
            this.particlePool = particlePool;
        }

        public void RegisterInstance(GrabbableData grabbable)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            Transform grabbableTransform = grabbable.transform;
            // The home pose is whatever the transform holds at registration, so the object must be
            // in place before this call.
            data.originalPosition = grabbableTransform.position;
            data.originalRotation = grabbableTransform.rotation;
            data.rigidBody = grabbable.rigidBody;
            data.resetPositionRPC = (positionBeforeReset, playParticles) => ResetPosition(grabbable, positionBeforeReset, playParticles);
            // Grabbing marks the object as moved and zeroes the timer; because ticks skip held
            // objects, the timeout counts from release, and any head start of a scheduled one-time
            // reset is lost.
            grabbable.OnGrabBegin += (player, device) =>
            {
                data.hasBeenGrabbedFromOriginalPosition = true;
                data.resetTimer = 0;
            };
            grabbable.OnGrabEnd += throwForce => OnDropped(grabbable);
        }

        public void SetOnResetCallback(GrabbableData grabbable, Action onResetCallback)
        {
            grabbable.respawnGrabbable.onResetCallback = onResetCallback;
        }

        /// <summary>
        /// Resets the grabbable once after the delay, or now when the delay is negative.
        /// </summary>
        public void ScheduleOneTimeReset(GrabbableData grabbable, float delay, bool playParticles)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            data.playOneTimeResetParticles = playParticles;
            // A negative delay sends the RPC at once from this client; a delay of 0 still waits
            // for the next owner tick.
            if (delay < 0)
            {
                SendReset(grabbable, playParticles);
                return;
            }
            data.needsToResetPosition = true;
            // With resetTimeout 10 and delay 3, the timer starts at 7 and reaches 10 after 3
            // seconds; a delay above the timeout starts it below zero.
            data.resetTimer = data.resetTimeout - delay;
        }

        public void AvoidOngoingReset(GrabbableData grabbable)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            // Clears only the one-time request; if the object was grabbed and timeoutEnabled is
            // set, the timer counts again on the next tick.
            data.needsToResetPosition = false;
            data.resetTimer = 0;
        }

        public void TickActiveGrabbable(GrabbableData grabbable)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            if (!grabbable.photonView.IsMine || grabbable.IsGrabbed)
            {
                return;
            }

            // While either timer rule applies, the moved-distance check is skipped.
            if (data.needsToResetPosition || (data.hasBeenGrabbedFromOriginalPosition && data.timeoutEnabled))
            {
                data.resetTimer += Time.deltaTime;
                if (data.resetTimer >= data.resetTimeout)
                {
                    // A pending one-time reset uses its own particle flag, but ResetPosition also
                    // needs playSpawnEffects before any effect plays.
                    SendReset(grabbable, data.needsToResetPosition ? data.playOneTimeResetParticles : data.playSpawnEffects);
                }
            }
            else if (data.resetIfMoved && Vector3.Distance(grabbable.transform.position, data.originalPosition) > data.resetIfMovedDistance)
            {
                SendReset(grabbable, data.playSpawnEffects);
            }
        }

        private void OnDropped(GrabbableData grabbable)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            Transform grabbableTransform = grabbable.transform;
            // Snaps only when snapBack is set and the drop point is within snapDistance, for
            // example 0.2 m away with a snapDistance of 0.3.
            if (!data.snapBack || Vector3.Distance(grabbableTransform.position, data.originalPosition) > data.snapDistance)
            {
                return;
            }

            Quaternion rotation = data.originalRotation;
            if (data.keepYRotationOnSnapBack)
            {
                // Keeps the current yaw but restores the home pitch and roll.
                Vector3 original = rotation.eulerAngles;
                rotation = Quaternion.Euler(original.x, grabbableTransform.rotation.eulerAngles.y, original.z);
            }
            grabbableTransform.SetPositionAndRotation(data.originalPosition, rotation);
            StopMoving(data);
            // Clearing this stops the timeout, as the object counts as home again.
            data.hasBeenGrabbedFromOriginalPosition = false;
            data.resetTimer = 0;
        }

        private void SendReset(GrabbableData grabbable, bool playParticles)
        {
            // The current position is sent so each client can play the despawn effect where the
            // object was.
            grabbable.photonView.RPC(nameof(RespawnGrabbableData.BowserResetPositionRPC), RpcTarget.All, grabbable.transform.position, playParticles);
        }

        private void ResetPosition(GrabbableData grabbable, Vector3 positionBeforeReset, bool playParticles)
        {
            RespawnGrabbableData data = grabbable.respawnGrabbable;
            if (playParticles && data.playSpawnEffects && particlePool != null)
            {
                particlePool.PlayEffectAt(data.despawnEffect, positionBeforeReset, Quaternion.identity);
                particlePool.PlayEffectAt(data.respawnEffect, data.originalPosition, data.originalRotation);
            }
            grabbable.transform.SetPositionAndRotation(data.originalPosition, data.originalRotation);
            StopMoving(data);
            data.resetTimer = 0;
            data.needsToResetPosition = false;
            data.hasBeenGrabbedFromOriginalPosition = false;
            data.onResetCallback?.Invoke();
        }

        private static void StopMoving(RespawnGrabbableData data)
        {
            if (data.rigidBody != null)
            {
                data.rigidBody.velocity = Vector3.zero;
                data.rigidBody.angularVelocity = Vector3.zero;
            }
        }
    }
}
