/*
 * Tracks voice mute state. The local player's own mute is stored per player id in PlayerPrefs and
 * drives the local voice recorder. Each remote actor number maps to a record with a user mute flag
 * and a block mute flag. Mute requests go through MuteRequestManager, which keeps a set of reasons
 * per actor, so a player stays muted until every reason is cleared. Avatar handler events keep the
 * lookup in step as avatars become ready, shown or removed, and a speaker AudioSource is muted
 * when either flag is set. Stop unsubscribes and saves the self-mute preference.
 */
using System.Collections.Generic;
using UnityEngine;
using Bowser.Voice;

namespace Bowser.Core
{
    public class MuteManager : IPlayerMuted, IMuteManager
    {
        // events
        public event IMuteManager.OnMuteStateChanged onMuteStateChanged;
        public event IMuteManager.OnMuteStateChangedFromButtonPress onMuteStateChangedFromButtonPress;

        // state
        bool isMutedSelf = false;
        /// <summary>
        /// Keyed by the photon view's creator actor number. OnAvatarReady never adds the local
        /// avatar, but the constructor adds every avatar active at that time without that check.
        /// </summary>
        Dictionary<int, PlayerMuteData> muteLookup;
        AvatarHandler avatarHandler;
        readonly MuteRequestManager muteRequestManager;
        /// <summary>
        /// Set when the local avatar becomes ready; until then it is null and the IsMutedSelf
        /// setter only stores the flag.
        /// </summary>
        VoiceRecorder localRecorder;
        /// <summary>
        /// Prefix plus the local player's id, so each player id keeps its own saved preference.
        /// </summary>
        string muteSelfKey;
        int localPlayerActorNumber;

        const string MUTESELF_PREFERENCE_PREFIX = "ozoMuteSelfPreference";
        /// <summary>
        /// Stored as integers because PlayerPrefs has no bool; any saved value other than 1 reads
        /// as unmuted.
        /// </summary>
        const int UNMUTED_VALUE = 0;
        const int MUTE_VALUE = 1;
        public const string MutedByManagerKey = "MutedByManager";

        // isMutedSelf
        public bool IsMutedSelf {
            get => isMutedSelf;
            private set {
                isMutedSelf = value;
                if(localRecorder != null)
                {
                    if (IsMutedSelf)
                    {
                        localRecorder.Mute();
                    }
                    else
                    {
                        localRecorder.UnMute();
                    }
                }
            }
        }

        /// <summary>
        /// A class, not a struct, so edits to a value fetched with TryGetValue change the stored
        /// entry. Either flag silences the speaker, but only muted feeds IsPlayerMuted and the
        /// avatar display.
        /// </summary>
        private class PlayerMuteData
        {
            public bool muted;
            public bool mutedDueToBlock;
            public PlayerData player;
        }

        public MuteManager(AvatarHandler avatarHandler, PlayerManager playerManager, MuteRequestManager muteRequestManager)
        {
            this.avatarHandler = avatarHandler;
            muteSelfKey = $"{MUTESELF_PREFERENCE_PREFIX}{playerManager.GetPlayerId(playerManager.LocalPlayerActorNumber)}";
            // Read before any recorder exists; with nothing saved the default is unmuted.
            IsMutedSelf = PlayerPrefs.GetInt(muteSelfKey, UNMUTED_VALUE) == MUTE_VALUE;
            localPlayerActorNumber = playerManager.LocalPlayerActorNumber;

            // populate the mute lookup for remote players
            muteLookup = new Dictionary<int, PlayerMuteData>();
            // Seeds the lookup with avatars already active, all unmuted; Dictionary.Add throws if
            // two of them share a creator actor number.
            for(int i = 0; i < avatarHandler.ActiveAvatars.Count; i++)
            {
                int actorNumber = avatarHandler.ActiveAvatars[i].photonView.CreatorActorNr;
                PlayerData player = avatarHandler.ActiveAvatars[i];

                muteLookup.Add(actorNumber, new PlayerMuteData
                {
                    muted = false,
                    mutedDueToBlock = false,
                    player = player
                });

                avatarHandler.SetMuted(player, false);
            }

            // listen for new players
            this.avatarHandler.OnShowAvatarLocally += OnShowAvatarLocally;
            this.avatarHandler.OnAvatarReady += OnAvatarReady;
            this.avatarHandler.OnAvatarRemoved += OnAvatarRemoved;

            // Readonly, so it can only be assigned in the constructor.
            this.muteRequestManager = muteRequestManager;
        }


