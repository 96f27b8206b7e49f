/*
 * Photon implementation of BowserRPCDelegate: each call goes through the assigned PhotonView to
 * all clients, to the other clients or to one player, and offline mode counts as simulated, so
 * senders run the calls locally instead.
 */
using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    [RequireComponent(typeof(PhotonView))]
    public class BowserPhotonRPCDelegate : BowserRPCDelegate
    {
        /// <summary>
        /// RequireComponent only guarantees that a PhotonView exists on the object; this field
        /// still has to be assigned in the inspector.
        /// </summary>
        [SerializeField] private PhotonView view;

        public override bool IsSimulatingRPC => PhotonNetwork.OfflineMode;
        public override void RPCToAll(string methodName, params object[] parameters)
        {
            view.RPC(methodName, RpcTarget.All, parameters);
        }

        public override void RPCToOthers(string methodName, params object[] parameters)
        {
            view.RPC(methodName, RpcTarget.Others, parameters);
        }

        public override void RPCToPlayer(string methodName, Photon.Realtime.Player targetPlayer, params object[] parameters)
        {
            view.RPC(methodName, targetPlayer, parameters);
        }

        public override bool IsPhotonViewMine() => view.IsMine;
    }
}
