/*
 * Drives joystick locomotion and turning of an XR rig each frame while keeping the player's feet
 * tied to the NavMesh. Tick reads stick input, moves the rig along a flattened direction taken
 * from the headset, a controller or the camera, then turns the rig around the head, plays
 * collision haptics, checks nearby door triggers and records the last NavMesh point under the
 * feet. State kept between calls makes the per-frame order matter: the previous move direction,
 * whether the last move failed, snap-turn timing and the last fired trigger collider. Most
 * tunables are read from the shared SmoothMovementData on every call, so changes made elsewhere
 * apply on the next Tick.
 */
using UnityEngine;
using UnityEngine.AI;

namespace Bowser
{
    public class SmoothMovement
    {
        /// <summary>
        /// Per-frame snapshot of which controllers supply move and turn input, with their raw stick
        /// vectors; a slot stays None when no stick qualified for it.
        /// </summary>
        private struct InputData
        {
            public RGXR_Device moveController;
            public RGXR_Device turnController;
            public Vector2 move;
            public Vector2 turn;
        }

        /// <summary>
        /// Result of one movement step, used by haptics, trigger checks and the saved state; the
        /// default value (zero direction, zero distance, not failed) stands for a frame where
        /// moving was disabled.
        /// </summary>
        private struct MoveData
        {
            public Vector3 moveDirection;
            /// <summary>
            /// Negative when moving backwards in ForwardAndBack mode; FullControl always gives a
            /// positive value.
            /// </summary>
            public float signedMoveDistance;    // Additional local distance moved this frame
            public bool moveFailed;
        }



        // Statics
        private static readonly Vector3 WORLD_UP = new Vector3(0f, 1f, 0f);
        /// <summary>
        /// Reset at the start of every Tick and set only when the rig actually shifted.
        /// </summary>
        public bool MovedThisFrame { get; private set; }
        /// <summary>
        /// Order matters in ProcessInput: when both sticks qualify for the same slot, the later
        /// entry, the left controller, wins.
        /// </summary>
        private RGXR_Device[] controllers = new RGXR_Device[] { RGXR_Device.RightController, RGXR_Device.LeftController };

        // Members
        private SmoothMovementData data;
        private Fade fade;
        private readonly NavMeshProximityHandler navMeshProximityHandler;
        private DoorTriggerHandler doorTriggerHandler;

        /// <summary>
        /// Cached from data at construction, so reassigning data.mainCamera later doesn't change
        /// what GetHeadPosition and GetFeetPosition use.
        /// </summary>
        private Transform xrRig;
        private Transform cameraTransform;
        /// <summary>
        /// Read once; a later change to BowserApplication.VREnabled isn't seen by this instance.
        /// </summary>
        private bool vrEnabled;

        /// <summary>
        /// Flattened move direction saved from the last frame; it stands in when no fresh direction
        /// is available, is kept while the stick is held if direction locking is on, and is turned
        /// by Rotate along with the rig.
        /// </summary>
        private Vector3 previousMoveDirection;
        /// <summary>
        /// True if the last movement step applied a move; when false, TryGetMoveDirection is forced
        /// to accept the latest direction.
        /// </summary>
        private bool wasMoving = false;
        /// <summary>
        /// Unscaled time before which snap turning is ignored.
        /// </summary>
        private float turnSpinNextTriggerTime = 0f;
        /// <summary>
        /// Lets InitialImpact haptics fire only on the first failing frame of a collision.
        /// </summary>
        private bool previousMoveFailed = false;

        /// <summary>
        /// Set by a snap turn and cleared only when the turn stick is released outside the snap
        /// interval.
        /// </summary>
        private bool hasTurned = false;
        /// <summary>
        /// The same collider can't fire twice in a row until another trigger fires or
        /// OnPlayerTeleported clears this.
        /// </summary>
        private Collider lastTriggeredCollider;
        /// <summary>
        /// Holds Vector3.zero until a Tick finds NavMesh under the feet; Rotate moves the rig back
        /// here when the feet leave the NavMesh.
        /// </summary>
        private Vector3 lastPointOnNavMesh = Vector3.zero;

