/*
 * Exercises seat handling in the entry scene through simulated XR input and remote player
 * commands. Gripping a chair seats the player at the chair's seated pose, disables movement and
 * turning, and sends one slot request to the master, which decides ownership. The player rises by
 * holding the stick or by moving the head away, and is then moved to the chair's exit position. A
 * chair with a nameplate stays owned after standing until its abandon button frees it, while one
 * without a nameplate is freed at once. Ownership is read for seating group 0, and other clients
 * learn of it through serialized stream data. Dispose clears PlayerPrefs so that a saved sitting
 * mode does not carry into other tests.
 */
using System;
using System.Linq;
using Bowser.Core;
using Bowser.SeatSystem;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Bowser.Tests
{
    /// <summary>The entry scene's chairs side by side before the table: chair 0 with nameplate and abandon button, chair 1 without.</summary>
    public class SeatTests : HostTest, IDisposable
    {
        private const int Free = SlotOwnershipManager.VACANT;
        private static SeatingSlotHandlerData Seats => Object.FindObjectOfType<SeatingSlotHandlerData>();
        private static SlotOwnershipManagerData OwnersData => Object.FindObjectOfType<SlotOwnershipManagerData>();
        /// <summary>
        /// Slot indexes refer to seating group 0, the only group these tests use.
        /// </summary>
        private static SeatingSlotData Chair(int slot) => Seats.seatingGroups[0].seats[slot];
        private static Transform Camera => Object.FindObjectOfType<CameraManagerData>().mainCamera.transform;
        /// <summary>
        /// Returns the owner's actor number, or Free when nobody holds the slot.
        /// </summary>
        private static int Owner(int slot) => GameState.SlotOwnershipManager.GetOwnerOfSlot(0, slot);
        private static bool Seated(int slot) => GameState.SeatingSlotHandler.IsLocalPlayerSeatedAt(0, slot);
        /// <summary>
        /// Positions and directions count as equal within 0.001 to absorb float error.
        /// </summary>
        private static bool Near(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-3f;

        public void Dispose() => PlayerPrefs.DeleteAll();

        /// <summary>Enters a new room as its master (remote: a remote player's room), head at (0, 1.7, 0).</summary>
        private void Enter(string how = "master")
        {
            // For remote, a remote player makes room 1000 first so the local player joins it as a
            // non-master; otherwise the local player creates the room and is its master.
            if (how == "remote") host.Command("player join 1000");
            EnterFromLobby(how == "remote" ? "joinPublicRoomButton0" : "createPublicRoomButton");
            host.Frames(30);
            host.Command("xr head 0 1.7 0");
            host.Frames(1);
        }

        /// <summary>The right hand, 1 m over and 0.4 m behind the chair, points down at it and grips once.</summary>
        private void Grip(int slot)
        {
            Transform rig = GameState.MovementManager.GetXrRigTransform();
            // The target point is converted into the rig's local space before it is sent with the
            // xr command.
            Vector3 hand = rig.InverseTransformPoint(Chair(slot).transform.position + new Vector3(0, 1, -0.4f));
            // The yaw undoes the rig's own turn and 45 tilts the hand toward the chair; Invariant
            // keeps decimal points regardless of culture.
            host.Command(FormattableString.Invariant($"xr right {hand.x} {hand.y} {hand.z} {-rig.eulerAngles.y} 45"));
            host.Frames(1);
            // A grip of 0.8 followed by 0 gives a single press and release, with frames in between
            // so the grab registers.
            host.Command("xr right grip 0.8");
            host.Frames(2);
            host.Command("xr right grip 0");
            host.Frames(1);
        }

        private void Stick(string xy, int frames)
        {
            host.Command($"xr left stick {xy}");
            host.Frames(frames);
        }

        /// <summary>Holds the stick until the seated player rises, then lets the faded move end.</summary>
        private void StandUp()
        {
            // No frames pass here because RunUntil does the waiting, up to 70 frames; the stick is
            // then released for 40 frames while the faded move finishes.
            Stick("0 1", 0);
            RunUntil(() => !GameState.SeatingSlotHandler.IsLocalPlayerSeatedAt(0, 0) && !GameState.SeatingSlotHandler.IsLocalPlayerSeatedAt(0, 1), 70);
            Stick("0 0", 40);
        }

        private static float Progress()
        {
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            Seats.holdToRiseVisuals.progressBarRenderer.GetPropertyBlock(block);
            // The rise bar's fill is read from its renderer's property block, where _Progress
            // holds the fraction filled.
            return block.GetFloat("_Progress");
        }

        /// <summary>
        /// Counts the RPCs of one method that the given remote client received from the local
        /// player.
        /// </summary>
        private static int Rpcs(LoadBalancingClient remote, string method) => remote.Received.Count(e => e.Method == method && e.Sender == PhotonNetwork.LocalPlayer.ActorNumber);

        [Fact]
        public void GrippingAFreeChairAsksTheMasterWhoSeatsMeButRefusesATakenOrMissingChair()
        {
            Enter();
            host.Command("player join here");
            host.Command("xr head 0 1.7 0 30");
            // The left hand first grabs a cube, so the test can show that sitting down drops it.
            host.Command("xr left 0 0.95 -0.5");
            host.Frames(1);
            host.Command("xr left grip 0.8");
            host.Frames(2);
            GrabbableData cube = GameObject.Find("Cube").GetComponent<GrabbableData>();
            Assert.True(cube.IsLocallyGrabbed);
            Grip(0);
            Assert.True(Seated(0));
            Assert.True(Near(Chair(0).seatedPosition.position, Camera.position));
            Assert.True(Near(Chair(0).seatedPosition.forward, Camera.forward));
            Assert.True(GameState.MovementManager.IsMovementDisabled && GameState.MovementManager.IsTurningDisabled);
            Assert.False(cube.IsLocallyGrabbed);
            Assert.False(Chair(0).slotGrabTrigger.enabled);
            Assert.Equal("exampleName", Chair(0).namePlate.text);
            Assert.True(Chair(0).namePlateObject.activeSelf);
            // The sit sound is played at the chair's own position.
            Assert.Contains(("sit.wav", Chair(0).transform.position, 1f), AudioSource.PlayedAtPoint);
            host.Frames(2);
            // Although the local player is seated at once, exactly one slot request RPC went out,
            // as seen by remote player 2.
            Assert.Equal(1, Rpcs(host.RemotePlayers.InOurRoom("2"), "BowserRequestSlotRPC"));

            // Player 2 asks for chair 0, which is taken, and for slot 5, which the group lacks;
            // both requests are refused and ownership stays unchanged.
            host.Command("player seat 2 0 0");
            host.Command("player seat 2 0 5");
            host.Frames(2);
            Assert.Equal(1, Owner(0));
            Assert.Equal(Free, Owner(1));
        }

        [Fact]
        public void HoldingTheStickFillsTheRiseBarAndThenMovesMeToTheExitKeepingANameplateChair()
        {
            Enter();
            Grip(0);
            HoldToRiseData bar = Seats.holdToRiseVisuals;
            // A push of 0.4 does not show the rise bar; a full push does, and places the bar
            // cameraDistance in front of the camera.
            Stick("0 0.4", 5);
            Assert.False(bar.visualRoot.activeSelf);
            Stick("0 1", 1);
            Assert.True(bar.visualRoot.activeSelf);
            Assert.True(Near(Camera.TransformPoint(new Vector3(0, 0, bar.cameraDistance)), bar.transform.position));
            Stick("0 1", 20);
            // Progress grows by 1/60 per frame held: 1 plus 20 frames gives 21/60. Releasing hides
            // the bar, and pulling back for 3 frames starts it again at 3/60.
            Assert.Equal(21 / 60f, Progress(), 2);
            Stick("0 0", 1);
            Assert.False(bar.visualRoot.activeSelf);
            Stick("0 -1", 3);
            Assert.Equal(3 / 60f, Progress(), 2);
            // Holding continues until the player rises, within 70 frames; the camera then reaches
            // the exit position raised by the 1.7 head height.
            RunUntil(() => !Seated(0), 70);
            Stick("0 0", 0);
            RunUntil(() => Near(Camera.position, Chair(0).exitPosition.position + new Vector3(0, 1.7f, 0)), 60);
            Assert.False(GameState.MovementManager.IsMovementDisabled);
            // Chair 0 has a nameplate, so the owner keeps it after standing, and its abandon
            // button appears.
            Assert.Equal(1, Owner(0));
            Assert.True(Chair(0).abandonSeatButton.gameObject.activeSelf);
            Assert.True(Chair(0).slotGrabTrigger.enabled);
        }

        [Fact]
        public void MovingTheHeadAwayStandsMeUpAndAChairWithoutNameplateIsFreedAtOnce()
        {
            Enter();
            Grip(1);
            // A head offset of 0.4 keeps the player seated; at 0.6 the rise bar starts with no
            // stick input at all.
            host.Command("xr head 0.4 1.7 0");
            host.Frames(30);
            Assert.True(Seated(1));
            host.Command("xr head 0.6 1.7 0");
            host.Frames(2);
            Assert.True(Seats.holdToRiseVisuals.visualRoot.activeSelf);
            RunUntil(() => !Seated(1), 70);
            // Chair 1 has no nameplate, so standing up frees it at once.
            Assert.Equal(Free, Owner(1));
            Assert.True(Chair(1).slotGrabTrigger.enabled);
        }

        [Fact]
        public void MyStandingChairIsTakenAgainWithoutRequestOrFreedByItsAbandonButton()
        {
            Enter();
            host.Command("player join here");
            Grip(0);
            StandUp();
            // Gripping the chair this player still owns seats it without a second request, so the
            // count stays at one.
            Grip(0);
            Assert.True(Seated(0));
            Assert.Equal(1, Rpcs(host.RemotePlayers.InOurRoom("2"), "BowserRequestSlotRPC"));

            StandUp();
            // No frames pass after the button, so freeing the chair and hiding its nameplate and
            // button take effect at once.
            host.Command("abandonSeat0");
            Assert.Equal(Free, Owner(0));
            Assert.False(Chair(0).namePlateObject.activeSelf);
            Assert.False(Chair(0).abandonSeatButton.gameObject.activeSelf);
            Assert.True(Chair(0).slotGrabTrigger.enabled);
        }

        [Fact]
        public void ARemotePlayersRequestGivesItAChairUntilItLeavesTheChairOrTheRoomAndTheStreamTellsTheOthers()
        {
            Enter();
            host.Command("player join here");
            host.Command("player seat 2 0 0");
            host.Frames(2);
            Assert.Equal(2, Owner(0));
            Assert.Equal("Remote player 1", Chair(0).namePlate.text);
            Assert.False(Chair(0).slotGrabTrigger.enabled);
            LoadBalancingClient remote = host.RemotePlayers.InOurRoom("2");
            // Within ten frames the serialized entry under key 3 must carry the owner list, chair
            // 0 to actor 2 and chair 1 free.
            RunUntil(() => remote.Serialized.TryGetValue(3, out PunEvent e) && ((object[])e.Parameters[0]).SequenceEqual(new object[] { 2, Free }), 10);

            host.Command("player unseat 2 0 0");
            host.Frames(2);
            Assert.Equal(Free, Owner(0));
            host.Command("player seat 2 0 1");
            host.Frames(2);
            Assert.Equal(2, Owner(1));
            // A player leaving the room frees the chair it held.
            host.Command("player leave 1000");
            host.Frames(2);
            Assert.Equal(Free, Owner(1));
        }

        [Fact]
        public void ASavedSittingModePutsTheCameraOffsetAtTheSeatedHeight()
        {
            // The sitting mode is saved to PlayerPrefs before entering; the camera offset must
            // then reach seatedOffset within 60 frames.
            host.Command($"pref {SitStandingSettings.SitStandingSettingsKey} {(int)SitStandingMode.Sitting}");
            Enter();
            CameraManagerData camera = Object.FindObjectOfType<CameraManagerData>();
            RunUntil(() => camera.gameCameraOffset.transform.localPosition.y == camera.seatedOffset, 60);
        }

        [Fact]
        public void TheMasterRefusesAbsentPlayersChairOwnersOthersLeavingAndEveryoneWhileDenying()
        {
            Enter();
            host.Command("player join here");
            host.Command("player join here");
            host.Frames(2);
            // A request on behalf of actor 9, who is not in the room, leaves chair 1 free.
            OwnersData.OnSlotRequestRPC(0, 1, 9);
            Assert.Equal(Free, Owner(1));
            host.Command("player seat 2 0 0");
            host.Frames(2);
            // Player 2 already owns chair 0, so its request for chair 1 is refused, and player 3
            // cannot unseat player 2 from chair 0.
            host.Command("player seat 2 0 1");
            host.Command("player unseat 3 0 0");
            host.Frames(2);
            Assert.Equal(2, Owner(0));
            Assert.Equal(Free, Owner(1));
            // With debugDenyAllRequests set, even a request for a free chair is refused.
            OwnersData.debugDenyAllRequests = true;
            host.Command("player seat 3 0 1");
            host.Frames(2);
            Assert.Equal(Free, Owner(1));
        }

        [Fact]
        public void HoppingToAnotherChairWaitsForTheRequestCooldownAndReleasesTheOldChair()
        {
            Enter();
            Grip(1);
            // While seated in chair 1, chair 0 can still be gripped, but a grip within the request
            // cooldown leaves the player where it is.
            Assert.True(Chair(0).slotGrabTrigger.enabled);
            Grip(0);
            Assert.True(Seated(1));
            Assert.Equal(Free, Owner(0));
            // After 120 frames the cooldown has passed, so the hop succeeds and chair 1 is
            // released.
            host.Frames(120);
            Grip(0);
            Assert.True(Seated(0));
            Assert.Equal(1, Owner(0));
            Assert.Equal(Free, Owner(1));
        }

        [Fact]
        public void InARemoteMastersRoomTheStreamSeatsMeAndTakingOverFreesTheChairsOfPlayersWhoLeft()
        {
            Enter("remote");
            Grip(1);
            host.Frames(2);
            Assert.Equal(Free, Owner(1));
            // As a non-master, the player's own grip does not seat it; the master's stream does,
            // giving chair 0 to actor 1 and chair 1 to actor 2.
            host.RemotePlayers.InOurRoom("1").SendSerialized(3, new object[] { 1, 2 });
            host.Frames(2);
            Assert.True(Seated(1));
            Assert.Equal("Remote player 1", Chair(0).namePlate.text);

            // When the master leaves, the local player takes over, frees chair 0 of the departed
            // actor 1 and keeps its own chair 1.
            host.Command("player leave 1000");
            host.Frames(2);
            Assert.True(PhotonNetwork.IsMasterClient);
            Assert.Equal(Free, Owner(0));
            Assert.Equal(2, Owner(1));
        }
    }
}
