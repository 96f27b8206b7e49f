/*
 * Tracks networked player avatars drawn from a Photon prefab pool, one per creating actor number.
 * RegisterAvatar wires each pooled PlayerData with instantiate and destroy callbacks,
 * serialization forwarding and visuals. Instantiation adds an avatar to the active dictionary and
 * list and raises OnAvatarReady; destruction removes it and raises OnAvatarRemoved. Tick must run
 * every frame to update the visuals and to switch off transform-sync teleporting once a new avatar
 * is past its setup duration. Stop unloads every pool entry, clears all state and drops all
 * subscribers.
 */
using Bowser.Core;
using InspectorToolkit;
using Photon.Realtime;
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Fidelity;
using Fidelity.Localization;
using Fidelity.Singleton;

namespace Bowser
{
    public class AvatarHandler : IBowserPunObservable, IGetAvatars
    {
        public delegate void OnAvatarReadyHandler(PlayerData avatar);
        public event OnAvatarReadyHandler OnAvatarReady;

        public delegate void OnAvatarRemovedHandler(PlayerData avatar);
        public event OnAvatarRemovedHandler OnAvatarRemoved;
        public event Action<PlayerData> OnShowAvatarLocally;

        private AvatarHandlerData data;
        /// <summary>
        /// Keyed by the Photon view's creator actor number; activeAvatarList holds the same avatars
        /// in arrival order for indexed loops.
        /// </summary>
        private Dictionary<int, PlayerData> activeAvatars = new();
        private List<PlayerData> activeAvatarList = new();
        /// <summary>
        /// Avatars still inside their setup window, whose sync views have teleport enabled; Tick
        /// removes them once the window has passed.
        /// </summary>
        private List<PlayerData> freshlySpawnedAvatarList = new();
        private IAvatarVisualsCreator avatarVisualsCreator;
        private BowserPhotonPrefabPoolEntry[] avatarEntries;

        [ShowInInspector]
        public int ActiveAvatarCount => activeAvatarList.Count;

        /// <summary>
        /// A read-only wrapper over the live list, so it reflects later adds and removes.
        /// </summary>
        public IReadOnlyList<PlayerData> ActiveAvatars => activeAvatarList.AsReadOnly();

        public AvatarHandler(AvatarHandlerData data, BowserPhotonPrefabPool pool, IAvatarVisualsCreator avatarVisualsCreator)
        {
            this.data = data;
            this.avatarVisualsCreator = avatarVisualsCreator;
            // Entries created when the pool grows are registered through OnPoolGrowth.
            avatarEntries = pool.CreatePool(data.avatarPrefab, data.poolSize, data.growthCount, OnPoolGrowth);
        }

        public void Stop()
        {
            foreach (BowserPhotonPrefabPoolEntry entry in avatarEntries)
            {
                // Every pool entry is reported as removed, including entries that were never
                // instantiated, before its visuals stop and it is unloaded.
                PlayerData playerData = (PlayerData)entry.primaryComponent;

                OnAvatarRemoved?.Invoke(playerData);
                playerData.visualsInstance.Stop();
                entry.OnPoolUnload();
            }
            avatarEntries = null;
            activeAvatars.Clear();
            activeAvatarList.Clear();
            freshlySpawnedAvatarList.Clear();
            OnAvatarReady = null;
            OnAvatarRemoved = null;
            OnShowAvatarLocally = null;
            avatarVisualsCreator = null;
        }

        private void OnPoolGrowth(BowserPhotonPrefabPoolEntry newInstance)
        {
            PlayerData playerData = (PlayerData)newInstance.primaryComponent;
            RegisterAvatar(playerData);
        }

        public void RegisterAvatar(PlayerData avatar)
        {
            Transform avatarTransform = avatar.transform;
            avatarTransform.parent = data.transform;

            avatar.OnInstantiate = OnAvatarInstantiated;
            // Routes this avatar's serialization to OnPhotonSerializeView, which receives the
            // avatar back as the instance.
            avatar.photonObservableProxy.AddHandlerTarget(this, avatar);
            avatar.OnDestroy = OnAvatarDestroyed;

            IBowserAvatarVisuals visuals = avatarVisualsCreator.CreateVisuals(avatar);
            // The renderers and colliders are collected after the visuals are created, so any that
            // CreateVisuals adds under the avatar are included.
            avatar.visualsData.avatarRenderers = avatarTransform.GetComponentsInChildren<Renderer>();
            avatar.visualsData.avatarColliders = avatarTransform.GetComponentsInChildren<Collider>();

            avatar.visualsInstance = visuals;
            avatar.hider = new(visuals);
        }

        private void OnAvatarInstantiated(PlayerData avatar)
        {
            int creatorActorNumber = avatar.photonView.CreatorActorNr;

            // Only the first avatar per creator is tracked; a second avatar for the same actor
            // only logs a warning and gets no ready event, teleport window or visuals reset.
            if (!activeAvatars.ContainsKey(creatorActorNumber))
            {
                activeAvatars.Add(creatorActorNumber, avatar);
                activeAvatarList.Add(avatar);
                // realtimeSinceStartup ignores timeScale, so the setup window keeps running while
                // the game is paused.
                avatar.instantiatedTime = Time.realtimeSinceStartup;
                freshlySpawnedAvatarList.Add(avatar);
                SetAvatarSyncTransformTeleport(avatar, true);

                avatar.visualsInstance.OnAvatarInstantiated();
                avatar.hider.ResetHideRequestsAndShow();
                OnAvatarReady?.Invoke(avatar);

                return;
            }

            BowserLog.LogWarning("New avatar added for creator which is already registered, if this is a fake avatar ignore this message.", this);
        }

