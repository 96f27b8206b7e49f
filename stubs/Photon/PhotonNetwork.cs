// Stand-in for Photon PUN's PhotonNetwork (a static facade over one LoadBalancingClient whose callbacks are
// dispatched once a frame from UnityEngine.Engine.beforeUpdate) and its ServerSettings asset.
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }

    public static class PhotonNetwork
    {
        public const string PunVersion = "2.33.3";
        private static bool offlineMode;
        private static float nextSerialization;

        static PhotonNetwork() => ResetForHost();

        public static ServerSettings PhotonServerSettings { get; private set; }
        public static LoadBalancingClient NetworkingClient { get; private set; }
        public static IPunPrefabPool PrefabPool { get; set; }
        /// <summary>Seconds a backgrounded app keeps its connection (no app goes to the background here).</summary>
        public static float KeepAliveInBackground { get; set; }
        /// <summary>Scene syncing is done by RPC routing, which this stand-in does not have yet.</summary>
        public static bool AutomaticallySyncScene { get; set; }

        public static string AppVersion => NetworkingClient.AppVersion;
        public static ClientState NetworkClientState => NetworkingClient.State;
        public static bool IsConnected => NetworkingClient.IsConnected;
        public static bool IsConnectedAndReady => NetworkingClient.IsConnectedAndReady;
        public static bool InLobby => NetworkingClient.InLobby;
        public static bool InRoom => NetworkingClient.InRoom;
        public static Room CurrentRoom => NetworkingClient.CurrentRoom;
        public static Player LocalPlayer => NetworkingClient.LocalPlayer;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);
        public static bool IsMasterClient => InRoom && MasterClient == LocalPlayer;
        /// <summary>Times a second the views' observed components are sent.</summary>
        public static int SerializationRate { get; set; }
        /// <summary>Milliseconds of the one clock the stand-ins share (the engine's time).</summary>
        public static int ServerTimestamp => (int)(UnityEngine.Time.time * 1000);

        /// <summary>Every member, the caller included, gets OnMasterClientSwitched when serviced.</summary>
        public static bool SetMasterClient(Player masterClientPlayer)
        {
            LoadBalancingClient client = NetworkingClient;
            if (!offlineMode) return PhotonServer.SetMasterClient(client, masterClientPlayer.ActorNumber);
            if (client.CurrentRoom == null) return false;
            Player previous = client.CurrentRoom.GetPlayer(client.CurrentRoom.MasterClientId);
            client.CurrentRoom.MasterClientId = masterClientPlayer.ActorNumber;
            client.Post(() => client.MasterClientSwitched(masterClientPlayer, previous));
            return true;
        }

        /// <summary>Messages leave when they are made here: nothing waits to be sent.</summary>
        public static void SendAllOutgoingCommands() { }

        public static double Time => ServerTimestamp / 1000.0;

        /// <summary>Instantiates the prefab from PrefabPool for every client of the room (late joiners too), owned by the local player.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            LoadBalancingClient client = NetworkingClient;
            if (!InRoom)
            {
                Debug.LogError($"Failed to Instantiate prefab: {prefabName}. Client should be in a room.");
                return null;
            }
            int firstViewId = LocalPlayer.ActorNumber * 1000 + client.lastViewSubId + 1;
            GameObject instance = PhotonView.Spawn(prefabName, position, rotation, firstViewId, LocalPlayer.ActorNumber, ServerTimestamp);
            if (instance == null) return null;
            client.lastViewSubId += instance.GetComponentsInChildren<PhotonView>(true).Length;
            if (!offlineMode) PhotonServer.SendEvent(client, new PunEvent(PunEventKind.Instantiate, firstViewId, prefabName, new object[] { position, rotation }), actor => actor != LocalPlayer.ActorNumber);
            return instance;
        }

        /// <summary>Returns an instantiated object to PrefabPool (destroys a scene object) here and on the other clients.</summary>
        public static void Destroy(GameObject targetGo)
        {
            PhotonView view = targetGo.GetComponent<PhotonView>();
            if (view == null || (!view.IsMine && !offlineMode))
            {
                Debug.LogError($"Failed to Destroy {targetGo.name}: not a networked object of this client.");
                return;
            }
            if (!offlineMode) PhotonServer.SendEvent(NetworkingClient, new PunEvent(PunEventKind.Destroy, view.ViewID, null, null), actor => actor != LocalPlayer.ActorNumber);
            PhotonView.Remove(view);
        }

        /// <summary>Every 1/SerializationRate seconds in a room, the client's own views send what their observed components write.</summary>
        private static void SerializeViews()
        {
            LoadBalancingClient client = NetworkingClient;
            if (!InRoom || offlineMode || client.holdQueue || UnityEngine.Time.time < nextSerialization) return;
            nextSerialization = UnityEngine.Time.time + 1f / SerializationRate;
            PhotonMessageInfo info = new PhotonMessageInfo(LocalPlayer, Time);
            foreach (PhotonView view in PhotonView.Live().Where(v => v.IsMine && v.ObservedComponents.Count > 0))
            {
                PhotonServer.SendEvent(client, new PunEvent(PunEventKind.Serialize, view.ViewID, null, view.Serialize(info)), actor => actor != LocalPlayer.ActorNumber);
            }
        }

        /// <summary>The players of the current room by actor number; empty when in no room.</summary>
        public static Player[] PlayerList
        {
            get
            {
                Room room = CurrentRoom;
                if (room == null) return new Player[0];
                Player[] list = new Player[room.players.Count];
                room.players.Values.CopyTo(list, 0);
                return list;
            }
        }

        /// <summary>The players of the current room other than the local one.</summary>
        public static Player[] PlayerListOthers => System.Array.FindAll(PlayerList, p => p.ActorNumber != LocalPlayer?.ActorNumber);

        /// <summary>While false, callbacks stay queued; they are delivered once it is true again.</summary>
        public static bool IsMessageQueueRunning
        {
            get => !NetworkingClient.holdQueue;
            set
            {
                NetworkingClient.holdQueue = !value;
                if (value) Hook();
            }
        }

        /// <summary>True: "connected" at once without the server (OnConnectedToMaster follows); rooms are local.</summary>
        public static bool OfflineMode
        {
            get => offlineMode;
            set
            {
                if (value == offlineMode) return;
                LoadBalancingClient client = NetworkingClient;
                if (value && client.IsConnected)
                {
                    Debug.LogError("Can't start OFFLINE mode while connected!");
                    return;
                }
                offlineMode = value;
                client.CurrentRoom = null;
                client.LocalPlayer.ActorNumber = -1;
                client.State = value ? ClientState.ConnectedToMasterServer : ClientState.Disconnected;
                if (value) client.Post(() => client.Fire<IConnectionCallbacks>(t => t.OnConnectedToMaster()));
            }
        }

        public static bool ConnectUsingSettings(AppSettings appSettings)
        {
            if (offlineMode)
            {
                OfflineMode = false;
                Debug.LogWarning("ConnectUsingSettings() disabled the offline mode. No longer offline.");
            }
            NetworkingClient.AppId = appSettings.AppIdRealtime;
            NetworkingClient.AppVersion = appSettings.AppVersion + "_" + PunVersion;
            return NetworkingClient.ConnectToRegionMaster(appSettings.FixedRegion);
        }

        public static bool JoinLobby(TypedLobby typedLobby) => !offlineMode && NetworkingClient.OpJoinLobby(typedLobby);

        public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
        {
            LoadBalancingClient client = NetworkingClient;
            if (!offlineMode) return client.OpJoinOrCreateRoom(new EnterRoomParams { RoomName = roomName, RoomOptions = roomOptions, Lobby = typedLobby });
            if (client.CurrentRoom != null) return false;
            roomOptions = roomOptions ?? new RoomOptions();
            Room room = new Room(client, null, roomName, roomOptions.MaxPlayers, true, roomOptions.IsVisible,
                roomOptions.CustomRoomProperties?.Copy() ?? new Hashtable(), 0, 1);
            room.players[1] = client.LocalPlayer;
            client.LocalPlayer.ActorNumber = 1;
            client.CurrentRoom = room;
            client.State = ClientState.Joined;
            client.Post(() => client.Fire<IMatchmakingCallbacks>(t => t.OnCreatedRoom()));
            client.Post(() => client.Fire<IMatchmakingCallbacks>(t => t.OnJoinedRoom()));
            return true;
        }

        public static void Disconnect()
        {
            if (!offlineMode)
            {
                NetworkingClient.Disconnect();
                return;
            }
            offlineMode = false;
            NetworkingClient.State = ClientState.Disconnecting;
            NetworkingClient.PostDisconnected(DisconnectCause.DisconnectByClientLogic);
        }

        public static void AddCallbackTarget(object target) => NetworkingClient.AddCallbackTarget(target);
        public static void RemoveCallbackTarget(object target) => NetworkingClient.RemoveCallbackTarget(target);

        /// <summary>Host side (through PhotonServer.Reset): a fresh client, no callback targets, online, queue running, default pool and settings.</summary>
        internal static void ResetForHost()
        {
            Engine.beforeUpdate -= Dispatch;
            NetworkingClient = new LoadBalancingClient(ConnectionProtocol.Udp) { posted = Hook, receive = PhotonView.Receive, masterSwitched = PhotonView.MasterSwitched };
            PhotonServerSettings = ScriptableObject.CreateInstance<ServerSettings>();
            PrefabPool = new DefaultPool();
            offlineMode = false;
            KeepAliveInBackground = 60f;
            AutomaticallySyncScene = false;
            SerializationRate = 10;
            nextSerialization = 0;
        }

        /// <summary>(Re)subscribes the frame dispatch; Engine.Reset drops subscribers, so this runs whenever something is queued.</summary>
        private static void Hook()
        {
            Engine.beforeUpdate -= Dispatch;
            Engine.beforeUpdate += Dispatch;
        }

        private static void Dispatch()
        {
            NetworkingClient.Service();
            SerializeViews();
        }
    }
}
