/*
 * Exercises the debug and support utilities a room starts, through the same running host. These
 * include the debug menu and its buttons, performance levels per platform, and the host physics
 * and time settings the room overrides and gives back. They also include shader warm-up, the room
 * sign, the performance widget and its averaging trackers, SceneTester's XR start and teleport,
 * grab spam, loading visuals, the debug console, the raycast pointer, small UI helpers, tracking
 * parameters and debug drawing. Several tests build components by hand, setting private fields and
 * statics through reflection where there is no other way in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Bowser.Core;
using Bowser.Example;
using Bowser.Platform;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;
using Object = UnityEngine.Object;

namespace Bowser.Tests
{
    /// <summary>The debug tools and the utilities the game state starts: menu, performance, host settings, warm-up, sign, widget, SceneTester, grab spam, loading.</summary>
    public class DebugToolsTests : HostTest
    {
        /// <summary>
        /// Finds a scene object by name and gives null when none is found, which the level test
        /// relies on.
        /// </summary>
        private static GameObject Named(string name) => GameObject.Find(name);

        [Fact]
        public void TheDebugMenuOpensBeforeTheCameraWithPlayerAndAlertButtons()
        {
            // The menu does not exist until it is switched on. The head is placed and one frame
            // run first, so the menu opens 2.2 ahead and at 0.3, which is 1.4 below the head's
            // 1.7.
            EnterFromLobby("createPublicRoomButton");
            Assert.Null(Object.FindObjectOfType<DebugMenuData>());
            host.Command("xr head 0 1.7 0");
            host.Frames(1);
            host.Command("debug on");
            Assert.Equal(new Vector3(0, 0.3f, 2.2f), Object.FindObjectOfType<DebugMenuData>().canvas.transform.position);
            // Debug buttons are pressed by their label. The fake player shows with its negative
            // number, and two removals still leave one player, so a removal with no fake player
            // left does nothing.
            host.Command("debug Add Fake Player");
            Assert.Contains("FakePlayer-2 #-2", Screen);
            host.Command("debug Remove Fake Player");
            host.Command("debug Remove Fake Player");
            Assert.Equal(1, GameState.PlayerManager.PlayerCount);
            host.Command("debug Toggle Alert");
            RunUntil(() => Screen.Contains("alert: DEBUG MESSAGE"));
        }

        [Fact]
        public void OnTheDesktopTheRoomRunsAtLevelOneUntilLevelZeroIsChosen()
        {
            EnterFromLobby("createPublicRoomButton");
            // With no recognised device, the platform lookup logs this warning and falls back to
            // Rift. The room then runs at level one with both the plant and the fountain; choosing
            // Level0 keeps the plant and removes the fountain.
            Assert.Contains(log, l => l == "[Warning] BowserPlatformUtil.GetPlatformGroup could not determine platform - returning Rift");
            Assert.True(Named("Plant").activeSelf && Named("Fountain").activeSelf);
            host.Command("debug on");
            host.Command("debug Level0");
            Assert.True(Named("Plant").activeSelf);
            Assert.Null(Named("Fountain"));
        }

        [Fact]
        public void TheRoomOverridesTheFixedStepAndTheHostsCollisionMatrixUntilItIsLeft()
        {
            EnterFromLobby("createPublicRoomButton");
            // Inside the room the fixed step is 1/72 s, and the environment layer ignores the door
            // layer but still collides with the floor. Leaving through the exit door restores the
            // 0.02 s step and the host's matrix.
            Assert.Equal(1f / 72f, Time.fixedDeltaTime);
            Assert.True(Physics.GetIgnoreLayerCollision(Scenes.EnvironmentLayer, Scenes.DoorLayer));
            Assert.False(Physics.GetIgnoreLayerCollision(Scenes.EnvironmentLayer, Scenes.FloorLayer));
            host.Command("leave ExitDoor");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            Assert.Equal(0.02f, Time.fixedDeltaTime);
            Assert.False(Physics.GetIgnoreLayerCollision(Scenes.EnvironmentLayer, Scenes.DoorLayer));
        }

        [Fact]
        public void ShadersAreWarmedUpOncePerSceneBeforeTheCamera()
        {
            ((List<string>)typeof(BowserShaderWarmup).GetField("warmedUpSceneCombinations", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            // The warm-up keeps warmed scene combinations in a static list that would otherwise
            // survive from earlier tests, so that list is cleared through reflection along with
            // the recorded draws.
            Graphics.Drawn.Clear();
            EnterFromLobby("createPublicRoomButton");
            // One warm-up draws the floor material four times, 30 units ahead. The four draws are
            // the pairings of shadow casting on or off with shadow receiving off or on.
            Assert.Equal(4, Graphics.Drawn.Count);
            Assert.All(Graphics.Drawn, d => Assert.Equal("Floor", d.material.name));
            Assert.All(Graphics.Drawn, d => Assert.Equal(30, d.matrix.position.z, 3));
            Assert.Equal(new[] { (UnityEngine.Rendering.ShadowCastingMode.On, false), (UnityEngine.Rendering.ShadowCastingMode.On, true),
                (UnityEngine.Rendering.ShadowCastingMode.Off, false), (UnityEngine.Rendering.ShadowCastingMode.Off, true) },
                Graphics.Drawn.Select(d => (d.castShadows, d.receiveShadows)));
            host.Command("leave ExitDoor");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            EnterFromLobby("joinPublicRoomButton0");
            // Drawn is not cleared before re-entering, so four draws and a single log line show
            // that the second entry reused the remembered combination.
            Assert.Equal(4, Graphics.Drawn.Count);
            Assert.Single(log, l => l.Contains("[ShaderWarmup] Warmed up shaders for scene combination"));
        }

        [Fact]
        public void TheRoomSignShowsTheNumberOrThePrivateCode()
        {
            EnterFromLobby("createPublicRoomButton");
            // A public room's sign shows its number; a private room's sign shows the code stored
            // in the room's custom properties.
            Assert.Contains("sign: Room 1000", DebugLine("sign"));
            host.Command("leave ExitDoor");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            EnterFromLobby("createPrivateRoomButton");
            string code = (string)Photon.Pun.PhotonNetwork.CurrentRoom.CustomProperties[BowserApplication.ROOM_PROP_CODE];
            Assert.Equal($"sign: Private room / Code: {code}", DebugLine("sign"));
        }

        /// <summary>
        /// Reads one line of the host's debug overlay by key, through the non-public static
        /// DebugLines method.
        /// </summary>
        private static string DebugLine(string key) => ((IEnumerable<(string key, string text)>)typeof(Host)
            .GetMethod("DebugLines", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null)).Single(l => l.key == key).text;

        [Fact]
        public void ThePerformanceWidgetCountsFramesBytesAndMemoryAcrossLoads()
        {
            PerformanceWidget widget = host.PerformanceWidget;
            host.Command("player join 1000");
            EnterFromLobby("joinPublicRoomButton0");
            // After 120 frames both the latest and the lowest FPS read 60. The widget taken before
            // entering the room is still active and reports non-zero network bytes and allocated
            // memory.
            host.Frames(120);
            Assert.Equal("60", widget.latestFPSLabel.text);
            Assert.Equal("60", widget.lowestFPSLabel.text);
            Assert.Equal("0", widget.acceptableFPSLabel.text);
            Assert.True(int.Parse(widget.incomingBytesTotalLabel.text) > 0);
            Assert.True(int.Parse(widget.outgoingBytesAverage5Label.text) > 0);
            Assert.True(int.Parse(widget.allocatedMemoryLabel.text) > 0);
            Assert.True(widget != null && widget.isActiveAndEnabled);
        }

        [Fact]
        public void SceneTesterStartsXRAndTeleportsOntoTheNavMesh()
        {
            // Loading SceneTester starts the headset and opens no debug menu. With the controller
            // command's last number at 30, pushing and then releasing the stick teleports the rig
            // beyond z 1, at height 0.
            host.Frames(1);
            host.Command($"load {Scenes.SceneTesterScene}");
            host.Frames(2);
            Assert.True(XRHeadset.IsRunning);
            Assert.Null(Object.FindObjectOfType<DebugMenuData>());
            Transform rig = Object.FindObjectOfType<SceneTester>().teleportData.xrRig.transform;
            host.Command("xr right 0 1.2 0.2 0 30");
            host.Command("xr right stick 0 1");
            host.Frames(3);
            host.Command("xr right stick 0 0");
            RunUntil(() => rig.position.z > 1);
            Assert.Equal(0, rig.position.y);
            // With that number at -10, the same push and release leaves the rig where it was.
            // Loading another scene stops the headset again.
            host.Command("xr right 0 1.2 0.2 0 -10");
            host.Command("xr right stick 0 1");
            host.Frames(3);
            Vector3 before = rig.position;
            host.Command("xr right stick 0 0");
            host.Frames(30);
            Assert.Equal(before, rig.position);
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            host.Frames(1);
            Assert.False(XRHeadset.IsRunning);
        }

        [Fact]
        public void GrabSpamGrabsDropsAndRetriesWhenDenied()
        {
            // The remote player holds the cube, so for 30 frames grab spam is denied. Once the
            // cube is dropped, the spam grabs it, drops it and grabs it again.
            host.Command("player join 1000");
            EnterFromLobby("joinPublicRoomButton0");
            GrabbableData cube = Named("Cube").GetComponent<GrabbableData>();
            host.Command("player grab 1 Cube");
            host.Command("grabspam on");
            host.Frames(30);
            Assert.False(cube.IsLocallyGrabbed);
            host.Command("player drop 1 Cube");
            RunUntil(() => cube.IsLocallyGrabbed);
            RunUntil(() => !cube.IsLocallyGrabbed);
            RunUntil(() => cube.IsLocallyGrabbed);
        }

        private class Lifetime : MonoBehaviour
        {
            public static readonly List<string> events = new List<string>();
            private void Awake() => events.Add($"shown under {transform.parent?.name}");
            private void OnDestroy() => events.Add("gone");
        }

        [Fact]
        public void WhileTheRoomLoadsItsVisualsShowAndAGripTakesNothing()
        {
            WaitForLobby();
            host.Command("createPublicRoomButton");
            RunUntil(() => Object.FindObjectOfType<LoadingVisualsData>() != null);
            // Lifetime is added to the loading visual prefab so its instance logs where it appears
            // and when it goes. The instance must sit under the main camera and be destroyed by
            // the time the game state exists.
            Lifetime.events.Clear();
            Object.FindObjectOfType<LoadingVisualsData>().loadingVisualPrefab.AddComponent<Lifetime>();
            GrabbableData cup = Named("Cup").GetComponent<GrabbableData>();
            cup.maxDistanceGrab = 2;
            // A grip held during loading takes nothing, even within the raised 2 m grab distance.
            // After loading, the grip is released and pressed again near the cup, and only that
            // new press grabs it.
            host.Command("xr right grip 0.7");
            RunUntil(() => GameState != null);
            Assert.Equal(new[] { "shown under Main Camera", "gone" }, Lifetime.events);
            Assert.False(cup.IsLocallyGrabbed);
            host.Command("xr right 0.3 1 -0.5");
            host.Command("xr right grip 0.1");
            host.Frames(2);
            host.Command("xr right grip 0.7");
            host.Frames(2);
            Assert.True(cup.IsLocallyGrabbed);
        }

        [Fact]
        public void PlatformsMapToDevicesAndPerformanceLevels()
        {
            // "Oculus Quest" alone maps to the first Quest, and the name ending in 2 maps to the
            // Quest 2 in the Quest group.
            Application.isMobilePlatform = true;
            SystemInfo.deviceName = "Oculus Quest";
            Assert.Equal(BowserPlatformDevice.OculusQuest1, BowserPlatformUtil.GetPlatformInfo().device);
            SystemInfo.deviceName = "Oculus Quest 2";
            Assert.Equal(new BowserPlatformInfo { group = BowserPlatformGroup.OculusQuest, device = BowserPlatformDevice.OculusQuest2 }, BowserPlatformUtil.GetPlatformInfo());
            Application.isMobilePlatform = false;
            GameObject low = new GameObject("low"), high = new GameObject("high");
            PerformanceManagerData data = new PerformanceManagerData { objects = new[]
            {
                new PerformanceSetting { gameObject = low, minimumRequiredLevel = PerformanceLevel.Level0 },
                new PerformanceSetting { gameObject = high, minimumRequiredLevel = PerformanceLevel.Level1 },
            } };
            // Of the three devices only Pico4 reaches level one, so the high object is active just
            // for it, while the level-zero object stays on for all. PicoNeo3's group also defaults
            // to Pico4.
            foreach (BowserPlatformDevice device in new[] { BowserPlatformDevice.OculusQuest1, BowserPlatformDevice.PicoNeo3, BowserPlatformDevice.Pico4 })
            {
                PerformanceManager manager = new PerformanceManager();
                manager.SetPlatform(new BowserPlatformInfo { group = device.GetGroup(), device = device });
                manager.SetupScene(data, null, "test");
                Assert.Equal(device == BowserPlatformDevice.Pico4, high.activeSelf);
                Assert.True(low.activeSelf);
            }
            Assert.Equal(BowserPlatformDevice.Pico4, BowserPlatformDevice.PicoNeo3.GetGroup().GetDefaultDevice());
        }

        [Fact]
        public void HostSettingsAreOverriddenOnceAndRestoredOnlyAfterAnOverride()
        {
            ProjectSettingsOverrideData data = new GameObject("settings").AddComponent<ProjectSettingsOverrideData>();
            data.gravity = new Vector3(0, -5, 0);
            ProjectSettingsOverride settings = new ProjectSettingsOverride(data);
            // Restoring before any override keeps the default gravity of -9.81. A second override
            // is ignored, so the -1 set afterwards never applies and -5 stands until the restore.
            // The two warnings are expected from the early restore and the repeated override.
            settings.RestoreHostGameProjectSettings();
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
            settings.OverrideHostGameProjectSettings();
            data.gravity = new Vector3(0, -1, 0);
            settings.OverrideHostGameProjectSettings();
            Assert.Equal(-5, Physics.gravity.y);
            settings.RestoreHostGameProjectSettings();
            Assert.Equal(-9.81f, Physics.gravity.y, 3);
            Assert.Equal(2, log.Count(l => l.StartsWith("[Warning] [ProjectSettingsOverride]")));
        }

        [Fact]
        public void FrameAndByteTrackingAverageTheirLastSamples()
        {
            // With room for three samples, 30 is dropped. The last three values, 90, 72 and 61,
            // give a lowest of 61, an average of 74 as a whole number from 223/3, and a fraction
            // over 60 of 1.
            PerformanceWidget.FPSTracking fps = new PerformanceWidget.FPSTracking(3);
            foreach (int value in new[] { 30, 90, 72, 61 }) fps.AddValue(value);
            Assert.Equal(61, fps.GetLowest());
            Assert.Equal(74, fps.GetAverage());
            Assert.Equal(1f, fps.GetPercentOverValue(60));
            // The byte tracker averages the increases between totals: from 100 to 300 and from 300
            // to 600 gives 200 and 300, which average 250.
            PerformanceWidget.NetworkBytesTracking bytes = new PerformanceWidget.NetworkBytesTracking(2);
            foreach (int total in new[] { 100, 300, 600 }) bytes.AddTotal(total);
            Assert.Equal(250, bytes.GetAverageBytes());
        }

        /// <summary>
        /// Builds a console by hand with a stack-trace text, a scroll rect and the given number of
        /// log buttons, each with its own text and button components.
        /// </summary>
        private static DebugConsoleData NewConsole(int buttons)
        {
            DebugConsoleData data = new GameObject("Console").AddComponent<DebugConsoleData>();
            data.stackTraceText = new GameObject("Trace").AddComponent<TextMeshProUGUI>();
            data.scrollRect = data.gameObject.AddComponent<ScrollRect>();
            for (int i = 0; i < buttons; i++)
            {
                DebugButton button = new GameObject($"Log{i}").AddComponent<DebugButton>();
                button.transform.SetParent(data.transform);
                button.text = button.gameObject.AddComponent<TextMeshProUGUI>();
                button.button = button.gameObject.AddComponent<Button>();
                data.logButtons.Add(button);
            }
            return data;
        }

        [Fact]
        public void TheConsoleShowsLogLinesInTheirColourWithTheirStackTraces()
        {
            DebugConsoleData data = NewConsole(3);
            // Built with logging allowed, the console shows a warning on its last button in
            // yellow. Clicking that button fills the stack-trace text, which includes this test
            // method's frame.
            new DebugConsole(data, true);
            Debug.LogWarning("careful");
            DebugButton last = data.logButtons.Last();
            Assert.Equal("careful", last.text.text);
            Assert.Equal(Color.yellow, last.text.color);
            last.button.onClick.Invoke();
            Assert.Contains(nameof(TheConsoleShowsLogLinesInTheirColourWithTheirStackTraces), data.stackTraceText.text);

            // Once its object is destroyed and a frame runs, a new log leaves the buttons
            // unchanged. A console built with false shows no log at all.
            Object.Destroy(data.gameObject);
            host.Frames(1);
            string shown = data.logButtons.Last().text.text;
            Debug.Log("after");
            Assert.Equal(shown, data.logButtons.Last().text.text);
            DebugConsoleData notAllowed = NewConsole(1);
            new DebugConsole(notAllowed, false);
            Debug.Log("not shown");
            Assert.Null(notAllowed.logButtons[0].text.text);
        }

        [Fact]
        public void ThePointerFollowsItsHandAndRestsOnTheNearestHit()
        {
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            RunUntil(() => GameState != null);
            RaycastPointerData data = new GameObject("Pointer").AddComponent<RaycastPointerData>();
            data.pointer = data.transform;
            data.reticle = new GameObject("Reticle").transform;
            data.lineRenderer = data.gameObject.AddComponent<LineRenderer>();
            data.lineRenderer.positionCount = 2;
            data.rayCastDistance = 10;
            data.leftHandInput = "left";
            data.rightHandInput = "right";
            data.leftHandTrigger = data.rightHandTrigger = "trigger";
            RaycastPointer pointer = new RaycastPointer(true, data, Camera.main);
            host.Command("xr right 0 0.5 -3");
            host.Command("xr left -1 0.5 -3");
            host.Frames(1);
            pointer.Tick();
            Assert.Equal(new Vector3(0, 0.5f, -0.4f), data.reticle.position);
            // Pressing the left hand's input moves the pointer to that hand, and its line then
            // starts at the left controller's position.
            Input.PressButton("left");
            pointer.Tick();
            Assert.True(data.isLeftHand);
            Assert.Equal(new Vector3(-1, 0.5f, -3), data.lineRenderer.GetPosition(0));
        }

        [Fact]
        public void AHasChildConditionShowsWhatItHoldsOnceTheWatchedTransformGainsChildren()
        {
            Transform watched = new GameObject("Watched").transform;
            HasChildActiveCondition condition = new GameObject("Condition").AddComponent<HasChildActiveCondition>();
            // The watched transform goes into the private conditionObject field through
            // reflection. The child under the condition stays inactive while the watched transform
            // has no children, and turns active one frame after one is added.
            typeof(HasChildActiveCondition).GetField("conditionObject", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(condition, watched);
            GameObject shown = new GameObject("Shown");
            shown.transform.SetParent(condition.transform);
            host.Frames(1);
            Assert.False(shown.activeInHierarchy);
            new GameObject("Child").transform.SetParent(watched);
            host.Frames(1);
            Assert.True(shown.activeInHierarchy);
        }

        [Fact]
        public void TheGrabbablesWidgetListsTargetsBestFirstAndHidesUnusedCells()
        {
            GrabbablesWidget widget = new GameObject("Widget").AddComponent<GrabbablesWidget>();
            widget.handednessLabel = widget.gameObject.AddComponent<TextMeshProUGUI>();
            for (int i = 0; i < 3; i++)
            {
                GrabbablesWidgetCell cell = new GameObject($"Cell{i}").AddComponent<GrabbablesWidgetCell>();
                cell.transform.SetParent(widget.transform);
                // Every public field of a cell is a label, so each one is filled through
                // reflection with a new TextMeshProUGUI.
                foreach (FieldInfo label in typeof(GrabbablesWidgetCell).GetFields()) label.SetValue(cell, new GameObject(label.Name).AddComponent<TextMeshProUGUI>());
            }
            widget.Setup(new GameObject("Grabber").AddComponent<GrabberData>());
            // Setup leaves the widget hidden. The two targets come back sorted by score, 5 before
            // 1, the third unused cell is hidden, and the true argument shows as "Left Hand".
            Assert.False(widget.gameObject.activeSelf);
            widget.UpdateData(new List<PlayerHandPhysics.GrabTarget>
            {
                new PlayerHandPhysics.GrabTarget { grabbableData = new GameObject("low").AddComponent<GrabbableData>(), totalScore = 1 },
                new PlayerHandPhysics.GrabTarget { grabbableData = new GameObject("high").AddComponent<GrabbableData>(), totalScore = 5 },
            }, true);
            GrabbablesWidgetCell[] cells = widget.GetComponentsInChildren<GrabbablesWidgetCell>(true);
            Assert.Equal(new[] { "high", "low" }, cells.Take(2).Select(c => c.nameLabel.text));
            Assert.False(cells[2].gameObject.activeSelf);
            Assert.Equal("Left Hand", widget.handednessLabel.text);
        }

        [Fact]
        public void TrackingParametersAttachTheirValueAndReportAnUnknownType()
        {
            Fidelity.Telemetry.Tracking.TrackingEvent trackingEvent = new Fidelity.Telemetry.Tracking.TrackingEvent("test");
            // An int parameter attaches its value under its name. A type value the attach step
            // does not recognise adds nothing and logs an error naming the event.
            new TrackingParameter { parameterName = "count", type = TrackingParameter.ValueType.intType, intValue = 3 }.AttachToEvent(trackingEvent);
            new TrackingParameter { parameterName = "odd", type = (TrackingParameter.ValueType)7 }.AttachToEvent(trackingEvent);
            Assert.Equal(3, trackingEvent.Parameters["count"]);
            Assert.Single(trackingEvent.Parameters);
            Assert.Contains(log, l => l.StartsWith("[Error]") && l.Contains("Unrecognized tracking parameter type for event test"));
        }

        [Fact]
        public void AWirePlaneIsItsOutlineAndGridLines()
        {
            Debug.Lines.Clear();
            // A 2 by 2 plane at the origin with no rotation spans -1 to 1 in x and y. Drawing it
            // records eight lines, the first running from (1, -1, 0) to (1, 1, 0), and a negative
            // size throws NotSupportedException.
            DebugDraw.DrawWirePlane(Vector3.zero, Quaternion.identity, 2, 2, Color.green);
            Assert.Equal(8, Debug.Lines.Count);
            Assert.Equal((new Vector3(1, -1, 0), new Vector3(1, 1, 0)), (Debug.Lines[0].start, Debug.Lines[0].end));
            Assert.Throws<NotSupportedException>(() => DebugDraw.DrawWirePlane(Vector3.zero, Quaternion.identity, 2, -1, Color.green));
        }
    }
}