        private void OnAvatarDestroyed(PlayerData avatar)
        {
            avatar.visualsInstance.OnAvatarReturnedToPool();
            int creatorActorNumber = avatar.photonView.CreatorActorNr;

            // The entry is removed only if it is this very avatar, so destroying an untracked
            // duplicate leaves the real one registered; the visuals are returned to the pool in
            // either case.
            if (activeAvatars.TryGetValue(creatorActorNumber, out PlayerData registered) && registered == avatar)
            {
                activeAvatars.Remove(creatorActorNumber);
                activeAvatarList.Remove(avatar);
                OnAvatarRemoved?.Invoke(avatar);
            }
        }

        public void Tick()
        {
            for (int i = 0; i < activeAvatarList.Count; i++)
            {
                activeAvatarList[i].visualsInstance.Tick();
            }

            // The loop runs backwards so RemoveAt doesn't skip an element. With a duration of 1.0
            // and an avatar instantiated at 10.0 s, teleport is switched off on the first tick
            // after 11.0 s, for example at 11.02.
            for (int i = freshlySpawnedAvatarList.Count - 1; i >= 0; i--)
            {
                PlayerData avatarData = freshlySpawnedAvatarList[i];

                if (Time.realtimeSinceStartup - avatarData.instantiatedTime > data.avatarSetupTeleportDuration)
                {
                    SetAvatarSyncTransformTeleport(avatarData, false);
                    freshlySpawnedAvatarList.RemoveAt(i);
                }
            }
        }

        public PlayerData GetAvatar(int actorId)
        {
            // Throws KeyNotFoundException when the actor has no avatar; TryGetAvatar returns false
            // and TryGettingAvatar returns null instead.
            return activeAvatars[actorId];
        }

        public bool TryGetAvatar(int actorId, out PlayerData playerData)
        {
            return activeAvatars.TryGetValue(actorId, out playerData);
        }

        public PlayerData TryGettingAvatar(int actorId)
        {
            PlayerData playerData = null;
            activeAvatars.TryGetValue(actorId, out playerData);
            return playerData;
        }

        /// <summary>
        /// Tries getting the "visuals" component of an avatar by input the unique photon actor number (Player.ActorNumber). Returns null if failed.
        /// </summary>
        /// <param name="actorId">Unique Photon Actor number</param>
        /// <returns>Visual component if successful, null if failed</returns>
        public IBowserAvatarVisuals TryGettingAvatarVisuals(int actorId)
        {
            PlayerData playerData = TryGettingAvatar(actorId);
            if (playerData != null)
            {
                return playerData.visualsInstance;
            }
            return null;
        }

        public bool HasAvatar(int actorId)
        {
            return activeAvatars.ContainsKey(actorId);
        }

        public PlayerData GetLocalAvatar()
        {
            Player player = PhotonNetwork.LocalPlayer;
            if (player == null)
            {
                return null;
            }

            PlayerData playerData = null;
            // The lookup uses the local actor number, so it finds only an avatar whose view the
            // local client created.
            activeAvatars.TryGetValue(player.ActorNumber, out playerData);
            return playerData;
        }

        public bool TryGetLocalAvatar(out PlayerData playerData)
        {
            Player player = PhotonNetwork.LocalPlayer;
            if (player == null)
            {
                Debug.Log("LocalPlayer is null");
                playerData = null;
                return false;
            }

            return activeAvatars.TryGetValue(player.ActorNumber, out playerData);
        }

        [Obsolete("This version relies on the source providing either a copy or its internal state, use the read only property version ActiveAvatars!")]
        public List<PlayerData> GetActiveAvatars()
        {
            // Returns the internal list itself, so any caller that edits it changes the handler's
            // state.
            return activeAvatarList;
        }

        public void HideLocally(PlayerData avatar, string requestSource)
        {
            // Requests are recorded per source; ResetHideRequestsAndShow clears all of them when
            // the avatar is next instantiated.
            avatar.hider.SetHideRequest(true, requestSource);
        }

        public void ShowLocally(PlayerData avatar, string requestSource)
        {
            avatar.hider.SetHideRequest(false, requestSource);
            // The event fires for every show request, whatever hide requests from other sources
            // remain.
            OnShowAvatarLocally?.Invoke(avatar);
        }

        private void SetAvatarSyncTransformTeleport(PlayerData avatarData, bool teleportEnabled)
        {
            BowserPhotonTransformView[] syncTransformViews = avatarData.syncTransformViews;
            int count = syncTransformViews.Length;
            for (int i = 0; i < count; i++)
            {
                syncTransformViews[i].teleportEnabled = teleportEnabled;
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info, UnityEngine.Object instance)
        {
            ((PlayerData)instance).visualsInstance.OnPhotonSerializeView(stream, info);
        }

        public void SetMuted(PlayerData avatar, bool muted)
        {
            avatar.visualsInstance.SetMutedIconActive(muted);
        }

        public void SetTitle(PlayerData avatar, string titleKey, bool isLocalPlayer)
        {
            // The key is resolved through the Locale singleton, so the visuals receive display
            // text rather than the key.
            avatar.visualsInstance.SetTitle(Singleton<Locale>.Instance.GetString(titleKey), isLocalPlayer);
        }

        public void SetAvatarSyncNetworkPosition(int actorNumber, bool syncPosition)
        {
            // Does nothing when the actor has no tracked avatar.
            PlayerData playerData = TryGettingAvatar(actorNumber);

            if (playerData != null)
            {
                playerData.syncMainTransformView.synchronizePosition = syncPosition;
            }
        }
    }
}
