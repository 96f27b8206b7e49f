// Stand-in for Photon PUN's PhotonView, RPCs, network instantiation, serialization and ownership. A view is
// found by its ViewID on each client; messages are routed by the server to the other clients of the room,
// and each client applies them when it is serviced: an RPC calls the [PunRPC] method of that name on the
// view's GameObject (RpcTarget.All runs on the sender at once), an instantiation takes the prefab from
// PhotonNetwork.PrefabPool, serialized values are read by the observed components of views that are not
// the client's own, an ownership change calls the ownership, owner and controller callbacks; a master switch
// calls the owner callbacks of the views that pass to the new master.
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
        private List<IPhotonViewCallback> callbackTargets = new List<IPhotonViewCallback>();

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

        /// <summary>Sets the owner here at once (with its callbacks); the others get it when serviced.</summary>
        public void TransferOwnership(int newOwnerId)
        {
            SetOwner(newOwnerId);
            if (!PhotonNetwork.OfflineMode)
            {
                PhotonServer.SendEvent(PhotonNetwork.NetworkingClient, new PunEvent(PunEventKind.Ownership, ViewID, null, new object[] { newOwnerId }),
                    actor => actor != PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }

        /// <summary>Granted at once by the server: every client, this one included, gets the new owner when serviced.</summary>
        public void RequestOwnership()
        {
            if (PhotonNetwork.OfflineMode) SetOwner(PhotonNetwork.LocalPlayer.ActorNumber);
            else PhotonServer.SendEvent(PhotonNetwork.NetworkingClient, new PunEvent(PunEventKind.Ownership, ViewID, null, new object[] { PhotonNetwork.LocalPlayer.ActorNumber }), actor => true);
        }

        public void AddCallbackTarget(IPhotonViewCallback obj)
        {
            if (!callbackTargets.Contains(obj)) callbackTargets.Add(obj);
        }

        public void RemoveCallbackTarget(IPhotonViewCallback obj) => callbackTargets.Remove(obj);

        internal override void Cloned() => callbackTargets = new List<IPhotonViewCallback>();

        private void SetOwner(int newOwnerId)
        {
            Room room = PhotonNetwork.CurrentRoom;
            int previousOwner = ownerActorNr, previousController = ControllerActorNr;
            ownerActorNr = newOwnerId;
            PhotonNetwork.NetworkingClient.Fire<IPunOwnershipCallbacks>(t => t.OnOwnershipTransfered(this, room?.GetPlayer(previousOwner)));
            if (newOwnerId != previousOwner) OwnerChanged(room?.GetPlayer(newOwnerId), room?.GetPlayer(previousOwner));
            if (ControllerActorNr == previousController) return;
            foreach (IOnPhotonViewControllerChange target in callbackTargets.OfType<IOnPhotonViewControllerChange>().ToArray())
            {
                target.OnControllerChange(room?.GetPlayer(ControllerActorNr), room?.GetPlayer(previousController));
            }
        }

        private void OwnerChanged(Player newOwner, Player previousOwner)
        {
            foreach (IOnPhotonViewOwnerChange target in callbackTargets.OfType<IOnPhotonViewOwnerChange>().ToArray())
            {
                target.OnOwnerChange(newOwner, previousOwner);
            }
        }

        /// <summary>PhotonNetwork's client: the master switched; scene views (owner 0) and views whose owner left are the new master's now.</summary>
        internal static void MasterSwitched(Player newMaster, Player previousMaster)
        {
            if (newMaster == null || newMaster.ActorNumber == previousMaster?.ActorNumber) return;
            foreach (PhotonView view in Live().Where(v => v.ownerActorNr == 0 || v.Owner == null))
            {
                view.OwnerChanged(newMaster, previousMaster);
            }
        }

        /// <summary>The values the enabled observed components write, one array a component (null for a disabled one).</summary>
        internal object[][] Serialize(PhotonMessageInfo info)
        {
            object[][] values = new object[ObservedComponents.Count][];
            for (int i = 0; i < values.Length; i++)
            {
                if (!(ObservedComponents[i] is IPunObservable observable) || (observable is Behaviour b && !b.enabled)) continue;
                PhotonStream stream = new PhotonStream(true, null);
                observable.OnPhotonSerializeView(stream, info);
                values[i] = stream.ToArray();
            }
            return values;
        }

        private void Deserialize(object[] values, PhotonMessageInfo info)
        {
            for (int i = 0; i < values.Length && i < ObservedComponents.Count; i++)
            {
                if (!(values[i] is object[] written) || !(ObservedComponents[i] is IPunObservable observable) || (observable is Behaviour b && !b.enabled)) continue;
                observable.OnPhotonSerializeView(new PhotonStream(false, written), info);
            }
        }

        /// <summary>An instantiated object goes back to the prefab pool; a scene object is destroyed.</summary>
        internal static void Remove(PhotonView view)
        {
            if (view.CreatorActorNr == 0) Destroy(view.gameObject);
            else PhotonNetwork.PrefabPool.Destroy(view.gameObject);
        }

        /// <summary>Takes an instance from the prefab pool, gives its views their IDs and owner, activates it and calls OnPhotonInstantiate.</summary>
        internal static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int firstViewId, int owner, int serverTimestamp)
        {
            GameObject instance = PhotonNetwork.PrefabPool.Instantiate(prefabName, position, rotation);
            if (instance == null) return null;
            int viewId = firstViewId;
            foreach (PhotonView view in instance.GetComponentsInChildren<PhotonView>(true))
            {
                view.ViewID = viewId++;
                view.ownerActorNr = owner;
            }
            instance.SetActive(true);
            PhotonMessageInfo info = new PhotonMessageInfo(PhotonNetwork.CurrentRoom?.GetPlayer(owner), serverTimestamp / 1000.0);
            foreach (IPunInstantiateMagicCallback callback in instance.GetComponents<IPunInstantiateMagicCallback>()) callback.OnPhotonInstantiate(info);
            return instance;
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

        /// <summary>The views of active objects on this client.</summary>
        internal static IEnumerable<PhotonView> Live() =>
            Engine.AllGameObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<PhotonView>()).Where(v => v.ViewID != 0).ToArray();

        /// <summary>PhotonNetwork's own client: an event the server delivered to it.</summary>
        internal static void Receive(PunEvent e)
        {
            if (e.Kind == PunEventKind.Instantiate)
            {
                Spawn(e.Method, (Vector3)e.Parameters[0], (Quaternion)e.Parameters[1], e.ViewId, e.Sender, e.ServerTimestamp);
                return;
            }
            PhotonView view = Find(e.ViewId);
            if (view == null)
            {
                if (e.Kind != PunEventKind.Serialize) Debug.LogError($"Received {e.Kind} {e.Method} for view ID {e.ViewId}, but there is no such PhotonView.");
                return;
            }
            switch (e.Kind)
            {
                case PunEventKind.Rpc:
                    view.Execute(e.Method, e.Parameters, e.Sender, e.ServerTimestamp);
                    break;
                case PunEventKind.Ownership:
                    view.SetOwner((int)e.Parameters[0]);
                    break;
                case PunEventKind.Destroy:
                    Remove(view);
                    break;
                case PunEventKind.Serialize:
                    if (!view.IsMine) view.Deserialize(e.Parameters, new PhotonMessageInfo(PhotonNetwork.CurrentRoom?.GetPlayer(e.Sender), e.ServerTimestamp / 1000.0));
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

    public enum PunEventKind { Rpc, Ownership, Instantiate, Destroy, Serialize }

    /// <summary>
    /// A PUN message from one client of a room to others: an RPC (Method, its parameters), an ownership change
    /// (the new owner), an instantiation (Method is the prefab name, position and rotation; ViewId the first view's),
    /// a destruction of an instantiated object, or serialized values (one array an observed component).
    /// </summary>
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