        // handlers
        private void OnAvatarReady(PlayerData player)
        {
            // if this is our own avatar, store the voice recorder for convenience
            int actorNumber = player.photonView.CreatorActorNr;
            // An avatar counts as local if it is not networked or its creator is Photon's local
            // player; it gets the current self-mute on its recorder and is never added to the
            // lookup.
            if(!player.isNetworked || actorNumber == Photon.Pun.PhotonNetwork.LocalPlayer.ActorNumber)
            {
                localRecorder = player.recorder;

                // mute or unmute at start
                if (IsMutedSelf)
                {
                    localRecorder.Mute();
                }
                else
                {
                    localRecorder.UnMute();
                }

                return;
            }

            // The guard stops a repeated ready event, or an avatar already seeded by the
            // constructor, from throwing on Add.
            if (!muteLookup.ContainsKey(actorNumber))
            {
                muteLookup.Add(actorNumber, new PlayerMuteData
                {
                    muted = false,
                    mutedDueToBlock = false,
                    player = player
                });

                // Syncs the avatar's mute display and speaker with the freshly added, unmuted
                // record.
                avatarHandler.SetMuted(player, IsPlayerMuted(actorNumber));
                RefreshSpeakerMuteSetting(actorNumber);
            }
        }

        /// <summary>
        /// After removal, SetRemotePlayerMuted only logs a warning and
        /// SetRemotePlayerMutedDueToBlock throws for that actor until it is added again;
        /// MuteRequestManager still keeps its reasons.
        /// </summary>
        private void OnAvatarRemoved(PlayerData player)
        {
            int actorNumber = player.photonView.CreatorActorNr;
            if(muteLookup.ContainsKey(actorNumber))
            {
                muteLookup.Remove(actorNumber);
            }
        }

        /// <summary>
        /// Reapplies the stored user mute when an avatar is shown again; unknown actors are
        /// ignored.
        /// </summary>
        private void OnShowAvatarLocally(PlayerData player)
        {
            if(muteLookup.TryGetValue(player.photonView.CreatorActorNr, out PlayerMuteData data))
            {
                avatarHandler.SetMuted(player, data.muted);
            }
        }

        /// <summary>
        /// check if actorNumber has been muted - will return false if we don't know about that actorNumber
        /// </summary>
        /// <param name="actorNumber"></param>
        /// <returns>true if player has been muted</returns>
        public bool IsPlayerMuted(int actorNumber)
        {
            // The local player has no record, so the self flag answers instead.
            if(actorNumber == localPlayerActorNumber)
            {
                return IsMutedSelf;
            }

            // Only the user mute counts; a block mute alone returns false.
            return muteLookup.TryGetValue(actorNumber, out PlayerMuteData data) && data.muted;
        }

        /// <summary>
        /// Reapplies the combined mute to the speaker; does nothing for actors without a record.
        /// </summary>
        public void RefreshSpeakerMuteSetting(int actorNumber)
        {
            if(muteLookup.TryGetValue(actorNumber, out PlayerMuteData data))
            {
                UpdateSpeaker(actorNumber, data);
            }
        }

