/*
 * Wraps Photon PUN connection and room handling behind INetworkManager, using a small connection
 * state machine that each Tick call advances. SetupConnection registers for Photon callbacks and
 * picks a starting state from the current client state. TryConnecting only raises a flag, which
 * Tick consumes once the state is Disconnected. Photon callbacks such as OnDisconnected,
 * OnCreatedRoom and OnJoinedRoom move the state, fire the public events and the pending room
 * callback, and report failures to the optional tracking object. NetworkRoomInfo is a plain copy
 * of a Photon room listing. Stop unregisters from Photon and drops all listeners.
 */
using ExitGames.Client.Photon;
using InspectorToolkit;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using IPunInstantiateMagicCallback = Photon.Pun.IPunInstantiateMagicCallback;

namespace Bowser
{
    /// <summary>
    /// Filled from Photon's RoomInfo by PhotonRoomList; RemovedFromList marks a delta entry that
    /// deletes the room from the list.
    /// </summary>
    public class NetworkRoomInfo
    {
        public string Name { get; set; }
        public bool RemovedFromList { get; set; }
        public int PlayerCount { get; set; }
        public int MaxPlayers { get; set; }
        public bool IsOpen { get; set; }
    }

    public class NetworkManager : IConnectionCallbacks, IInRoomCallbacks, IMatchmakingCallbacks, INetworkManager, INetworkPlayerLeaveListener
    {
        /// <summary>
        /// Tick and OnDisconnected walk the path RemoveOldConnection, DisconnectingFromOld,
        /// Disconnected, Connecting, Connected. None is the state before SetupConnection, and in it
        /// Tick does nothing.
        /// </summary>
        enum ConnectionState
        {
            None,
            RemoveOldConnection,
            DisconnectingFromOld,
            Disconnected,
            Connecting,
            Connected
        }

        public bool TryingToConnect => connectionState == ConnectionState.Connecting;
        /// <summary>
        /// Checks Photon directly rather than connectionState, so it can be true before Tick has
        /// moved to Connected.
        /// </summary>
        public bool ReadyToJoinRoom => PhotonNetwork.IsConnectedAndReady && PhotonNetwork.InLobby;
        public bool Disconnected => connectionState == ConnectionState.Disconnected;
        public bool InRoom => PhotonNetwork.InRoom;
        public string RoomName => InRoom ? PhotonNetwork.CurrentRoom.Name : null;
        public bool IsNetworkPaused => !PhotonNetwork.IsMessageQueueRunning;

        public event OnConnectedHandler onConnected;
        public event Action onReadyToJoinRoom;
        public event Action onLeftRoom;
        public event Action onLostConnection;
        public event Action<NetworkErrorCode> onFailedToJoinRoom;
        public event OnPlayerEnteredRoomHandler onPlayerEnteredRoom;
        public event OnPlayerLeftRoomHandler onPlayerLeftRoom;
        public event Action<Player> onMasterClientSwitched;
        public event Action<ExitGames.Client.Photon.Hashtable> onRoomPropertiesUpdate;
        public event Action<Player, ExitGames.Client.Photon.Hashtable> onPlayerPropertiesUpdate;

        [ShowInInspector]
        ConnectionState connectionState;
        private IBowserRoomTracking tracking;

        public NetworkManager(IBowserRoomTracking tracking = null)
        {
            this.tracking = tracking;
            // Scene loading is left to the game instead of following the master client.
            PhotonNetwork.AutomaticallySyncScene = false;
        }

        /// <summary>
        /// Must be called before Tick does anything. If a live connection already exists, true
        /// schedules a disconnect on the next Tick. False keeps the connection and goes straight to
        /// Connected without firing onConnected.
        /// </summary>
        public void SetupConnection(bool removeOldConnection)
        {
            PhotonNetwork.AddCallbackTarget(this);

            BowserLog.Log($"Setup connection called with removeOldConnection {removeOldConnection}, current client state is {PhotonNetwork.NetworkClientState}", this);

            // Try and clean up old connection (i.e. destroy players in the room).
            if (PhotonNetwork.IsConnected && PhotonNetwork.NetworkClientState != ClientState.Disconnected)
            {
                if (removeOldConnection)
                {
                    connectionState = ConnectionState.RemoveOldConnection;
                }
                else
                {
                    connectionState = ConnectionState.Connected;
                }
            }
            else
            {
                connectionState = ConnectionState.Disconnected;
            }
        }

        private string appVersionToConnect;

        public void TryConnecting(string appVersion)
        {
            // The version is stored even when the request is ignored, so it applies to the next
            // connect attempt.
            appVersionToConnect = appVersion;
            if(connectionState == ConnectionState.Connecting || connectionState == ConnectionState.Connected)
            {
                return;
            }
            // This only sets a flag. The connect happens on the next Tick that finds the state
            // Disconnected; after RemoveOldConnection, that is only once OnDisconnected has run.
            tryConnecting = true;
        }

