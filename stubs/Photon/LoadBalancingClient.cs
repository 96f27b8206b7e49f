// Stand-in for Photon Realtime's LoadBalancingClient: a connection to the in-process PhotonServer.
// Operations change the server at once; their results and the room's events are queued for this
// client and dispatched (and its visible state updated) only when it is serviced.
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;

namespace Photon.Realtime
{
    public class LoadBalancingClient
    {
        private readonly List<object> callbackTargets = new List<object>();
        private readonly Queue<Action> pending = new Queue<Action>();
        private ClientState stateBeforeJoin;
        /// <summary>The server's record of this connection; null while the server has none.</summary>
        internal PhotonServer.Session session;
        /// <summary>Called when something is queued (PhotonNetwork hooks its frame dispatch here).</summary>
        internal Action posted;
        /// <summary>While set, Service dispatches nothing (PhotonNetwork.IsMessageQueueRunning false).</summary>
        internal bool holdQueue;

        public LoadBalancingClient(ConnectionProtocol protocol = ConnectionProtocol.Udp)
        {
            LocalPlayer = new Player(this, -1, true, new Hashtable());
        }

        public LoadBalancingPeer LoadBalancingPeer { get; } = new LoadBalancingPeer();
        public string AppId { get; set; }
        /// <summary>Clients see each other's rooms when their AppVersion strings are equal.</summary>
        public string AppVersion { get; set; }
        /// <summary>Lobby statistics are not sent by the stand-in server.</summary>
        public bool EnableLobbyStatistics { get; set; }
        public ClientState State { get; internal set; } = ClientState.PeerCreated;
        public bool IsConnected => State != ClientState.PeerCreated && State != ClientState.Disconnected;
        public bool IsConnectedAndReady => State == ClientState.ConnectedToMasterServer || State == ClientState.JoinedLobby || State == ClientState.Joined;
        public bool InLobby => State == ClientState.JoinedLobby;
        public bool InRoom => State == ClientState.Joined && CurrentRoom != null;
        public Room CurrentRoom { get; internal set; }
        public Player LocalPlayer { get; }

        /// <summary>Host side: the PUN events (RPCs, ...) this client received; PhotonNetwork's own client hands them to its views instead.</summary>
        public readonly List<Pun.PunEvent> Received = new List<Pun.PunEvent>();
        internal Action<Pun.PunEvent> receive;
        /// <summary>PhotonNetwork's own client: its views follow a master switch (new, previous master).</summary>
        internal Action<Player, Player> masterSwitched;

        /// <summary>Host side: the last serialized values this client received for each view.</summary>
        public readonly Dictionary<int, Pun.PunEvent> Serialized = new Dictionary<int, Pun.PunEvent>();
        internal int lastViewSubId;

        internal void Receive(Pun.PunEvent e)
        {
            if (receive != null) receive(e);
            else if (e.Kind == Pun.PunEventKind.Serialize) Serialized[e.ViewId] = e;
            else Received.Add(e);
        }

        /// <summary>Host side: the other clients instantiate the prefab, owned by this client; returns the first view ID.</summary>
        public int Instantiate(string prefabName, Vector3 position, Quaternion rotation, int viewCount)
        {
            int self = session?.Actor ?? 0;
            int firstViewId = self * 1000 + lastViewSubId + 1;
            lastViewSubId += viewCount;
            PhotonServer.SendEvent(this, new Pun.PunEvent(Pun.PunEventKind.Instantiate, firstViewId, prefabName, new object[] { position, rotation }), actor => actor != self);
            return firstViewId;
        }

        /// <summary>Host side: sends a view's serialized values, one array an observed component (null: not written).</summary>
        public void SendSerialized(int viewId, params object[][] componentValues)
        {
            int self = session?.Actor ?? 0;
            PhotonServer.SendEvent(this, new Pun.PunEvent(Pun.PunEventKind.Serialize, viewId, null, componentValues), actor => actor != self);
        }

        /// <summary>Host side: makes that actor the owner of the view on every client.</summary>
        public void TransferOwnership(int viewId, int newOwner) =>
            PhotonServer.SendEvent(this, new Pun.PunEvent(Pun.PunEventKind.Ownership, viewId, null, new object[] { newOwner }), actor => true);