        /// <summary>
        /// The data component must have its rig and camera transforms assigned before this runs,
        /// since both are cached here.
        /// </summary>
        public SmoothMovement(SmoothMovementData data, NavMeshProximityHandler navMeshProximityHandler, DoorTriggerHandler environmentTriggerHandler, Fade fade)
        {
            this.data = data;
            this.navMeshProximityHandler = navMeshProximityHandler;
            this.doorTriggerHandler = environmentTriggerHandler;
            this.fade = fade;

            this.xrRig = data.xrRig;
            this.cameraTransform = data.mainCamera;
            this.vrEnabled = BowserApplication.VREnabled;
        }

        /// <summary>
        /// Lets the most recently fired door trigger fire again after a teleport.
        /// </summary>
        public void OnPlayerTeleported()
        {
            lastTriggeredCollider = null;
        }

        /// <summary>
        /// Runs one frame in a fixed order: input, move, turn, haptics, saved state, triggers,
        /// NavMesh memory. Turning uses the head position read after the move. When moving is
        /// disabled, moveData stays default, so the saved direction becomes zero and haptics and
        /// triggers see no movement.
        /// </summary>
        public void Tick(bool isMoveDisabled, bool isTurnDisabled)
        {
            MovedThisFrame = false;

            InputData input = ProcessInput();
            MoveData moveData = new MoveData();

            // Move
            if (!isMoveDisabled)
                moveData = TickSmoothMovement(input);

            // Rotate
            if (!isTurnDisabled)
                TickTurn(input, GetHeadPosition());

            // Compares this frame's failure with the last one, so it has to run before
            // previousMoveFailed is overwritten below.
            TickHaptics(input, moveData.moveFailed, previousMoveFailed);

            // Save state
            previousMoveDirection = moveData.moveDirection;
            previousMoveFailed = moveData.moveFailed;

            // Check the relevant environment trigger separately
            TickEnvironmentTriggers(input, moveData);

            // Remember the last point on the NavMesh
            if (navMeshProximityHandler.GetPointOnNavMesh(GetFeetPosition(), 0.2f, out Vector3 pointOnNavMesh))
            {
                // Updated only when the lookup succeeds, so it keeps the last good point while the
                // feet are off the NavMesh.
                lastPointOnNavMesh = pointOnNavMesh;
            }
        }

