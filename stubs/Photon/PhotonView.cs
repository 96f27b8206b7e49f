// Stand-in for Photon PUN's PhotonView and RPCs. A view is found by its ViewID on each client; an RPC is
// routed by the server to the target clients of the room, and each client calls the [PunRPC] method of
// that name on the view's GameObject when it is serviced (RpcTarget.All runs on the sender at once).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others }

    public enum OwnershipOption { Fixed, Takeover, Request }

    public class PhotonView : MonoBehaviour
    {
        internal int ownerActorNr;

        /// <summary>Set by the scene for scene views; Instantiate sets it for instantiated ones (creator actor × 1000 + n).</summary>
        public int ViewID { get; set; }
        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public List<Component> ObservedComponents = new List<Component>();

        public int OwnerActorNr => ownerActorNr;
        public Player Owner => PhotonNetwork.CurrentRoom?.GetPlayer(ownerActorNr);
        public int CreatorActorNr => ViewID / 1000;
        /// <summary>The owner while it is in the room; else (scene views without owner too) the master client.</summary>
        public int ControllerActorNr => Owner != null ? ownerActorNr : PhotonNetwork.CurrentRoom?.MasterClientId ?? 0;
        public bool IsMine => PhotonNetwork.OfflineMode || (PhotonNetwork.InRoom && ControllerActorNr == PhotonNetwork.LocalPlayer.ActorNumber);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!CanSend(methodName)) return;
            if (target == RpcTarget.All) Execute(methodName, parameters, PhotonNetwork.LocalPlayer.ActorNumber, PhotonNetwork.ServerTimestamp);
            Send(methodName, parameters, actor => actor != PhotonNetwork.LocalPlayer.ActorNumber);
        }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters)
        {
            if (!CanSend(methodName)) return;
            if (targetPlayer.IsLocal) Execute(methodName, parameters, PhotonNetwork.LocalPlayer.ActorNumber, PhotonNetwork.ServerTimestamp);
            else Send(methodName, parameters, actor => actor == targetPlayer.ActorNumber);
        }

        public void TransferOwnership(Player newOwner) => TransferOwnership(newOwner.ActorNumber);

        /// <summary>Sets the owner here at once; the others get it when serviced.</summary>
        public void TransferOwnership(int newOwnerId)
        {
            ownerActorNr = newOwnerId;
            if (!PhotonNetwork.OfflineMode)
            {
                PhotonServer.SendEvent(PhotonNetwork.NetworkingClient, new PunEvent(PunEventKind.Ownership, ViewID, null, new object[] { newOwnerId }),
                    actor => actor != PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }

        private bool CanSend(string methodName)
        {
            if (PhotonNetwork.InRoom) return true;
            Debug.LogError($"RPC method '{methodName}' not sent: the client is not in a room.");
            return false;
        }

        private void Send(string methodName, object[] parameters, Func<int, bool> target)
        {
            if (PhotonNetwork.OfflineMode) return;
            PhotonServer.SendEvent(PhotonNetwork.NetworkingClient, new PunEvent(PunEventKind.Rpc, ViewID, methodName, parameters), target);
        }

        /// <summary>The live view with that ID on this client.</summary>
        internal static PhotonView Find(int viewId) =>
            Engine.AllGameObjects().SelectMany(g => g.GetComponents<PhotonView>()).FirstOrDefault(v => v.ViewID == viewId && v.awoken);

        /// <summary>PhotonNetwork's own client: an event the server delivered to it.</summary>
        internal static void Receive(PunEvent e)
        {
            PhotonView view = Find(e.ViewId);
            if (view == null)
            {
                Debug.LogError($"Received {e.Kind} {e.Method} for view ID {e.ViewId}, but there is no such PhotonView.");
                return;
            }
            switch (e.Kind)
            {
                case PunEventKind.Rpc:
                    view.Execute(e.Method, e.Parameters, e.Sender, e.ServerTimestamp);
                    break;
                case PunEventKind.Ownership:
                    view.ownerActorNr = (int)e.Parameters[0];
                    break;
            }
        }

        private void Execute(string methodName, object[] parameters, int sender, int serverTimestamp)
        {
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<PunRPC>() != null);
                if (method == null) continue;
                List<object> args = new List<object>(parameters ?? new object[0]);
                ParameterInfo[] declared = method.GetParameters();
                if (declared.Length == args.Count + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo))
                {
                    args.Add(new PhotonMessageInfo(PhotonNetwork.CurrentRoom?.GetPlayer(sender), serverTimestamp / 1000.0));
                }
                try
                {
                    method.Invoke(behaviour, args.ToArray());
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
                catch (ArgumentException e)
                {
                    Debug.LogError($"RPC {methodName} on view {ViewID} called with wrong parameters: {e.Message}");
                }
                return;
            }
            Debug.LogError($"PhotonView with ID {ViewID} has no [PunRPC] method {methodName}.");
        }
    }

    public enum PunEventKind { Rpc, Ownership }

    /// <summary>A PUN message from one client of a room to others: an RPC or an ownership change of a view.</summary>
    public sealed class PunEvent
    {
        internal PunEvent(PunEventKind kind, int viewId, string method, object[] parameters)
        {
            Kind = kind;
            ViewId = viewId;
            Method = method;
            Parameters = parameters ?? new object[0];
        }

        public PunEventKind Kind { get; }
        public int ViewId { get; }
        public string Method { get; }
        public object[] Parameters { get; }
        /// <summary>Actor number of the sending client; set by the server.</summary>
        public int Sender { get; internal set; }
        public int ServerTimestamp { get; internal set; }
    }
}