        private bool tryConnecting = false;

        /// <summary>
        /// Advances at most one state step per call.
        /// </summary>
        public void Tick()
        {
            switch (connectionState)
            {
                case ConnectionState.RemoveOldConnection:
                    connectionState = ConnectionState.DisconnectingFromOld;
                    PhotonNetwork.Disconnect();
                    break;
                case ConnectionState.Disconnected:
                    if (tryConnecting)
                    {
                        tryConnecting = false;

                        BowserLog.Log($"Trying to connect. Offline Mode = {PhotonNetwork.OfflineMode}, current client state is {PhotonNetwork.NetworkClientState}", this);

                        var appSettings = new AppSettings();
                        // Works on a copy, so the version and region overrides leave the project's
                        // PhotonServerSettings unchanged.
                        PhotonNetwork.PhotonServerSettings.AppSettings.CopyTo(appSettings);
                        appSettings.AppVersion = appVersionToConnect;
                        appSettings.FixedRegion = BowserApplication.FIXED_PHOTON_REGION;
                        PhotonNetwork.ConnectUsingSettings(appSettings);
                        PhotonNetwork.KeepAliveInBackground = 60;
                        connectionState = ConnectionState.Connecting;
                    }
                    break;
                case ConnectionState.Connecting:
                    // onConnected fires once, on the Tick that first sees the connection ready.
                    if (PhotonNetwork.IsConnectedAndReady)
                    {
                        connectionState = ConnectionState.Connected;
                        onConnected?.Invoke();
                    }
                    break;
                case ConnectionState.Connected:
                    // Fires on every Tick while the client is in the lobby, so listeners must
                    // tolerate repeated calls.
                    if (PhotonNetwork.InLobby)
                    {
                        onReadyToJoinRoom?.Invoke();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Does not disconnect or reset connectionState; it only stops Photon callbacks and drops
        /// every listener and the pending room callback.
        /// </summary>
        public void Stop()
        {
            PhotonNetwork.RemoveCallbackTarget(this);

            onConnected = null;
            onLeftRoom = null;
            onLostConnection = null;
            onFailedToJoinRoom = null;
            onPlayerEnteredRoom = null;
            onPlayerLeftRoom = null;
            onMasterClientSwitched = null;
            onReadyToJoinRoom = null;
            onRoomPropertiesUpdate = null;
            onPlayerPropertiesUpdate = null;
            onCreatedOrJoinedRoomCallback = null;
            tracking = null;
        }

        /// <summary>
        /// Returns false without contacting Photon when the connection is not ready. Otherwise it
        /// returns what JoinOrCreateRoom reports about sending the request, and the outcome arrives
        /// later through OnCreatedRoom, OnJoinedRoom or OnJoinRoomFailed. A private code hides the
        /// room from lobby listings and stores the code as a room property.
        /// </summary>
        public bool CreateOrJoinRoom(string roomName, Action onConnectedToRoom, string privateRoomCode = null)
        {
            if (PhotonNetwork.IsConnectedAndReady)
            {
                var roomOptions = new RoomOptions();

                roomOptions.MaxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT;
                if (!string.IsNullOrEmpty(privateRoomCode))
                {
                    roomOptions.IsVisible = false;
                    roomOptions.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable();
                    roomOptions.CustomRoomProperties.Add(BowserApplication.ROOM_PROP_CODE, privateRoomCode);
                }
                // Replaces any earlier pending callback.
                onCreatedOrJoinedRoomCallback = onConnectedToRoom;
                return PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, null);
            }
            else
            {
                BowserLog.LogError("Trying to create or join a room when the connection is not ready, ignoring request!", this);
                return false;
            }
        }

        public void PauseNetworking()
        {
            // While this is false, Photon stops dispatching incoming messages, and IsNetworkPaused
            // reports true.
            PhotonNetwork.IsMessageQueueRunning = false;
        }

        public void UnpauseNetworking()
        {
            PhotonNetwork.IsMessageQueueRunning = true;
        }

        public void SetPlayerTimeToLive(int timeToLive)
        {
            // Requires being in a room, because CurrentRoom is null otherwise.
            PhotonNetwork.CurrentRoom.PlayerTtl = timeToLive;
        }

        public string Version => PhotonNetwork.AppVersion;

        public int GetLocalPlayerActorNumber()
        {
            return PhotonNetwork.LocalPlayer.ActorNumber;
        }

        #region Photon Connection

        public void OnConnected()
        {
            BowserLog.Log("OnConnected", this);
        }

        public void OnConnectedToMaster()
        {
            if (!PhotonNetwork.OfflineMode)
            {
                // Joining the lobby is what lets ReadyToJoinRoom and Tick's Connected case become
                // true when online.
                PhotonNetwork.JoinLobby(TypedLobby.Default);
            }
            BowserLog.Log("OnConnectedToMaster", this);
        }

        public void OnCustomAuthenticationFailed(string debugMessage)
        {
            BowserLog.Log("OnCustomAuthenticationFailed, debug message: " + debugMessage, this);
        }

        public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
            BowserLog.Log("OnCustomAuthenticationResponse", this);
        }

        public void OnDisconnected(DisconnectCause cause)
        {
            BowserLog.Log($"OnDisconnected, cause {cause}, current state is {connectionState}, switching to {ConnectionState.Disconnected}", this);
            // The old state is captured before it is overwritten, because the check below needs
            // the state that led to the disconnect.
            var prevState = connectionState;

            // Every disconnect, expected or not, lands in Disconnected, so a pending TryConnecting
            // can reconnect on the next Tick.
            connectionState = ConnectionState.Disconnected;

            // If we where trying to remove the old connection no lost connection error should be shown. Perhaps there is a better way to solve this.
            if(prevState != ConnectionState.DisconnectingFromOld && !BowserApplication.IsQuitting)
            {
                tracking?.TrackLostConnection(cause.ToString());
                onLostConnection?.Invoke(); // Handle lost connection.
            }
        }

        public void OnRegionListReceived(RegionHandler regionHandler)
        {
            BowserLog.Log("OnRegionListReceived", this);
        }

        #endregion

        #region Photon Rooms
        public delegate void OnConnectedHandler();
        public delegate void OnPlayerEnteredRoomHandler(Player newPlayer);
        public delegate void OnPlayerLeftRoomHandler(Player otherPlayer);

        public void OnPlayerEnteredRoom(Player newPlayer)
        {
            onPlayerEnteredRoom?.Invoke(newPlayer);
        }

        public void OnPlayerLeftRoom(Player otherPlayer)
        {
            onPlayerLeftRoom?.Invoke(otherPlayer);
        }

        public void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
            onRoomPropertiesUpdate?.Invoke(propertiesThatChanged);
        }