        /// <summary>
        /// Builds a target feet position from stick input, checks it against the NavMesh through
        /// navMeshProximityHandler and shifts the rig by the difference. Example in ForwardAndBack
        /// with forward speed 1.5 and deltaTime 0.02: stick y of 0.9 gives moveDistance 0.03 along
        /// the flattened forward; stick y of -0.9 gives minus back speed times deltaTime, so the
        /// target lies behind the feet.
        /// </summary>
        private MoveData TickSmoothMovement(InputData input)
        {
            MoveData moveData = new MoveData();

            // ROTATION -> DIRECTION
            if (!TryGetMoveDirection(input, out Vector3 moveDirection, !wasMoving))
                moveDirection = previousMoveDirection;  // Keep to the same direction as long as input is held

            // MOVEMENT
            Vector3 feetPosition = GetFeetPosition();
            Vector3 localMove = feetPosition;       // (default) don't move anywhere
            bool shouldMove = false;
            bool wantsToMove = false;
            bool moveFailed = false;

            float moveDistance = 0f;
            // Direction before the FullControl stick rotation; this, not the rotated one, is saved
            // as previousMoveDirection.
            Vector3 keptMoveDirection = moveDirection;

            // Desktop and VR shared
            float moveDeltaTime = Time.deltaTime;
            // Below inputThresholdMove, moveDistance stays 0 and the direction goes unused for
            // stepping.
            if (IsInputMoveActive(input.move))
            {
                // The 0.1 squared-length check skips locking when no real direction was saved,
                // such as on the first frame or after a frame with moving disabled.
                if (data.moveDirectionLockedWhileActive && previousMoveDirection.sqrMagnitude > 0.1f)
                {
                    // Maintain the same move direction if input is held
                    moveDirection = keptMoveDirection = previousMoveDirection;
                }

                wantsToMove = true;
                if (data.moveDirectionMode == SmoothMovementData.MoveDirectionMode.ForwardAndBack)
                {
                    wantsToMove = true;
                    // Stick y picks forward or back; the back distance is negative, which flips
                    // the step along moveDirection.
                    if (input.move.y > 0f)
                        moveDistance = data.moveForwardSpeed * moveDeltaTime;
                    else
                        moveDistance = -data.moveBackSpeed * moveDeltaTime;
                }
                else if (data.moveDirectionMode == SmoothMovementData.MoveDirectionMode.FullControl)
                {
                    wantsToMove = true;

                    // Just rotate the move direction the difference between the horizontal and vertical
                    float angle = -Mathf.Atan2(input.move.y, input.move.x) + (Mathf.PI / 2f);
                    angle *= Mathf.Rad2Deg;
                    moveDirection = Quaternion.AngleAxis(angle, WORLD_UP) * moveDirection;

                    // Direction carries the whole steer, so the distance is always the forward
                    // speed, even when the stick points backwards.
                    moveDistance = data.moveForwardSpeed * moveDeltaTime;
                }
            }

            // Expose the local-space shift (its direction before the stick's turn, as kept for the next frame)
            moveData.moveDirection = keptMoveDirection;
            moveData.signedMoveDistance = moveDistance;

            // The rest of the behaviour is optional
            wantsToMove |= data.roomScaleMovementFollowsNavMesh;

            // DEBUG - show all three + normal +  HIT, etc
            if (data.drawDebugVisuals)
            {
                // Draws the three candidate targets for the Scene view only; none of this affects
                // the move result.
                Vector3 extraMove = (feetPosition + moveDirection * moveDistance + (Vector3.up * navMeshProximityHandler.NavMeshDistanceScanOffset));
                if (navMeshProximityHandler.GetPointInAreaOnNavMesh(extraMove, out Vector3 debugPoint1))
                {
                    Debug.DrawLine(feetPosition, debugPoint1, Color.green, 0f, false);
                    DebugDrawPoint(debugPoint1, 0.5f, Color.green, 0f, false);
                }

                // Draw edge
                if (NavMesh.FindClosestEdge(feetPosition + moveDirection * moveDistance, out NavMeshHit hit, NavMesh.AllAreas))
                {
                    Debug.DrawLine(feetPosition, hit.position, Color.blue, 0f, false);

                    DebugDrawPoint(hit.position, 0.5f, Color.blue, 0f, false);
                }

                // Draw hit point
                if (navMeshProximityHandler.GetPointInAreaOnNavMesh(feetPosition + moveDirection * moveDistance, out Vector3 debugPoint2))
                {
                    Debug.DrawLine(feetPosition, debugPoint2, Color.cyan, 0f, false);
                    DebugDrawPoint(debugPoint2, 0.5f, Color.cyan, 0f, false);
                }
            }

            // Because roomScaleMovementFollowsNavMesh also sets wantsToMove, this runs even with
            // no stick input: the zero-length target is still queried and the feet are moved onto
            // whatever NavMesh point the query returns.
            if (wantsToMove)
            {
                // NOTE - if we are able to hit the NavMesh, that IS the hit point, so we don't need to raycast the edge!
                if (navMeshProximityHandler.GetPointInAreaOnNavMesh(feetPosition + moveDirection * moveDistance, out Vector3 pointOnNavMesh))
                {
                    // Figure out the normal on the ground
                    Vector3 moveDirectionHit = (pointOnNavMesh - feetPosition).normalized;
                    // Horizontal part of the direction to the found point, compared with the
                    // requested direction; if the point lies straight above or below the feet this
                    // normalizes to zero.
                    Vector3 flattenedMoveDirectionHit = moveDirectionHit;
                    flattenedMoveDirectionHit.y = 0f;
                    flattenedMoveDirectionHit.Normalize();

                    bool followNavMesh = data.roomScaleMovementFollowsNavMesh;
                    // Sign(moveDistance) flips the direction for backward moves, so this asks
                    // whether the found point lies along the requested travel. With threshold 0.8
                    // the found direction must be within about 37 degrees (acos 0.8) of it.
                    bool collisionStopsMovement = Vector3.Dot(moveDirection * Mathf.Sign(moveDistance), flattenedMoveDirectionHit) > data.moveDisableWhileCollidingUnderThreshold;
                    // Following the NavMesh takes the found point as it is, whatever its
                    // direction.
                    if (followNavMesh)
                    {
                        // Force move to the hit point
                        shouldMove = true;
                        localMove = pointOnNavMesh;
                    }
                    else if (collisionStopsMovement)
                    {
                        // Point farther than asked: step the requested length toward it, along the
                        // unflattened direction so height changes too; otherwise stop on it. E.g.
                        // a 0.03 request with the point 0.05 away moves 0.03.
                        float expectedHitDistance = Vector3.Distance(feetPosition, pointOnNavMesh);
                        float requestedMoveDistance = Mathf.Abs(moveDistance);
                        if (expectedHitDistance > requestedMoveDistance)
                        {
                            // We can still move, less than requested, since there's more room
                            shouldMove = true;
                            localMove = feetPosition + (moveDirectionHit * requestedMoveDistance);
                        }
                        else
                        {
                            shouldMove = true;
                            localMove = pointOnNavMesh;
                        }
                    }
                    else
                    {
                        // Found point is too far off the requested direction, counted as a
                        // collision for haptics.
                        moveFailed = true;
                    }
                }
                else
                {
                    // Player can't move there! No ground to stand on!
                    moveFailed = true;
                }
            }

            if (shouldMove)
            {
                // Apply as relative movement, since we may have also moved the players HEAD (VR)
                data.xrRig.position += localMove - feetPosition;
                // Reflects the actual shift, not just that shouldMove was set; a target equal to
                // the feet leaves it false.
                MovedThisFrame = localMove != feetPosition;
            }

            // Save state
            wasMoving = shouldMove;
            moveData.moveFailed = moveFailed;
            return moveData;
        }

