/*
 * Drives the entry scene's offline room through text commands to a test host, which pose the XR
 * head and hands and push thumbsticks, then checks the camera, rig, beam, arrow and exit door
 * after a set number of frames. Most tests start with EnterRoom, which writes settings, loads the
 * scene, waits for a game state and places the head. The properties look up live scene objects on
 * every access, so each read shows the current frame. Dispose deletes every PlayerPrefs entry so
 * saved movement settings do not reach the next test. Some tests also call block requests, door
 * triggers, nav-mesh queries and smooth-movement settings directly.
 */
using System;
using Bowser.Core;
using Bowser.Example;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Bowser.Tests
{
    /// <summary>Moving in the entry scene's offline room: teleport, smooth movement, the exit door, and the rules under them.</summary>
    public class MovementTests : HostTest, IDisposable
    {
        /// <summary>
        /// Read through GameState on every access, so it follows whichever scene is currently
        /// loaded.
        /// </summary>
        private MovementManager Movement => GameState.MovementManager;
        private Transform Rig => Movement.GetXrRigTransform();
        private static Transform Camera => Object.FindObjectOfType<CameraManagerData>().mainCamera.transform;
        /// <summary>
        /// Found by the name Unity gives an instantiated clone; a null result is how the tests tell
        /// that no teleport target is shown.
        /// </summary>
        private static GameObject Arrow => GameObject.Find("TeleportArrow(Clone)");
        /// <summary>
        /// The null-conditional yields null when the beam's base object is absent, and passing true
        /// to GetComponentInChildren also finds an inactive renderer.
        /// </summary>
        private static LineRenderer Beam => GameObject.Find("TeleportBaseObject")?.GetComponentInChildren<LineRenderer>(true);
        private static DoorTriggerData Door => Object.FindObjectOfType<DoorTriggerData>();
        private static bool InLobby => SceneManager.GetActiveScene().name == Scenes.Lobby;

        public void Dispose() => PlayerPrefs.DeleteAll();

        /// <summary>Saves the settings, enters the offline room from the lobby and stands the head at (0, 1.7, 0).</summary>
        private void EnterRoom(params string[] prefs)
        {
            // Each entry is a "key value" pair sent before the load, so a saved setting is in
            // place when the room starts.
            foreach (string pref in prefs) host.Command("pref " + pref);
            host.Frames(1);
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            // GameState stays null until the loaded scene is running; waiting here keeps the head
            // command from reaching the lobby.
            RunUntil(() => GameState != null);
            // (0, 1.7, 0) is the baseline camera position that later assertions compare against.
            host.Command("xr head 0 1.7 0");
        }

        /// <summary>
        /// The stick holds the given axis pair until the next call, so a push must be reset to "0
        /// 0" before another push counts.
        /// </summary>
        private void Stick(string hand, string xy, int frames = 2)
        {
            host.Command($"xr {hand} stick {xy}");
            host.Frames(frames);
        }

        [Fact]
        public void TheBeamLandsOnTheNavMeshAndReleasingMovesTheCameraThereButNotFromABadPosition()
        {
            EnterRoom();
            host.Command("xr right 1 1.5 0 90");
            Stick("right", "0 1");
            // Aimed where it cannot land, the beam takes the bad-position material and no arrow
            // appears, so releasing leaves the camera where it was.
            Assert.Equal("TeleportBeamBadPosition", Beam.material.name);
            Assert.Null(Arrow);
            Stick("right", "0 0", 20);
            Assert.Equal(new Vector3(0, 1.7f, 0), Camera.position);

            // This pose aims the beam onto the nav mesh, and the arrow then sits on the floor at y
            // = 0.
            host.Command("xr right 0.3 1.2 0.2 90 20");
            Stick("right", "0 1");
            Assert.Equal("TeleportBeam", Beam.material.name);
            Vector3 target = Arrow.transform.position;
            Assert.Equal(0, target.y);
            // The camera has not moved one frame after release; the move arrives within the next
            // 20 frames, at the arrow plus the 1.7 head height, facing yaw 90.
            Stick("right", "0 0", 1);
            Assert.Equal(new Vector3(0, 1.7f, 0), Camera.position);
            RunUntil(() => Camera.position == target + new Vector3(0, 1.7f, 0), 20);
            Assert.Equal(90, Camera.eulerAngles.y, 1);
        }

        [Fact]
        public void TeleportTurnsAboutTheCameraAndStepsBackOncePerPush()
        {
            EnterRoom();
            // With the head 1 unit off the rig origin, a turn about the camera leaves the camera
            // at (1, 1.7, 0) while the rig yaw changes.
            host.Command("xr head 1 1.7 0");
            Stick("right", "1 0", 20);
            Assert.Equal(45, Rig.eulerAngles.y, 1);
            Assert.Equal(new Vector3(1, 1.7f, 0), Camera.position);
            // Swinging straight from right to left without passing the centre turns nothing, so
            // yaw stays at 45.
            Stick("right", "-1 0", 20);
            Assert.Equal(45, Rig.eulerAngles.y, 1);
            Stick("right", "0 0");
            // A back step of 0.5 along the turned rig: with yaw 45, each axis moves 0.5 × 0.7071 ≈
            // 0.35355, giving x = 1 − 0.35355 and z = −0.35355.
            Stick("right", "0 -1", 20);
            Assert.Equal(new Vector3(1 - 0.35355f, 1.7f, -0.35355f), Camera.position);
        }

        [Fact]
        public void SmoothMovementWalksWhereTheHeadLooksToTheNavMeshEdgeAndSnapTurnsWhileHeld()
        {
            // This setting value turns on the smooth movement checked here.
            EnterRoom("Bowser.MovementType 2");
            host.Command("xr head 0 1.7 0 90");
            // Facing yaw 90, 60 frames of forward stick move about 1 unit along +x, the way the
            // head looks.
            Stick("left", "0 1", 60);
            Assert.Equal(1, Camera.position.x, 1);
            // Another 300 frames would pass far beyond x = 5, but the camera stops there at the
            // nav mesh edge.
            Stick("left", "0 1", 300);
            Assert.Equal(new Vector3(5, 1.7f, 0), Camera.position);
            Stick("left", "0 0");
            // Holding the stick right snaps 15 degrees within 10 frames and snaps again to 30
            // after 60 more frames held.
            Stick("left", "1 0", 10);
            Assert.Equal(15, Rig.eulerAngles.y, 1);
            host.Frames(60);
            Assert.Equal(30, Rig.eulerAngles.y, 1);
        }

        [Fact]
        public void SavedSmoothMovementSettingsSetSpeedAndTurn()
        {
            // With both saved settings set to 2, 60 frames carry the camera to z ≈ 2.5 instead of
            // the default's 1, and a left push snaps straight to yaw 270, that is −90.
            EnterRoom("Bowser.MovementType 2", $"{MovementManager.SmoothMovementSpeedSettingsKey} 2", $"{MovementManager.SmoothMovementTurnSpeedSettingsKey} 2");
            Stick("left", "0 1", 60);
            Assert.Equal(2.5f, Camera.position.z, 1);
            Stick("left", "0 0");
            Stick("left", "-1 0", 10);
            Assert.Equal(270, Rig.eulerAngles.y, 1);
        }

        [Fact]
        public void TheBeamOnTheExitDoorHighlightsItAndTeleportingThereLeavesTheRoom()
        {
            EnterRoom();
            // Aimed at the door near x = −1.8, the beam lights the door's highlight; turning the
            // hand away clears it, and aiming back lights it again.
            host.Command("xr right -1.8 1.2 0.2 0 -10");
            Stick("right", "0 1");
            Assert.True(Door.highlightGameObject.activeSelf);
            host.Command("xr right -1.8 1.2 0.2 90 0");
            host.Frames(2);
            Assert.False(Door.highlightGameObject.activeSelf);
            host.Command("xr right -1.8 1.2 0.2 0 -10");
            host.Frames(2);
            Assert.True(Door.highlightGameObject.activeSelf);
            Stick("right", "0 0");
            // Releasing on the highlighted door does not leave at once; the lobby becomes active
            // within 30 frames.
            Assert.False(InLobby);
            RunUntil(() => InLobby, 30);
        }

        [Fact]
        public void WalkingIntoTheExitDoorLeavesTheRoomAndADoorWithoutColliderNeverFires()
        {
            EnterRoom("Bowser.MovementType 2");
            // Standing near the door and walking forward reaches its trigger and returns to the
            // lobby within 150 frames.
            host.Command("xr head -2 1.7 2");
            Stick("left", "0 1");
            RunUntil(() => InLobby, 150);

            // A door with no collider makes AddInstance log an error naming the object and leaves
            // onTrigger unset, so the door can never fire.
            DoorTriggerData broken = new GameObject("BrokenDoor").AddComponent<DoorTriggerData>();
            new DoorTriggerHandler().AddInstance(broken, () => { });
            Assert.Contains(log, l => l.StartsWith("[Error]") && l.Contains("with no collider") && l.Contains("BrokenDoor"));
            Assert.Null(broken.onTrigger);
        }

        /// <summary>
        /// Counts how often the block request manager reports a change.
        /// </summary>
        private class BlockListener : IMovementBlockRequestsUpdatedListener
        {
            public int told;
            public void OnBlockRequestsUpdated() => told++;
        }

        [Fact]
        public void BlockedMovementLeavesTeleportTurnsOnlyAndBlockingBothStopsEverything()
        {
            EnterRoom();
            host.Command("xr right 0.3 1.2 0.2 0 20");
            Stick("right", "0 1");
            Assert.NotNull(Arrow);
            // Blocking Movement while the beam is aimed removes the arrow at once; release then
            // leaves the rig at the origin and a new push shows no beam, yet a turn still reaches
            // yaw 45.
            Movement.BlockRequestManager.AddBlockReason(MovementManager.MovementMethod.Movement, "menu");
            Assert.Null(Arrow);
            Stick("right", "0 0", 20);
            Assert.Equal(Vector3.zero, Rig.position);
            Stick("right", "0 1");
            Assert.Null(Beam);
            Stick("right", "0 0");
            Stick("right", "1 0", 20);
            Assert.Equal(45, Rig.eulerAngles.y, 1);

            // With the second argument true, a fresh right push leaves yaw at 45.
            Movement.ForceMoveAndTurnDisabled(false, true);
            Stick("right", "0 0");
            Stick("right", "1 0", 20);
            Assert.Equal(45, Rig.eulerAngles.y, 1);

            // A separate manager: of these four calls only two reach the listener, and the end
            // state has Movement blocked and Turning free.
            MovementBlockRequestManager requests = new MovementBlockRequestManager();
            BlockListener listener = new BlockListener();
            requests.SetBlockRequestListener(listener);
            requests.AddBlockReason(MovementManager.MovementMethod.All, "a");
            requests.AddBlockReason(MovementManager.MovementMethod.Movement, "a");
            requests.RemoveBlockReason(MovementManager.MovementMethod.Turning, "b");
            requests.RemoveBlockReason(MovementManager.MovementMethod.Turning, "a");
            Assert.Equal(2, listener.told);
            Assert.True(requests.IsMovementTypeBlocked(MovementManager.MovementMethod.Movement));
            Assert.False(requests.IsMovementTypeBlocked(MovementManager.MovementMethod.Turning));
        }

        [Fact]
        public void AnUnknownMovementTypeThrowsOnTick()
        {
            EnterRoom();
            // Tick throws NotSupportedException for the Unknown movement type.
            Movement.SetMovementType(MovementManager.MovementType.Unknown);
            Assert.Throws<NotSupportedException>(() => Movement.Tick());
        }

        /// <summary>
        /// Builds a door with a box collider and a child highlight object that starts active.
        /// </summary>
        private static DoorTriggerData NewDoor(string name, Vector3 position)
        {
            DoorTriggerData door = new GameObject(name).AddComponent<DoorTriggerData>();
            door.transform.position = position;
            door.doorTriggerCollider = door.gameObject.AddComponent<BoxCollider>();
            door.highlightGameObject = new GameObject("Highlight");
            door.highlightGameObject.transform.SetParent(door.transform);
            return door;
        }

        [Fact]
        public void DoorTriggersHighlightOneAtATimeTheNearestIsFoundAndOneCanStayHighlighted()
        {
            DoorTriggerHandler doors = new DoorTriggerHandler();
            DoorTriggerData a = NewDoor("A", new Vector3(0, 1, 0)), b = NewDoor("B", new Vector3(1.5f, 1, 0));
            int fired = 0;
            doors.AddInstance(a, () => fired++);
            doors.AddInstance(b, () => fired++);
            // From (0.9, 1, 0), A is 0.9 away and B 0.6, both within radius 1 and the all-layers
            // mask ~0, so B is the nearest.
            Assert.True(doors.TryGetClosestTrigger(new Vector3(0.9f, 1, 0), 1, ~0, out IDoorTrigger nearest));
            Assert.Same(b, nearest);

            // Highlighting B after A switches A's highlight off, so only one door is lit at a
            // time.
            doors.UpdateHighlightedTrigger(a);
            doors.UpdateHighlightedTrigger(b);
            Assert.False(a.highlightGameObject.activeSelf);
            Assert.True(b.highlightGameObject.activeSelf);
            // With B set to stay highlighted, the second trigger call fires nothing, leaving the
            // count at 1 and the highlight on.
            b.remainHighlightedAfterTrigger = true;
            doors.TriggerHighlightedTrigger(Vector3.zero);
            doors.TriggerHighlightedTrigger(Vector3.zero);
            Assert.Equal(1, fired);
            Assert.True(b.highlightGameObject.activeSelf);
        }

        [Fact]
        public void TheNavMeshScanKeepsToItsHeightLimitAndAveragesTheAreasAroundAGap()
        {
            EnterRoom();
            NavMeshProximityHandler navMesh = Object.FindObjectOfType<NavMeshProximityHandler>();
            // From y = 0.4 the floor at (1, 0, 1) is found, but from y = 0.6 nothing is, so the
            // scan's height limit lies between the two.
            Assert.True(navMesh.GetPointOnNavMesh(new Vector3(1, 0.4f, 1), out Vector3 below));
            Assert.Equal(new Vector3(1, 0, 1), below);
            Assert.False(navMesh.GetPointOnNavMesh(new Vector3(1, 0.6f, 1), out _));

            // Two areas centred at x = ±3.05 leave a gap around the origin; a point in that gap
            // returns the average of the centres, (−3.05 + 3.05) / 2 = 0.
            NavMesh.ClearAreas();
            NavMesh.AddArea(new Vector3(-3.05f, 0, 0), 1.9f, 4);
            NavMesh.AddArea(new Vector3(3.05f, 0, 0), 1.9f, 4);
            Assert.True(navMesh.GetPointInAreaOnNavMesh(new Vector3(0.1f, 0, 0), out Vector3 between));
            Assert.Equal(Vector3.zero, between);
        }

        [Fact]
        public void AGameSpeedSettingOverridesThePresetAndFullControlMovesWhereTheStickPointsAlsoWithTheDirectionLocked()
        {
            EnterRoom("Bowser.MovementType 2");
            SmoothMovementData data = Object.FindObjectOfType<SmoothMovementData>();
            // The game's Fast entry sets forward speed 3 over the preset, while back speed keeps
            // the preset's 0.7; choosing Medium gives 1.5 again.
            data.gameIntegrationSettings = ScriptableObject.CreateInstance<SmoothMovementSettings>();
            data.gameIntegrationSettings.speedSettings.Add(new SmoothMovementSettings.SpeedSetting { setting = SmoothMovementData.SpeedSetting.Fast, forwardSpeed = 3 });
            SmoothMovementDataController settings = new SmoothMovementDataController(data);
            settings.SetMovementSpeed(SmoothMovementData.SpeedSetting.Fast);
            Assert.Equal(3, data.moveForwardSpeed);
            Assert.Equal(0.7f, data.moveBackSpeed);
            settings.SetMovementSpeed(SmoothMovementData.SpeedSetting.Medium);
            Assert.Equal(1.5f, data.moveForwardSpeed);

            // In full control, a right push moves the camera about 1.5 along +x in 60 frames with
            // z unchanged; with the direction locked, a new push keeps going along x to about 3.
            data.moveDirectionMode = SmoothMovementData.MoveDirectionMode.FullControl;
            Stick("left", "1 0", 60);
            Assert.Equal(1.5f, Camera.position.x, 1);
            Assert.Equal(0, Camera.position.z, 2);
            data.moveDirectionLockedWhileActive = true;
            Stick("left", "0 0");
            Stick("left", "1 0", 60);
            Assert.Equal(3, Camera.position.x, 1);
            Assert.Equal(0, Camera.position.z, 2);
        }
    }
}
