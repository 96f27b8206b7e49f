using Fidelity.Authentication;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// Keeps the local block list, which is loaded from and saved to the blocking service by player
    /// ID, and the blocked-by list, which is learned only from RPCs. Avatars are hidden and muted
    /// for either direction.
    /// </summary>
    public class BlockManager : IBlockManager, IBlockPlayer
    {
        /// <summary>
        /// Used both as the hiding source passed to AvatarHandler and as the value sent to the
        /// blocking service.
        /// </summary>
        const string AVATAR_HIDING_SOURCE_ID = "block";

        public delegate void OnPlayerBlockedUpdateHandler(int targetPlayerActorNumber, bool blocked);
        public event OnPlayerBlockedUpdateHandler OnPlayerBlockedByLocalPlayerUpdate;
        public event Action OnLocalPlayerBlockedByChanged;
        public bool HasLoadedBlockedList { get; private set; }

        private BlockManagerData data;
        private AvatarHandler avatarHandler;
        private PlayerManager playerManager;
        private MuteManager muteManager;
        private IBlockTracking tracking;
        private IBackoffStrategy backoffStrategy;
        private readonly AuthenticationService authenticationService;

        private UserBlockingService blockingService;
        /// <summary>
        /// Player ID strings from Photon custom properties, not actor numbers, so a block still
        /// applies after the player rejoins with a new actor number.
        /// </summary>
        private List<string> blockedPlayers;
        /// <summary>
        /// Filled only by BowserBlockedPlayerRPC, cleared when that avatar leaves, and never saved.
        /// </summary>
        private List<string> blockedBy;
        private int localActorNumber;
        /// <summary>
        /// Keyed by the avatar view's creator actor number; never holds the local actor or
        /// non-networked avatars.
        /// </summary>
        private Dictionary<int, PlayerData> activeRemotePlayers = new Dictionary<int, PlayerData>();
        /// <summary>
        /// Shared by the HTTP client, the blocking service and the load loop; Stop cancels it to
        /// end retries.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public BlockManager(BlockManagerData data, AvatarHandler avatarHandler, PlayerManager playerManager, MuteManager muteManager, IBlockTracking tracking, IBackoffStrategy backoffStrategy, AuthenticationService authenticationService, string baseURL)
        {
            this.data = data;
            this.avatarHandler = avatarHandler;
            this.playerManager = playerManager;
            this.muteManager = muteManager;
            this.tracking = tracking;
            this.backoffStrategy = backoffStrategy;
            this.authenticationService = authenticationService;

            // We store our local actor number so that we can compare it with the incoming actor number in the RPC
            // This is done so local player can update their visuals based on the actions of other players and just the other player will update something when the local action happens.
            localActorNumber = playerManager.LocalPlayerActorNumber;
            blockedBy = new List<string>();
            blockedPlayers = new List<string>();

            string url = baseURL + data.blockServiceURL;
            cancellationTokenSource = new CancellationTokenSource();
            AuthenticatedHttpClient httpClient = new AuthenticatedHttpClient(new Fidelity.Authentication.HttpClient(Debug.unityLogger, cancellationTokenSource), authenticationService);
            blockingService = new UserBlockingService(cancellationTokenSource, httpClient, url);

            HasLoadedBlockedList = false;
            // Fire-and-forget. HasLoadedBlockedList stays false until the download finishes and
            // its IDs are applied.
            LoadBlockedPlayersAsync(cancellationTokenSource.Token);

            data.OnBlockedRPC = OnBlockedPlayerRPC;

            // Listening for new avatars is not enough to catch all avatars, as they could have exited the room and then come back in
            avatarHandler.OnAvatarReady += OnAvatarReady;
            avatarHandler.OnAvatarRemoved += OnAvatarRemoved;

            // Catch any avatars created up to this point
            IReadOnlyList<PlayerData> currentAvatars = avatarHandler.ActiveAvatars;
            for (int i = 0; i < currentAvatars.Count; i++)
            {
                AddRemoteAvatar(currentAvatars[i]);
            }
        }

        private void OnAvatarRemoved(PlayerData player)
        {
            int playerActorNumber = player.photonView.CreatorActorNr;
            if (activeRemotePlayers.ContainsKey(playerActorNumber))
            {
                activeRemotePlayers.Remove(playerActorNumber);

                // We only remove the identity from blockedBy so that we dont get locked in a false blocked by state if the player re-enters we will also receive the corect state for the block from the
                // other player via RPC, and not from whatever we used to remember, this way we dont have to do that ID remapping stuff
                string playerIdentifier = GetIdentifier(player.photonView.Owner);
                if (blockedBy.Contains(playerIdentifier))
                {
                    blockedBy.Remove(playerIdentifier);
                    OnLocalPlayerBlockedByChanged?.Invoke();
                }
            }
        }

        private void OnAvatarReady(PlayerData player)
        {
            AddRemoteAvatar(player);
        }

        private void AddRemoteAvatar(PlayerData player)
        {
            int playerActorNumber = player.photonView.CreatorActorNr;
            AddRemoteAvatar(player, playerActorNumber);
        }

        private void AddRemoteAvatar(PlayerData player, int actorNumber)
        {
            if (player.isNetworked && actorNumber != localActorNumber)
            {
                activeRemotePlayers.Add(actorNumber, player);

                // If this player had been blocked, then block it immidietly instead of waiting for the server reply, this could also be a player who comes back after a room disconnect
                string remotePlayerIdentifier = GetIdentifier(player.photonView.Owner);
                // The local player's own block takes precedence and also sends the RPC. A
                // blocked-by entry only hides and mutes locally, with no RPC or event.
                if (blockedPlayers.Contains(remotePlayerIdentifier))
                {
                    EnforceBlock(player, actorNumber);
                }
                else if (blockedBy.Contains(remotePlayerIdentifier))
                {
                    avatarHandler.HideLocally(player, AVATAR_HIDING_SOURCE_ID);
                    muteManager.SetRemotePlayerMutedDueToBlock(actorNumber, true);
                }
            }
        }

        /// <summary>
        /// Goes through the same path as a real avatar, using the given actor number. It is ignored
        /// if that number equals the local actor number or the player is not networked.
        /// </summary>
        public void AddFakePlayer(PlayerData player, int actorNumber)
        {
            AddRemoteAvatar(player, actorNumber);
        }

        public void Stop()
        {
            avatarHandler.OnAvatarReady -= OnAvatarReady;
            avatarHandler.OnAvatarRemoved -= OnAvatarRemoved;

            cancellationTokenSource.Cancel();
            blockingService.Stop();

            data.Stop();
            OnPlayerBlockedByLocalPlayerUpdate = null;
            OnLocalPlayerBlockedByChanged = null;
        }

        /// <summary>
        /// Retries with backoff until it succeeds or the token is cancelled. The result is merged
        /// into blockedPlayers, which may already hold IDs blocked during the download, and blocks
        /// are enforced on remote avatars already present.
        /// </summary>
        private async void LoadBlockedPlayersAsync(CancellationToken cancellationToken)
        {
            bool downloadSuccessful = false;
            List<string> savedBlockedPlayers = null;

            int errorCount = 0;
            while (!downloadSuccessful)
            {
                try
                {
                    string userId = (await authenticationService.GetAuthenticationData()).userData.userId;
                    savedBlockedPlayers = await blockingService.GetListOfBlockedUsers(userId);
                    downloadSuccessful = true;
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    errorCount++;
                    int backoffRetryTime = backoffStrategy.GetRetryBackoff(errorCount);
                    Debug.LogWarning($"[BlockManager] LoadBlockedPlayersAsync failed getting block list, will retry again in {backoffRetryTime}ms");
                    await Task.Delay(backoffRetryTime);
                }

                // If authentication service is stopped we will cancel the token, which means we should stop trying to make requests
                if (cancellationToken.IsCancellationRequested)
                {
                    // We should not set HasLoadedBlockedList to true here, we want to force the user to restart the application to avoid a case when the authentication service keeps getting stopped and starting, and bugs out the blocklist
                    // So if this has not completed when we used to call OnComplete (which sets HasLoadedBlockedList to true) then that should not happen anymore, as it is an edge case, and the user can restart their application to resolve it
                    Debug.LogWarning("[BlockManager] LoadBlockedPlayersAsync canceled");
                    return;
                }
            }

            // A null result counts as an empty block list.
            if (savedBlockedPlayers == null)
            {
                savedBlockedPlayers = new List<string>();
            }

            // Maps player ID to actor number for the other players in the room. With a duplicate
            // ID, only the first actor is kept.
            Dictionary<string, int> otherPlayersNameToIdMap = new Dictionary<string, int>();
            foreach (Player player in PhotonNetwork.PlayerListOthers)
            {
                string playerIdentifier = GetIdentifier(player);
                if (!otherPlayersNameToIdMap.ContainsKey(playerIdentifier))
                {
                    otherPlayersNameToIdMap.Add(playerIdentifier, player.ActorNumber);
                }
                else
                {
                    Debug.LogWarning($"[BlockManager] Two players has the same identifier {playerIdentifier}, blocking will not work as expected!");
                }
            }

            for (int i = 0; i < savedBlockedPlayers.Count; i++)
            {
                // Save the blocked player in our own memory so that we can check for it later when new players arrive or get the master client
                string savedBlockedPlayerIdentifier = savedBlockedPlayers[i];
                // IDs already blocked during the download are skipped, so EnforceBlock and its RPC
                // are not repeated.
                if (!blockedPlayers.Contains(savedBlockedPlayerIdentifier))
                {
                    blockedPlayers.Add(savedBlockedPlayerIdentifier);

                    // We also need to find out if the player is in the current lobby, and if so, block it locally
                    if (otherPlayersNameToIdMap.TryGetValue(savedBlockedPlayerIdentifier, out int actorNumber) && activeRemotePlayers.ContainsKey(actorNumber))
                    {
                        EnforceBlock(activeRemotePlayers[actorNumber], actorNumber);
                    }
                }
            }

            HasLoadedBlockedList = true;
        }

        /// <summary>
        /// Fire-and-forget. Service errors are only logged and the local list is not rolled back,
        /// so it can differ from the backend until the next load.
        /// </summary>
        private async void SaveBlockToBackend(string target, bool blocked)
        {
            string userId = (await authenticationService.GetAuthenticationData()).userData.userId;
            try
            {
                if (blocked)
                {
                    await blockingService.BlockUser(userId, target, AVATAR_HIDING_SOURCE_ID);
                }
                else
                {
                    await blockingService.RemoveBlock(userId, target, AVATAR_HIDING_SOURCE_ID);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                Debug.LogWarning($"[BlockManager] SaveBlockToBackend failed with target {target}, tried to set blocked status to {blocked}");
            }
        }

        public bool HasBlockedPlayer(Player player)
        {
            string playerIdentifier = GetIdentifier(player);
            return blockedPlayers.Contains(playerIdentifier);
        }

        public bool HasLocalPlayerBlockedPlayer(string playerIdentifier)
        {
            return blockedPlayers.Contains(playerIdentifier);
        }

        public bool HasLocalPlayerBlockedPlayer(PlayerManager.NetworkedPlayer player)
        {
            if (player == null)
            {
                return false;
            }

            return blockedPlayers.Contains(player.playerId);
        }

        public bool IsLocalPlayerBlockedByPlayer(string playerIdentifier)
        {
            return blockedBy.Contains(playerIdentifier);
        }

        public bool IsLocalPlayerBlockedByPlayer(PlayerManager.NetworkedPlayer player)
        {
            if (player == null)
            {
                return false;
            }

            return blockedBy.Contains(player.playerId);
        }

        /// <summary>
        /// Blocks only actors that have a live remote avatar; otherwise nothing is recorded, saved
        /// or tracked. Repeat calls return early.
        /// </summary>
        public void BlockPlayer(int playerActorNumber)
        {
            string playerIdentifier = playerManager.GetPlayerId(playerActorNumber);

            if (blockedPlayers.Contains(playerIdentifier))
            {
                return;
            }

            if (activeRemotePlayers.ContainsKey(playerActorNumber))
            {
                blockedPlayers.Add(playerIdentifier);
                EnforceBlock(activeRemotePlayers[playerActorNumber], playerActorNumber);
                SaveBlockToBackend(playerIdentifier, true);
                tracking.OnBlockedPlayer(true);
            }
        }

        /// <summary>
        /// Unblocks by ID even when the avatar is gone. The backend save and tracking still run;
        /// the RPC is sent only when the avatar is present.
        /// </summary>
        public void UnblockPlayer(int playerActorNumber)
        {
            string playerIdentifier = playerManager.GetPlayerId(playerActorNumber);

            if (!blockedPlayers.Contains(playerIdentifier))
            {
                return;
            }

            blockedPlayers.Remove(playerIdentifier);
            if (activeRemotePlayers.TryGetValue(playerActorNumber, out PlayerData player))
            {
                RevertBlock(player, playerActorNumber);
            }
            SaveBlockToBackend(playerIdentifier, false);
            tracking.OnBlockedPlayer(false);
        }

        public void SetPlayerIsBlocked(PlayerManager.NetworkedPlayer player, bool isBlocked)
        {
            if (isBlocked)
            {
                BlockPlayer(player.actorNumber);
            }
            else
            {
                UnblockPlayer(player.actorNumber);
            }
        }

        /// <summary>
        /// The RPC goes to All, including this client. OnBlockedPlayerRPC ignores it unless the
        /// target is the local actor, so only the blocked client reacts.
        /// </summary>
        private void EnforceBlock(PlayerData player, int creatorActorNumber)
        {
            // Make player hide the avatar
            avatarHandler.HideLocally(player, AVATAR_HIDING_SOURCE_ID);

            // Make the player mute the voices from the blocked player
            // We do this locally so the block will always mute the blocked player
            // while we also do this by calling for the blocked player to perform the same mute on their end (which they will do via BlockedPlayerRPC)
            muteManager.SetRemotePlayerMutedDueToBlock(creatorActorNumber, true);

            bool blockStateValue = true;
            data.photonView.RPC("BowserBlockedPlayerRPC", RpcTarget.All, creatorActorNumber, blockStateValue);

            OnPlayerBlockedByLocalPlayerUpdate?.Invoke(creatorActorNumber, true);
        }

        private void RevertBlock(PlayerData player, int creatorActorNumber)
        {
            // We don't want to re-show this character if we both have blocked each other behind the scene
            if (!blockedBy.Contains(GetIdentifier(player.photonView.Owner)))
            {
                // Make player show the avatar
                avatarHandler.ShowLocally(player, AVATAR_HIDING_SOURCE_ID);

                // Not both players blocked, remove hard mute
                muteManager.SetRemotePlayerMutedDueToBlock(creatorActorNumber, false);
            }

            // Lets the other client show this player again unless it has blocked this player too.
            bool blockStateValue = false;
            data.photonView.RPC("BowserBlockedPlayerRPC", RpcTarget.All, creatorActorNumber, blockStateValue);

            OnPlayerBlockedByLocalPlayerUpdate?.Invoke(creatorActorNumber, false);
        }

        /// <summary>
        /// Runs on every client, and only the blocked actor acts on it. info.Sender is the player
        /// who blocked or unblocked.
        /// </summary>
        private void OnBlockedPlayerRPC(PhotonMessageInfo info, int blockedPlayer, bool isBlocked)
        {
            Player remotePlayerCreator = info.Sender;

            if (blockedPlayer != localActorNumber)
            {
                return;
            }

            if (isBlocked)
            {
                // Make player hide the avatar of the player who blocked the local player (once it is ready, if it is not yet)
                if (activeRemotePlayers.TryGetValue(remotePlayerCreator.ActorNumber, out PlayerData player))
                {
                    avatarHandler.HideLocally(player, AVATAR_HIDING_SOURCE_ID);
                    muteManager.SetRemotePlayerMutedDueToBlock(remotePlayerCreator.ActorNumber, true);
                }

                string remotePlayerIdentity = GetIdentifier(remotePlayerCreator);
                if (!blockedBy.Contains(remotePlayerIdentity))
                {
                    blockedBy.Add(GetIdentifier(remotePlayerCreator));
                    OnLocalPlayerBlockedByChanged?.Invoke();
                }
            }
            else
            {
                // If local player has not also blocked this player, we show the avatar again, if we have blocked them, then they should stay hidden
                if (!blockedPlayers.Contains(GetIdentifier(remotePlayerCreator)) && activeRemotePlayers.TryGetValue(remotePlayerCreator.ActorNumber, out PlayerData player))
                {
                    // Make player show the avatar
                    avatarHandler.ShowLocally(player, AVATAR_HIDING_SOURCE_ID);

                    // Not both players blocked, unhard mute
                    muteManager.SetRemotePlayerMutedDueToBlock(remotePlayerCreator.ActorNumber, false);
                }

                // Check if we have registered that this player creator has blocked us
                string remotePlayerIdentifier = GetIdentifier(remotePlayerCreator);
                if (blockedBy.Contains(remotePlayerIdentifier))
                {
                    blockedBy.Remove(GetIdentifier(remotePlayerCreator));
                    OnLocalPlayerBlockedByChanged?.Invoke();
                }
            }
        }

        /// <summary>
        /// Every player without the ID property gets the same fallback string, so all such players
        /// share one block state.
        /// </summary>
        private string GetIdentifier(Player player)
        {
            if (player?.CustomProperties != null && player.CustomProperties.TryGetValue(BowserApplication.PLAYER_ID_KEY, out object playerIdObject))
            {
                return playerIdObject.ToString();
            }
            else
            {
                Debug.LogError($"BlockManager.GetIdentifier failed, player missing ID KEY");
                return "OfflinePlayerIdentifier";
            }
        }
    }
}
