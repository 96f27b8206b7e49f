/*
 * Inspector timings for the network heartbeat, plus two Photon RPC entry points that pass the
 * sender's actor number to delegates set by the heartbeat logic.
 */
using Photon.Pun;
using System;
using UnityEngine;

namespace Bowser.Core
{
    // Holds the properties of the network heartbeat and receives its RPCs. - See NetworkHeartbeatManager.cs
    public class NetworkHeartbeatManagerData : MonoBehaviour
    {
        public PhotonView photonView;
        [Tooltip("Seconds between two heartbeats sent to the others")]
        public float heartbeatFrequency = 1f;
        [Tooltip("Seconds without a heartbeat before a player shows as inactive")]
        public float inactivePlayerLimit = 3f;
        /// <summary>
        /// With the defaults, the alert shows after 4 seconds of master silence, before the
        /// takeover limit of 10.
        /// </summary>
        [Tooltip("Seconds without a heartbeat from the master before the alert shows")]
        public float showWarningAt = 4f;
        [Tooltip("Seconds without a heartbeat from the master before another player takes over")]
        public float masterTakeoverLimit = 10f;
        [Tooltip("Seconds between two takeover attempts")]
        public float masterTakeoverCooldown = 2f;
        [Tooltip("Localization key of the alert shown while the master is quiet")]
        public string hostAlertMessage;
        public bool debugHeartbeatMessages;

        /// <summary>
        /// Hidden from the inspector and assigned in code; while unassigned, a received RPC does
        /// nothing.
        /// </summary>
        [HideInInspector] public Action<int> onNetworkHeartbeatRPC;
        [HideInInspector] public Action<int> onForcePlayerNetworkInactiveRPC;

        [PunRPC]
        public void BowserNetworkHeartbeatRPC(PhotonMessageInfo info)
        {
            // The actor number is read from Photon's message info, not from any argument the
            // sender supplies.
            onNetworkHeartbeatRPC?.Invoke(info.Sender.ActorNumber);
        }

        [PunRPC]
        public void BowserForcePlayerNetworkInactiveRPC(PhotonMessageInfo info)
        {
            onForcePlayerNetworkInactiveRPC?.Invoke(info.Sender.ActorNumber);
        }
    }
}
