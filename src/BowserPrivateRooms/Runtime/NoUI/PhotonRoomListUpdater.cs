/*
 * Keeps a Photon lobby connection open to track the room list. Setup creates a LoadBalancingClient
 * and connects to the fixed region; reaching the master server triggers joining the default lobby,
 * after which each room list update is converted, merged into PhotonRoomList and passed to the
 * listener. Tick must be called regularly between Setup and Stop for any of this to progress, and
 * disconnects are retried up to a fixed count.
 */
namespace Bowser
{
    using ExitGames.Client.Photon;
    using Photon.Realtime;
    using Photon.Pun;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Wrapper around Photon to abstract it from the room list
    /// </summary>
    public class PhotonRoomListUpdater : IConnectionCallbacks, ILobbyCallbacks, IRoomListUpdater
    {
        private LoadBalancingClient client;
        private PhotonRoomList photonRoomList;
        private Action <List<NetworkRoomInfo>> onRoomListChanged;

        private int retryAttemptCount;
        private const int MAX_RETRY_ATTEMPT_COUNT = 5;

        /// <summary>
        /// Calls, including building the message string, are removed unless LOG_ENABLED is defined.
        /// </summary>
        [Conditional("LOG_ENABLED")]
        private void Log(string message) {BowserLog.Log(message, this);}

        //
        // IRoomListUpdater implementation
        //

        public bool IsConnected
        {
            get
            {
                if (client == null)
                {
                    return false;
                }

                // Counts as connected only once the lobby is joined, since the room list comes
                // from the lobby.
                return client.IsConnected && client.InLobby;
            }
        }

        public bool IsTryingToConnect
        {
            get
            {
                if (IsConnected)
                {
                    return false;
                }

                // Gives up after five disconnects with no successful connection in between;
                // OnConnected resets the count.
                return (retryAttemptCount < MAX_RETRY_ATTEMPT_COUNT);
            }
        }

        /// <summary>
        /// Setup the lobby connection
        /// </summary>
        /// <param name="appVersion"></param>
        /// <param name="onRoomListChanged"></param>
        public void Setup(string appVersion, Action<List<NetworkRoomInfo>> onRoomListChanged)
        {
            this.onRoomListChanged = onRoomListChanged;
            
            photonRoomList = new PhotonRoomList();
            client = new LoadBalancingClient(ConnectionProtocol.Udp);
            client.AddCallbackTarget(this);
            client.AppId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
            // Photon clients see each other's rooms only when AppVersion matches, so the PUN
            // version is appended to the given version.
            client.AppVersion = appVersion + "_" + PhotonNetwork.PunVersion;
            client.EnableLobbyStatistics = true;
            
            retryAttemptCount = 0;
            client.ConnectToRegionMaster(BowserApplication.FIXED_PHOTON_REGION);
        }

        public void Tick()
        {
            // Send outgoing commands
            client.Service();
        }

        public void Stop()
        {
            // Removing the callbacks before disconnecting keeps OnDisconnected from starting a
            // reconnect; once client is nulled, Tick must not be called again.
            client.RemoveCallbackTarget(this);
            client.Disconnect();

            onRoomListChanged = null;
            client = null;
        }

        //
        // Photon implemenation
        //

        void IConnectionCallbacks.OnConnected()
        {
            retryAttemptCount = 0;
        }

        /// <summary>
        /// Our lobby (distinct from a room) contains the room list for a given AppId
        /// </summary>
        void IConnectionCallbacks.OnConnectedToMaster()
        {
            Log("Connected to photon master");
            client.OpJoinLobby(TypedLobby.Default);
        }

        void IConnectionCallbacks.OnCustomAuthenticationFailed(string debugMessage)
        {
        }

        void IConnectionCallbacks.OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
        }

        void IConnectionCallbacks.OnDisconnected(DisconnectCause cause)
        {
            Log("Photon disconnected with cause: " + cause);

            // We may need to retry connection if we haven't exceeded Photon's max connection attempts
            retryAttemptCount++;
            // E.g. the fifth disconnect in a row raises the count to 5, so no further connect is
            // attempted and IsTryingToConnect turns false.
            if (retryAttemptCount < MAX_RETRY_ATTEMPT_COUNT)
            {
                client.ConnectToRegionMaster(BowserApplication.FIXED_PHOTON_REGION);
            }
        }

        void ILobbyCallbacks.OnJoinedLobby()
        {
            Log("Joined lobby");
        }

        void ILobbyCallbacks.OnLeftLobby()
        {
            Log("Left lobby");
            // Without the lobby the cached rooms go stale, so they are cleared.
            photonRoomList.Clear();
        }

        void ILobbyCallbacks.OnLobbyStatisticsUpdate(List<TypedLobbyInfo> lobbyStatistics)
        {
        }

        void IConnectionCallbacks.OnRegionListReceived(RegionHandler regionHandler)
        {
        }

        /// <summary>
        /// Reused for every update; the listener receives this same list, which is cleared on the
        /// next update, so it must copy anything it keeps.
        /// </summary>
        private List<NetworkRoomInfo> roomListDelta = new List<NetworkRoomInfo>();

        /// <summary>
        /// Maintains a list of all available rooms in the lobby
        /// </summary>
        /// <param name="roomList">Current list of rooms in the lobby</param>
        void ILobbyCallbacks.OnRoomListUpdate(List<RoomInfo> roomList)
        {
            Log("Room list updated");

            roomListDelta.Clear();
            photonRoomList.ConvertToNetworkRoomInfo(roomList, ref roomListDelta);
            photonRoomList.OnRoomListUpdate(roomListDelta);
            onRoomListChanged?.Invoke(roomListDelta);
        }

        public List<NetworkRoomInfo> GetLatestRoomList()
        {
            return photonRoomList.GetLatestRoomList();
        }
    }
}
