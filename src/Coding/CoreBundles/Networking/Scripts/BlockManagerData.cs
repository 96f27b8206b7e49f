using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser
{
    // This class does not contain any logic. Its sole purpose is to act as a holder for all properties used by all
    // block manager components. - See BlockManagerHandler.cs
    public class BlockManagerData : MonoBehaviour
    {
        public PhotonView photonView;
        [HideInInspector] public Action<PhotonMessageInfo, int, bool> OnBlockedRPC;
        public string blockServiceURL = "/userBlocks/secure";

        /// <summary>
        /// Photon finds this RPC by its method name, so renaming it breaks every sender. The method
        /// only forwards the call to whoever set OnBlockedRPC.
        /// </summary>
        [PunRPC]
        public void BowserBlockedPlayerRPC(int blockedPlayer, bool blocked, PhotonMessageInfo info)
        {
            OnBlockedRPC?.Invoke(info, blockedPlayer, blocked);
        }

        /// <summary>
        /// Once the callback is dropped, RPCs that still arrive here invoke nothing.
        /// </summary>
        public void Stop()
        {
            photonView.ObservedComponents.Clear();
            OnBlockedRPC = null;
        }
    }
}
