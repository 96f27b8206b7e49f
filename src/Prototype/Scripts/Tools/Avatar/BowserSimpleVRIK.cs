/*
 * Moves and turns a chest bone in every LateUpdate, using a tracked head and two hands. While the
 * head's up vector points above the horizon, its pose and the chest anchor's pose are saved;
 * otherwise the last saved values are reused. The root is yawed to the head's flat facing, and the
 * chest rotation is blended halfway between the anchor and its rest pose. Hands that move far from
 * their rest spots add yaw and roll, which swing the chest around the head.
 */
using UnityEngine;


namespace Bowser
{
    public class BowserSimpleVRIK : MonoBehaviour
    {
        [Header("Settings")]

        public float chestToHeadOffset = 0.5f;
        public float chestMinY = 1.35f;
        public float chestPitchSensitivity = 1f;

        [Tooltip("Once a hand moves beyond this distance away from its rest position then it affects torso rotation")]
        public float handAffectDistanceThreshold = 0.3f;

        [Tooltip("Hand affect grows from 0->1 by distance/this range. Low value = hand affects quickly, High = slowly")]
        public float handAffectMaxRange = 2f;

        public float handXToYawAngle = 20f;
        public float handYToRollAngle = 20f;
        public float handZToYawAngle = 20f;

        [Tooltip("This must be a transform that does not move & that parents the chest")]
        public Transform root;
        public Transform head;
        public Transform leftHand;
        public Transform rightHand;
        public Transform chest;

        [Tooltip("Create this by making a child of the torso then re-parenting to the head")]
        public Transform chestAnchor;

        [Header("Use ContextMenu to set")]

        public Quaternion chestRestRotation;

        public Vector3 chestRelativeToHeadRestPosition;

        public Vector3 leftHandRelativeToRootRestPosition;

        public Vector3 rightHandRelativeToRootRestPosition;

        private Vector3 lastValidHeadPosition;
        private Vector3 lastValidForward;
        private Vector3 lastValidChestPosition;
        private Quaternion lastValidChestRotation;

        private void LateUpdate()
        {
            SolveTorsoTransform();
        }

        private void SolveTorsoTransform()
        {
            Vector3 globalUp = Vector3.up;

            // Check if fully tracked!
            if(Vector3.Dot(head.up, globalUp) > 0f)
            {
                lastValidHeadPosition = head.position;
                lastValidChestPosition = chestAnchor.position;
                lastValidChestRotation = chestAnchor.rotation;
                lastValidForward = head.forward;
            }
            
            Vector3 referenceHeadPosition = lastValidHeadPosition;

            Vector3 expectedChestPosition = head.TransformPoint(chestRelativeToHeadRestPosition);
            Vector3 currentChestPosition = chestAnchor.position;

            // Halfway between where the anchor is now and where the rest offset from the live head
            // would put it.
            Vector3 chestPositionToUse = Vector3.Lerp(currentChestPosition, expectedChestPosition, 0.5f);

            Vector3 forwardToUse = lastValidForward;
            forwardToUse.y = 0f;
            
            // When the saved forward is near vertical, as when looking straight down, its flat
            // part is shorter than 0.1 and the root keeps its previous rotation.
            if(forwardToUse.sqrMagnitude > 0.01f)
            {
                forwardToUse.Normalize();
                Quaternion newRoot = Quaternion.LookRotation(forwardToUse, globalUp);
                root.rotation = newRoot;
            }

            // mostly depend on ratio of root's rotation
            Quaternion newChestLocalRotation = Quaternion.Slerp(Quaternion.Inverse(root.rotation) * lastValidChestRotation, chestRestRotation, .5f);
            chest.localRotation = newChestLocalRotation;

            float desiredChestYawAngle = 0f;
            float desiredChestRollAngle = 0f;

            // Hand positions are measured against the chest's horizontal position only, keeping
            // their own height, before they move into root space.
            Vector3 noYPosition = chestPositionToUse;
            noYPosition.y = 0f;
            EvaluateHand(root.InverseTransformPoint(leftHand.position - noYPosition), leftHandRelativeToRootRestPosition, -1f, -1f, ref desiredChestYawAngle, ref desiredChestRollAngle);
            EvaluateHand(root.InverseTransformPoint(rightHand.position - noYPosition), rightHandRelativeToRootRestPosition, 1f, 1f, ref desiredChestYawAngle, ref desiredChestRollAngle);
            
            Vector3 lossyScale = root.lossyScale;

            // Flips yaw when the root is mirrored along z.
            desiredChestYawAngle *= Mathf.Sign(lossyScale.z);

            Vector3 finalChestPosition = chestPositionToUse;
            Quaternion finalChestRotation = chest.rotation;

            var desiredChestRotation = Quaternion.AngleAxis(desiredChestYawAngle, globalUp);

            // Swings the chest about a vertical axis through the saved head position, so the chest
            // orbits the head instead of spinning in place.
            finalChestPosition = desiredChestRotation * (finalChestPosition - referenceHeadPosition) + referenceHeadPosition;
            finalChestRotation = desiredChestRotation * finalChestRotation;

            chest.SetPositionAndRotation(finalChestPosition, finalChestRotation);
            // Roll is applied last, around the chest's own forward axis through the same head
            // point.
            chest.RotateAround(referenceHeadPosition, chest.forward, desiredChestRollAngle);
        }

        private void EvaluateHand(Vector3 currentPosition, Vector3 restPosition, float ySign, float zSign, ref float chestYaw, ref float chestRoll)
        {
            float distanceFromRest = Vector3.Distance(currentPosition, restPosition);
            if(distanceFromRest < handAffectDistanceThreshold)
            {
                return;
            }

            Vector3 differenceFromRest = (currentPosition - restPosition);
            Vector3 directionFromRest = differenceFromRest.normalized;

            // Influence ramps from 0 at the threshold to 1 at the threshold plus the range. With
            // 0.3 and 2, a hand 1.3 away gives 0.5, so a move straight along root x adds 0.5 × 20
            // = 10 degrees of yaw.
            float handAffectVelocity = Mathf.Clamp01((distanceFromRest - handAffectDistanceThreshold) / handAffectMaxRange);
            directionFromRest *= handAffectVelocity;

            chestYaw += (directionFromRest.x * handXToYawAngle);
            // The left hand passes -1 for both signs, so forward, back, up and down moves turn the
            // chest opposite ways for each hand, while sideways moves add up the same way.
            chestYaw -= (directionFromRest.z * handZToYawAngle * zSign);
            chestRoll += (directionFromRest.y * handYToRollAngle * ySign);
        }

    }
}