        /// <summary>
        /// Marks a point with three axis-aligned lines, each 2 * size long, crossing at it.
        /// </summary>
        private void DebugDrawPoint(Vector3 point, float size, Color color, float duration = 0f, bool depthTest = true)
        {
            Debug.DrawLine(point + Vector3.up * size, point + Vector3.down * size, color, duration, depthTest);
            Debug.DrawLine(point + Vector3.left * size, point + Vector3.right * size, color, duration, depthTest);
            Debug.DrawLine(point + Vector3.forward * size, point + Vector3.back * size, color, duration, depthTest);
        }

        /// <summary>
        /// Snap mode turns a fixed angle per press, with an optional fade; Free mode turns
        /// turnFreeAngle degrees per second while held; any other turn type, Off included, does
        /// nothing. headPosition is captured before any fade, so a deferred snap still pivots where
        /// the head was at the press.
        /// </summary>
        private void TickTurn(InputData input, Vector3 headPosition)
        {
            float rotationAngle;
            if (data.turnType == SmoothMovementData.TurnType.Snap)
            {
                // Unscaled time keeps the snap interval running while Time.timeScale is slowed or
                // zero.
                float time = Time.unscaledTime;
                // Inside the interval nothing happens, not even resetting hasTurned on release.
                if (time > turnSpinNextTriggerTime)
                {
                    if (IsInputTurnActive(input.turn))
                    {
                        // Holding turns repeatedly if allowed, otherwise only once per press
                        bool passedDelay = data.turnSnapAllowHoldTriggerMultiple || !hasTurned;
                        // Example with interval 1: holding the stick snaps at 0, 1, 2 seconds and
                        // so on. Without multiple triggers the timer isn't set and hasTurned
                        // allows a single snap until the stick is released.
                        if (data.turnSnapAllowHoldTriggerMultiple)
                        {
                            turnSpinNextTriggerTime = time + data.turnSnapInterval;
                        }

                        // We can turn
                        if (passedDelay)
                        {
                            // Stick x sign picks the direction; positive x turns clockwise seen
                            // from above.
                            rotationAngle = Mathf.Sign(input.turn.x) * data.turnSnapAngle;
                            hasTurned = true;

                            if (data.turnSnapTriggersFade)
                            {
                                // The rotation is deferred to the callback given to FadeOut, which
                                // then requests a fade-in with turnSnapFadeDuration and
                                // turnSnapFadeUpDelay.
                                fade.FadeOut(Fade.Priority.Teleport, () => 
                                {
                                    Rotate(rotationAngle, headPosition, snapBackToNavMeshIfOutside: true);

                                    float delay = data.turnSnapFadeUpDelay;
                                    fade.FadeIn(Fade.Priority.Teleport, null, data.turnSnapFadeDuration, delay);
                                }, 1f, data.turnSnapFadeDuration, 0f);
                            }
                            else
                            {
                                Rotate(rotationAngle, headPosition, snapBackToNavMeshIfOutside: true);
                            }
                        }
                    }
                    else
                    {
                        // Input is NOT held, so the next press can turn again
                        hasTurned = false;
                    }
                }
            }
            else if (data.turnType == SmoothMovementData.TurnType.Free)
            {
                // Example: turnFreeAngle 90 at deltaTime 0.02 turns 1.8 degrees this frame.
                if (IsInputTurnActive(input.turn))
                {
                    // Turn continuously while input is held
                    rotationAngle = Mathf.Sign(input.turn.x) * data.turnFreeAngle * Time.deltaTime;
                    Rotate(rotationAngle, headPosition, snapBackToNavMeshIfOutside: true);
                }
            }
        }

