/*
 * Chooses between teleport and smooth movement, ticks the active one each frame and records
 * whether the player moved. Movement and turning are each disabled when either a forced flag is
 * set or the block request manager holds a reason for it. State changes go to the teleport
 * component at once, while smooth movement receives the disabled flags on every Tick. Camera
 * teleports, forced positions and rotations always go through the teleport component, whichever
 * movement type is active.
 */
using System;
using UnityEngine;

namespace Bowser
{
    public class MovementManager : IMovementManager, IMovementBlockRequestsUpdatedListener
    {
        /// <summary>
        /// Bit flags, so one value can name both methods, and All is 3.
        /// </summary>
        [Flags]
        public enum MovementMethod
        {
            Movement = 1 << 0,
            Turning = 1 << 1,
            All = Movement | Turning
        }
        public enum MovementType
        {
            Unknown = 0,
            Teleport = 1,
            SmoothMovement = 2
        }

        public const string MovementTypeSettingsKey = "Bowser.MovementType";
        public const string SmoothMovementSpeedSettingsKey = "Bowser.SmoothMovement.Speed";
        public const string SmoothMovementTypeSettingsKey = "Bowser.SmoothMovement.MoveType";
        public const string SmoothMovementHandednessSettingsKey = "Bowser.SmoothMovement.Handedness";
        public const string SmoothMovementTurnTypeSettingsKey = "Bowser.SmoothMovement.TurnType";
        public const string SmoothMovementTurnSpeedSettingsKey = "Bowser.SmoothMovement.TurnSpeed";

        public MovementBlockRequestManager BlockRequestManager => movementBlockRequestManager;
        public bool IsMovementDisabled => forceMovementDisabled || movementBlockRequestManager.IsMovementTypeBlocked(MovementMethod.Movement);
        public bool IsTurningDisabled => forceTurningDisabled || movementBlockRequestManager.IsMovementTypeBlocked(MovementMethod.Turning);
        /// <summary>
        /// Reset at the start of every Tick, then copied from the active component's own flag.
        /// </summary>
        public bool MovedThisFrame { get; private set; }

        private MovementType movementType;
        private bool forceMovementDisabled;
        private bool forceTurningDisabled;
        private Teleport teleport;
        private SmoothMovement smoothMovement;
        private MovementBlockRequestManager movementBlockRequestManager;

        public MovementManager(Teleport teleport, SmoothMovement smoothMovement, MovementBlockRequestManager movementBlockRequestManager)
        {
            this.teleport = teleport;
            this.smoothMovement = smoothMovement;
            this.movementBlockRequestManager = movementBlockRequestManager;
        }

        public void Tick()
        {
            MovedThisFrame = false;
            
            // When both are disabled, neither component is ticked and MovedThisFrame stays false.
            if (IsMovementDisabled && IsTurningDisabled)
            {
                return;
            }

            switch (movementType)
            {
                case MovementType.Teleport:
                    teleport.Tick();
                    MovedThisFrame = teleport.TeleportedThisFrame;
                    break;

                case MovementType.SmoothMovement:
                    smoothMovement.Tick(IsMovementDisabled, IsTurningDisabled);
                    MovedThisFrame = smoothMovement.MovedThisFrame;
                    break;

                // movementType starts as Unknown, so SetMovementType must be called before the
                // first Tick or this throws.
                default:
                    throw new NotSupportedException($"NotSupported MovementType '{movementType}'");
            }
        }

        /// <summary>
        /// Leaving teleport calls OnDeactivate on it. Switching into teleport passes it the current
        /// disabled flags, since teleport only learns them through UpdateState.
        /// </summary>
        public void SetMovementType(MovementType movementType)
        {
            if (this.movementType == MovementType.Teleport && movementType != MovementType.Teleport)
            {
                teleport.OnDeactivate();
            }

            this.movementType = movementType;

            if (movementType == MovementType.Teleport)
            {
                teleport.UpdateState(IsMovementDisabled, IsTurningDisabled);
            }
        }

        /// <summary>
        /// The forced flags are ORed with block requests, so clearing them does not lift a block
        /// that still has a reason.
        /// </summary>
        public void ForceMoveAndTurnDisabled(bool newForceMovementDisabled, bool newForceTurningDisabled)
        {
            forceMovementDisabled = newForceMovementDisabled;
            forceTurningDisabled = newForceTurningDisabled;
            UpdateState();
        }

        /// <summary>
        /// Runs when the block request manager notifies this instance as its listener, keeping
        /// teleport's flags in step.
        /// </summary>
        void IMovementBlockRequestsUpdatedListener.OnBlockRequestsUpdated()
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // Teleport is updated even while smooth movement is active.
            teleport.UpdateState(IsMovementDisabled, IsTurningDisabled);
        }

        /// <summary>
        /// The interface form uses all-false options: door triggers are not allowed, the move is
        /// not instant and there is no view alignment.
        /// </summary>
        void IMovementManager.TeleportCameraTo(Vector3 position, Quaternion rotation)
        {
            TeleportCameraTo(position, rotation, false, false, false);
        }

        public void TeleportCameraTo(
            Vector3 position,
            Quaternion rotation,
            bool allowDoorTrigger = false,
            bool instant = false,
            bool alignCameraView = false)
        {
            // The XR view is recentered before the rig moves, and smooth movement is told
            // afterwards.
            BowserXR.Recenter();
            teleport.TeleportCameraTo(position, rotation, allowDoorTrigger, instant, alignCameraView);
            // Notify the smooth movement that the player was just teleported.
            smoothMovement.OnPlayerTeleported();
        }

        public void ForcePositionTo(Vector3 avatarAnchorPosition, Quaternion avatarAnchorRotation)
        {
            teleport.ForcePositionTo(avatarAnchorPosition, avatarAnchorRotation);
        }

        public void ForcePositionTo(Vector3 avatarAnchorPosition)
        {
            teleport.ForcePositionTo(avatarAnchorPosition);
        }

        public void ForceRotationTo(Quaternion avatarAnchorRotation)
        {
            teleport.ForceRotationTo(avatarAnchorRotation);
        }

        public void AddRotation(Quaternion rotation)
        {
            teleport.AddRotation(rotation);
        }

        public Transform GetXrRigTransform()
        {
            return teleport.GetXrRigTransform();
        }
    }
}
