/*
 * Start creates one network manager and hands it, with the integration, to a routing object. When
 * the routing info has no entering info, an offline room is set up first. Routing then connects,
 * and the game state is built only inside that callback. Until the callback runs, CurrentGameState
 * is null, so the frame methods tick only the network manager. OnDestroy tears down in the reverse
 * of creation: game state, routing, network manager.
 */
using Bowser.Core;
using Bowser.GameIntegration;
using BowserAudio;
using UnityEngine;
namespace Bowser {
    /// <summary>
    /// The start of the entry scene: joins the network room of the routing info (offline without one)
    /// and runs the game state in it.
    /// </summary>
    public class BowserEntrypoint : MonoBehaviour, IEntrypoint {
        public BowserIntegration bowserIntegration;
        public MultiplayerIntegrationData multiplayerIntegrationData;
        public FadeData fadeData;
        public CameraManagerData cameraManagerData;
        public AlertData alertData;
        public NetworkHeartbeatManagerData networkHeartbeatManagerData;
        public BowserPhotonPrefabPoolData photonPrefabPoolData;
        public AvatarHandlerData avatarHandlerData;
        public BlockManagerData blockManagerData;
        public LayerSettings layerSettings;
        public OutOfBoundsData outOfBoundsData;
        public Transform spawnPoint;
        public ObjectVisibilityData[] objectVisibilityData;
        public BowserParticlePoolData particlePoolData;
        public AudioTriggerHandlerData audioTriggerHandlerData;
        public GrabbablePropHandlerData grabbablePropHandlerData;
        public ReturnOnReleaseData[] returnOnReleaseData;
        public TeleportData teleportData;
        public SmoothMovementData smoothMovementData;
        public NavMeshProximityHandler navMeshProximityHandler;
        public DoorTriggerData[] doorTriggers;
        public ProjectSettingsOverrideData projectSettingsOverrideData;
        public LoadingVisualsData loadingVisualsData;
        public DebugControllerData debugControllerData;
        public PerformanceManagerData performanceManagerData;
        public BowserShaderWarmupData shaderWarmupData;
        public RoomSignData roomSignData;
        public GrabSpamDebug grabSpamDebug;
        public SeatSystem.SeatingSlotHandlerData seatingSlotHandlerData;
        public SeatSystem.SlotOwnershipManagerData slotOwnershipManagerData;
        private NetworkManager networkManager;
        private BowserRouting bowserRouting;
        public IGameState CurrentGameState { get; private set; }
        private void Start() {
            networkManager = new NetworkManager();
            bowserRouting = new BowserRouting(networkManager, bowserIntegration).Start();
            // The null-conditional also catches a missing routing info, so that case also gets the
            // offline room, set up before the connect request below.
            if (bowserIntegration.bowserRoutingInfo?.enteringBowserInfo == null) {
                networkManager.SetupOfflineRoom();
            }
            // CurrentGameState stays null until this callback runs, and the null checks in Update,
            // LateUpdate, FixedUpdate and OnDestroy depend on that.
            bowserRouting.ConnectToNetworkRoomWithCallback(delegate {
                CurrentGameState = new BowserGameState(this, networkManager, bowserRouting);
            });
        }
        private void Update() {
            networkManager.Tick();
            CurrentGameState?.Tick();
        }
        private void LateUpdate() {
            CurrentGameState?.LateTick();
        }
        private void FixedUpdate() {
            CurrentGameState?.FixedTick();
        }
        private void OnDestroy() {
            // Each call is null-guarded because Unity can destroy the object before Start has
            // assigned the fields, or before the connect callback has built a game state.
            CurrentGameState?.Stop();
            bowserRouting?.End();
            networkManager?.Stop();
        }
    }
}