        /// <summary>
        /// InitialImpact pulses once, for collisionHapticsImpactDuration, on the frame a move
        /// starts failing; ContinuousWhileImpacting sends a one-frame pulse on every failing frame,
        /// so pulses chain while blocked. The pulse goes to the move controller, which is None when
        /// no stick qualified in automatic mode.
        /// </summary>
        private void TickHaptics(InputData inputData, bool moveFailed, bool previousMoveFailed)
        {
            // Haptics
            if (moveFailed)
            {
                if (data.collisionHapticsType == SmoothMovementData.CollisionHapticsType.InitialImpact && !previousMoveFailed)
                {
                    BowserXR.PlayHaptics(inputData.moveController, data.collisionHapticsAmplitude, data.collisionHapticsImpactDuration);
                }
                else if (data.collisionHapticsType == SmoothMovementData.CollisionHapticsType.ContinuousWhileImpacting)
                {
                    BowserXR.PlayHaptics(inputData.moveController, data.collisionHapticsAmplitude, Time.deltaTime);
                }
            }
        }

        /// <summary>
        /// Turns the rig on the vertical axis around the given head position. When direction
        /// locking holds a saved direction, that direction turns by the same angle so locked
        /// movement stays relative to the view. With snapping, the feet position taken before
        /// turning is checked against the NavMesh; if no point is found, the rig is moved so those
        /// feet land on lastPointOnNavMesh.
        /// </summary>
        private void Rotate(float rotation, Vector3 headPosition, bool snapBackToNavMeshIfOutside = false)
        {
            Vector3 feetPositionBeforeRotation = GetFeetPosition();
            data.xrRig.RotateAround(headPosition, WORLD_UP, rotation);

            if (data.moveDirectionLockedWhileActive && previousMoveDirection.sqrMagnitude > 0.1f)
            {
                // Also rotate the movement vector we're attached to (since we rotated the camera)
                previousMoveDirection = Quaternion.AngleAxis(rotation, WORLD_UP) * previousMoveDirection;
            }
            // data.xrRig may have moved though!
            // We want to go figure out where the NavMesh is here
            if (snapBackToNavMeshIfOutside)
            {
                if (!navMeshProximityHandler.GetPointOnNavMesh(feetPositionBeforeRotation, 0.2f, out Vector3 pointOnNavMeshAfterRotation))
                {
                    // Our position tells us we're "out of bounds" of the NavMesh, let's get back on in
                    // Just use the last known NavMesh point, it's safe
                    Vector3 moveToCorrectNavMeshOffsetFromHandRotation = feetPositionBeforeRotation - lastPointOnNavMesh;
                    // Example: feet at (2,0,5) and last point at (1.8,0,5) give an offset of
                    // (0.2,0,0), shifting the rig by (-0.2,0,0).
                    data.xrRig.position -= moveToCorrectNavMeshOffsetFromHandRotation;
                }
            }
        }

