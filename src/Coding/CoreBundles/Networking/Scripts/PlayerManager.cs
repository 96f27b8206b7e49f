/*
 * Keeps a dictionary of the players in the current Photon room, keyed by actor number. It is
 * filled from PhotonNetwork.PlayerList at construction, then updated by the NetworkManager's
 * enter, leave and left-room callbacks. Every single add or remove goes through AddPlayer or
 * RemovePlayer, which raise the remote enter or leave event and then rebuild the public list and
 * raise OnPlayerListUpdated. The accessors fall back to null, 0 or an empty string for unknown
 * actors. Debug helpers add fake players under negative actor numbers counting down from -2.
 */
using UnityEngine;
using Photon.Pun;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using Photon.Realtime;
using System.Linq;

namespace Bowser
{
    /// <summary>
    /// Manages the players in a room, both ours and others. It also provides an interface to modify our own player information.
    /// </summary>
    public class PlayerManager : IPlayerManager
    {
        public delegate void OnRemotePlayerEnterHandler(int actorNumber);
        public event OnRemotePlayerEnterHandler OnRemotePlayerEnterRoom;

        public delegate void OnRemotePlayerLeftHandler(int actorNumber);
        public event OnRemotePlayerLeftHandler OnRemotePlayerLeftRoom;

        public delegate void OnPlayerListUpdatedHandler(ICollection<NetworkedPlayer> players);
        public event OnPlayerListUpdatedHandler OnPlayerListUpdated;

        /// <summary>
        /// The authoritative store; playersInRoom is rebuilt from its values by
        /// TriggerOnPlayerListUpdated.
        /// </summary>
        private Dictionary<int, NetworkedPlayer> playersInRoomByActorNumber; // actorNumber as the key
        public int PlayerCount => playersInRoomByActorNumber.Count;

        public int MaxPlayerCount => BowserApplication.ROOM_MAX_PLAYER_COUNT;

        /// <summary>
        /// List of players in the room. Reflects playersInRoomByActorNumber.
        /// </summary>
        private List<NetworkedPlayer> playersInRoom;
        /// <summary>
        /// Each update assigns a new list, so a reference a caller kept earlier does not see later
        /// changes.
        /// </summary>
        public List<NetworkedPlayer> PlayersInRoom => playersInRoom;

        private int localPlayerActorNumber;
        public int LocalPlayerActorNumber => localPlayerActorNumber;

        /// <summary>
        /// The next fake actor number to hand out. It drops by one per fake player and never rises
        /// above MAX_FAKEACTORNUMBER, so fakes get -2, -3, and so on.
        /// </summary>
        private int fakeActorNumberCounter = MAX_FAKEACTORNUMBER;

        private NetworkManager networkManager;

        /// <summary>
        /// Returned through the out parameter when there is no fake player left to remove.
        /// </summary>
        private const int EMPTY_ACTORNUMBER = -1;
        private const int MAX_FAKEACTORNUMBER = -2;


        public PlayerManager(NetworkManager networkManager)
        {
            this.networkManager = networkManager;

            // player event listeners
            networkManager.onPlayerEnteredRoom += OnPhotonPlayerEnteredRoom;
            networkManager.onPlayerLeftRoom += OnPhotonPlayerLeftRoom;
            networkManager.onLeftRoom += OnLeftRoom;

            // The capacity is only a starting size; the dictionary grows past 16 entries if
            // needed.
            playersInRoomByActorNumber = new Dictionary<int, NetworkedPlayer>(16); // 16 should be more than enough for our lists
            playersInRoom = new List<NetworkedPlayer>();
            // Runs after the handlers are attached and the collections exist. Events raised for
            // the players already present fire before any caller could subscribe, so those callers
            // only see later changes or RefreshPlayerList.
            AddPlayersFromPhotonPlayerList();
        }

