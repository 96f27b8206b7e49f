/*
 * Handles grabbing for one hand: it tracks the throw anchor's recent linear and angular velocity,
 * scans for something to grab, highlights the best candidate and performs grabs. Tick records one
 * velocity sample per frame into five-slot ring buffers, which GetHandMovementSpeed and
 * GetHandAngularSpeed average. CheckForGrabbablesInRange sphere-casts along the grab root's
 * forward axis, turns hits into GrabTarget candidates, trims them by distance and blockers, and
 * keeps the highest-scoring one in closestGrabTarget while moving this hand's highlight request
 * onto it. TryGrabbingClosest then grabs that stored target through GrabbableHandler, so it
 * depends on a prior scan.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using System.Linq;

namespace Bowser.Core
{
    public class PlayerHandPhysics
    {
        /// <summary>
        /// Sphere-cast length in VR; without VR the longer constant is used.
        /// </summary>
        const float DISTANT_GRAB_RANGE = 10f;
        const float NONE_VR_DISTANT_GRAB_RANGE = 300f;

        Transform throwAnchor;
        /// <summary>
        /// Size of both velocity ring buffers; the averages cover this many frames.
        /// </summary>
        int numMovesTracked = 5;
        Vector3[] trackedMoves;
        Vector3 previousPosition;

        Vector3[] trackedRotations;
        Quaternion previousRotation;

        /// <summary>
        /// Next slot to write in both buffers; it is shared, so the linear and angular samples from
        /// the same frame land at the same index.
        /// </summary>
        int currentTrackedMove;

        GrabberData grabberData;
        LocalPlayer localPlayer;
        private RGXR_Device inputDevice;

        GrabbableHandler grabbableHandler;

        /// <summary>
        /// Fixed hit buffer for SphereCastNonAlloc: at most 32 hits are considered per scan, and
        /// further hits are dropped.
        /// </summary>
        RaycastHit[] raycastHits = new RaycastHit[32];

        /// <summary>
        /// One candidate from a scan: exactly one of grabbableData or grabTrigger is set
        /// (TryGrabbing fills only grabbableData and highlightData). totalScore decides the ranking
        /// and distance is used for range trimming.
        /// </summary>
        public struct GrabTarget
        {
            public GrabbableData grabbableData;
            public GrabTriggerData grabTrigger;
            public HighlightData highlightData;
            public float grabTargetBias;
            public Vector3 targetPosition;
            public float distance;
            public float proximityScore;
            public float directionScore;
            public float totalScore;
            public bool usingDistance;
        }
        List<GrabTarget> validCollidersHit = new List<GrabTarget>();
        /// <summary>
        /// Distance of the nearest accepted candidate in the current scan; reset at the start of
        /// each scan.
        /// </summary>
        float smallestDistance = Mathf.Infinity;

        int grabbingLayerMask;
        /// <summary>
        /// Result of the last scan, or null; read by TryGrabbingClosest and cleared after a
        /// successful grab.
        /// </summary>
        GrabTarget? closestGrabTarget;
        Handedness handedness;
        /// <summary>
        /// This hand's key in HighlightData request sets, so both hands can highlight the same
        /// object independently.
        /// </summary>
        private HighlightData.HighlightSource highlightSource;

        public PlayerHandPhysics(GrabbableHandler grabbableHandler, Transform throwAnchor, GrabberData grabberData, LocalPlayer localPlayer, RGXR_Device inputDevice, LayerMask grabbablesLayerMask)
        {
            this.throwAnchor = throwAnchor;
            trackedMoves = new Vector3[numMovesTracked];
            trackedRotations = new Vector3[numMovesTracked];
            // Seeding from the anchor's current pose keeps the first Tick from recording a jump
            // from the origin.
            previousPosition = throwAnchor.transform.position;
            previousRotation = throwAnchor.transform.rotation;
            grabbingLayerMask = grabbablesLayerMask.value;
            this.grabberData = grabberData;
            this.localPlayer = localPlayer;
            this.inputDevice = inputDevice;
            this.grabbableHandler = grabbableHandler;
            handedness = HandednessUtil.FromDevice(inputDevice);
            highlightSource = handedness == Handedness.Left ? HighlightData.HighlightSource.LeftHand : HighlightData.HighlightSource.RightHand;
        }

        /// <summary>
        /// Set only by EnableGrabbablesDebug; it gates the widget update in
        /// CheckForGrabbablesInRange.
        /// </summary>
        bool debuggingEnabled;

        public void EnableGrabbablesDebug(GrabbablesWidget debugWidgetPrefab)
        {
            debuggingEnabled = true;

            // The widget is stored on the constructor's grabberData, while scans read it from the
            // grabberData they are given.
            grabberData.grabbableDebugWidget = UnityEngine.Object.Instantiate(debugWidgetPrefab);
            grabberData.grabbableDebugWidget.Setup(grabberData);
        }

        public void Tick()
        {
            var currentPosition = throwAnchor.transform.position;
            // Stores velocity, not displacement: moving 0.02 m in a 0.01 s frame stores 2 m/s
            // along the direction of movement.
            trackedMoves[currentTrackedMove] = (currentPosition - previousPosition) / Time.deltaTime;
            previousPosition = currentPosition;

            var currentRotation = throwAnchor.transform.rotation;
            // World-space rotation applied since the last frame (current = delta * previous).
            var rotationDelta = currentRotation * Quaternion.Inverse(previousRotation);
            trackedRotations[currentTrackedMove] = ToAngularVelocity(rotationDelta) / Time.deltaTime;
            previousRotation = currentRotation;

            // Wraps through 0..4, overwriting the oldest sample.
            currentTrackedMove = (currentTrackedMove + 1) % numMovesTracked;
        }

        /// <summary>
        /// Returns true when a target was selected and false otherwise. With grabbingDisabled the
        /// cast is skipped, but the target and its highlight are still cleared. The grabberData
        /// parameter shadows the field of the same name.
        /// </summary>
        public bool CheckForGrabbablesInRange(GrabberData grabberData, RGXR_Device grabbingDevice, bool grabbingDisabled = false)
        {
            var grabBlocked = false;
            validCollidersHit.Clear();
            smallestDistance = Mathf.Infinity;
            var closestGrabBlockingSurface = Mathf.Infinity;

            // Kept so the highlight can be moved from the previous target to the new one at the
            // end.
            var oldTarget = closestGrabTarget;

            if (!grabbingDisabled)
            {
                Vector3 rootPos = grabberData.transform.position;
                float distantGrabRange = BowserApplication.VREnabled ? DISTANT_GRAB_RANGE : NONE_VR_DISTANT_GRAB_RANGE;

                // The cast starts at the grabber position, so objects behind the hand are found
                // only if they already overlap the sphere when the cast starts.
                int hits = Physics.SphereCastNonAlloc(rootPos, grabberData.grabRadius, grabberData.grabRoot.forward, raycastHits, distantGrabRange, grabbingLayerMask);
                for (int i = 0; i < hits; i++)
                {
                    RaycastHit hit = raycastHits[i];
                    var col = hit.collider;
                    if (col == null) continue;

                    var grabbableData = col.gameObject.GetComponentInParent<GrabbableData>();
                    var grabTrigger = col.gameObject.GetComponentInParent<GrabTriggerData>();
                    var grabbableBlocker = col.gameObject.GetComponentInParent<GrabbableBlockerData>();

                    // Eligible if this client is not holding it, or if this player holds it in the
                    // other hand and two-hand grabbing is allowed; false when there is no
                    // GrabbableData.
                    var inOneHand = grabbableData != null && (!grabbableData.IsLocallyGrabbed || (grabbableData.IsLocallyGrabbed && grabbableData.allowTwoHandGrab && !(grabbableData.HeldByHand == handedness)));
                    var objPos = grabbableData != null && grabbableData.customGrabCenter != null ? grabbableData.customGrabCenter.position : col.transform.position;

                    // Blockers are measured at the surface point that was hit, not at their
                    // transform.
                    if (grabbableBlocker)
                    {
                        objPos = hit.point;
                    }
                     
                    Vector3 dirToCollider = objPos - rootPos;
                    // 180 when the object is straight ahead of the grab root, 0 when it is
                    // directly behind.
                    float directionScore = 180f - Vector3.Angle(dirToCollider, grabberData.grabRoot.forward);
                    float distanceToCollider = Vector3.Distance(rootPos, objPos);

                    // The +1000 lifts near-grab scores above any direction score, which is at most
                    // 180: for example, maxNoneDistanceGrab 0.3 and distance 0.1 give 1000.2.
                    float proximityScore = grabberData.maxNoneDistanceGrab - distanceToCollider + 1000f;
                    bool isForcedNearGrab = distanceToCollider < grabberData.forceUseDistanceThreshold;

                    // Inside forceUseDistanceThreshold a candidate ranks by closeness and, given
                    // the 1000 offset, sits above direction-ranked ones; further out, candidates
                    // rank by how well they line up with the pointing direction.
                    float totalScore = isForcedNearGrab ? proximityScore : directionScore;

                    // A GrabbableData that fails any of these checks falls through to the trigger
                    // and blocker branches below.
                    if (grabbableData != null && grabbableData.localGrabbingEnabled && inOneHand && !grabbableData.IsRemoteGrabbed)
                    {
                        bool grabbingMatchesHand;
                        // Both always matches, LeftHandOnly matches only the left device and
                        // RightHandOnly only the right; every other combination reaches default
                        // and is rejected.
                        switch (grabbableData.canBeGrabbedBy)
                        {
                            case CanBeGrabbedBy.Both:
                            case CanBeGrabbedBy.LeftHandOnly when grabbingDevice == RGXR_Device.Left:
                                grabbingMatchesHand = true;
                                break;

                            case CanBeGrabbedBy.RightHandOnly:
                                grabbingMatchesHand = grabbingDevice == RGXR_Device.Right;
                                break;

                            default:
                                grabbingMatchesHand = false;
                                break;
                        }

                        bool grabbingWithinRangeCheck = true;

                        if (!grabbableData.distanceGrabEnabled)
                        {
                            // Unity reports a zero hit point for colliders already overlapping the
                            // sphere when the cast starts, so those always count as in reach;
                            // otherwise the object must be within maxNoneDistanceGrab.
                            grabbingWithinRangeCheck = hit.point == Vector3.zero || distanceToCollider < grabberData.maxNoneDistanceGrab;
                        }
                        else if (distanceToCollider > grabbableData.maxDistanceGrab && BowserApplication.VREnabled)
                        {
                            // With distance grab on, the per-object limit applies only in VR;
                            // outside VR the cast length is the only limit.
                            grabbingWithinRangeCheck = false;
                        }

                        bool creatorGrabbable = true;
                        // When online, objects flagged creatorOnlyGrabbable can be grabbed only by
                        // the client whose actor created their PhotonView.
                        if (!PhotonNetwork.OfflineMode && grabbableData.creatorOnlyGrabbable && grabbableData.photonView.CreatorActorNr != PhotonNetwork.LocalPlayer.ActorNumber)
                        {
                            creatorGrabbable = false;
                        }

                        if (grabbingMatchesHand && grabbingWithinRangeCheck && creatorGrabbable)
                        {
                            // Tracks the nearest accepted candidate, which anchors the range
                            // cutoff after the loop.
                            smallestDistance = Mathf.Min(distanceToCollider, smallestDistance);
                            validCollidersHit.Add(new GrabTarget 
                            { grabbableData = grabbableData, grabTargetBias = grabbableData.grabTargetScalarBias, highlightData = grabbableData.highlightData, directionScore = directionScore, proximityScore = proximityScore, totalScore = totalScore, usingDistance = isForcedNearGrab, distance = distanceToCollider, targetPosition = objPos });
                        }
                    }
                    else if (grabTrigger != null && grabTrigger.enabled)
                    {
                        bool grabbingWithinRangeCheck = true;
                        // The trigger's range test uses its transform position, while the
                        // candidate stores the hit-based distance used for trimming and scoring.
                        float distance = Vector3.Distance(rootPos, grabTrigger.gameObject.transform.position);

                        if (!grabTrigger.distanceGrabEnabled)
                        {
                            grabbingWithinRangeCheck = hit.point == Vector3.zero || distance < grabberData.maxNoneDistanceGrab;
                        }
                        else if (distance > grabTrigger.maxDistanceGrab && BowserApplication.VREnabled)
                        {
                            grabbingWithinRangeCheck = false;
                        }

                        if (grabbingWithinRangeCheck)
                        { 
                            smallestDistance = Mathf.Min(distanceToCollider, smallestDistance);
                            // Triggers get a fixed bias of 1 and carry the trigger's own
                            // highlight.
                            validCollidersHit.Add(new GrabTarget { grabTrigger = grabTrigger, grabTargetBias = 1, highlightData = grabTrigger.HighlightData, directionScore = directionScore, proximityScore = proximityScore, totalScore = totalScore, usingDistance = isForcedNearGrab, distance = distanceToCollider, targetPosition = objPos });
                        }
                    }
                    else if (grabbableBlocker)
                    {
                        // Blockers are never candidates; only the nearest one is kept, so
                        // candidates behind it can be cut off.
                        closestGrabBlockingSurface = Mathf.Min(closestGrabBlockingSurface, distanceToCollider);
                    }
                }
            }

            if (validCollidersHit.Count > 0 && !grabbingDisabled)
            {
                // Example: a nearest candidate at 0.5 with maxDistanceRange 0.3 gives a cutoff of
                // 0.8; a blocker at 0.6 lowers it to 0.6, which drops a candidate at 0.7. A
                // blocker nearer than every candidate removes them all.
                var grabRangeFromClosestGrabbable = smallestDistance + grabberData.maxDistanceRange;
                grabRangeFromClosestGrabbable = Mathf.Min(grabRangeFromClosestGrabbable, closestGrabBlockingSurface);
                
                if (debuggingEnabled && grabberData.grabbableDebugWidget != null)
                {
                    // The widget receives the list before range trimming.
                    grabberData.grabbableDebugWidget.UpdateData(validCollidersHit, handedness == Handedness.Left);
                }

                // Iterating backwards keeps indices valid while removing.
                for (int i=validCollidersHit.Count- 1; i>=0; i--)
                {
                    if (validCollidersHit[i].distance > grabRangeFromClosestGrabbable)
                    {
                        validCollidersHit.RemoveAt(i);
                    }
                }

                if (validCollidersHit.Count > 0)
                {
                    validCollidersHit.Sort((GrabTarget a, GrabTarget b) =>
                    {
                        // Sorts by descending totalScore; ties have no guaranteed order, since
                        // List.Sort is unstable.
                        return b.totalScore.CompareTo(a.totalScore);
                    });

                    closestGrabTarget = validCollidersHit[0];

                    grabBlocked = true;
                }
                else
                {
                    closestGrabTarget = null;
                    grabBlocked = false;
                }
            }
            else
            {
                // No candidates, or grabbing is disabled: drop the target; grabBlocked stays
                // false.
                closestGrabTarget = null;
            }

            // Runs on every path, so a target that has vanished loses this hand's highlight
            // request.
            UpdateGrabHighlight(oldTarget, closestGrabTarget);

            return grabBlocked;
        }

        /// <summary>
        /// Used after a successful grab, so the grabbed object stops being highlighted by this hand
        /// and there is no stored target until the next scan.
        /// </summary>
        void ClearClosestGrabTarget()
        {
            if (closestGrabTarget.HasValue && closestGrabTarget.Value.highlightData != null)
            {
                closestGrabTarget.Value.highlightData.RemoveHighlightBy(highlightSource);
            }
            closestGrabTarget = null;
        }

        void UpdateGrabHighlight(GrabTarget? oldTarget, GrabTarget? grabTarget)
        {
            var oldHighlight = (oldTarget.HasValue ? oldTarget.Value.highlightData : null);
            var newHighlight = (grabTarget.HasValue ? grabTarget.Value.highlightData : null);
            // Requests change only when the highlighted object changes, so rescanning the same
            // target re-adds nothing; HighlightHandler applies the visual change on its next Tick.
            if (oldHighlight != newHighlight)
            {
                if (oldHighlight != null)
                {
                    oldHighlight.RemoveHighlightBy(highlightSource);
                }
                if (newHighlight != null)
                {
                    newHighlight.AddHighlightBy(highlightSource);
                }
            }
        }

        /// <summary>
        /// Returns the grabbed object or null; if no scan has stored a target, nothing happens.
        /// </summary>
        public GrabbableData TryGrabbingClosest(bool isGripInput, System.Action onGrabDenied)
        {
            if (closestGrabTarget is null) return null;
            var grabTarget = closestGrabTarget.Value;
            // Grip input always proceeds; other input proceeds only when the target accepts
            // GripAndTrigger.
            var firstMatch = isGripInput;

            if (grabTarget.grabbableData != null && grabTarget.grabbableData.grabInput == GrabInputType.GripAndTrigger)
            {
                firstMatch = true;
            } else if (grabTarget.grabTrigger != null && grabTarget.grabTrigger.grabInput == GrabInputType.GripAndTrigger)
            {
                firstMatch = true;
            }
            
            if (firstMatch) {
                var playerObj = localPlayer.PlayerData;
                // Attaches to this hand's grabber attach point on the local player.
                var grabAnchorTransform = playerObj.GetHandReferences(handedness).grabber.attachPoint;
                return Grab(grabTarget, grabAnchorTransform, onGrabDenied);
            }

            return null;
        }

        /// <summary>
        /// Grabs the given object without a scan and without the range, hand or creator checks; the
        /// stored target is cleared only if the grab succeeds.
        /// </summary>
        public GrabbableData TryGrabbing(GrabbableData grabbable, System.Action onGrabDenied)
        {
            var closestGrabTarget = new GrabTarget
            {
                grabbableData = grabbable,
                highlightData = grabbable.highlightData,
            };

            var playerObj = localPlayer.PlayerData;
            var grabAnchorTransform = playerObj.GetHandReferences(handedness).grabber.attachPoint;

            return Grab(closestGrabTarget, grabAnchorTransform, onGrabDenied);
        }

        /// <summary>
        /// Returns the held object on success and null on failure; onGrabDenied is passed through
        /// to GrabbableHandler.
        /// </summary>
        GrabbableData Grab(GrabTarget grabTarget, Transform attachPoint, System.Action onGrabDenied)
        {
            if (grabTarget.grabbableData != null)
            {
                var grabbable = grabTarget.grabbableData;
                if (grabbableHandler.Grab(grabbable, localPlayer, attachPoint, inputDevice, onGrabDenied))
                {
                    ClearClosestGrabTarget();
                    return grabbable;
                }
            }
            else if (grabTarget.grabTrigger != null)
            {
                var grabTrigger = grabTarget.grabTrigger;
                // Null when the trigger has no callback, for example after Stop, and then nothing
                // is grabbed.
                var grabbable = grabTrigger.OnGrab(localPlayer);

                if (grabbable != null)
                {
                    if (grabbableHandler.Grab(grabbable, localPlayer, attachPoint, inputDevice, onGrabDenied))
                    {
                        ClearClosestGrabTarget();
                        return grabbable;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Converts a rotation into a rotation vector in radians. ToAngleAxis yields 0..360
        /// degrees, so angles past 180 are flipped to take the short way: 350 becomes -10, which
        /// scales the axis by about -0.1745.
        /// </summary>
        Vector3 ToAngularVelocity(Quaternion quaternion)
        {
            quaternion.ToAngleAxis(out var angle, out var axis);
            if (angle > 180) angle -= 360;
            axis = axis * (angle * Mathf.Deg2Rad);
            return axis;
        }

        public Vector3 GetHandMovementSpeed()
        {
            if (trackedMoves == null) return Vector3.zero;
            return MeanValue(trackedMoves);
        }

        public Vector3 GetHandAngularSpeed()
        {
            return MeanValue(trackedRotations);
        }

        /// <summary>
        /// Averages every slot, including slots never written, so the mean is diluted right after
        /// construction: two samples of 5 m/s give 10 / 5 = 2 m/s.
        /// </summary>
        private Vector3 MeanValue(Vector3[] values)
        {
            var meanValue = Vector3.zero;

            for (int i = 0; i < values.Length; i++)
            {
                meanValue += values[i];
            }

            meanValue = meanValue / values.Length;
            return meanValue;
        }
    }
}