        private Vector3 GetHeadPosition()
        {
            return cameraTransform.position;
        }

        /// <summary>
        /// Feet are the head's horizontal position at the rig's height, so the rig origin's height
        /// is taken as floor level.
        /// </summary>
        private Vector3 GetFeetPosition()
        {
            Vector3 headPosition = GetHeadPosition();
            headPosition.y = xrRig.position.y;
            return headPosition;
        }

        /// <summary>
        /// ForwardAndBack checks only stick y; FullControl checks the whole stick length, compared
        /// squared to avoid a square root. With threshold 0.5, stick (0.4,0.4) has length about
        /// 0.57: active in FullControl, not in ForwardAndBack.
        /// </summary>
        private bool IsInputMoveActive(Vector2 input)
        {
            if (data.moveDirectionMode == SmoothMovementData.MoveDirectionMode.ForwardAndBack)
            {
                return Mathf.Abs(input.y) > data.inputThresholdMove;
            }
            else
            {
                return input.sqrMagnitude > (data.inputThresholdMove * data.inputThresholdMove);
            }
        }

        /// <summary>
        /// Only stick x counts for turning.
        /// </summary>
        private bool IsInputTurnActive(Vector2 input)
        {
            return Mathf.Abs(input.x) > data.inputThresholdTurn;
        }

