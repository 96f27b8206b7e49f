using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Tracks how long each actor has gone without sending a heartbeat RPC, raises inactivity
    /// changes, shows a host warning, and lets a non-master client claim the master role when the
    /// master goes silent. Tick must be called every frame and Stop once when done.
    /// </summary>
    public class NetworkHeartbeatManager
    {
        /// <summary>
        /// inactiveTimer counts the seconds since this actor's last heartbeat; inactive records
        /// whether that time exceeded data.inactivePlayerLimit at the last Tick.
        /// </summary>
        public class PlayerNetworkStatus
        {
            public int actorNumber;
            public bool isLocalPlayer;
            public float inactiveTimer;
            public bool inactive;
            public Player photonPlayer;
        }

        /// <summary>
        /// Raised with (actorNumber, isInactive) only when the state flips, so listeners never get
        /// the same value twice in a row for one actor.
        /// </summary>
        public event Action<int, bool> onPlayerNetworkInactiveChanged;

        private NetworkHeartbeatManagerData data;

        private NetworkManager networkManager;

        private Alert alert;

        // List of players, sorted by actor number
        private List<PlayerNetworkStatus> playersInRoom = new List<PlayerNetworkStatus>();
        /// <summary>
        /// Holds the same entries as playersInRoom, keyed by actor number; every add and remove
        /// must touch both.
        /// </summary>
        private Dictionary<int, PlayerNetworkStatus> playersInRoomLookup = new Dictionary<int, PlayerNetworkStatus>();

        private bool isStopped = false;
        private bool isShowingWarning = false;

        /// <summary>
        /// Allows at most one takeover check per data.masterTakeoverCooldown seconds, so clients
        /// that are not the candidate log and re-check later instead of every frame.
        /// </summary>
        private TimeIntervalLimit masterTakeoverCooldown;

        private bool pauseHeartbeat;

        /// <summary>
        /// Filled by RegisterMasterOwnedPhotonView; when this client becomes master,
        /// OnMasterClientSwitched transfers these views to it.
        /// </summary>
        private List<PhotonView> masterOwnedViews = new List<PhotonView>();

        public NetworkHeartbeatManager(NetworkHeartbeatManagerData data, NetworkManager networkManager, Alert alert)
        {
            this.data = data;
            this.networkManager = networkManager;
            this.alert = alert;

            networkManager.onPlayerEnteredRoom += OnPlayerEnteredRoom;
            networkManager.onPlayerLeftRoom += OnPlayerLeftRoom;
            networkManager.onMasterClientSwitched += OnMasterClientSwitched;
            networkManager.onLostConnection += OnLostConnection;

            var allPlayers = new List<Player>(PhotonNetwork.PlayerList);
            for (int i = 0; i < allPlayers.Count; i++)
            {
                Player player = allPlayers[i];
                var newNetworkStatus = CreatePlayerNetworkStatus(player);
                playersInRoom.Add(newNetworkStatus);
                playersInRoomLookup.Add(player.ActorNumber, newNetworkStatus);
            }

            // Routes the RPCs that arrive on data's photon view into this instance; Stop sets both
            // back to null.
            data.onNetworkHeartbeatRPC = OnNetworkHeartbeatRPC;
            data.onForcePlayerNetworkInactiveRPC = OnForcePlayerNetworkInactiveRPC;
            // StartHeartbeat is async void, so this call returns at its first await while the loop
            // runs on until Stop sets isStopped.
            StartHeartbeat();

            masterTakeoverCooldown = new TimeIntervalLimit(data.masterTakeoverCooldown);
        }

        private static PlayerNetworkStatus CreatePlayerNetworkStatus(Player player)
        {
            return new PlayerNetworkStatus()
            {
                actorNumber = player.ActorNumber,
                isLocalPlayer = player.IsLocal,
                photonPlayer = player,
                inactive = false,
                inactiveTimer = 0,
            };
        }

        /// <summary>
        /// Any heartbeat resets the sender's timer, which also ends a forced inactive state on the
        /// next Tick.
        /// </summary>
        private void OnNetworkHeartbeatRPC(int actorNumber)
        {
            PlayerNetworkStatus player;
            // If we got a successful lookup, reset the inactive timer
            if (playersInRoomLookup.TryGetValue(actorNumber, out player))
            {
                player.inactiveTimer = 0;
            }
            else
            {
                BowserLog.LogWarning($"Received heartbeart from unknown player (actor number : {actorNumber})", this);
            }

            if (data.debugHeartbeatMessages)
            {
                BowserLog.Log($"BowserMasterHeartBeatRPC received from actor {actorNumber}", this);
            }
        }

        private void OnForcePlayerNetworkInactiveRPC(int actorNumber)
        {
            PlayerNetworkStatus player;
            if (!playersInRoomLookup.TryGetValue(actorNumber, out player))
            {
                BowserLog.LogWarning($"Cannot mark unknown player as inactive (actor number : {actorNumber})", this);
                return;
            }

            // Setting the timer above the greatest limit will force the player to not show up as active until their inactive timer is reset
            float greatestInactiveLimit = Mathf.Max(data.inactivePlayerLimit, data.masterTakeoverLimit);
            // With limits of 5 and 10 the timer starts at about 10, and Tick keeps adding to it,
            // so the actor stays past both limits until a heartbeat resets it.
            player.inactiveTimer = (greatestInactiveLimit + float.Epsilon);
        }

        private void OnMasterClientSwitched(Player newMasterClient)
        {
            // The indexer requires the new master to be tracked. The reset keeps the new master
            // from being judged inactive, warned about or taken over straight away.
            int newMasterActorNumber = PhotonNetwork.MasterClient.ActorNumber;
            playersInRoomLookup[newMasterActorNumber].inactiveTimer = 0;

            // If being the new master, transfer the ownership of all master owned photon views to oneself who originally scene owned these views
            if (newMasterClient == PhotonNetwork.LocalPlayer)
            {
                foreach (PhotonView view in masterOwnedViews)
                {
                    // Views this client already owns need no transfer.
                    if (view.IsMine == false)
                    {
                        view.TransferOwnership(newMasterActorNumber);
                    }
                }
            }
        }

        private void OnPlayerEnteredRoom(Player newPlayer)
        {
            var newNetworkStatus = CreatePlayerNetworkStatus(newPlayer);
            playersInRoom.Add(newNetworkStatus);
            playersInRoomLookup.Add(newNetworkStatus.actorNumber, newNetworkStatus);

            // Keeps the list in actor-number order, because takeover candidate selection walks it
            // from the front.
            playersInRoom.Sort((x, y) => x.actorNumber.CompareTo(y.actorNumber));
        }

        private void OnPlayerLeftRoom(Player otherPlayer)
        {
            int otherPlayerActorNumber = otherPlayer.ActorNumber;
            if (playersInRoomLookup.ContainsKey(otherPlayerActorNumber))
            {
                // Reached only when the lookup holds the actor, so the list holds it too as long
                // as the two stay in step.
                int index = playersInRoom.FindIndex((player) => player.actorNumber == otherPlayerActorNumber);
                playersInRoom.RemoveAt(index);
                playersInRoomLookup.Remove(otherPlayerActorNumber);
            }
        }

        private void OnLostConnection()
        {
            // Entries are added back only by the constructor and OnPlayerEnteredRoom. Tick returns
            // early while not in a room.
            playersInRoom.Clear();
            playersInRoomLookup.Clear();
        }

        /// <summary>
        /// Stops sending heartbeats and tells the other clients to mark the local actor inactive
        /// now, instead of waiting out inactivePlayerLimit. While paused, the local player is also
        /// skipped as a takeover candidate.
        /// </summary>
        public void PauseHeartbeatAndForceLocalPlayerInactive()
        {
            pauseHeartbeat = true;
            data.photonView.RPC("BowserForcePlayerNetworkInactiveRPC", RpcTarget.Others);
            // Sends the RPC immediately instead of with the next regular outgoing batch.
            PhotonNetwork.SendAllOutgoingCommands();
        }

        public void RestoreHeartbeat()
        {
            pauseHeartbeat = false;
        }

        /// <summary>
        /// heartbeatFrequency is a period in seconds: 0.5 gives a send every 500 ms. The delay also
        /// runs while disconnected, so the connection is polled at the same period.
        /// </summary>
        public async void StartHeartbeat()
        {
            while (!isStopped)
            {
                if (PhotonNetwork.IsConnectedAndReady)
                {
                    if (data.debugHeartbeatMessages)
                    {
                        BowserLog.Log("BowserNetworkHeartBeatRPC sent", this);
                    }

                    if (!pauseHeartbeat)
                    {
                        data.photonView.RPC("BowserNetworkHeartbeatRPC", RpcTarget.Others);
                    }
                }

                await Task.Delay(Mathf.FloorToInt(data.heartbeatFrequency * 1000));
            }
        }

        /// <summary>
        /// The local player's timer is never advanced, so the local player never counts as inactive
        /// here.
        /// </summary>
        public void Tick()
        {
            if (!PhotonNetwork.InRoom)
            {
                return;
            }

            // Ignore local player
            for (int i = 0; i < playersInRoom.Count; i++)
            {
                PlayerNetworkStatus player = playersInRoom[i];
                if (player.isLocalPlayer)
                {
                    continue;
                }

                // Increase the timer, the fact that the inactiveTimer can go above "inactivePlayerLimit" is so that we can mark a player as inactive forever.
                // The RPC BowserForcePlayerNetworkInactiveRPC sets the time to above "inactivePlayerLimit"
                int ownerActorNumber = player.actorNumber;
                // Unscaled time keeps the timers running when Time.timeScale is 0.
                player.inactiveTimer += Time.unscaledDeltaTime;
                bool isInactive = player.inactiveTimer > data.inactivePlayerLimit;
                if (player.inactive != isInactive)
                {
                    player.inactive = isInactive;
                    if (isInactive)
                    {
                        onPlayerNetworkInactiveChanged?.Invoke(ownerActorNumber, true);
                    }
                    else
                    {
                        onPlayerNetworkInactiveChanged?.Invoke(ownerActorNumber, false);
                    }
                }
            }

            // TickMasterClientStatus indexes the lookup for the master, so it is skipped while
            // nothing is tracked, for example after a lost connection.
            if (playersInRoom.Count > 0)
            {
                TickMasterClientStatus();
            }
        }

        /// <summary>
        /// Non-master clients only: shows the host warning once the master has been silent for
        /// data.showWarningAt seconds. Past masterTakeoverLimit, it picks the first eligible actor
        /// in actor-number order, and only a client that picks itself calls SetMasterClient.
        /// </summary>
        private void TickMasterClientStatus()
        {
            bool isMasterClient = PhotonNetwork.IsMasterClient;
            bool shouldShowWarning = false;

            // We skip checking for inactivity on the host client, we could possibly measure how long time is left until the client/server drops the host.
            // but considering the old master client sending the RPC would be the one needed to become the new master according to Photon, it should easier 
            // to just let them become the new master if they have any opportunity to do so

            if (!isMasterClient)
            {
                int masterActorNumber = PhotonNetwork.MasterClient.ActorNumber;
                float masterInactiveTimer = playersInRoomLookup[masterActorNumber].inactiveTimer;
                shouldShowWarning = masterInactiveTimer > data.showWarningAt;

                // Check if the master is inactive for too long 
                bool canCallForTakeover = masterInactiveTimer > data.masterTakeoverLimit && masterTakeoverCooldown.CanRun(Time.time);
                if (canCallForTakeover)
                {
                    BowserLog.Log("Master client seems to be inactive, checking if this client should become the new master ...", this);

                    // Select new master according to order in the list, if it is this client then takeover
                    PlayerNetworkStatus newMasterCandidate = null;
                    int count = playersInRoom.Count;
                    for (int i = 0; i < count; ++i)
                    {
                        PlayerNetworkStatus player = playersInRoom[i];

                        // Dont consider the old master a candidate, they are inactive and it cant call this RPC anyway
                        if (player.actorNumber == masterActorNumber) { continue; }

                        // Select the first player i list if it is local player, even if local player is inactive they should
                        // really become the new master as its more important to get a new master than a client which seems inactive. 
                        if (player.isLocalPlayer && !pauseHeartbeat)
                        {
                            // pauseHeartbeat excludes the local player, because the other clients
                            // have just been told it is inactive.
                            newMasterCandidate = player;
                            break;
                        }

                        // Select the first player in the list not being the current master client and (currently) not inactive
                        if (player.inactive == false)
                        {
                            newMasterCandidate = player;
                            break;
                        }
                    }


                    if (newMasterCandidate.isLocalPlayer)
                    {
                        BowserLog.Log("Taking over the master client role as the old master is inactive", this);
                        // Other clients reach the same choice, or their own, and only the one that
                        // picks itself calls this; the rest re-check after the cooldown.
                        PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
                    }
                    else
                    {
                        BowserLog.Log($"New master candidate is {newMasterCandidate.actorNumber}, this is not the local client, will retry in {data.masterTakeoverCooldown} seconds", this);
                    }
                }
            }

            // Show warning if the master is inactive
            if (shouldShowWarning != isShowingWarning)
            {
                // The alert is added or removed only on a change, so every AddAlertMessage is
                // paired with one RemoveAlertMessage.
                if (shouldShowWarning)
                {
                    alert.AddAlertMessage(data.hostAlertMessage);
                }
                else
                {
                    alert.RemoveAlertMessage(data.hostAlertMessage);
                }

                isShowingWarning = shouldShowWarning;
            }
        }

        /// <summary>
        /// The heartbeat loop exits after its current delay. Clearing the RPC hooks stops late RPCs
        /// from reaching this instance.
        /// </summary>
        public void Stop()
        {
            isStopped = true;
            data.onNetworkHeartbeatRPC = null;
            data.onForcePlayerNetworkInactiveRPC = null;
            masterOwnedViews.Clear();

            networkManager.onPlayerEnteredRoom -= OnPlayerEnteredRoom;
            networkManager.onPlayerLeftRoom -= OnPlayerLeftRoom;
            networkManager.onMasterClientSwitched -= OnMasterClientSwitched;
            networkManager.onLostConnection -= OnLostConnection;
        }

        public bool IsPlayerInactive(int actorNumber)
        {
            // Untracked actors count as active.
            return playersInRoomLookup.TryGetValue(actorNumber, out PlayerNetworkStatus result) && result.inactive;
        }

        /// <summary>
        /// OnMasterClientSwitched relies on Takeover to claim these views. Other options only log a
        /// warning, and the view is still registered.
        /// </summary>
        public void RegisterMasterOwnedPhotonView(PhotonView photonView)
        {
            if (photonView.OwnershipTransfer != OwnershipOption.Takeover)
            {
                BowserLog.LogWarning($"Trying to register master owned photon view on {photonView.gameObject.name} but the ownership option is not set to Takeover!", this);
            }

            masterOwnedViews.Add(photonView);
        }
    }
}