        /// <summary>Host side: a client without views sends an RPC to the view with that ID on the target clients.</summary>
        public bool SendRpc(int viewId, string method, Pun.RpcTarget target, params object[] parameters)
        {
            int self = session?.Actor ?? 0;
            return PhotonServer.SendEvent(this, new Pun.PunEvent(Pun.PunEventKind.Rpc, viewId, method, parameters),
                actor => target == Pun.RpcTarget.All || actor != self);
        }

        /// <summary>Host side: sends an RPC to the view with that ID on one client.</summary>
        public bool SendRpcTo(int viewId, string method, int targetActor, params object[] parameters) =>
            PhotonServer.SendEvent(this, new Pun.PunEvent(Pun.PunEventKind.Rpc, viewId, method, parameters), actor => actor == targetActor);

        public void AddCallbackTarget(object target)
        {
            if (!callbackTargets.Contains(target)) callbackTargets.Add(target);
        }

        public void RemoveCallbackTarget(object target) => callbackTargets.Remove(target);

        /// <summary>Connects to the master server (the region is not modelled: one server for all).</summary>
        public bool ConnectToRegionMaster(string region)
        {
            if (IsConnected) return false;
            State = ClientState.ConnectingToMasterServer;
            PhotonServer.Connect(this);
            return true;
        }

        public bool OpJoinLobby(TypedLobby lobby)
        {
            if (State != ClientState.ConnectedToMasterServer || !PhotonServer.JoinLobby(this, lobby)) return false;
            State = ClientState.JoiningLobby;
            return true;
        }

        public bool OpJoinOrCreateRoom(EnterRoomParams enterRoomParams)
        {
            if (State != ClientState.ConnectedToMasterServer && State != ClientState.JoinedLobby) return false;
            if (!PhotonServer.EnterRoom(this, enterRoomParams)) return false;
            stateBeforeJoin = State;
            State = ClientState.Joining;
            return true;
        }

        public void Disconnect()
        {
            if (!IsConnected || State == ClientState.Disconnecting) return;
            if (session != null) PhotonServer.Disconnect(this, DisconnectCause.DisconnectByClientLogic);
            State = ClientState.Disconnecting;
        }

        /// <summary>Dispatches what was queued for this client before the call (not what the callbacks queue).</summary>
        public void Service()
        {
            for (int n = pending.Count; n > 0 && pending.Count > 0 && !holdQueue; n--) pending.Dequeue()();
        }

        /// <summary>Queues a result or event; it is dropped if the connection it came over has ended by then.</summary>
        internal void Post(Action action)
        {
            PhotonServer.Session from = session;
            pending.Enqueue(() => { if (session == from) action(); });
            posted?.Invoke();
        }

        internal void Fire<T>(Action<T> call) where T : class
        {
            foreach (object target in callbackTargets.ToArray())
            {
                if (!(target is T typed) || !callbackTargets.Contains(target)) continue;
                try { call(typed); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>The room's master switched (its MasterClientId is set): the views are told, then the callback targets.</summary>
        internal void MasterClientSwitched(Player newMaster, Player previousMaster)
        {
            masterSwitched?.Invoke(newMaster, previousMaster);
            Fire<IInRoomCallbacks>(t => t.OnMasterClientSwitched(newMaster));
        }

        internal void PostJoined(Room room, int actorNumber, bool created) => Post(() =>
        {
            LocalPlayer.ActorNumber = actorNumber;
            room.players[actorNumber] = LocalPlayer;
            CurrentRoom = room;
            State = ClientState.Joined;
            if (created) Fire<IMatchmakingCallbacks>(t => t.OnCreatedRoom());
            Fire<IMatchmakingCallbacks>(t => t.OnJoinedRoom());
        });

        internal void PostJoinFailed(short code, string message) => Post(() =>
        {
            State = stateBeforeJoin;
            Fire<IMatchmakingCallbacks>(t => t.OnJoinRoomFailed(code, message));
        });

        internal void PostDisconnected(DisconnectCause cause) => Post(() =>
        {
            bool wasInRoom = CurrentRoom != null;
            CurrentRoom = null;
            LocalPlayer.ActorNumber = -1;
            State = ClientState.Disconnected;
            if (wasInRoom) Fire<IMatchmakingCallbacks>(t => t.OnLeftRoom());
            Fire<IConnectionCallbacks>(t => t.OnDisconnected(cause));
        });
    }
}