        /// <summary>
        /// Updates the flag, the speaker and the avatar handler's display; mutedDueToBlock is left
        /// as it was.
        /// </summary>
        private void SetRemotePlayerMuted(int actorNumber, bool muted)
        {
            if(muteLookup.TryGetValue(actorNumber, out PlayerMuteData data))
            {
                data.muted = muted;

                UpdateSpeaker(actorNumber, data);

                avatarHandler.SetMuted(data.player, muted);
                return;
            }

            Debug.LogWarning($"[MuteManager] trying to mute actor number {actorNumber} but this player has not been added as a muteable target!");
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException when the actor has no record, so only known
        /// remote actors may be passed. Only the speaker changes; the avatar display is not
        /// updated.
        /// </summary>
        public void SetRemotePlayerMutedDueToBlock(int actorNumber, bool muted)
        {
            PlayerMuteData data = muteLookup[actorNumber];

            data.mutedDueToBlock = muted;

            UpdateSpeaker(actorNumber, data);
        }

        private void UpdateSpeaker(int actorNumber, PlayerMuteData playerMuteData)
        {
            // For example, muted false and mutedDueToBlock true still gives shouldMute true.
            bool shouldMute = playerMuteData.muted || playerMuteData.mutedDueToBlock;
            if(avatarHandler.TryGetAvatar(actorNumber, out PlayerData avatar))
            {
                // Unity's AudioSource mute silences playback of this avatar on this client.
                avatar.speakerAudioSource.mute = shouldMute;
                return;
            }

            BowserLog.LogWarning($"UpdateSpeaker({actorNumber}) could not find the avatar to mute.", this);
        }

        /// <summary>
        /// The request adds or removes muteReason, and the resulting state is whether any reason
        /// remains; muting with reason a, then b, then unmuting a leaves the player muted.
        /// </summary>
        public void SetPlayerMuted(int actorNumber, bool requestToMute, string muteReason, bool muteStateChangeFromButtonPress = false)
        {
            muteRequestManager.SetPlayerMuted(actorNumber, requestToMute, muteReason);
            bool muteState = muteRequestManager.IsPlayerMuted(actorNumber);
            
            // The local player updates the recorder and raises one of the two events; remote
            // players update the lookup and raise no event.
            if (actorNumber == localPlayerActorNumber)
            {
                IsMutedSelf = muteState;

                if (muteStateChangeFromButtonPress)
                {
                    onMuteStateChangedFromButtonPress?.Invoke(muteState);
                }
                else
                {
                    onMuteStateChanged?.Invoke(muteState);
                }
            }
            else
            {
                SetRemotePlayerMuted(actorNumber, muteState);
            }
        }

        /// <summary>
        /// Sets the self flag first, then SetPlayerMuted recomputes it from all reasons and raises
        /// onMuteStateChanged, which is raised again below with isMuted; with another reason still
        /// set, passing false leaves IsMutedSelf true.
        /// </summary>
        public void SetMuteStateFromPushToTalkSetting(bool isMuted, string muteReason)
        {
            IsMutedSelf = isMuted;
            SetPlayerMuted(localPlayerActorNumber, isMuted, muteReason);
            onMuteStateChanged?.Invoke(isMuted);
        }

        public void Stop()
        {
            avatarHandler.OnAvatarReady -= OnAvatarReady;
            avatarHandler.OnAvatarRemoved -= OnAvatarRemoved;
            avatarHandler.OnShowAvatarLocally -= OnShowAvatarLocally;

            // store muteSelf to PlayerPref 
            PlayerPrefs.SetInt(muteSelfKey, isMutedSelf ? MUTE_VALUE : UNMUTED_VALUE);
            // Writes the preferences to disk now rather than waiting for the application to quit.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Adds a record outside the avatar events; Add throws if the actor number already has one.
        /// It then syncs display and speaker the same way OnAvatarReady does.
        /// </summary>
        public void AddFakePlayer(PlayerData player, int actorNumber)
        {
            muteLookup.Add(actorNumber, new PlayerMuteData
            {
                muted = false,
                mutedDueToBlock = false,
                player = player
            });

            avatarHandler.SetMuted(player, IsPlayerMuted(actorNumber));
            RefreshSpeakerMuteSetting(actorNumber);
        }
    }
}
