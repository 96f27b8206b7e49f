// Unity's part for the Bowser entry scene: its GameObjects and prefabs with their inspector references,
// as the scene file would have them.
using Bowser.Core;
using Fidelity.Localization;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Bowser.Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// Builds the entry scene and wires every object into one BowserEntrypoint. Order matters:
        /// cameraManagerData and layerSettings are set before BuildMovement reads them, and
        /// BuildGrabbables makes the Cube before BuildDebugTools looks it up by name.
        /// </summary>
        private static void BuildEntrypoint()
        {
            BowserEntrypoint entrypoint = new GameObject("BowserEntrypoint").AddComponent<BowserEntrypoint>();
            entrypoint.bowserIntegration = Integration;
            entrypoint.multiplayerIntegrationData = new GameObject("MultiplayerIntegration").AddComponent<MultiplayerIntegrationData>();

            // The camera sits under CameraOffset. BuildMovement later moves this offset under the
            // XR rig, giving the chain XRRig, CameraOffset, Main Camera.
            GameObject cameraOffset = new GameObject("CameraOffset");
            Camera mainCamera = Child(cameraOffset, "Main Camera").AddComponent<Camera>();
            // TrackedPoseDriver drives the camera's pose from the tracked headset, and the
            // MainCamera tag lets Camera.main return this camera.
            mainCamera.gameObject.AddComponent<UnityEngine.SpatialTracking.TrackedPoseDriver>();
            mainCamera.gameObject.tag = "MainCamera";
            entrypoint.cameraManagerData = new GameObject("CameraManager").AddComponent<CameraManagerData>();
            entrypoint.cameraManagerData.mainCamera = mainCamera;
            entrypoint.cameraManagerData.gameCameraOffset = cameraOffset;

            entrypoint.fadeData = NewFadeData();

            entrypoint.alertData = new GameObject("Alert").AddComponent<AlertData>();
            // The alert message prefab carries its own canvas, a LocalizedText and the TMP text.
            GameObject alertMessage = Prefab("AlertMessage");
            alertMessage.AddComponent<Canvas>();
            alertMessage.AddComponent<LocalizedText>();
            alertMessage.AddComponent<TextMeshProUGUI>();
            entrypoint.alertData.AlertMessagePrefab = alertMessage;

            // Photon ViewIDs of scene objects must be unique within the room. Here 1 is the
            // heartbeat, 2 the block manager, 3 the seat owners, and 10 to 12 the grabbables.
            GameObject heartbeat = new GameObject("NetworkHeartbeatManager");
            NetworkHeartbeatManagerData heartbeatData = heartbeat.AddComponent<NetworkHeartbeatManagerData>();
            heartbeatData.photonView = heartbeat.AddComponent<PhotonView>();
            heartbeatData.photonView.ViewID = 1;
            heartbeatData.heartbeatFrequency = 0.5f;
            heartbeatData.inactivePlayerLimit = 1.5f;
            heartbeatData.showWarningAt = 2f;
            heartbeatData.masterTakeoverLimit = 5f;
            heartbeatData.masterTakeoverCooldown = 1f;
            heartbeatData.hostAlertMessage = "Parea/Alert/HostInactive";
            entrypoint.networkHeartbeatManagerData = heartbeatData;

            // The layer settings are a run-time ScriptableObject that teleport also writes its
            // beam mask into. The grabbables mask is 1 << 8 = 256, the single bit for layer 8.
            entrypoint.layerSettings = ScriptableObject.CreateInstance<LayerSettings>();
            entrypoint.layerSettings.grabbablesLayerMask = 1 << GrabbablesLayer;
            entrypoint.photonPrefabPoolData = new GameObject("PhotonPrefabPool").AddComponent<BowserPhotonPrefabPoolData>();
            entrypoint.avatarHandlerData = new GameObject("Avatars").AddComponent<AvatarHandlerData>();
            entrypoint.avatarHandlerData.avatarPrefab = AvatarPrefab();
            // Four avatars are pooled from the prefab built by AvatarPrefab.
            entrypoint.avatarHandlerData.poolSize = 4;
            GameObject blockManager = new GameObject("BlockManager");
            entrypoint.blockManagerData = blockManager.AddComponent<BlockManagerData>();
            entrypoint.blockManagerData.photonView = blockManager.AddComponent<PhotonView>();
            entrypoint.blockManagerData.photonView.ViewID = 2;
            // Players spawn 2 m behind the table on the z axis, with identity rotation, so they
            // face +z.
            entrypoint.spawnPoint = new GameObject("SpawnPoint").transform;
            entrypoint.spawnPoint.SetPositionAndRotation(new Vector3(0, 0, -2), Quaternion.identity);

            // The out-of-bounds check uses the environment layer, the same layer as the wall
            // below.
            entrypoint.outOfBoundsData = new GameObject("OutOfBounds").AddComponent<OutOfBoundsData>();
            entrypoint.outOfBoundsData.outOfBoundsEnvironmentLayer = EnvironmentLayer;
            GameObject wall = new GameObject("Wall") { layer = EnvironmentLayer };
            wall.transform.position = new Vector3(3, 1.5f, 0);
            // Centred at y 1.5 with height 3, the wall spans y 0 to 3 and z −5 to 5 at x = 3,
            // covering the full depth of the 10 m floor.
            wall.AddComponent<BoxCollider>().size = new Vector3(0.2f, 3, 10);

            // The painting tracks its own transform and renderer and requires both visibility and
            // a distance under 3. From the spawn point (0, 0, −2) it is about √(1.5² + 6²) ≈ 6.2
            // away.
            ObjectVisibilityData painting = new GameObject("Painting").AddComponent<ObjectVisibilityData>();
            painting.transform.position = new Vector3(0, 1.5f, 4);
            painting.targetTransform = painting.transform;
            painting.targetRenderer = painting.gameObject.AddComponent<Renderer>();
            painting.requireRendererVisible = true;
            painting.requireUnderDistance = true;
            painting.underDistanceThreshold = 3;
            entrypoint.objectVisibilityData = new[] { painting };

            BuildGrabbables(entrypoint);
            BuildMovement(entrypoint);
            BuildSeats(entrypoint);
                        // Debug tools come last because they read the main camera and find the
                        // Cube by name.
                        BuildDebugTools(entrypoint);
        }

        /// <summary>The fade: its plane (a renderer) 10 cm before the camera.</summary>
        private static FadeData NewFadeData()
        {
            // FadePlanePrefab holds the prefab object, so the renderer is added to it in a
            // separate statement.
            FadeData fadeData = new GameObject("Fade").AddComponent<FadeData>();
            fadeData.FadePlanePrefab = Prefab("FadePlane");
            fadeData.FadePlanePrefab.AddComponent<Renderer>();
            fadeData.localPosition = new Vector3(0, 0, 0.1f);
            return fadeData;
        }

        /// <summary>
        /// A floor and a table, and on the table three grabbables: a cube that respawns, a cup that returns when let go
        /// and a can destroyed when left dropped; the particle effects and the sounds of grabbing.
        /// </summary>
        private static void BuildGrabbables(BowserEntrypoint entrypoint)
        {
            // The table box is centred at y 0.4 with height 0.8, so its top is at 0.8. The 0.1
            // boxes placed at y 0.9 span 0.85 to 0.95 and start 5 cm above it.
            GameObject table = new GameObject("Table");
            table.transform.position = new Vector3(0, 0.4f, 0);
            table.AddComponent<BoxCollider>().size = new Vector3(1.2f, 0.8f, 0.8f);

            GrabbableData cube = Grabbable("Cube", 10, new Vector3(0, 0.9f, 0));
            // The respawn data is stored in the cube's field and also kept in a local so its
            // effects can be pooled below. Only the cube allows two-hand grabs.
            RespawnGrabbableData respawn = cube.respawnGrabbable = cube.gameObject.AddComponent<RespawnGrabbableData>();
            respawn.resetTimeout = 3;
            respawn.snapBack = true;
            cube.allowTwoHandGrab = true;
            GrabbableData cup = Grabbable("Cup", 11, new Vector3(0.3f, 0.9f, 0));
            ReturnOnReleaseData returnOnRelease = cup.gameObject.AddComponent<ReturnOnReleaseData>();
            // Vector3 is a struct, so this stores a copy of the cup's start position (0.3, 0.9,
            // 0); moving the cup later does not change it.
            returnOnRelease.respawnPosition = cup.transform.position;
            GrabbableData can = Grabbable("Can", 12, new Vector3(-0.3f, 0.9f, 0));
            can.destroyIfDropped = can.gameObject.AddComponent<DestroyIfDroppedData>();
            // The can's destroy component shares the can's own PhotonView.
            can.destroyIfDropped.photonView = can.photonView;
            can.destroyIfDropped.destroyTimeout = 3;
            entrypoint.grabbablePropHandlerData = new GameObject("Grabbables").AddComponent<GrabbablePropHandlerData>();
            // The handler lists all three props, while only the cup's ReturnOnReleaseData goes
            // into returnOnReleaseData.
            entrypoint.grabbablePropHandlerData.grabbables = new[] { cube, cup, can };
            entrypoint.returnOnReleaseData = new[] { returnOnRelease };

            entrypoint.particlePoolData = new GameObject("ParticlePool").AddComponent<BowserParticlePoolData>();
            // The pool holds two instances each of the cube's despawn and respawn effects, each
            // with lifeTime 1.
            entrypoint.particlePoolData.particlesToPool = new[]
            {
                new BowserParticlePoolData.ParticlePoolEntry { prefab = Prefab(respawn.despawnEffect), poolSize = 2, lifeTime = 1 },
                new BowserParticlePoolData.ParticlePoolEntry { prefab = Prefab(respawn.respawnEffect), poolSize = 2, lifeTime = 1 },
            };
            entrypoint.audioTriggerHandlerData = new GameObject("Sounds").AddComponent<BowserAudio.AudioTriggerHandlerData>();
            // These identifiers must match the strings used elsewhere: grab and drop from each
            // grabbable, and sit from each chair's audioIdentifier.
            entrypoint.audioTriggerHandlerData.clips = new[]
            {
                new BowserAudio.AudioTriggerHandlerData.IdentifiedClip { identifier = "grab", clip = new AudioClip { name = "grab.wav" } },
                new BowserAudio.AudioTriggerHandlerData.IdentifiedClip { identifier = "drop", clip = new AudioClip { name = "drop.wav" } },
                new BowserAudio.AudioTriggerHandlerData.IdentifiedClip { identifier = "sit", clip = new AudioClip { name = "sit.wav" } },
            };
        }

        /// <summary>A grabbable box on the grabbables layer with a scene view observing its proxy and rigidbody view.</summary>
        private static GrabbableData Grabbable(string name, int viewId, Vector3 position)
        {
            // Each prop is a 10 cm box on layer 8, the bit that layerSettings.grabbablesLayerMask
            // holds.
            GameObject go = new GameObject(name) { layer = GrabbablesLayer };
            go.transform.position = position;
            go.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
            GrabbableData grabbable = go.AddComponent<GrabbableData>();
            grabbable.rigidBody = go.AddComponent<Rigidbody>();
            grabbable.photonView = go.AddComponent<PhotonView>();
            grabbable.photonView.ViewID = viewId;
            grabbable.observableProxy = go.AddComponent<PhotonObservableProxy>();
            BowserPhotonRigidbodyView rigidbodyView = go.AddComponent<BowserPhotonRigidbodyView>();
            // The rigidbody view's photonView field is private, so reflection sets it. If the
            // field is absent, GetField returns null and the call throws.
            typeof(BowserPhotonRigidbodyView).GetField("photonView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(rigidbodyView, grabbable.photonView);
            // PUN serializes observed components in list order, so the proxy-then-rigidbody-view
            // order must be the same wherever this prop is built.
            grabbable.photonView.ObservedComponents = new System.Collections.Generic.List<Component> { grabbable.observableProxy, rigidbodyView };
            grabbable.highlightData = go.AddComponent<HighlightData>();
            // Highlighting acts on the Mesh child's renderer and toggles the Outline child.
            grabbable.highlightData.renderers = new System.Collections.Generic.List<Renderer> { Child(go, "Mesh").AddComponent<Renderer>() };
            grabbable.highlightData.toggleOnHighlight = Child(go, "Outline");
            grabbable.grabSoundIdentifier = "grab";
            grabbable.droppedHitSurfaceIdentifer = "drop";
            grabbable.grabHaptics = GrabbableData.GrabHaptics.SmallPulse;
            grabbable.trackOnGrabEvent = true;
            // Grab tracking carries a single parameter, prop, with the object's name; for example,
            // prop = Cup.
            grabbable.trackingParameters = new[] { new TrackingParameter { parameterName = "prop", stringValue = name } };
            return grabbable;
        }

        /// <summary>
        /// Layers 8 to 11. The masks below are built as 1 &lt;&lt; layer, so FloorLayer gives 1024,
        /// EnvironmentLayer 512 and DoorLayer 2048.
        /// </summary>
        public const int GrabbablesLayer = 8;
        public const int EnvironmentLayer = 9;
        public const int FloorLayer = 10;
        public const int DoorLayer = 11;

        /// <summary>
        /// The XR rig over the camera offset, teleport and smooth movement on them, the NavMesh scan, a floor with a
        /// 10×10 walkable area and the exit door (a trigger with its highlight) at its far end.
        /// </summary>
        private static void BuildMovement(BowserEntrypoint entrypoint)
        {
            GameObject xrRig = new GameObject("XRRig");
            // Moving the existing camera offset under the rig with worldPositionStays false keeps
            // its local pose relative to its new parent.
            entrypoint.cameraManagerData.gameCameraOffset.transform.SetParent(xrRig.transform, false);
            GameObject mainCamera = entrypoint.cameraManagerData.mainCamera.gameObject;

            // Teleport gets the entrypoint's shared layerSettings and sets its beam mask there.
            entrypoint.teleportData = NewTeleportData(xrRig, mainCamera, entrypoint.layerSettings);

            // Smooth movement sits on the camera object, with references to the rig and camera
            // transforms. Its trigger mask, 1 << 11 = 2048, is the same door layer that teleport
            // uses.
            entrypoint.smoothMovementData = mainCamera.AddComponent<SmoothMovementData>();
            entrypoint.smoothMovementData.xrRig = xrRig.transform;
            entrypoint.smoothMovementData.mainCamera = mainCamera.transform;
            entrypoint.smoothMovementData.teleportTriggersLayerMask = 1 << DoorLayer;

            entrypoint.navMeshProximityHandler = NewNavMeshProximityHandler();
            BuildFloor();

            // The door box is a 1.2 × 2 × 0.2 trigger centred at (−2, 1, 4.5), so it spans y 0 to
            // 2 and z 4.4 to 4.6, just inside the floor's far edge at z 5.
            DoorTriggerData door = new GameObject("ExitDoor") { layer = DoorLayer }.AddComponent<DoorTriggerData>();
            door.transform.position = new Vector3(-2, 1, 4.5f);
            BoxCollider doorCollider = door.gameObject.AddComponent<BoxCollider>();
            doorCollider.isTrigger = true;
            doorCollider.size = new Vector3(1.2f, 2, 0.2f);
            door.doorTriggerCollider = doorCollider;
            door.triggerTransform = door.transform;
            door.highlightGameObject = Child(door.gameObject, "Highlight");
            entrypoint.doorTriggers = new[] { door };
        }

        /// <summary>Teleport on the rig (beam, arrow, the curve of its arc); the beam hits the floor, the walls and the door.</summary>
        private static TeleportData NewTeleportData(GameObject xrRig, GameObject mainCamera, LayerSettings layerSettings)
        {
            // Teleport sits on the rig. This method also writes into the given layerSettings, so
            // every holder of that same instance sees the beam mask.
            TeleportData teleportData = xrRig.AddComponent<TeleportData>();
            teleportData.xrRig = xrRig;
            teleportData.mainCamera = mainCamera;
            teleportData.arrowPrefab = Prefab("TeleportArrow");
            teleportData.teleportBeamPrefab = Prefab("TeleportBeam").AddComponent<LineRenderer>();
            teleportData.beamMaterial = new Material("TeleportBeam");
            teleportData.badPositionBeamMaterial = new Material("TeleportBeamBadPosition");
            teleportData.debugRaycastMaterial = new Material("TeleportDebugRaycast");
            // The curve is linear from (0, 0) to (1, 1), so height follows angle one to one; the
            // arc uses 20 points.
            teleportData.angleToHeightCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
            teleportData.bezierCurvePoints = 20;
            teleportData.teleportTriggersLayerMask = 1 << DoorLayer;
            // The beam mask is 1 << 10 | 1 << 9 | 1 << 11 = 1024 + 512 + 2048 = 3584: floor, walls
            // and door, but not grabbables.
            layerSettings.teleportBeamLayerMask = (1 << FloorLayer) | (1 << EnvironmentLayer) | (1 << DoorLayer);
            return teleportData;
        }

        /// <summary>The NavMesh scan, starting 0.5 m above the feet.</summary>
        private static NavMeshProximityHandler NewNavMeshProximityHandler()
        {
            NavMeshProximityHandler handler = new GameObject("NavMeshProximityHandler").AddComponent<NavMeshProximityHandler>();
            // The scan offset field is private, so reflection sets it. If the field does not
            // exist, GetField returns null and the call throws.
            typeof(NavMeshProximityHandler).GetField("navMeshDistanceScanOffset", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(handler, 0.5f);
            return handler;
        }

        /// <summary>A 10×10 m floor around the origin, all of it walkable.</summary>
        private static void BuildFloor()
        {
            GameObject floor = new GameObject("Floor") { layer = FloorLayer };
            BoxCollider floorCollider = floor.AddComponent<BoxCollider>();
            // A centre at y −0.05 with height 0.1 puts the collider's top face at y 0, where the
            // spawn point and the bottoms of the table and chairs sit.
            floorCollider.center = new Vector3(0, -0.05f, 0);
            floorCollider.size = new Vector3(10, 0.1f, 10);
            // Areas are cleared before the single area is added; both the entry scene and
            // SceneTester call this method.
            UnityEngine.AI.NavMesh.ClearAreas();
            UnityEngine.AI.NavMesh.AddArea(Vector3.zero, 10, 10);
        }

        /// <summary>
        /// Two chairs of one seating group side by side before the table, grabbable on the grabbables layer: chair 0 (left)
        /// with a nameplate and the abandon button abandonSeat0, chair 1 (right) without; the hold-to-rise bar; standing up
        /// when the seated head moves over 0.5 m; the seats' scene view (ViewID 3) observing the proxy the slot owners are
        /// written to, chair hopping allowed.
        /// </summary>
        private static void BuildSeats(BowserEntrypoint entrypoint)
        {
            // Local factory for one chair at (x, 0, −1). Its 0.5 × 1 × 0.5 box spans y 0 to 1, and
            // it sits on layer 8 like the props.
            Bowser.SeatSystem.SeatingSlotData Chair(string name, float x, bool namePlate)
            {
                GameObject chair = new GameObject(name) { layer = GrabbablesLayer };
                chair.transform.position = new Vector3(x, 0, -1);
                BoxCollider box = chair.AddComponent<BoxCollider>();
                box.center = new Vector3(0, 0.5f, 0);
                box.size = new Vector3(0.5f, 1, 0.5f);
                Bowser.SeatSystem.SeatingSlotData seat = chair.AddComponent<Bowser.SeatSystem.SeatingSlotData>();
                seat.slotGrabTrigger = chair.AddComponent<GrabTriggerData>();
                // The seated point is 1.2 above the chair base and the exit point 0.8 behind it,
                // which is world z −1.8 for both chairs.
                seat.seatedPosition = Child(chair, "Seated").transform;
                seat.seatedPosition.localPosition = new Vector3(0, 1.2f, 0);
                seat.exitPosition = Child(chair, "Exit").transform;
                seat.exitPosition.localPosition = new Vector3(0, 0, -0.8f);
                seat.leaveTime = 1;
                // minMagnitudeToLeave 0.5 has the same value as the handler's
                // localMaxHorisontalPlayerMovement below.
                seat.minMagnitudeToLeave = 0.5f;
                seat.audioIdentifier = "sit";
                seat.useExitButtonAndNameplate = namePlate;
                // Only a chair built with namePlate true gets the plate at height 1.8, its TMP
                // name and the abandon button; on the other chair these fields stay unset.
                if (namePlate)
                {
                    seat.namePlateObject = Child(chair, "NamePlate");
                    seat.namePlateObject.transform.localPosition = new Vector3(0, 1.8f, 0);
                    seat.namePlate = Child(seat.namePlateObject, "Name").AddComponent<TextMeshPro>();
                    seat.abandonSeatButton = Child(chair, "abandonSeat0").AddComponent<Bowser.Interaction.WorldSpaceButton>();
                }
                return seat;
            }

            Bowser.SeatSystem.SeatingSlotHandlerData seats = new GameObject("SeatingSlots").AddComponent<Bowser.SeatSystem.SeatingSlotHandlerData>();
            // One group holds both chairs, the left at x −0.6 and the right at x 0.6, 1.2 apart.
            seats.seatingGroups = new[]
            {
                new Bowser.SeatSystem.SeatingGroup { seats = new[] { Chair("Chair0", -0.6f, true), Chair("Chair1", 0.6f, false) } },
            };
            seats.holdToRiseVisuals = new GameObject("HoldToRise").AddComponent<Bowser.SeatSystem.HoldToRiseData>();
            seats.holdToRiseVisuals.visualRoot = Child(seats.holdToRiseVisuals.gameObject, "Visuals");
            seats.holdToRiseVisuals.progressBarRenderer = Child(seats.holdToRiseVisuals.visualRoot, "ProgressBar").AddComponent<Renderer>();
            seats.holdToRiseVisuals.cameraDistance = 0.5f;
            seats.holdToRiseVisuals.maxSpeed = 0.1f;
            // Automatic exit on movement is on, with a horizontal limit of 0.5.
            seats.localAutoExitSeatWhenPlayerMoves = true;
            seats.localMaxHorisontalPlayerMovement = 0.5f;
            entrypoint.seatingSlotHandlerData = seats;

            GameObject owners = new GameObject("SeatOwners");
            Bowser.SeatSystem.SlotOwnershipManagerData ownersData = owners.AddComponent<Bowser.SeatSystem.SlotOwnershipManagerData>();
            ownersData.photonView = owners.AddComponent<PhotonView>();
            ownersData.photonView.ViewID = 3;
            ownersData.observableProxy = owners.AddComponent<PhotonObservableProxy>();
            // The owners' view observes only its proxy.
            ownersData.photonView.ObservedComponents = new System.Collections.Generic.List<Component> { ownersData.observableProxy };
            ownersData.enableSlotsHopping = true;
            entrypoint.slotOwnershipManagerData = ownersData;
        }

        /// <summary>
        /// The avatar prefab: tracked headset and controllers (each synced by a transform view), hands with their
        /// grabbers, a body turned by the IK, name plate, voice (speaker, recorder, speaker audio source at the head)
        /// and the views' observed components.
        /// </summary>
        private static BowserPhotonPrefabPoolEntry AvatarPrefab()
        {
            // The avatar prefab has one PhotonView and one PlayerData. The pool entry names
            // PlayerData as both its primary component and its only listener.
            GameObject avatar = Prefab("Avatar");
            PhotonView view = avatar.AddComponent<PhotonView>();
            PlayerData player = avatar.AddComponent<PlayerData>();
            BowserPhotonPrefabPoolEntry entry = avatar.AddComponent<BowserPhotonPrefabPoolEntry>();
            entry.primaryComponent = player;
            entry.listeners = new Component[] { player };
            player.photonView = view;
            player.photonObservableProxy = avatar.AddComponent<PhotonObservableProxy>();
            // The main transform view syncs the avatar root; three more are made below for the
            // headset and controllers.
            player.syncMainTransformView = TransformView(avatar, view);

            player.headset = Child(avatar, "Headset").transform;
            // The headset, 1.6 up, carries a 0.15 trigger sphere and a kinematic rigidbody. Unity
            // reports trigger contacts only when one side has a Rigidbody, and kinematic keeps
            // physics from moving the head.
            player.headset.localPosition = new Vector3(0, 1.6f, 0);
            player.headset.gameObject.AddComponent<SphereCollider>().radius = 0.15f;
            player.headset.GetComponent<SphereCollider>().isTrigger = true;
            player.headset.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            player.avatarHeadCollider = player.headset.gameObject.AddComponent<ColliderProxy>();
            player.avatarHead = Child(player.headset.gameObject, "Head").transform;
            player.leftController = Child(avatar, "LeftController").transform;
            // The controllers sit 0.3 to either side, 1 up and 0.2 forward; each gets a hand with
            // its grabber.
            player.leftController.localPosition = new Vector3(-0.3f, 1, 0.2f);
            player.rightController = Child(avatar, "RightController").transform;
            player.rightController.localPosition = new Vector3(0.3f, 1, 0.2f);
            player.leftHandReferences = Hand(player.leftController, "LeftHand");
            player.rightHandReferences = Hand(player.rightController, "RightHand");

            GameObject body = Child(avatar, "Body");
            player.avatarBody = body;
            BowserSimpleVRIK ik = body.AddComponent<BowserSimpleVRIK>();
            ik.root = body.transform;
            ik.head = player.headset;
            ik.leftHand = player.leftController;
            ik.rightHand = player.rightController;
            ik.chest = Child(body, "Chest").transform;
            ik.chest.localPosition = new Vector3(0, 1.1f, 0);
            // ChestAnchor hangs 0.5 below the headset, so with the headset at 1.6 it rests at 1.1,
            // the same height given to Chest under Body. The rest offset repeats the −0.5.
            ik.chestAnchor = Child(player.headset.gameObject, "ChestAnchor").transform;
            ik.chestAnchor.localPosition = new Vector3(0, -0.5f, 0);
            ik.chestRelativeToHeadRestPosition = new Vector3(0, -0.5f, 0);
            ik.chestRestRotation = Quaternion.identity;

            // The visuals share the avatar's view; the name plate at height 2 holds the name,
            // title and rank texts.
            SampleBowserAvatarVisualsData visuals = avatar.AddComponent<SampleBowserAvatarVisualsData>();
            visuals.photonView = view;
            visuals.namePlateParent = Child(avatar, "NamePlate");
            visuals.namePlateParent.transform.localPosition = new Vector3(0, 2, 0);
            visuals.nameTag = Child(visuals.namePlateParent, "Name").AddComponent<TextMeshPro>();
            visuals.titleTag = Child(visuals.namePlateParent, "Title").AddComponent<TextMeshPro>();
            visuals.rankTag = Child(visuals.namePlateParent, "Rank").AddComponent<TextMeshPro>();
            Child(player.avatarHead.gameObject, "HeadMesh").AddComponent<Renderer>();
            player.visualsData = visuals;
            player.voiceView = avatar.AddComponent<Bowser.Voice.VoiceView>();
            player.recorder = avatar.AddComponent<Bowser.Voice.VoiceRecorder>();
            // The voice speaker's AudioSource sits on the head, so sound plays from the head's
            // position.
            player.speakerAudioSource = Child(player.avatarHead.gameObject, "Speaker").AddComponent<AudioSource>();

            // Index 0 is the main view, followed by the headset, left controller and right
            // controller views.
            player.syncTransformViews = new[]
            {
                player.syncMainTransformView, TransformView(player.headset.gameObject, view),
                TransformView(player.leftController.gameObject, view), TransformView(player.rightController.gameObject, view),
            };
            // The observed list puts the proxy second, between the main view and the headset view.
            // PUN serializes in this order, so it must match wherever the avatar is built.
            view.ObservedComponents = new System.Collections.Generic.List<Component>
            {
                player.syncTransformViews[0], player.photonObservableProxy, player.syncTransformViews[1], player.syncTransformViews[2], player.syncTransformViews[3],
            };
            return entry;
        }

        private static BowserPhotonTransformView TransformView(GameObject target, PhotonView view)
        {
            // Sets the same private photonView by reflection as for the rigidbody view. Every
            // transform view made for the avatar shares its single PhotonView.
            BowserPhotonTransformView transformView = target.AddComponent<BowserPhotonTransformView>();
            typeof(BowserPhotonTransformView).GetField("photonView", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(transformView, view);
            return transformView;
        }

        private static PlayerData.HandReferences Hand(Transform controller, string name)
        {
            // The hand object under the controller holds the grabber, which grabs from the hand's
            // own transform and attaches at AttachPoint.
            GameObject hand = Child(controller.gameObject, name);
            GrabberData grabber = hand.AddComponent<GrabberData>();
            grabber.grabRoot = hand.transform;
            grabber.attachPoint = Child(hand, "AttachPoint").transform;
            // The transform, wrist, throw anchor and hand axis references all point at the same
            // hand transform.
            return new PlayerData.HandReferences { transform = hand.transform, wrist = hand.transform, grabber = grabber, throwAnchor = hand.transform, handAxis = hand.transform };
        }
    }
}
