/*
 * Holds inspector-tuned settings for smooth locomotion as a Unity component: scene references,
 * input thresholds, move and turn parameters, collision haptics, door trigger distances and debug
 * drawing. SmoothMovement reads these fields as it runs, and SmoothMovementDataController rewrites
 * some of them at run time from presets. It also defines the enums both classes switch on and maps
 * turn speed presets to angles.
 */
using UnityEngine;

namespace Bowser
{
    public class SmoothMovementData : MonoBehaviour
    {
        [Header("References")]
        public Transform xrRig;
        public Transform mainCamera;
        public SmoothMovementSettings gameIntegrationSettings;

        [Header("Input")]
        public FixedInputControllerMode fixedInputControllerMode = FixedInputControllerMode.Off;
        /// <summary>
        /// Compared with stick y or the full stick length, depending on moveDirectionMode.
        /// </summary>
        public float inputThresholdMove = 0.5f;
        public float inputThresholdTurn = 0.5f;
        public bool moveDirectionLockedWhileActive = false;
        public MoveDirectionMode moveDirectionMode = MoveDirectionMode.ForwardAndBack;

        [Header("Move")]
        public MoveType moveType = MoveType.FollowCamera;
        /// <summary>
        /// World units per second; multiplied by frame time for each step.
        /// </summary>
        public float moveForwardSpeed = 1f;
        public float moveBackSpeed = 1f;
        public bool moveDisabledWhileColliding = true;
        /// <summary>
        /// Minimum dot product between the requested direction and the direction to the found
        /// NavMesh point for a move to go ahead.
        /// </summary>
        public float moveDisableWhileCollidingUnderThreshold = 0.8f;

        [Header("Turn")]
        public TurnType turnType = TurnType.Snap;
        /// <summary>
        /// Degrees per snap.
        /// </summary>
        public float turnSnapAngle = 15f;
        /// <summary>
        /// Unscaled seconds between repeated snaps while holding.
        /// </summary>
        public float turnSnapInterval = 1f;
        public bool turnSnapTriggersFade = true;
        public float turnSnapFadeDuration = 0.1f;
        public float turnSnapFadeUpDelay;
        public bool turnSnapAllowHoldTriggerMultiple = true;
        /// <summary>
        /// Degrees per second in Free turning.
        /// </summary>
        public float turnFreeAngle = 90f;

        [Header("Collision")]
        public CollisionHapticsType collisionHapticsType = CollisionHapticsType.Off;
        public float collisionHapticsAmplitude = 0.2f;
        public float collisionHapticsImpactDuration = 0.3f;

        [Header("Teleport / Triggers")]
        public LayerMask teleportTriggersLayerMask;
        public float teleportHighlightRadius = 2f;
        public float teleportTriggerRadius = 0.8f;
        public bool teleportTriggerRequiresLookAt = true;
        /// <summary>
        /// Minimum dot product between the head direction and the trigger's forward.
        /// </summary>
        public float teleportTriggerRequiresLookAtThreshold = 0.8f;

        [Header("Experimental")]
        [Tooltip("If enabled, player real-world movement is bound to the NavMesh. They can walk/up down stairs. They cannot walk through objects despite moving in the real world through them.")]
        public bool roomScaleMovementFollowsNavMesh = true;

        [Header("Debug")]
        public bool drawDebugVisuals = false;

        public enum FixedInputControllerMode
        {
            Off,
            LeftMoveRightTurn,
            RightMoveLeftTurn
        }

        public enum SpeedSetting
        {
            Slow,
            Medium,
            Fast,
            VeryFast
        }

        public enum TurnSpeedSetting
        {
            Slow,
            Medium,
            Fast
        }

        public enum TurnType
        {
            Off,
            Snap,
            Free
        }

        public enum CollisionHapticsType
        {
            Off,
            InitialImpact,
            ContinuousWhileImpacting
        }

        public enum MoveType
        {
            Off,
            FollowCamera,
            FollowController
        }

        public enum MoveDirectionMode
        {
            ForwardAndBack,
            FullControl
        }

        /// <summary>
        /// Maps a preset to degrees; SmoothMovementDataController writes the result to both snap
        /// and free angle, so Fast means 90-degree snaps or 90 degrees per second. Values outside
        /// the enum log a warning and fall back to 45.
        /// </summary>
        public static int GetTurnAngle(TurnSpeedSetting turnSpeedSetting)
        {
            switch (turnSpeedSetting)
            {
                case TurnSpeedSetting.Fast:
                    return 90;
                case TurnSpeedSetting.Medium:
                    return 45;
                case TurnSpeedSetting.Slow:
                    return 30;
            }

            Debug.LogWarning("Invalid TurnSpeedSetting");
            return 45;
        }
    }
}
