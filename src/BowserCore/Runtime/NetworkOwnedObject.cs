/*
 * Reports local ownership: true in offline mode, when no PhotonView is assigned, or when this
 * client owns the view.
 */
using Photon.Pun;
using UnityEngine;

namespace Bowser.Core
{
    public class NetworkOwnedObject : MonoBehaviour, INetworkOwnedObject
    {
        [SerializeField] private PhotonView view;
        public bool IsMine => PhotonNetwork.OfflineMode || view == null || view.IsMine;
    }
}