        /// <summary>
        /// Stops the player manager. This is called by the networking architecture, when disconnecting from a room or server.
        /// </summary>
        public void Stop()
        {
            // remove event receivers
            networkManager.onPlayerEnteredRoom -= OnPhotonPlayerEnteredRoom;
            networkManager.onPlayerLeftRoom -= OnPhotonPlayerLeftRoom;
            networkManager.onLeftRoom -= OnLeftRoom;

            // Drops every remote enter and leave subscriber; the clears below raise no events.
            OnRemotePlayerEnterRoom = null;
            OnRemotePlayerLeftRoom = null;

            // Cleared directly rather than through RemovePlayer, so Stop fires no leave or
            // list-updated events.
            playersInRoomByActorNumber.Clear();
            playersInRoom.Clear();
        }

        /// <summary>
        /// Re-sends a freshly built list to OnPlayerListUpdated subscribers without changing
        /// membership.
        /// </summary>
        public void RefreshPlayerList()
        {
            TriggerOnPlayerListUpdated();
        }

        #region Event receivers
        private void OnPhotonPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            NetworkedPlayer networkedPlayer = new NetworkedPlayer(newPlayer);
            
            AddPlayer(newPlayer.ActorNumber, networkedPlayer);
        }

        private void OnPhotonPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
        {
            RemovePlayer(otherPlayer.ActorNumber);
        }
        #endregion

        #region Player management
        /// <summary>
        /// Empties the dictionary without raising OnRemotePlayerLeftRoom for anyone. Subscribers
        /// only receive an empty list, and localPlayerActorNumber keeps its old value.
        /// </summary>
        private void OnLeftRoom()
        {
            playersInRoomByActorNumber.Clear();

            TriggerOnPlayerListUpdated();
        }

        private void AddPlayersFromPhotonPlayerList()
        {
            // Includes the local player, whose entry sets localPlayerActorNumber inside AddPlayer.
            Photon.Realtime.Player[] playerList = PhotonNetwork.PlayerList;
            for (int i = 0; i < playerList.Length; i++)
            {
                NetworkedPlayer networkedPlayer = new NetworkedPlayer(playerList[i]);

                AddPlayer(playerList[i].ActorNumber, networkedPlayer);
            }
            
        }

        /// <summary>
        /// Adds or replaces the entry for actorNumber. A duplicate only logs a warning: the newer
        /// object wins, and for a remote player the enter event fires again.
        /// </summary>
        private void AddPlayer(int actorNumber, NetworkedPlayer networkedPlayer)
        {
            if (networkedPlayer.isLocalPlayer)
            {
                localPlayerActorNumber = actorNumber;
            }

            if (playersInRoomByActorNumber.ContainsKey(actorNumber))
            {
                Debug.LogWarning($"PlayerManager AddPlayer with actorNumber, but there already is a player with that actorNumber ({actorNumber})");
            }

            playersInRoomByActorNumber[actorNumber] = networkedPlayer;

            // Fake players are built with isLocalPlayer left false, so they raise this event like
            // real remote players.
            if (!networkedPlayer.isLocalPlayer)
            {
                OnRemotePlayerEnterRoom?.Invoke(actorNumber);
            }

            // Runs on every add, so the initial fill raises OnPlayerListUpdated once per player.
            TriggerOnPlayerListUpdated();
        }

