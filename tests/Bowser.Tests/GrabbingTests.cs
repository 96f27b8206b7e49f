/*
 * Drives the local player's controllers through host commands to grab, move and release the entry
 * scene's props. The tests check ownership, highlight, haptics, sound, telemetry and respawn
 * behaviour, often with a remote player joined to the same room. Each test calls Enter first, so
 * the props have settled and the right hand is already at the Cube. Hand and Press send a command
 * and then advance frames, so assertions placed after them see the state the input produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Fidelity.Telemetry.Tracking;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>Grabbing the entry scene's Cube, Cup (returns on release) and Can (destroyed when left dropped).</summary>
    public class GrabbingTests : HostTest
    {
        private PlayerData LocalAvatar => GameState.LocalPlayer.PlayerData;
        private static GrabbableData Grabbable(string name) => GameObject.Find(name)?.GetComponent<GrabbableData>();

        /// <summary>Moves the controller there; the hand is there from the next frame on.</summary>
        private void Hand(string side, float x, float y, float z)
        {
            // FormattableString.Invariant keeps '.' as the decimal separator whatever the
            // machine's culture, so the command's numbers parse the same everywhere.
            host.Command(FormattableString.Invariant($"xr {side} {x} {y} {z}"));
            host.Frames(1);
        }
        private void Press(string side, string button, float value, int frames = 2)
        {
            host.Command(FormattableString.Invariant($"xr {side} {button} {value}"));
            host.Frames(frames);
        }

        /// <summary>Enters a room (online: as its master; remote: a remote player's room), lets the props settle, right hand before the Cube.</summary>
        private void Enter(string how = "online")
        {
            if (how == "offline") host.Command($"load {PlayModeTestData.SCENE_NAME}");
            if (how == "remote") host.Command("player join 1000");
            if (how == "offline") RunUntil(() => GameState != null);
            else EnterFromLobby(how == "remote" ? "joinPublicRoomButton0" : "createPublicRoomButton");
            // Thirty frames let the props' physics settle before the hand is placed.
            host.Frames(30);
            Hand("right", 0, 0.95f, -0.5f);
        }

        [Theory]
        [InlineData("offline")]
        [InlineData("online")]
        public void GripTakesTheObjectToTheHandAndReleasingThrowsIt(string how)
        {
            Enter(how);
            GrabbableData cube = Grabbable("Cube");
            Press("right", "grip", 0.7f);
            Assert.True(cube.IsLocallyGrabbed);
            Assert.True(cube.rigidBody.isKinematic);
            // A grip of 0.5 keeps the held cube, while 0.3 below releases it.
            Press("right", "grip", 0.5f);
            Assert.True(cube.IsLocallyGrabbed);
            // The hand moves 0.05 along x each frame at height 1.2, a steady motion the throw
            // velocity is measured from.
            for (int i = 0; i < 8; i++)
            {
                host.Command(FormattableString.Invariant($"xr right {0.05f * i} 1.2 -0.5"));
                // The release is sent in the same frame as the last move, so the throw takes the
                // hand's motion at that moment.
                if (i == 7) host.Command("xr right grip 0.3");
                host.Frames(1);
                // One frame before release the cube sits exactly on the grabber's attach point.
                if (i == 6) Assert.Equal(LocalAvatar.rightHandReferences.grabber.attachPoint.position, cube.transform.position);
            }
            Assert.False(cube.IsLocallyGrabbed);
            Assert.False(cube.rigidBody.isKinematic);
            // The expected x velocity is 3 (the hand's speed) times the player's throw strength
            // and the cube's multiplier, checked to one decimal place.
            Assert.Equal(3f * LocalAvatar.throwStrength * cube.throwForceMultiplier, cube.rigidBody.velocity.x, 1);
        }

        [Fact]
        public void AThrowSpinsTheWayTheHandTurnedAlsoPastHalfATurn()
        {
            Enter();
            Press("right", "grip", 0.7f);
            // Turning the hand from 170 to -170 degrees crosses 180. The expected angular force is
            // positive on y, so the spin follows that short turn and not the long way back.
            host.Command("xr right 0 0.95 -0.5 170");
            host.Frames(6);
            host.Command("xr right 0 0.95 -0.5 -170");
            host.Frames(2);
            Press("right", "grip", 0.3f);
            Assert.Equal("(0.00, 4.19, 0.00)", TrackingService.Sent.Last().Parameters["angular_throw_force"]);
        }

        [Fact]
        public void TheObjectAHandWouldTakeIsHighlightedUntilOutOfRangeOrTaken()
        {
            Enter();
            HighlightData highlight = Grabbable("Cube").highlightData;
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            host.Frames(1);
            highlight.renderers[0].GetPropertyBlock(block);
            // Highlighting shows as the highlighted opacity on the renderer's _FresnelOpacity and
            // as the toggle object turned on.
            Assert.Equal(highlight.highlightedOpacity, block.GetFloat("_FresnelOpacity"));
            Assert.True(highlight.toggleOnHighlight.activeSelf);
            // At z -3 the hand is out of range, so the opacity drops to 0 and the toggle object
            // turns off.
            Hand("right", 0, 0.95f, -3f);
            host.Frames(2);
            highlight.renderers[0].GetPropertyBlock(block);
            Assert.Equal(0, block.GetFloat("_FresnelOpacity"));
            Assert.False(highlight.toggleOnHighlight.activeSelf);
            Hand("right", 0, 0.95f, -0.5f);
            host.Frames(2);
            Assert.True(highlight.IsHighlighted);
            // Taking the object ends its highlight.
            Press("right", "grip", 0.7f);
            Assert.False(highlight.IsHighlighted);
        }

        [Fact]
        public void AMissingHighlightRendererIsSkippedAndTheRestIsHighlighted()
        {
            WaitForLobby();
            host.Command("createPublicRoomButton");
            RunUntil(() => Grabbable("Cube") != null);
            // The null renderer is added while the room's props already exist but before the game
            // state starts.
            Assert.Null(GameState);
            HighlightData highlight = Grabbable("Cube").highlightData;
            highlight.renderers.Add(null);
            RunUntil(() => GameState != null);
            host.Frames(30);
            Hand("right", 0, 0.95f, -0.5f);
            host.Frames(1);
            // The null entry is logged by name, and the remaining renderers still highlight.
            Assert.Contains(log, l => l.Contains("highlight renderers is missing from Cube"));
            Assert.True(highlight.toggleOnHighlight.activeSelf);
        }

        [Fact]
        public void GrabbingARoomObjectTakesItsOwnershipAndOthersSeeItHeld()
        {
            Enter("remote");
            LoadBalancingClient remote = host.RemotePlayers.InOurRoom("1");
            GrabbableData cube = Grabbable("Cube"), cup = Grabbable("Cup");
            // Ten frames leave time for the ownership transfer to the local actor, number 2.
            Press("right", "grip", 0.7f, 10);
            Assert.Equal(2, cube.photonView.OwnerActorNr);
            // The remote player receives the cube's serialized hold state: holder 2, the right
            // controller and false.
            Assert.Equal(new object[] { 2, (int)RGXR_Device.RightController, false }, (object[])remote.Serialized[cube.photonView.ViewID].Parameters[0]);

            // A request from the remote player while the cube is held is denied; after release the
            // same request moves ownership to actor 1.
            host.Command("player ask 1 Cube");
            host.Frames(2);
            Assert.Contains(remote.Received, e => e.Method == "BowserRequestOwnershipOfGrabbableDenied");
            Press("right", "grip", 0.2f);
            host.Command("player ask 1 Cube");
            RunUntil(() => cube.photonView.OwnerActorNr == 1);

            host.Command("player grab 1 Cup left");
            host.Frames(2);
            Assert.Equal(1, cup.remoteHeldBy);
            Assert.Equal(Handedness.Left, cup.HeldByHand);
            // A remotely held cup follows the remote avatar's left attach point.
            Assert.Equal(GameState.AvatarHandler.GetAvatar(1).leftHandReferences.grabber.attachPoint.position, cup.transform.position);
            Hand("right", 0.3f, 0.95f, -0.5f);
            Press("right", "grip", 0.7f);
            // Gripping a cup another player holds does not take it.
            Assert.False(cup.IsLocallyGrabbed);

            Press("right", "grip", 0.2f);
            Hand("right", 0, 0.95f, -0.5f);
            host.Frames(2);
            // Grabbing the cube again brings ownership back from actor 1 to the local actor.
            Press("right", "grip", 0.7f, 5);
            Assert.True(cube.IsLocallyGrabbed);
            Assert.Equal(2, cube.photonView.OwnerActorNr);
        }

        [Fact]
        public void TheSecondHandJoinsAndEitherReleaseEndsTheTwoHandGrab()
        {
            Enter();
            GrabbableData cube = Grabbable("Cube");
            List<string> events = new List<string>();
            cube.OnTwoHandGrabBegin += () => events.Add("begin");
            cube.OnTwoHandGrabEnd += () => events.Add("end");
            // The left hand sits 0.05 to the side of the right, close enough to reach the same
            // cube.
            Hand("left", -0.05f, 0.95f, -0.5f);
            Press("right", "trigger", 0.7f);
            Press("left", "trigger", 0.7f);
            Assert.True(cube.IsLocalGrabbedWithTwoHands);
            // Releasing the second hand fires the end event but keeps the first hand's grab.
            Press("left", "trigger", 0.2f);
            Assert.Equal(new[] { "begin", "end" }, events);
            Assert.True(cube.IsLocallyGrabbed);
            Assert.False(cube.IsLocalGrabbedWithTwoHands);
        }

        /// <summary>
        /// Grabs with the right hand, holds the object at the given point for ten frames, then
        /// releases it there.
        /// </summary>
        private void GrabMoveAndDrop(string name, float x, float y, float z)
        {
            Press("right", "grip", 0.7f);
            Assert.True(Grabbable(name).IsLocallyGrabbed);
            Hand("right", x, y, z);
            host.Frames(10);
            Press("right", "grip", 0.2f);
        }

        [Fact]
        public void ADroppedRespawningObjectReturnsAfterItsTimeoutOrAtOnceWhenClose()
        {
            Enter();
            GrabbableData cube = Grabbable("Cube");
            Vector3 original = cube.respawnGrabbable.originalPosition;
            // A drop close to its original position returns the cube at once, to within 0.01.
            GrabMoveAndDrop("Cube", 0.1f, 0.9f, 0.05f);
            Assert.True(Vector3.Distance(original, cube.transform.position) < 0.01f);

            GrabMoveAndDrop("Cube", 1, 1, -1.2f);
            // After a far drop the cube still stays away for 60 frames. Within 300 frames the
            // respawn effect appears at the original position, together with the despawn effect.
            host.Frames(60);
            Assert.NotEqual(original, cube.transform.position);
            RunUntil(() => GameObject.Find(cube.respawnGrabbable.respawnEffect) != null, 300);
            Assert.Equal(original, GameObject.Find(cube.respawnGrabbable.respawnEffect).transform.position);
            Assert.NotNull(GameObject.Find(cube.respawnGrabbable.despawnEffect));
        }

        [Fact]
        public void AReturningObjectGoesBackWhenLetGoAndALeftCanIsDestroyed()
        {
            Enter("remote");
            GrabbableData cup = Grabbable("Cup");
            // A ReturnOnRelease cup goes back to its respawn position whether the local or the
            // remote player lets go.
            Vector3 home = cup.GetComponent<ReturnOnReleaseData>().respawnPosition;
            Hand("right", 0.3f, 0.95f, -0.5f);
            GrabMoveAndDrop("Cup", 1, 1, -1);
            Assert.True(Vector3.Distance(home, cup.transform.position) < 0.01f);
            host.Command("player grab 1 Cup left");
            host.Frames(2);
            Assert.NotEqual(home, cup.transform.position);
            host.Command("player drop 1 Cup");
            host.Frames(2);
            Assert.Equal(home, cup.transform.position);

            Hand("right", -0.3f, 0.95f, -0.5f);
            host.Frames(2);
            // The Can still exists 60 frames after being dropped and is destroyed within 300.
            GrabMoveAndDrop("Can", -1, 0.3f, -1);
            host.Frames(60);
            Assert.NotNull(Grabbable("Can"));
            RunUntil(() => Grabbable("Can") == null, 300);
        }

        [Fact]
        public void AGrabGivesHapticsSoundAndTelemetryAndTheFirstHitADropSound()
        {
            Enter();
            Press("right", "grip", 0.7f);
            // A grab gives exactly one right-hand haptic pulse (0.3, 0.15), one grab.wav and one
            // grabbable_grab event naming the prop.
            Assert.Equal((0.3f, 0.15f), XRInput.Device(XRNode.RightHand).haptics.Single());
            Assert.Equal("grab.wav", AudioSource.PlayedAtPoint.Single().clip);
            TrackingEvent grab = TrackingService.Sent.Single();
            Assert.Equal("grabbable_grab", grab.Name);
            Assert.Equal("Cube", grab.Parameters["prop"]);
            // The hand is raised to height 2 before release, so the cube falls and hits something.
            Hand("right", 0, 2, -0.5f);
            host.Frames(10);
            Press("right", "grip", 0.2f);
            Assert.Equal("grabbable_grab_end", TrackingService.Sent.Last().Name);
            RunUntil(() => AudioSource.PlayedAtPoint.Count == 2);
            Assert.Equal("drop.wav", AudioSource.PlayedAtPoint.Last().clip);
            host.Frames(60);
            // Only the first impact plays drop.wav; later bounces within 60 frames add no sound.
            Assert.Equal(2, AudioSource.PlayedAtPoint.Count);
        }

        [Fact]
        public void GrabSettingsDecideWhichInputAndHandTakeAndDrop()
        {
            Enter();
            GrabbableData cube = Grabbable("Cube");
            // Each rejected setting is followed by a grip release, so the next press starts from
            // an open hand.
            cube.canBeGrabbedBy = CanBeGrabbedBy.LeftHandOnly;
            Press("right", "grip", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
            Press("right", "grip", 0.2f);
            cube.canBeGrabbedBy = CanBeGrabbedBy.Both;
            // A reach of 0.3 is too short from the hand's start position, while 1.5 reaches the
            // cube.
            cube.maxDistanceGrab = 0.3f;
            Press("right", "grip", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
            Press("right", "grip", 0.2f);
            cube.maxDistanceGrab = 1.5f;

            cube.grabInput = GrabInputType.GripOnly;
            Press("right", "trigger", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
            Press("right", "trigger", 0.2f);
            // In Toggle mode the object stays held after the grip is released. With GripOnly drop
            // input the trigger does not drop it, but a second grip press does.
            cube.holdMode = GrabbableData.HoldMode.Toggle;
            cube.dropInput = GrabInputType.GripOnly;
            Press("right", "grip", 0.7f);
            Press("right", "grip", 0.2f);
            Assert.True(cube.IsLocallyGrabbed);
            Press("right", "trigger", 0.7f);
            Assert.True(cube.IsLocallyGrabbed);
            Press("right", "grip", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
        }

        /// <summary>
        /// Blocks grabbing for the right hand only.
        /// </summary>
        private class Blocker : LocalPlayer.IHandGrabbingBlocker
        {
            public bool IsGrabbingBlockedForHand(Handedness handedness) => handedness == Handedness.Right;
        }

        [Fact]
        public void CreatorOnlyObjectsAndBlockedHandsTakeNothing()
        {
            Enter();
            GrabbableData cube = Grabbable("Cube");
            // The local player cannot take the cube while it is marked creator-only.
            cube.creatorOnlyGrabbable = true;
            Press("right", "grip", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
            Press("right", "grip", 0.2f);
            cube.creatorOnlyGrabbable = false;
            GameState.LocalPlayer.AddHandGrabbingBlocker(Handedness.Right, new Blocker());
            Press("right", "grip", 0.7f);
            Assert.False(cube.IsLocallyGrabbed);
            // A blocked hand neither grabs nor highlights.
            Assert.False(cube.highlightData.IsHighlighted);
        }

        [Fact]
        public void ADropBeforeOwnershipArrivesNeverBeginsTheGrab()
        {
            Enter("remote");
            GrabbableData cube = Grabbable("Cube");
            bool began = false;
            cube.OnGrabBegin += (player, device) => began = true;
            Press("right", "grip", 0.7f, 1);
            // Pausing the message queue holds back the ownership answer until after the release,
            // so ownership arrives for a grab that has already ended.
            PhotonNetwork.IsMessageQueueRunning = false;
            Press("right", "grip", 0.2f, 1);
            PhotonNetwork.IsMessageQueueRunning = true;
            host.Frames(3);
            // Ownership still ends with the local actor, but OnGrabBegin never fires and the cube
            // is not held.
            Assert.Equal(2, cube.photonView.OwnerActorNr);
            Assert.False(began);
            Assert.False(cube.IsLocallyGrabbed);
        }

        [Fact]
        public void ADenialFreesTheHandAndAnInactiveOwnerLosesTheObjectWithoutConsent()
        {
            Enter("remote");
            LoadBalancingClient remote = host.RemotePlayers.InOurRoom("1");
            GrabbableData cube = Grabbable("Cube");
            host.Command("player grab 1 Cube");
            host.Command("player drop 1 Cube");
            // The remote player becomes owner without holding the cube, so the next grab has to
            // ask it for ownership.
            RunUntil(() => cube.photonView.OwnerActorNr == 1 && !cube.IsRemoteGrabbed);
            Press("right", "grip", 0.7f, 1);
            // The denial is sent straight to actor 2; the local hand must be empty afterwards.
            remote.SendRpcTo(cube.photonView.ViewID, "BowserRequestOwnershipOfGrabbableDenied", 2);
            host.Frames(2);
            Assert.False(cube.IsLocallyGrabbed);
            Assert.True(GameState.LocalPlayer.IsHandEmpty(Handedness.Right));
            Press("right", "grip", 0.2f);

            host.Command("player grab 1 Cube");
            host.Command("player drop 1 Cube");
            RunUntil(() => cube.photonView.OwnerActorNr == 1 && !cube.IsRemoteGrabbed);
            // Once the silent remote player counts as inactive, a grab takes ownership at once and
            // logs that no consent was asked.
            host.Command("player silent 1");
            RunUntil(() => GameState.NetworkHeartbeatManager.IsPlayerInactive(1));
            Press("right", "grip", 0.7f, 1);
            Assert.Equal(2, cube.photonView.OwnerActorNr);
            Assert.Contains(log, l => l.Contains("is inactive, transfering ownership without consent"));
        }

        [Fact]
        public void HapticsHelperPulsesUntilItsMaximumDuration()
        {
            Enter();
            HapticsHelper haptics = new HapticsHelper();
            // Forty ticks outlast the 0.35 maximum duration. The expected four pulses of 0.1 each
            // cover 0.35, where three would reach only 0.3.
            haptics.StartHaptic(0.5f, RGXR_Device.LeftController, 0.35f);
            for (int i = 0; i < 40; i++)
            {
                haptics.Tick();
                host.Frames(1);
            }
            Assert.False(haptics.IsPlayingHaptics(RGXR_Device.LeftController));
            Assert.Equal(4, XRInput.Device(XRNode.LeftHand).haptics.Count);
            Assert.All(XRInput.Device(XRNode.LeftHand).haptics, h => Assert.Equal((0.5f, 0.1f), h));
        }

        /// <summary>
        /// Exposes the protected RPC delegate so the test can wire it up, and records each value
        /// Receive is called with.
        /// </summary>
        private class Sender : BowserRPCSenderBase
        {
            public readonly List<int> received = new List<int>();
            public void SetDelegate(BowserRPCDelegate rpcDelegate) => this.rpcDelegate = rpcDelegate;
            public void Send(int value) => RPCToAll(Receive, value);
            [PunRPC] public void Receive(int value) => received.Add(value);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AnRPCSenderReachesEveryoneOrRunsLocallyWhileSimulating(bool offline)
        {
            if (offline) Enter("offline");
            else Enter("remote");
            GameObject go = new GameObject("Sender");
            PhotonView view = go.AddComponent<PhotonView>();
            // The view ID is set by hand because this object is created at run time rather than
            // placed in the scene.
            view.ViewID = 99;
            BowserPhotonRPCDelegate rpcDelegate = go.AddComponent<BowserPhotonRPCDelegate>();
            // The delegate's view field is non-public, so reflection links it to the new
            // PhotonView.
            typeof(BowserPhotonRPCDelegate).GetField("view", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(rpcDelegate, view);
            Sender sender = go.AddComponent<Sender>();
            sender.SetDelegate(rpcDelegate);
            sender.Send(7);
            host.Frames(2);
            // The sender itself receives 7 both offline and in a room; in a room the remote player
            // also receives the Receive call.
            Assert.Equal(new[] { 7 }, sender.received);
            if (!offline) Assert.Contains(host.RemotePlayers.InOurRoom("1").Received, e => e.Method == "Receive" && (int)e.Parameters[0] == 7);
        }
    }
}
