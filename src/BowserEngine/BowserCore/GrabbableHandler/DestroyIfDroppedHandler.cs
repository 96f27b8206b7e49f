using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Destroys grabbables with a DestroyIfDroppedData that lie dropped too low for too long, fall out of the world,
    /// or are forced to go. The owner destroys them; a client that is not the owner takes ownership first.
    /// </summary>
    public class DestroyIfDroppedHandler
    {
        public void RegisterInstance(GrabbableData grabbable)
        {
            DestroyIfDroppedData data = grabbable.destroyIfDropped;
            data.OnInstantiate = () =>
            {
                data.destroyTimer = 0;
                data.forceDestroy = false;
                data.takingOwnership = false;
            };
        }

        /// <summary>
        /// Destroys the grabbable after the delay, wherever it is.
        /// </summary>
        public void ForceDestroy(GrabbableData grabbable, float delay)
        {
            DestroyIfDroppedData data = grabbable.destroyIfDropped;
            data.forceDestroy = true;
            data.destroyTimer = delay;
        }

        public void TickActiveGrabbable(GrabbableData grabbable)
        {
            DestroyIfDroppedData data = grabbable.destroyIfDropped;
            bool destroy;
            if (data.forceDestroy)
            {
                data.destroyTimer -= Time.deltaTime;
                destroy = data.destroyTimer <= 0;
            }
            else if (!data.photonView.IsMine || grabbable.IsGrabbed)
            {
                data.destroyTimer = 0;
                return;
            }
            else
            {
                float height = grabbable.transform.position.y;
                data.destroyTimer = height < data.destroyBelowHeight ? data.destroyTimer + Time.deltaTime : 0;
                destroy = height < data.instantlyDestroyBelowHeight || data.destroyTimer >= data.destroyTimeout;
            }

            if (!destroy)
            {
                return;
            }
            if (data.photonView.IsMine)
            {
                PhotonNetwork.Destroy(grabbable.gameObject);
            }
            else if (!data.takingOwnership)
            {
                data.takingOwnership = true;
                data.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            }
        }
    }
}