        private void RemovePlayer(int actorNumber)
        {
            // An unknown actor number does nothing and raises no events, so a repeated leave for
            // the same player is ignored.
            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out var networkedPlayer))
            {
                playersInRoomByActorNumber.Remove(actorNumber);

                if (!networkedPlayer.isLocalPlayer)
                {
                    OnRemotePlayerLeftRoom?.Invoke(actorNumber);
                }

                TriggerOnPlayerListUpdated();
            }
        }
        #endregion

        #region Player data accessors
        /// <summary>
        /// Returns basic info about the player in the room, given an actor number.
        /// </summary>
        /// <param name="actorNumber">Actor number of this player, as reported by Photon.</param>
        public NetworkedPlayer GetPlayer(int actorNumber)
        {
            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out  NetworkedPlayer networkedPlayer))
            {
                return networkedPlayer;
            }

            return null; 
        }

        public string GetPlayerName(int actorNumber)
        {
            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                return networkedPlayer.playerName;
            }

            return null;
        }

        public string GetPlayerId(int actorNumber)
        {
            // An unknown actor gives a null id.
            string playerId = null;

            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                playerId = networkedPlayer.playerId;
            }

            return playerId;
        }

        public int GetPlayerRank(int actorNumber)
        {
            // An unknown actor gives 0, which is also the default rank of a known player without a
            // rank property, so callers cannot tell the two cases apart.
            int rank = 0;

            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                rank = networkedPlayer.rank;
            }

            return rank;
        }

        public string GetPlayerTitleKey(int actorNumber)
        {
            string playerTitle = string.Empty;

            // Negative numbers return before any room lookup, so fake players get a generated key
            // instead of an empty string.
            if (actorNumber < 0)
            {
                // Debuging player title of type i.e. FakeTitle-2 
                return $"FakeTitle{actorNumber}";
            }

            // Reads the title from Photon's current custom properties rather than from the cached
            // playerTitleKey on the NetworkedPlayer.
            if (actorNumber >= 0 && playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                Photon.Realtime.Player photonPlayer = PhotonNetwork.CurrentRoom.GetPlayer(networkedPlayer.actorNumber, true);
                Hashtable hashtable = photonPlayer?.CustomProperties;
                // A missing Photon player, property table or title entry each leave the empty
                // string.
                if (photonPlayer != null && hashtable != null && hashtable[BowserApplication.PLAYER_TITLE_KEY] != null)
                {
                    playerTitle = hashtable[BowserApplication.PLAYER_TITLE_KEY].ToString();
                }
            }

            return playerTitle;
        }

        /// <summary>
        /// The title is always written to the local Photon player's properties. The actor number
        /// only selects which cached NetworkedPlayer also gets it, and an unknown actor leaves both
        /// untouched.
        /// </summary>
        public void SetPlayerTitleKey(int actorNumber, string titleKey)
        {
            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                Hashtable userProperties = new Hashtable();
                userProperties.Add(BowserApplication.PLAYER_TITLE_KEY, titleKey);
                // Skipped when there is no local Photon player, but the cached entry below is
                // still updated.
                PhotonNetwork.LocalPlayer?.SetCustomProperties(userProperties);

                networkedPlayer.playerTitleKey = titleKey;
            }
        }

        public int[] GetPlayerCustomizations(int actorNumber)
        {
            // Returns the stored array itself, so a caller changing it also changes the cached
            // entry.
            int[] avatarCustomization = null;

            if (playersInRoomByActorNumber.TryGetValue(actorNumber, out NetworkedPlayer networkedPlayer))
            {
                avatarCustomization = networkedPlayer.avatarCustomizationOptions;
            }

            return avatarCustomization;
        }

        public bool IsPlayerInRoom(int actorNumber)
        {
            return playersInRoomByActorNumber.ContainsKey(actorNumber);
        }

        public bool IsLocalPlayer(int actorNumber)
        {
            // In offline mode actor number 0 counts as local, as well as the recorded local actor
            // number.
            if (PhotonNetwork.OfflineMode && actorNumber == 0)
            {
                return true;
            }

            return localPlayerActorNumber == actorNumber;
        }
        #endregion

        #region Debug
        /// <summary>
        /// A snapshot of one player's custom properties, taken when the player is added. Only
        /// playerTitleKey is updated later, by SetPlayerTitleKey.
        /// </summary>
        public class NetworkedPlayer
        {
            public string playerId; // Unique Id assigned by app. Only the Id of the local player is available at startup.
            public string playerName; // Eg: "Urist McUristface"
            public int rank; // good/bad player depending on your behavior. Determines what room you can join. 
                             //Not to be confused with normal player level which is relative to this in-game experience
            public string playerTitleKey; // Eg: "BOOTS County Winner 2019"
            public int actorNumber; // Unique per room, assigned by Photon.
            public int[] avatarCustomizationOptions; // Map to locally deterministic options for avatar customization. 
                                                     //Generated here once on startup so it doesn't have to be further generated when someone enters the room.
            public bool isLocalPlayer; // Is this the networked player of the local player?

            /// <summary>
            /// Used for fake players: every field keeps its default, so isLocalPlayer is false,
            /// rank is 0 and there are no avatar options.
            /// </summary>
            public NetworkedPlayer()
            {

            }

            public NetworkedPlayer(Photon.Realtime.Player photonPlayer)
            {
                Hashtable userProperties = photonPlayer.CustomProperties;

                // A value stored under one of these keys with a different type makes the cast
                // throw.
                playerId = (string)userProperties[BowserApplication.PLAYER_ID_KEY];
                playerName = (string)userProperties[BowserApplication.PLAYER_NAME_KEY];
                rank = 0;
                // Rank and title are optional and default to 0 and the empty string.
                if (userProperties.TryGetValue(BowserApplication.PLAYER_RANK_KEY, out object playerRank))
                {
                    // An unboxing cast, so the stored value must be a boxed int; any other numeric
                    // type throws InvalidCastException.
                    rank = (int)playerRank;
                }
                playerTitleKey = string.Empty;
                if (userProperties.TryGetValue(BowserApplication.PLAYER_TITLE_KEY, out object titleKey))
                {
                    playerTitleKey = titleKey.ToString();
                }
                actorNumber = photonPlayer.ActorNumber;
                avatarCustomizationOptions = (int[])userProperties[BowserApplication.PLAYER_AVATAR_KEY];
                isLocalPlayer = photonPlayer.IsLocal;
            }

            public override string ToString()
            {
                return $"[NetworkedPlayer id='{playerId}', name='{playerName}', rank={rank}, title={playerTitleKey}, actorNumber={actorNumber}. OfflineMode? = {PhotonNetwork.OfflineMode}]";
            }

            /// <summary>
            /// The hash uses only the actor number. Equals is not overridden, so equality stays
            /// reference-based.
            /// </summary>
            public override int GetHashCode()
            {
                return actorNumber;
            }
        }

        /// <summary>
        /// The same string serves as id and name. The first call creates -2 named "FakePlayer-2",
        /// the next creates -3. The new actor number is returned.
        /// </summary>
        public int DebugAddNewFakePlayer()
        {
            string playerName = $"FakePlayer{fakeActorNumberCounter}";
            int actorNumber = fakeActorNumberCounter;
            fakeActorNumberCounter--;

            DebugAddFakePlayer(actorNumber, playerName, playerName);

            return actorNumber;
        }

        private void DebugAddFakePlayer(int actorNumber, string playerId, string playerName)
        {
            NetworkedPlayer networkedPlayer = new NetworkedPlayer()
            {
                actorNumber = actorNumber,
                playerName = playerName,
                playerId = playerId
            };

            AddPlayer(actorNumber, networkedPlayer);
        }

        /// <summary>
        /// Removes fake players in stack order. After adding -2 and -3 the counter sits at -4; this
        /// call raises it to -3 and removes -3. With no fakes left it returns false and sets -1.
        /// </summary>
        public bool DebugRemoveLastFakePlayer(out int fakeActorNumber)
        {
            if (fakeActorNumberCounter < MAX_FAKEACTORNUMBER)
            {
                fakeActorNumberCounter++;
                fakeActorNumber = fakeActorNumberCounter;
                DebugRemoveFakePlayer(fakeActorNumber);
                return true;
            }

            fakeActorNumber = EMPTY_ACTORNUMBER;
            return false;
        }

        private void DebugRemoveFakePlayer(int actorNumber)
        {
            RemovePlayer(actorNumber);
        }
        #endregion

        /// <summary>
        /// Each change replaces playersInRoom with a new list built from the dictionary before
        /// subscribers are told.
        /// </summary>
        private void TriggerOnPlayerListUpdated()
        {
            // trigger an update
            playersInRoom = playersInRoomByActorNumber.Values.ToList();
            OnPlayerListUpdated?.Invoke(playersInRoom);
        }

        /// <summary>
        /// Adds a label and two buttons that add or remove fake players, grouped under a category
        /// named after the runtime type.
        /// </summary>
        public void AddDebugging(DebugMenu debugMenu)
        {
            string categoryName = GetType().Name;

            debugMenu.AddTextBox("General", "PlayerManager", categoryName);
            debugMenu.AddButton("General", "Add Fake Player",
                () =>
                {
                    DebugAddNewFakePlayer();
                }, categoryName);
            debugMenu.AddButton("General", "Remove Fake Player",
                () =>
                {
                    DebugRemoveLastFakePlayer(out _);
                }, categoryName);
        }
    }
}
