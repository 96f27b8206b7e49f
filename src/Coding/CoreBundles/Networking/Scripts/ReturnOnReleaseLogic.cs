/*
 * Puts a grabbable object back at a fixed pose and makes its Rigidbody kinematic, once at
 * construction and again whenever a local or remote grab ends. The pose comes from
 * ReturnOnReleaseData, in world space or relative to the parent depending on localRespawnPosition.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class ReturnOnReleaseLogic
    {
        private ReturnOnReleaseData data;
        private Rigidbody physicsBody;

        public ReturnOnReleaseLogic(ReturnOnReleaseData data, GrabbableData grabbable)
        {
            this.data = data;
            physicsBody = Find.ComponentOnGameObject<Rigidbody>(this, data.gameObject);
            grabbable.OnGrabEnd += OnGrabEnd;
            grabbable.OnRemoteGrabEnd += OnRemoteGrabEnd;
            Respawn();
        }

        private void OnRemoteGrabEnd()
        {
            Respawn();
        }

        private void OnGrabEnd(Vector3 throwForce)
        {
            Respawn();
        }

        private void Respawn()
        {
            // Made kinematic first, so physics no longer moves the body away from the pose set
            // below.
            physicsBody.isKinematic = true;

            if(!data.localRespawnPosition)
            {
                data.transform.position = data.respawnPosition;
                data.transform.rotation = Quaternion.Euler(data.respawnRotation);
            }
            else
            {
                data.transform.localPosition = data.respawnPosition;
                data.transform.localRotation = Quaternion.Euler(data.respawnRotation);
            }
        }
    }
}
