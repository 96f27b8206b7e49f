/*
 * Lets callers force movement and turning off, teleport the camera, set the avatar anchor position
 * or rotation directly, and get the XR rig transform.
 */
using UnityEngine;
using Bowser.Core;

namespace Bowser
{
    public interface IMovementManager
    {
        void ForceMoveAndTurnDisabled(bool newForceMovementDisabled, bool newForceTurningDisabled);
        void TeleportCameraTo(Vector3 position, Quaternion rotation);
        void ForceRotationTo(Quaternion avatarAnchorRotation);
        Transform GetXrRigTransform();
        void ForcePositionTo(Vector3 avatarAnchorPosition);
    }
}