        public void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            onPlayerPropertiesUpdate?.Invoke(targetPlayer, changedProps);
        }

        public void OnMasterClientSwitched(Player newMasterClient)
        {
            onMasterClientSwitched?.Invoke(newMasterClient);
            BowserLog.Log("OnMasterClientSwitched", this);
        }

        public void OnFriendListUpdate(List<FriendInfo> friendList)
        {
            BowserLog.Log("OnFriendListUpdate", this);
        }

        public void OnCreatedRoom()
        {
            BowserLog.Log("OnCreatedRoom", this);
            // Creating a room is followed by OnJoinedRoom as well; clearing the callback here
            // keeps it from running twice.
            onCreatedOrJoinedRoomCallback?.Invoke();
            onCreatedOrJoinedRoomCallback = null;
        }

        public void OnCreateRoomFailed(short returnCode, string message)
        {
            BowserLog.Log("OnCreateRoomFailed", this);
            tracking?.TrackCreateRoomFailed(returnCode, message);
        }

        public void OnJoinedRoom()
        {
            BowserLog.Log("OnJoinedRoom", this);
            onCreatedOrJoinedRoomCallback?.Invoke();
            onCreatedOrJoinedRoomCallback = null;
        }

        public void OnJoinRoomFailed(short returnCode, string message)
        {
            BowserLog.Log($"OnJoinRoomFailed returnCode:{returnCode}, message:{message}", this);
            NetworkErrorCode errorCode = NetworkErrorCode.Unknown;
            // Only GameFull gets its own code; every other Photon return code becomes Unknown.
            switch (returnCode)
            {
                case ErrorCode.GameFull:
                    errorCode = NetworkErrorCode.GameFull;
                    break;
                default:
                    break;
            }
            tracking?.TrackJoinRoomFailed(returnCode, message);
            onFailedToJoinRoom?.Invoke(errorCode);
        }

        public void OnJoinRandomFailed(short returnCode, string message)
        {
            BowserLog.Log($"OnJoinRandomFailed returnCode:{returnCode}, message:{message}", this);
        }

        public void OnLeftRoom()
        {
            BowserLog.Log("OnLeftRoom", this);
            onLeftRoom?.Invoke();
        }

        /// <summary>
        /// Switches Photon to offline mode and joins a local room named Offline, without going
        /// through the connection state machine.
        /// </summary>
        public void SetupOfflineRoom()
        {
            PhotonNetwork.OfflineMode = true;
            // Callbacks are not guaranteed to be sent when we have no room attached.
            PhotonNetwork.JoinOrCreateRoom("Offline", new RoomOptions(), new TypedLobby(null, LobbyType.Default));
        }

        public void Disconnect()
        {
            PhotonNetwork.Disconnect();
        }

        /// <summary>
        /// Set by CreateOrJoinRoom and cleared by whichever of OnCreatedRoom or OnJoinedRoom runs
        /// first.
        /// </summary>
        private Action onCreatedOrJoinedRoomCallback;
        #endregion
    }

}
