/*
 * Drives stick-based VR locomotion. Each Tick reads every controller's stick and pose (or the
 * keyboard and camera when VR is off) and ProcessTeleport turns them into a 45-degree snap turn, a
 * short step back, or an aimed arc that picks a target. The arc is traced as straight raycast
 * segments, snapped to the NavMesh by AdjustPosition, and shown with an arrow and a Bezier beam.
 * Releasing the stick on the aiming controller moves the xrRig behind a fade and may fire the
 * highlighted door trigger. activeControllerIndex and waitUntilAdjustCentered are shared across
 * controllers, so only one hand aims at a time and each action needs the stick re-centered.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;

namespace Bowser
{
    /// <summary>
    /// Not a MonoBehaviour, so its owner must call Tick every frame and UpdateState whenever
    /// movement or turning permissions change.
    /// </summary>
    public class Teleport
    {
        /// <summary>
        /// Reset at the start of every Tick and set only when an aimed target is committed, so it
        /// is true for the frame of release only.
        /// </summary>
        public bool TeleportedThisFrame { get; private set; }
        public enum TeleportationState
        {
            /// <summary>
            /// RotationOnly still allows snap turns but blocks aiming, stepping back and
            /// committing; Disabled makes Tick return at once.
            /// </summary>
            Enabled, RotationOnly, Disabled
        }

        private TeleportData teleportData;
        private readonly NavMeshProximityHandler navMeshProximityHandler;
        private DoorTriggerHandler doorTriggerHandler;
        private Fade fade;
        private TeleportationState teleportationState;
        private GameObject baseObject;
        /// <summary>
        /// One pooled cylinder per arc segment; their count fixes how far the arc can reach, and
        /// they are visible only when debugShowRaycast is set.
        /// </summary>
        private GameObject[] arcObjects;

        public delegate void OnPlayerTeleportedHandler(Vector3 targetPosition);
        public event OnPlayerTeleportedHandler OnPlayerTeleported;

        private GameObject xrRig;
        private GameObject cam;
        private GameObject arrow;
        private LineRenderer beamRenderer;
        /// <summary>
        /// Target left by the last aiming frame; when it is null, releasing the stick only clears
        /// the active controller.
        /// </summary>
        private Vector3? teleportTarget;
        /// <summary>
        /// Reused buffer for RaycastNonAlloc, so hits beyond 16 on one segment are dropped.
        /// </summary>
        private RaycastHit[] raycastHits = new RaycastHit[16];
        private LayerMask beamLayerMask;

        /// <summary>
        /// Index into controllers of the hand that is aiming, or -1; desktop mode always uses index
        /// 1.
        /// </summary>
        private int activeControllerIndex = NO_CONTROLLER_ACTIVE;
        private RGXR_Device[] controllers = new RGXR_Device[] { RGXR_Device.LeftController, RGXR_Device.RightController };
        /// <summary>
        /// Per-controller latch: after any action that stick must drop below 0.3 magnitude before
        /// the controller can act again, so one push does not repeat every frame.
        /// </summary>
        private bool[] waitUntilAdjustCentered = new bool[2];
        private const int NO_CONTROLLER_ACTIVE = -1;

        public Teleport(
            TeleportData teleportData, NavMeshProximityHandler navMeshProximityHandler, 
            DoorTriggerHandler environmentTriggerHandler, Fade fade, LayerMask beamLayerMask)
        {
            this.teleportData = teleportData;
            this.navMeshProximityHandler = navMeshProximityHandler;
            this.doorTriggerHandler = environmentTriggerHandler;
            this.beamLayerMask = beamLayerMask;
            // Parent of the arc pieces, the beam and the arrow, so toggling it at the end of
            // ProcessTeleport shows or hides them together.
            baseObject = new GameObject("TeleportBaseObject");
            arcObjects = new GameObject[80];
            for (int i = 0; i < arcObjects.Length; i++)
            {
                GameObject o = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                GameObject.Destroy(o.GetComponent<Collider>());
                Find.ComponentOnGameObject<MeshRenderer>(this, o).sharedMaterial = teleportData.debugRaycastMaterial;
                Find.ComponentOnGameObject<Collider>(this, o).enabled = false;
                o.transform.SetParent(baseObject.transform);
                o.SetActive(false);
                arcObjects[i] = o;
            }
            beamRenderer = GameObject.Instantiate(teleportData.teleportBeamPrefab, baseObject.transform);
            beamRenderer.enabled = false;
            xrRig = teleportData.xrRig;
            cam = teleportData.mainCamera;
            this.fade = fade;
            arrow = GameObject.Instantiate(teleportData.arrowPrefab, baseObject.transform);
        }

        /// <summary>
        /// Disabled needs both flags; movement blocked with turning allowed gives RotationOnly;
        /// turning blocked alone still gives Enabled.
        /// </summary>
        public void UpdateState(bool isMovementDisabled, bool isTurningDisabled)
        {
            if (isMovementDisabled && isTurningDisabled)
            {
                SetTeleportationState(TeleportationState.Disabled);
            }
            else if (isMovementDisabled)
            {
                SetTeleportationState(TeleportationState.RotationOnly);
            }
            else
            {
                SetTeleportationState(TeleportationState.Enabled);
            }
        }

        private void SetTeleportationState(TeleportationState state)
        {
            teleportationState = state;
            // Dropping the pending target and hiding the arrow and beam means a later stick
            // release cannot teleport to a stale point.
            if (state == TeleportationState.Disabled || state == TeleportationState.RotationOnly)
            {
                teleportTarget = null;
                activeControllerIndex = NO_CONTROLLER_ACTIVE;
                arrow.SetActive(false);
                beamRenderer.enabled = false;
            }
            // Every state change, Enabled included, makes both sticks re-center before their next
            // action.
            for (int i = 0; i < controllers.Length; i++)
            {
                waitUntilAdjustCentered[i] = true;
            }
        }

        /// <summary>
        /// Yaw-only heading of the headset: its forward vector with y zeroed, so head pitch and
        /// roll do not tilt steps or turns.
        /// </summary>
        private Quaternion GetHMDPlaneRotation()
        {
            var forward = BowserXR.GetDeviceQuaternion(RGXR_Device.Hmd, RGXR_Quaternion.Device) * Vector3.forward;
            forward.y = 0;
            return Quaternion.LookRotation(forward);
        }

        public void Tick()
        {
            TeleportedThisFrame = false;
            if (teleportationState == TeleportationState.Disabled)
            {
                return;
            }
            // Desktop mode: Space stands in for pushing the stick forward, A and D for sideways
            // input that Ctrl suppresses, and the camera pose is the arc origin.
            if (!BowserApplication.VREnabled)
            {
                Vector2 stick = default;
                if (Keyboard.current != null)
                {
                    Keyboard keyboard = Keyboard.current;
                    stick.y = keyboard.spaceKey.isPressed ? 1 : 0;
                    if (!keyboard.ctrlKey.isPressed)
                    {
                        stick.x += keyboard.aKey.isPressed ? -1 : 0;
                        stick.x += keyboard.dKey.isPressed ? +1 : 0;
                    }
                }
                Vector3 position = cam.transform.position;
                Quaternion rotation = cam.transform.rotation;
                ProcessTeleport(1, stick, position, rotation);
            }
            else
            {
                // Both controllers run through ProcessTeleport every frame; the shared
                // activeControllerIndex decides which one may aim.
                for (int i = 0; i < controllers.Length; i++)
                {
                    var controller = controllers[i];
                    var stick = BowserXR.GetDeviceVector2(controller, RGXR_Vector2.Stick);
                    Vector3 position = BowserXR.GetDeviceVector3(controller, RGXR_Vector3.Device);
                    Quaternion rotation = BowserXR.GetDeviceQuaternion(controller, RGXR_Quaternion.Device);
                    ProcessTeleport(i, stick, position, rotation);
                }
            }
        }

        private void ProcessTeleport(int controllerIndex, Vector2 stick, Vector3 teleportArcOrigo, Quaternion teleportArcRotation)
        {
            // Below 0.3 magnitude counts as centered, above 0.7 as pulled; between them the stick
            // neither starts nor ends an action. Branches below are tried in order: latch, step
            // back, turn, commit, aim.
            var stickMag = stick.magnitude;
            bool isStickCentered = stickMag < 0.3f;
            bool joystickPulled = stickMag > 0.7f;
            // A forward push starts aiming, but the sideways test is tried first, so with no hand
            // aiming a diagonal like (0.75, 0.6) turns rather than aims.
            bool topActivation = teleportationState != TeleportationState.RotationOnly && joystickPulled && stick.y > 0.0f;
            bool isTeleportActivation = teleportationState != TeleportationState.RotationOnly && activeControllerIndex == controllerIndex && isStickCentered;
            bool isTeleportTargeting = teleportationState != TeleportationState.RotationOnly && activeControllerIndex == NO_CONTROLLER_ACTIVE && joystickPulled && stick.y < -0.7f;
            bool isRotationAdjusting = activeControllerIndex == NO_CONTROLLER_ACTIVE && joystickPulled && Mathf.Abs(stick.x) > 0.7f;

            Vector3? nextTeleportTarget = null;
            bool showBase = false;
            // While latched nothing else runs for this controller, though the end of the method
            // can still clear teleportTarget and hide baseObject.
            if (waitUntilAdjustCentered[controllerIndex])
            {
                if (isStickCentered)
                {
                    waitUntilAdjustCentered[controllerIndex] = false;
                }
            }
            else if (isTeleportTargeting)
            {
                waitUntilAdjustCentered[controllerIndex] = true;
                // This branch requires stick.y below -0.7, so sign is always -1 and the rig moves
                // 0.5 units against the headset heading, keeping its rotation.
                float sign = stick.y > 0.0f ? 1f : -1f;
                var offset = GetHMDPlaneRotation() * Vector3.forward * sign * 0.5f;
                var newTarget = xrRig.transform.position + offset;
                // The step is snapped within maxNavMeshAdjustment; if no NavMesh point is found it
                // is skipped without feedback.
                var adjustedTarget = AdjustPosition(newTarget, teleportData.maxNavMeshAdjustment);
                if (adjustedTarget != null)
                {
                    TeleportCameraTo(adjustedTarget.Value, xrRig.transform.localRotation);
                }
            }
            else if (isRotationAdjusting)
            {
                waitUntilAdjustCentered[controllerIndex] = true;
                float rotateSign = stick.x > 0.0f ? 1f : -1f;
                // The heading is divided out again inside TeleportCameraWithRelativeRotationTo, so
                // since all these rotations are yaw about up, the rig itself turns by 45 degrees.
                Quaternion relativeAdjustRotation = GetHMDPlaneRotation() * Quaternion.AngleAxis(45f * rotateSign, Vector3.up);
                // Using the camera's horizontal position as the target makes the turn pivot around
                // the head instead of the rig origin.
                Vector3 newAvatarPosition = cam.transform.position;
                newAvatarPosition.y = xrRig.transform.localPosition.y;
                TeleportCameraWithRelativeRotationTo(newAvatarPosition, relativeAdjustRotation);
                
                
                // Correct for NavMesh
                if (!navMeshProximityHandler.GetPointInAreaOnNavMesh(xrRig.transform.position, out Vector3 hitPosition))
                {
                    teleportData.xrRig.transform.position = hitPosition;
                }
            }
            else if (isTeleportActivation)
            {
                // Commits the stored target with the arrow's yaw as the new facing, and lets the
                // highlighted door trigger fire once the fade completes.
                if (teleportTarget != null)
                {
                    TeleportCameraWithRelativeRotationTo(teleportTarget.Value, arrow.transform.localRotation, true);
                    TeleportedThisFrame = true;
                }
                // Cleared whether or not a target existed, so releasing over an invalid spot just
                // cancels aiming.
                activeControllerIndex = NO_CONTROLLER_ACTIVE;
            }
            else if (activeControllerIndex == controllerIndex || topActivation)
            {
                // Claiming the active index blocks the other hand's aiming, stepping and turning
                // until this stick is released.
                activeControllerIndex = controllerIndex;
                // Simple ballistic arc: velocity starts at 0.25 along the pointer's forward and
                // loses 0.01 in y per segment. Example: aiming level, after 25 segments the arc is
                // 6.25 ahead and has dropped 3.25.
                Vector3 step = -new Vector3(0f, 0.01f, 0f); // gravity and resolution
                Vector3 speed = teleportArcRotation * new Vector3(0, 0, 0.25f);
                Vector3 posOffset = Vector3.zero;
                float width = 0.01f;
                RaycastHit? hit = null;
                RaycastHit? forceHit = null;
                bool blockedByDoorTrigger = false;
                for (int i = 0; i < arcObjects.Length; i++)
                {
                    Transform child = arcObjects[i].transform;
                    speed += step;
                    Vector3 p1 = teleportArcOrigo + posOffset;
                    posOffset += speed;
                    Vector3 p2 = teleportArcOrigo + posOffset;
                    // Segments are placed and raycast only up to the first hit; the remaining
                    // cylinders are hidden.
                    if (hit == null)
                    {
                        child.localPosition = (p1 + p2) / 2; // Location
                        // A cylinder's long axis is y, so the 90-degree x turn lays it along the
                        // velocity; y scale is half the segment length because a unit cylinder is
                        // two units tall.
                        child.transform.localRotation = Quaternion.LookRotation(speed) * Quaternion.Euler(90, 0, 0);
                        child.transform.localScale = new Vector3(width, speed.magnitude / 2, width); // Stretching
                        child.gameObject.SetActive(teleportData.debugShowRaycast);
                        Vector3 direction = p2 - p1;
                        float length = direction.magnitude;
                        direction /= length;
                        if (RaycastGetClosestHit(p1, direction, out RaycastHit h, length, beamLayerMask))
                        {
                            // Door triggers end the arc at the point on the trigger collider
                            // closest to the hit.
                            if (doorTriggerHandler.IsColliderADoorTrigger(h.collider))
                            {
                                blockedByDoorTrigger = true;
                                hit = new RaycastHit() { point = h.collider.ClosestPoint(h.point) };
                            }
                            else
                            {
                                hit = h;
                            }
                        }
                    }
                    else
                    {
                        child.gameObject.SetActive(false);
                    }
                }
                if (hit != null)
                {
                    showBase = true;
                    // Door-trigger hits may snap to a NavMesh point at any distance, other hits
                    // only within maxNavMeshAdjustment; a failed snap switches to the bad-position
                    // beam and hides the arrow.
                    Vector3? adjustedPosition = AdjustPosition(hit.Value.point, blockedByDoorTrigger ? Mathf.Infinity : teleportData.maxNavMeshAdjustment);
                    if (adjustedPosition == null && forceHit != null)
                    {
                        adjustedPosition = forceHit.Value.point;
                    }
                    if (adjustedPosition != null)
                    {
                        nextTeleportTarget = adjustedPosition;
                        // Arrow yaw is the stick direction rotated by the pointer and flattened,
                        // so a straight-forward push faces where the controller points.
                        Vector3 relativeRotation = teleportArcRotation * new Vector3(stick.x, 0.0f, stick.y);
                        relativeRotation.y = 0.0f;
                        Quaternion teleportRotation = Quaternion.LookRotation(relativeRotation);
                        beamRenderer.material = teleportData.beamMaterial;
                        arrow.transform.localPosition = nextTeleportTarget.Value;
                        arrow.transform.localRotation = teleportRotation;
                        arrow.SetActive(true);

                        HighlightTeleportationTriggers(nextTeleportTarget.Value);
                    }
                    else
                    {
                        beamRenderer.material = teleportData.badPositionBeamMaterial;
                        arrow.SetActive(false);
                        doorTriggerHandler.UpdateHighlightedTrigger(null);
                    }
                }
                // The beam ends at the snapped target if there is one, else at the raw hit, and is
                // hidden when the arc hit nothing.
                if (nextTeleportTarget != null)
                {
                    DrawTeleportBeam(teleportArcOrigo, teleportArcRotation, nextTeleportTarget.Value);
                }
                else if (hit != null)
                {
                    DrawTeleportBeam(teleportArcOrigo, teleportArcRotation, hit.Value.point);
                }
                else
                {
                    beamRenderer.enabled = false;
                }
                
            }
            // Only the aiming hand, or any hand when none aims, may write the shared target and
            // base visibility, so the idle hand does not wipe the aiming hand's target.
            if (activeControllerIndex == controllerIndex || activeControllerIndex == NO_CONTROLLER_ACTIVE)
            {
                teleportTarget = nextTeleportTarget;
                this.baseObject.SetActive(showBase);
            }
            return;
        }

        /// <summary>
        /// Quadratic Bezier whose control point is the midpoint raised by angleToHeightCurve,
        /// sampled at the pointer's angle from straight down divided by 180, times
        /// angleToHeightScalar. Pointing level samples the curve at 0.5.
        /// </summary>
        private void DrawTeleportBeam(Vector3 startPoint, Quaternion originRotation, Vector3 endPoint)
        {

            beamRenderer.enabled = true;
            Vector3 beamBezierTransitionMiddle = startPoint + ((endPoint - startPoint) / 2);
            float angle = Vector3.Angle(originRotation * Vector3.forward, Vector3.down);
            beamBezierTransitionMiddle.y += teleportData.angleToHeightCurve.Evaluate(angle / 180.0f) *
                teleportData.angleToHeightScalar;
            beamRenderer.positionCount = teleportData.bezierCurvePoints;

            float t = 0f;
            Vector3 b = new Vector3(0.0f, 0.0f, 0.0f);
            for (int i = 0; i < beamRenderer.positionCount; i++)
            {
                // Calculating teleport Beam bezier points
                b = (1 - t) * (1 - t) * startPoint +
                    2 * (1 - t) * t * beamBezierTransitionMiddle +
                    t * t * endPoint;
                beamRenderer.SetPosition(i, b);
                // Stepping t by 1/(count-1) puts the first point at t=0 and the last at t=1, so
                // the beam meets both ends; with 100 points the step is about 0.0101.
                t += (1 / (float)(beamRenderer.positionCount - 1));
            }
        }

        /// <summary>
        /// RaycastNonAlloc does not return hits in distance order, so the nearest is found by
        /// scanning; the return value says whether anything was hit.
        /// </summary>
        private bool RaycastGetClosestHit(Vector3 origin, Vector3 direction, out RaycastHit closestHit, float length, LayerMask layerMask)
        {
            closestHit = default;
            float minDistance = float.MaxValue;
            int numHits = Physics.RaycastNonAlloc(origin, direction, raycastHits, length, layerMask);
            for (int i = 0; i < numHits; i++)
            {
                var hit = raycastHits[i];
                if (hit.distance < minDistance)
                {
                    closestHit = hit;
                    minDistance = hit.distance;
                }
            }
            return numHits > 0;
        }

        /// <summary>
        /// Highlights the nearest trigger on teleportTriggersLayerMask within teleportTriggerRadius
        /// of the target, or clears the highlight.
        /// </summary>
        private void HighlightTeleportationTriggers(Vector3 targetLocation)
        {
            if (doorTriggerHandler.TryGetClosestTrigger(targetLocation, teleportData.teleportTriggerRadius, (int)teleportData.teleportTriggersLayerMask, out IDoorTrigger target))
            {
                doorTriggerHandler.UpdateHighlightedTrigger(target);
            }
            else
            {
                doorTriggerHandler.UpdateHighlightedTrigger(null);
            }
        }

        /// <summary>
        /// Converts a target for the camera into a rig pose. The rig yaw is multiplied by
        /// relativeRotation with the current headset yaw divided out. The camera's horizontal
        /// offset inside the rig, rotated to that new yaw, is then subtracted so the head, not the
        /// rig origin, lands on target.
        /// </summary>
        private void TeleportCameraWithRelativeRotationTo(Vector3 target, Quaternion relativeRotation, 
            bool allowDoorTrigger = false, bool instant = false)
        {
            Quaternion currentHmdPlaneRotation = GetHMDPlaneRotation();
            Quaternion newLocalRigRotation = xrRig.transform.localRotation * relativeRotation * Quaternion.Inverse(currentHmdPlaneRotation);
            // This needs to be corrected for by calculating the camera's offset from the center of the xr rig (relative translation from camera is not zero).
            Vector3 offsetFromCameraToXrRigCenter = newLocalRigRotation * cam.transform.localPosition;
            offsetFromCameraToXrRigCenter.y = 0.0f;
            Vector3 newPosition = target - offsetFromCameraToXrRigCenter;
            TeleportCameraTo(newPosition, newLocalRigRotation, allowDoorTrigger, instant);
        }

        /// <summary>
        /// With instant the rig moves at once and OnPlayerTeleported is not raised; otherwise the
        /// move and the event go in one callback to fade.FadeInOut and the optional door trigger in
        /// the other.
        /// </summary>
        public void TeleportCameraTo(Vector3 target, Quaternion rotation, 
            bool allowDoorTrigger = false, bool instant = false, bool alignCameraView = false)
        {
            if (instant)
            {
                MoveXRRig(target, rotation, alignCameraView);
                return;
            }
            fade.FadeInOut(Fade.Priority.Teleport, () =>
            {
                MoveXRRig(target, rotation, alignCameraView);
                OnPlayerTeleported?.Invoke(target);
            }, () =>
            {
                if (allowDoorTrigger)
                {
                    TriggerHighlightedDoorTrigger(target);
                }
            }, 0f, 0f);
        }

        /// <summary>
        /// alignCameraView then yaws the rig by the signed angle from the flattened camera forward
        /// to the rig forward, so the camera looks along the requested rotation.
        /// </summary>
        private void MoveXRRig(Vector3 position, Quaternion rotation, bool alignCameraView)
        {
            xrRig.transform.localPosition = position;
            xrRig.transform.localRotation = rotation;
            if (alignCameraView)
            {
                float angle = Vector3.SignedAngle(Vector3.ProjectOnPlane(cam.transform.forward, xrRig.transform.up), xrRig.transform.forward, xrRig.transform.up);
                xrRig.transform.Rotate(0, angle, 0, Space.World);
            }
        }

        private void TriggerHighlightedDoorTrigger(Vector3 target)
        {
            doorTriggerHandler.TriggerHighlightedTrigger(target);
        }

        /// <summary>
        /// When restrictedToNavMesh is set, returns the nearest NavMesh point in any area within
        /// maxAdjustDistance, or null if none is found; otherwise returns pos unchanged.
        /// </summary>
        public Vector3? AdjustPosition(Vector3 pos, float maxAdjustDistance)
        {
            if (teleportData.restrictedToNavMesh)
            {
                if (NavMesh.SamplePosition(pos, out NavMeshHit hit, maxAdjustDistance, ~0))
                {
                    return hit.position;
                }
                return default;
            }
            return pos;
        }

        public void OnDeactivate()
        {
            beamRenderer.enabled = false;
            arrow.SetActive(false);
        }

        /// <summary>
        /// No fade and no OnPlayerTeleported; position is set in local space while rotation is set
        /// in world space.
        /// </summary>
        public void ForcePositionTo(Vector3 avatarAnchorPosition, Quaternion avatarAnchorRotation)
        {
            xrRig.transform.localPosition = avatarAnchorPosition;
            xrRig.transform.rotation = avatarAnchorRotation;
        }

        public void ForcePositionTo(Vector3 avatarAnchorPosition)
        {
            xrRig.transform.localPosition = avatarAnchorPosition;
        }

        public void ForceRotationTo(Quaternion avatarAnchorRotation)
        {
            xrRig.transform.localRotation = avatarAnchorRotation;
        }

        /// <summary>
        /// Multiplying on the right applies the rotation about the rig's own axes.
        /// </summary>
        public void AddRotation(Quaternion rotation)
        {
            xrRig.transform.localRotation = xrRig.transform.localRotation * rotation;
        }

        public Transform GetXrRigTransform()
        {
            return xrRig.transform;
        }
    } 
}