        /// <summary>
        /// Takes the chosen device's forward, flattened to the ground and normalized. In VR,
        /// moveType picks headset or move controller, or the headset when forced; MoveType.Off
        /// leaves the device None. On desktop the camera is used. Only ForwardAndBack can refuse: a
        /// near-zero flattened forward or an up vector tilted past about 84 degrees (dot under 0.1)
        /// returns false unless forceUpdateToLatest is set, though moveDirection is still written.
        /// </summary>
        private bool TryGetMoveDirection(InputData input, out Vector3 moveDirection, bool forceUpdateToLatest = false, bool forceUseHeadDirection = false)
        {
            Vector3 rotation, up;
            if (vrEnabled)
            {
                RGXR_Device device = RGXR_Device.None;
                switch (data.moveType)
                {
                    case SmoothMovementData.MoveType.FollowCamera:
                        device = RGXR_Device.Headset;
                        break;
                    case SmoothMovementData.MoveType.FollowController:
                        device = input.moveController;
                        break;
                }

                if (forceUseHeadDirection)
                    device = RGXR_Device.Headset;

                Quaternion deviceRotation = BowserXR.GetDeviceQuaternion(device);
                rotation = deviceRotation * Vector3.forward;
                up = deviceRotation * WORLD_UP;
            }
            else
            {
                rotation = cameraTransform.forward;
                up = cameraTransform.up;
            }

            // Flatten the rotation direction onto the ground plane
            rotation.y = 0f;
            // Looking straight up or down leaves a near-zero flat vector, which normalizes to
            // zero.
            moveDirection = rotation.normalized;

            // Normally we skip updating the latest direction if the user isn't looking/is upside down
            if (data.moveDirectionMode == SmoothMovementData.MoveDirectionMode.ForwardAndBack)
            {
                // Can't move while upside down or looking straight up/down
                bool isUpsideDown = rotation.sqrMagnitude < 0.01f;
                bool isNotLookingForward = Vector3.Dot(up, WORLD_UP) < 0.1f;
                if (!forceUpdateToLatest && (isUpsideDown || isNotLookingForward))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// With no fixed mode, a controller whose stick passes the move test fills the move slot,
        /// otherwise one passing the turn test fills the turn slot, so one stick never fills both.
        /// In ForwardAndBack with threshold 0.5, right stick (0.8,0.1) becomes the turn controller
        /// and left stick (0,0.9) the move controller. Fixed modes assign hands regardless of
        /// input. An unknown mode throws NotSupportedException.
        /// </summary>
        private InputData ProcessInput()
        {
            InputData inputData = new InputData();
            inputData.moveController = RGXR_Device.None;
            inputData.turnController = RGXR_Device.None;

            if (data.fixedInputControllerMode == SmoothMovementData.FixedInputControllerMode.Off)
            {
                // Check input device
                for (int i = 0; i < controllers.Length; i++)
                {
                    RGXR_Device controller = controllers[i];
                    Vector2 input = BowserXR.GetRawDeviceVector2(controller);
                    if (IsInputMoveActive(input))
                    {
                        inputData.moveController = controller;
                    }
                    else if (IsInputTurnActive(input))
                    {
                        inputData.turnController = controller;
                    }
                }
            }
            else if (data.fixedInputControllerMode == SmoothMovementData.FixedInputControllerMode.LeftMoveRightTurn)
            {
                inputData.moveController = RGXR_Device.LeftController;
                inputData.turnController = RGXR_Device.RightController;
            }
            else if (data.fixedInputControllerMode == SmoothMovementData.FixedInputControllerMode.RightMoveLeftTurn)
            {
                inputData.moveController = RGXR_Device.RightController;
                inputData.turnController = RGXR_Device.LeftController;
            }
            else
            {
                throw new System.NotSupportedException($"Unsupported FixedInputControllerMode '{data.fixedInputControllerMode}'");
            }

            // Read from the chosen devices, including None when nothing qualified.
            inputData.move = BowserXR.GetRawDeviceVector2(inputData.moveController);
            inputData.turn = BowserXR.GetRawDeviceVector2(inputData.turnController);
            return inputData;
        }

        /// <summary>
        /// Highlights the closest door trigger within teleportHighlightRadius and fires it when the
        /// feet are within teleportTriggerRadius of its collider, the head faces along its forward
        /// (if required), the stick pushes with a positive distance and it isn't the collider fired
        /// last. Backward movement never fires; with no trigger in range the highlight is cleared.
        /// </summary>
        private void TickEnvironmentTriggers(InputData input, MoveData moveData)
        {
            Vector3 feetPosition = GetFeetPosition();
            if (doorTriggerHandler.TryGetClosestTrigger(feetPosition, data.teleportHighlightRadius, (int)data.teleportTriggersLayerMask, out IDoorTrigger teleportTrigger))
            {
                Collider collider = teleportTrigger.Collider;
                Vector3 closestPoint = collider.ClosestPoint(feetPosition);
                // Squared distance, compared with the squared radius below.
                float sqrDistance = Vector3.SqrMagnitude(closestPoint - feetPosition);

                Vector3 teleportForward = collider.transform.forward;
                // Uses the headset's direction; if it is tilted too far in ForwardAndBack mode,
                // falls back to this frame's saved move direction.
                if (!TryGetMoveDirection(input, out Vector3 headDirection, forceUpdateToLatest: false, forceUseHeadDirection: true))
                {
                    // Use the last move direction
                    headDirection = moveData.moveDirection;
                }

                bool checkRadius = sqrDistance < (data.teleportTriggerRadius * data.teleportTriggerRadius);
                // With threshold 0.8 the flat head direction must be within about 37 degrees of
                // the trigger's forward, which isn't flattened, so a tilted trigger lowers the
                // dot.
                bool checkLookAt = !data.teleportTriggerRequiresLookAt || Vector3.Dot(headDirection, teleportForward) > data.teleportTriggerRequiresLookAtThreshold;
                bool checkMoving = IsInputMoveActive(input.move) && moveData.signedMoveDistance > 0f;
                bool checkDifferent = lastTriggeredCollider != collider;

                // Refreshed every frame the trigger is in range, whether or not it fires.
                doorTriggerHandler.UpdateHighlightedTrigger(teleportTrigger);
                if (checkLookAt && checkMoving && checkRadius && checkDifferent)
                {
                    // Fires at the collider point closest to the feet.
                    doorTriggerHandler.TriggerHighlightedTrigger(closestPoint);
                    lastTriggeredCollider = collider;
                }
            }
            else
            {
                doorTriggerHandler.UpdateHighlightedTrigger(null);
            }
        }
    }
}
