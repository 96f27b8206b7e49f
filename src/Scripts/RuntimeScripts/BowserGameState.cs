/*
 * Builds every in-room system of a Bowser room in its constructor from the Data components the
 * entrypoint holds, ticks them each frame in a fixed order, and tears them down once in Stop.
 * Construction order matters: project settings and the collision matrix are overridden first, the
 * loading visuals appear next, and networking is unpaused only near the end, once the systems
 * exist, just before the loading handler is told they are built. The networked flag, the inverse
 * of Photon's offline mode, decides whether blocking goes through the backend or a placeholder.
 * Every way out (exit door, lost connection, deep link, debug exit) goes through Exit, which stops
 * the systems before asking the routing to leave the room and return to the host game.
 */
using Bowser.Core;
using Bowser.Platform;
using Bowser.SeatSystem;
using BowserAudio;
using Fidelity.Authentication;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
namespace Bowser {
    /// <summary>
    /// The game state of a Bowser room: builds the in-room systems from the entry scene's Data components,
    /// ticks them, and leaves the room back to the host game.
    /// </summary>
    public class BowserGameState : IGameState, IMultiplayerIntegrationListener, IBlockTracking {
        private readonly BowserRouting bowserRouting;
        private readonly BowserIntegration bowserIntegration;
        private readonly MultiplayerIntegrationData multiplayerIntegrationData;
        private readonly MultiplayerIntegrationManager multiplayerIntegrationManager;
        private readonly NetworkManager networkManager;
        private readonly BowserPhotonPrefabPool photonPrefabPool;
        private readonly GrabbableHandler grabbableHandler;
        private readonly HighlightHandler highlightHandler;
        private readonly BowserParticlePool particlePool;
        private readonly ObjectVisibilityHandler objectVisibilityHandler;
        /// <summary>
        /// Waits between block-list retries, in milliseconds: they start at one second and are
        /// capped at thirty seconds by the ExponentialBackoffStrategy given to the BlockManager.
        /// </summary>
        private const int BLOCK_LIST_RETRY_BASE_MS = 1000;
        private const int BLOCK_LIST_RETRY_CAP_MS = 30000;
        private readonly MuteManager muteManager;
        /// <summary>
        /// blockManager and talkingPlayerHandler are only built when networked and stay null
        /// offline, which is why Tick and Stop reach them null-conditionally.
        /// </summary>
        private readonly BlockManager blockManager;
        private readonly TalkingPlayerHandler talkingPlayerHandler;
        private readonly DoorTriggerHandler doorTriggerHandler;
        private readonly ProjectSettingsOverride projectSettingsOverride;
        private readonly LoadingProcessHandler loadingProcessHandler;
        /// <summary>
        /// Null when the entrypoint has no debug controller data; every use below is
        /// null-conditional.
        /// </summary>
        private readonly DebugController debugController;
        private readonly PerformanceManager performanceManager;
        private readonly GrabSpamDebug grabSpamDebug;
        private readonly string sceneName;
        /// <summary>
        /// Set by the first Stop; from then on Stop, Tick and LateTick return at once.
        /// </summary>
        private bool stopped;
        public PlayerManager PlayerManager { get; }
        public Fade Fade { get; }
        public CameraManager CameraManager { get; }
        public Alert Alert { get; }
        public NetworkHeartbeatManager NetworkHeartbeatManager { get; }
        public AvatarHandler AvatarHandler { get; }
        public LocalPlayer LocalPlayer { get; }
        public IMuteManager MuteManager => muteManager;
        /// <summary>
        /// The real BlockManager when networked, otherwise a PlaceholderBlockManager, so callers
        /// always get an IBlockPlayer.
        /// </summary>
        public IBlockPlayer BlockPlayer { get; }
        public MovementManager MovementManager { get; }
        public SeatingSlotHandler SeatingSlotHandler { get; }
        public SlotOwnershipManager SlotOwnershipManager { get; }
        public BowserGameState(BowserEntrypoint entrypoint, NetworkManager networkManager, BowserRouting bowserRouting) {
            // Host game project settings are overridden before anything else is built; Stop
            // restores them as its last step but one.
            projectSettingsOverride = new ProjectSettingsOverride(entrypoint.projectSettingsOverrideData);
            projectSettingsOverride.OverrideHostGameProjectSettings();
            // The custom collision matrix is switched on here and switched off in Stop under the
            // same config flag.
            if (entrypoint.bowserIntegration.bowserConfig.useCustomCollisionMatrix) {
                entrypoint.bowserIntegration.bowserConfig.SetCurrentCollisionPhysics(true);
            }
            // The LoadingProcessHandler constructor creates the loading visuals, so they show
            // while the rest of the room is built.
            loadingProcessHandler = new LoadingProcessHandler(networkManager, new LoadingVisualsHandler(entrypoint.loadingVisualsData));
            // Read once so the performance manager and shader warmup use the same scene name at
            // setup and at StopScene.
            sceneName = GetSceneName();
            this.bowserRouting = bowserRouting;
            this.networkManager = networkManager;
            bowserIntegration = entrypoint.bowserIntegration;
            multiplayerIntegrationData = entrypoint.multiplayerIntegrationData;
            PlayerManager = new PlayerManager(networkManager);
            multiplayerIntegrationManager = new MultiplayerIntegrationManager(multiplayerIntegrationData, bowserIntegration, this);
            multiplayerIntegrationManager.Setup();
            // Debug hooks on the integration data; Stop sets both back to null.
            multiplayerIntegrationData.bowserDebugExitSession = LeaveCurrentOnlineSession;
            multiplayerIntegrationData.bowserDebugDeepLink = SendToHostGame;
            // Fade, CameraManager and Alert are built in this order because each takes the ones
            // before it.
            Fade = new Fade(entrypoint.fadeData);
            CameraManager = new CameraManager(entrypoint.cameraManagerData, Fade);
            Alert = new Alert(entrypoint.alertData, Fade, CameraManager);
            NetworkHeartbeatManager = new NetworkHeartbeatManager(entrypoint.networkHeartbeatManagerData, networkManager, Alert);
            // A lost connection leaves the room with reason Disconnect; Stop unsubscribes.
            networkManager.onLostConnection += OnLostConnection;
            bool networked = !PhotonNetwork.OfflineMode;
            LayerMask grabbablesLayerMask = entrypoint.layerSettings.grabbablesLayerMask;
            photonPrefabPool = new BowserPhotonPrefabPool(entrypoint.photonPrefabPoolData);
            AvatarHandler = new AvatarHandler(entrypoint.avatarHandlerData, photonPrefabPool, new SampleBowserAvatarVisualsCreator(PlayerManager));
            muteManager = new MuteManager(AvatarHandler, PlayerManager, new MuteRequestManager());
            if (networked) {
                // The backend user id is the player id of the local Photon actor.
                AuthenticationService authenticationService = new AuthenticationService(PlayerManager.GetPlayerId(PlayerManager.LocalPlayerActorNumber));
                IBackoffStrategy backoff = new ExponentialBackoffStrategy(BLOCK_LIST_RETRY_BASE_MS, BLOCK_LIST_RETRY_CAP_MS);
                blockManager = new BlockManager(entrypoint.blockManagerData, AvatarHandler, PlayerManager, muteManager, this, backoff,
                    authenticationService, bowserIntegration.GetBaseURL());
                BlockPlayer = blockManager;
                talkingPlayerHandler = new TalkingPlayerHandler(muteManager, blockManager, PlayerManager);
                // The talking handler follows avatars as they become ready and are removed.
                AvatarHandler.OnAvatarReady += talkingPlayerHandler.OnAvatarReady;
                AvatarHandler.OnAvatarRemoved += talkingPlayerHandler.OnAvatarRemoved;
            } else {
                BlockPlayer = new PlaceholderBlockManager();
            }
            highlightHandler = new HighlightHandler();
            particlePool = new BowserParticlePool(entrypoint.particlePoolData);
            AudioTriggerHandler audioTriggerHandler = new AudioTriggerHandler(entrypoint.audioTriggerHandlerData);
            grabbableHandler = new GrabbableHandler(AvatarHandler, highlightHandler, particlePool, new GrabbableTracking(), NetworkHeartbeatManager,
                audioTriggerHandler, grabbablesLayerMask, networked);
            new GrabbablePropHandler(entrypoint.grabbablePropHandlerData, grabbableHandler);
            // One ReturnOnReleaseLogic per entry, paired with the GrabbableData on the same
            // GameObject.
            foreach (ReturnOnReleaseData returnOnReleaseData in entrypoint.returnOnReleaseData) {
                new ReturnOnReleaseLogic(returnOnReleaseData, returnOnReleaseData.GetComponent<GrabbableData>());
            }
            LocalPlayer = new LocalPlayer(entrypoint.avatarHandlerData.avatarPrefab.gameObject, grabbableHandler, AvatarHandler, Alert,
                entrypoint.outOfBoundsData, grabbablesLayerMask, networked, entrypoint.spawnPoint);
            // Each hand gets its own grabbing blocker, both tied to the loading handler.
            LocalPlayer.AddHandGrabbingBlocker(Handedness.Left, new LoadingProcessHandGrabbingBlocker(loadingProcessHandler));
            LocalPlayer.AddHandGrabbingBlocker(Handedness.Right, new LoadingProcessHandGrabbingBlocker(loadingProcessHandler));
            objectVisibilityHandler = new ObjectVisibilityHandler(LocalPlayer.PlayerData.headset, entrypoint.objectVisibilityData);
            doorTriggerHandler = new DoorTriggerHandler();
            foreach (DoorTriggerData door in entrypoint.doorTriggers) {
                // Every door trigger leaves the room with reason ExitDoor.
                doorTriggerHandler.AddInstance(door, () => Exit(IBowserRoomTracking.ExitReason.ExitDoor));
            }
            Teleport teleport = new Teleport(entrypoint.teleportData, entrypoint.navMeshProximityHandler, doorTriggerHandler, Fade, entrypoint.layerSettings.teleportBeamLayerMask);
            SmoothMovement smoothMovement = new SmoothMovement(entrypoint.smoothMovementData, entrypoint.navMeshProximityHandler, doorTriggerHandler, Fade);
            MovementBlockRequestManager blockRequests = new MovementBlockRequestManager();
            // The block request manager and the MovementManager refer to each other, so the
            // listener is set once MovementManager exists.
            MovementManager = new MovementManager(teleport, smoothMovement, blockRequests);
            blockRequests.SetBlockRequestListener(MovementManager);
            // The saved movement type is cast straight to the enum; Teleport is used when nothing
            // was saved.
            MovementManager.SetMovementType((MovementManager.MovementType)PlayerPrefs.GetInt(MovementManager.MovementTypeSettingsKey, (int)MovementManager.MovementType.Teleport));
            SmoothMovementDataController smoothMovementSettings = new SmoothMovementDataController(entrypoint.smoothMovementData);
            // Each smooth movement setting is applied only when its key was saved, so an unsaved
            // one keeps the value in smoothMovementData.
            if (PlayerPrefs.HasKey(MovementManager.SmoothMovementSpeedSettingsKey)) {
                smoothMovementSettings.SetMovementSpeed((SmoothMovementData.SpeedSetting)PlayerPrefs.GetInt(MovementManager.SmoothMovementSpeedSettingsKey));
            }
            if (PlayerPrefs.HasKey(MovementManager.SmoothMovementTypeSettingsKey)) {
                smoothMovementSettings.SetSmoothMovementType((SmoothMovementData.MoveType)PlayerPrefs.GetInt(MovementManager.SmoothMovementTypeSettingsKey));
            }
            if (PlayerPrefs.HasKey(MovementManager.SmoothMovementHandednessSettingsKey)) {
                smoothMovementSettings.SetControllerMode((SmoothMovementData.FixedInputControllerMode)PlayerPrefs.GetInt(MovementManager.SmoothMovementHandednessSettingsKey));
            }
            if (PlayerPrefs.HasKey(MovementManager.SmoothMovementTurnTypeSettingsKey)) {
                smoothMovementSettings.SetSnapTurnEnabled((SmoothMovementData.TurnType)PlayerPrefs.GetInt(MovementManager.SmoothMovementTurnTypeSettingsKey));
            }
            if (PlayerPrefs.HasKey(MovementManager.SmoothMovementTurnSpeedSettingsKey)) {
                smoothMovementSettings.SetTurnSpeed((SmoothMovementData.TurnSpeedSetting)PlayerPrefs.GetInt(MovementManager.SmoothMovementTurnSpeedSettingsKey));
            }
            SeatingSlotHandler = new SeatingSlotHandler(entrypoint.seatingSlotHandlerData, grabbableHandler, MovementManager, CameraManager, audioTriggerHandler, LocalPlayer);
            SlotOwnershipManager = new SlotOwnershipManager(entrypoint.slotOwnershipManagerData, PlayerManager, SeatingSlotHandler);
            // A missing key reads as 0; the camera goes standing only when the saved value equals
            // SitStandingMode.Standing.
            CameraManager.OnStandingChanged(PlayerPrefs.GetInt(SitStandingSettings.SitStandingSettingsKey, 0) == (int)SitStandingMode.Standing);
            // The debug controller and its menus are only set up when debug data is assigned.
            if (entrypoint.debugControllerData != null) {
                debugController = new DebugController(entrypoint.debugControllerData, entrypoint.teleportData.xrRig.transform);
                PlayerManager.AddDebugging(debugController.DebugMenu);
                Alert.AddDebugging(nameof(Alert), debugController.DebugMenu);
            }
            performanceManager = new PerformanceManager();
            performanceManager.SetPlatform(BowserPlatformUtil.GetPlatformInfo());
            performanceManager.SetupScene(entrypoint.performanceManagerData, debugController?.DebugMenu, sceneName);
            new BowserShaderWarmup(entrypoint.shaderWarmupData).WarmupShaders(sceneName);
            // The as cast gives null when the property is missing or not a string. A room with a
            // code shows that code and no public number; a room without one, say named "42", shows
            // "42" as its public number.
            string privateRoomCode = PhotonNetwork.CurrentRoom.CustomProperties[BowserApplication.ROOM_PROP_CODE] as string;
            new RoomSign(entrypoint.roomSignData, new BowserRoom {
                photonRoomName = PhotonNetwork.CurrentRoom.Name,
                privateRoomCode = privateRoomCode,
                publicRoomNumber = privateRoomCode == null ? PhotonNetwork.CurrentRoom.Name : null
            });
            // Used without a null check here and in Tick, so the entrypoint must assign it.
            grabSpamDebug = entrypoint.grabSpamDebug;
            grabSpamDebug.Setup(LocalPlayer);
            // Networking resumes only after every system is built; the loading handler then
            // finishes on a later Tick, once networking is not paused and the local avatar is
            // active.
            networkManager.UnpauseNetworking();
            loadingProcessHandler.OnSystemsBuilt(LocalPlayer.PlayerData);
        }
        public string GetSceneName() {
            return SceneManager.GetActiveScene().name;
        }
        /// <summary>
        /// Runs the systems in this order each frame; talkingPlayerHandler and debugController may
        /// be absent.
        /// </summary>
        public void Tick() {
            if (stopped) {
                return;
            }
            multiplayerIntegrationManager.Tick();
            Alert.Tick();
            NetworkHeartbeatManager.Tick();
            AvatarHandler.Tick();
            talkingPlayerHandler?.Tick();
            LocalPlayer.Tick();
            grabbableHandler.Tick();
            highlightHandler.Tick();
            particlePool.Tick();
            objectVisibilityHandler.Tick();
            debugController?.Tick();
            grabSpamDebug.Tick();
            loadingProcessHandler.Tick();
            MovementManager.Tick();
            SeatingSlotHandler.Tick();
        }
        /// <summary>
        /// Only the local player and the grabbables need the late step, in that order.
        /// </summary>
        public void LateTick() {
            if (stopped) {
                return;
            }
            LocalPlayer.LateTick();
            grabbableHandler.LateTick();
        }
        /// <summary>
        /// Nothing is ticked at the fixed step.
        /// </summary>
        public void FixedTick() {
        }
        /// <summary>
        /// stopped is set before any teardown, so a Stop reached again during teardown returns at
        /// once.
        /// </summary>
        public void Stop() {
            if (stopped) {
                return;
            }
            stopped = true;
            // The debug hooks and the lost-connection handler are released first, so they no
            // longer reach this state while its systems stop.
            multiplayerIntegrationData.bowserDebugExitSession = null;
            multiplayerIntegrationData.bowserDebugDeepLink = null;
            networkManager.onLostConnection -= OnLostConnection;
            NetworkHeartbeatManager.Stop();
            objectVisibilityHandler.End();
            blockManager?.Stop();
            muteManager.Stop();
            SlotOwnershipManager.Stop();
            SeatingSlotHandler.Stop();
            LocalPlayer.Stop();
            doorTriggerHandler.Stop();
            grabbableHandler.Stop();
            AvatarHandler.Stop();
            photonPrefabPool.Stop();
            multiplayerIntegrationManager.Stop();
            PlayerManager.Stop();
            // The same scene name and debug menu as at SetupScene are passed back.
            performanceManager.StopScene(debugController?.DebugMenu, sceneName);
            projectSettingsOverride.RestoreHostGameProjectSettings();
            if (bowserIntegration.bowserConfig.useCustomCollisionMatrix) {
                bowserIntegration.bowserConfig.SetCurrentCollisionPhysics(false);
            }
        }
        /// <summary>
        /// Only logs whether a player was blocked or unblocked.
        /// </summary>
        public void OnBlockedPlayer(bool blocked) {
            BowserLog.Log(blocked ? "blocked" : "unblocked", this);
        }
        private void OnLostConnection() {
            Exit(IBowserRoomTracking.ExitReason.Disconnect);
        }
        /// <summary>
        /// Stops the systems before the routing leaves the room.
        /// </summary>
        public void Exit(IBowserRoomTracking.ExitReason exitReason) {
            Stop();
            bowserRouting.LeaveRoomAndReturnToHost(exitReason);
        }
        public void ExitByDeepLink() {
            Exit(IBowserRoomTracking.ExitReason.DeepLink);
        }
        /// <summary>
        /// The debug exit hook leaves with reason None.
        /// </summary>
        public void LeaveCurrentOnlineSession() {
            Exit(IBowserRoomTracking.ExitReason.None);
        }
        /// <summary>
        /// The return deep link is stored on the integration before the room is left with reason
        /// DeepLink.
        /// </summary>
        public void SendToHostGame(DeepLinkData deepLinkData) {
            bowserIntegration.SetReturnDeepLinkInformation(deepLinkData);
            ExitByDeepLink();
        }
    }
}
