using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>Avatars in a Bowser room: the local one driven by the XR devices, the others' following their poses.</summary>
    public class AvatarTests : HostTest
    {
        /// <summary>
        /// Both are read through GameState on each use rather than cached, so they stay right after
        /// a scene load replaces the game state.
        /// </summary>
        private AvatarHandler Avatars => GameState.AvatarHandler;
        private PlayerData LocalAvatar => GameState.LocalPlayer.PlayerData;

        /// <summary>A remote player makes room 1000 as actor 1; the local player joins it as actor 2.</summary>
        private LoadBalancingClient JoinARemotesRoom()
        {
            // The remote player makes its room first, and the lobby button with index 0 then joins
            // it. The wait lasts until actor 1's avatar has been spawned on the local side.
            host.Command("player join 1000");
            EnterFromLobby("joinPublicRoomButton0");
            RunUntil(() => Avatars.HasAvatar(1));
            // The returned client stands for the remote player, whose received serializations the
            // pose test reads.
            return host.RemotePlayers.InOurRoom("1");
        }

        [Fact]
        public void TheLocalAvatarComesFromThePoolToTheSpawnPoint()
        {
            // The spawn point puts the own avatar at (0, 0, -2), and its name plate stays hidden,
            // unlike the plates of remote avatars.
            EnterFromLobby("createPublicRoomButton");
            PlayerData avatar = Avatars.GetLocalAvatar();
            Assert.Same(LocalAvatar, avatar);
            Assert.Equal("Avatar", avatar.name);
            Assert.Equal(new Vector3(0, 0, -2), avatar.transform.position);
            Assert.False(((SampleBowserAvatarVisualsData)avatar.visualsData).namePlateParent.activeSelf);

            // A second avatar under the same creator only logs a warning. The count stays at 1,
            // and destroying the extra one leaves the first still registered as local.
            GameObject second = PhotonNetwork.Instantiate("Avatar", Vector3.zero, Quaternion.identity);
            Assert.Contains(log, l => l.StartsWith("[Warning]") && l.Contains("New avatar added for creator which is already registered"));
            Assert.Equal(1, Avatars.ActiveAvatarCount);
            PhotonNetwork.Destroy(second);
            Assert.Same(avatar, Avatars.GetLocalAvatar());
        }

        [Fact]
        public void OfflineTheLocalAvatarIsAPlainInstanceUnderActorZero()
        {
            // Loading the scene straight, without joining a room, gives an offline local avatar
            // registered under actor 0 with view ID 0.
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            RunUntil(() => GameState != null);
            Assert.Same(LocalAvatar, Avatars.TryGettingAvatar(0));
            Assert.Equal(0, LocalAvatar.photonView.ViewID);
        }

        [Fact]
        public void HeadAndHandsFollowTheTrackedDevicesAndTheBodyTurnsWithTheHead()
        {
            EnterFromLobby("createPublicRoomButton");
            // The head stands at (1, 1.7, 0), and the command's fourth number, 90, matches the yaw
            // the body is expected to turn to. Two frames let the poses reach the avatar.
            host.Command("xr head 1 1.7 0 90");
            host.Command("xr right 1.3 1 0.2");
            host.Frames(2);
            Assert.Equal(new Vector3(1, 1.7f, 0), LocalAvatar.headset.position);
            Assert.Equal(new Vector3(1.3f, 1, 0.2f), LocalAvatar.rightController.position);
            Assert.Equal(new Vector3(-0.3f, 1, -1.8f), LocalAvatar.leftController.position);
            Assert.Equal(90, LocalAvatar.avatarBody.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void ADisconnectedControllerHidesItsHand()
        {
            EnterFromLobby("createPublicRoomButton");
            // Each hand's state is checked straight after the command: a disconnected controller
            // hides only its own hand, and reconnecting shows it again.
            host.Command("xr left off");
            Assert.False(GameState.LocalPlayer.LeftHand.gameObject.activeSelf);
            Assert.True(GameState.LocalPlayer.RightHand.gameObject.activeSelf);
            host.Command("xr left on");
            Assert.True(GameState.LocalPlayer.LeftHand.gameObject.activeSelf);
        }

        [Fact]
        public void OthersAvatarsComeWithTheirNamesAndGoBackToThePoolWhenTheyLeave()
        {
            JoinARemotesRoom();
            SampleBowserAvatarVisualsData visuals = (SampleBowserAvatarVisualsData)Avatars.GetAvatar(1).visualsData;
            // Remote avatars carry the player's name and rank tag and show their name plate.
            Assert.Equal("Remote player 1", visuals.nameTag.text);
            Assert.Equal("1", visuals.rankTag.text);
            Assert.True(visuals.namePlateParent.activeSelf);

            List<int> removed = new List<int>();
            // The removal event reports the creator's actor number. After the player leaves, the
            // avatar's visuals are deactivated rather than destroyed, as the reference is still
            // readable.
            Avatars.OnAvatarRemoved += avatar => removed.Add(avatar.photonView.CreatorActorNr);
            host.Command("player leave 1000");
            RunUntil(() => !Avatars.HasAvatar(1));
            Assert.Equal(new[] { 1 }, removed);
            Assert.False(visuals.gameObject.activeSelf);

            // Four more joiners bring the count to five avatars, which makes the pool grow; the
            // log must show two new instances.
            for (int i = 0; i < 4; i++) host.Command("player join here");
            RunUntil(() => Avatars.ActiveAvatarCount == 5);
            Assert.Contains(log, l => l.Contains("growing pool with 2 instances"));
        }

        [Fact]
        public void APoolThatDoesNotGrowStillGivesAnAvatarWhenItRunsOut()
        {
            WaitForLobby();
            host.Command("createPublicRoomButton");
            // growthCount is zeroed once the handler data exists but before the room is ready, so
            // the pool cannot grow. Five avatars must still appear when it runs out.
            RunUntil(() => Object.FindObjectOfType<AvatarHandlerData>() != null);
            Object.FindObjectOfType<AvatarHandlerData>().growthCount = 0;
            RunUntil(() => GameState != null && PhotonNetwork.IsMessageQueueRunning);
            for (int i = 0; i < 4; i++) host.Command("player join here");
            RunUntil(() => Avatars.ActiveAvatarCount == 5);
        }

        [Fact]
        public void PosesTravelBetweenTheLocalAndTheRemoteAvatars()
        {
            LoadBalancingClient remote = JoinARemotesRoom();
            host.Command("xr head 0.5 1.7 -2");
            host.Frames(10);
            // Parameters[2] of the local avatar's last serialization, as received by the remote
            // client, holds the head values with the position first. Ten frames after the head
            // moves, that position has arrived.
            object[] headValues = (object[])remote.Serialized[LocalAvatar.photonView.ViewID].Parameters[2];
            Assert.Equal(new Vector3(0.5f, 1.7f, -2), headValues[0]);

            PlayerData remoteAvatar = Avatars.GetAvatar(1);
            // Each move puts the remote head at the given x and z with a height of 1.6. Two frames
            // after each of these first moves, the head is exactly there.
            host.Command("player move 1 1 0 1");
            host.Frames(2);
            Assert.Equal(new Vector3(1, 1.6f, 1), remoteAvatar.headset.position);
            host.Command("player move 1 1 0 5");
            host.Frames(2);
            Assert.Equal(new Vector3(1, 1.6f, 5), remoteAvatar.headset.position);

            // After 60 idle frames the same kind of move is eased instead. Three frames in, z lies
            // strictly between the old 5 and the new 1, and 20 frames later it has arrived.
            host.Frames(60);
            host.Command("player move 1 1 0 1");
            host.Frames(3);
            Assert.InRange(remoteAvatar.headset.position.z, 1.01f, 4.99f);
            host.Frames(20);
            Assert.Equal(new Vector3(1, 1.6f, 1), remoteAvatar.headset.position);
        }

        [Fact]
        public void TheSenderCanSwitchOffPositionSyncWhenRunTimeChangesAreAllowed()
        {
            LoadBalancingClient remote = JoinARemotesRoom();
            PlayerData remoteAvatar = Avatars.GetAvatar(1);
            BowserPhotonTransformView rootView = remoteAvatar.syncMainTransformView;
            // With run-time sync changes allowed, the first serialized value, false, switches
            // position sync off on the receiving view. The position stays where it was, while the
            // 45-degree turn about y is still applied.
            rootView.allowRunTimeSyncChanges = true;
            Vector3 before = remoteAvatar.transform.position;
            remote.SendSerialized(remoteAvatar.photonView.ViewID, new object[] { false, true, Quaternion.Euler(0, 45, 0) });
            host.Frames(2);
            Assert.False(rootView.synchronizePosition);
            Assert.Equal(before, remoteAvatar.transform.position);
            Assert.Equal(45, remoteAvatar.transform.eulerAngles.y, 2);
        }

        [Fact]
        public void TheHeadInAnOutOfBoundsAreaShowsTheAlertUnlessItIsSwitchedOff()
        {
            EnterFromLobby("createPublicRoomButton");
            // A head at x 2.95 raises the alert, and stepping back to the origin clears it. Once
            // outOfBoundsEnabled is false, 90 frames at the same spot show no alert.
            host.Command("xr head 2.95 1.7 0");
            RunUntil(() => Screen.Contains("alert: You are out of bounds. Please step back into the room."));
            host.Command("xr head 0 1.7 0");
            RunUntil(() => !Screen.Contains("alert:"));

            Object.FindObjectOfType<OutOfBoundsData>().outOfBoundsEnabled = false;
            host.Command("xr head 2.95 1.7 0");
            host.Frames(90);
            Assert.DoesNotContain("alert:", Screen);
        }

        [Fact]
        public void VisibilityFlagsFollowTheHeadsDistanceAndTheRenderer()
        {
            EnterFromLobby("createPublicRoomButton");
            ObjectVisibilityData painting = Object.FindObjectOfType<ObjectVisibilityData>();
            // At the starting head pose the painting fails its distance check. A head at z 2
            // passes all checks, and disabling the renderer then fails the visibility check and
            // with it the combined flag.
            host.Frames(1);
            Assert.False(painting.passDistanceCheck);
            Assert.False(painting.passAllChecks);
            host.Command("xr head 0 1.7 2");
            host.Frames(2);
            Assert.True(painting.passAllChecks);
            painting.targetRenderer.enabled = false;
            host.Frames(1);
            Assert.False(painting.passVisibilityCheck);
            Assert.False(painting.passAllChecks);
        }

        /// <summary>
        /// Records each Hide call so the test can read the last state the manager asked for.
        /// </summary>
        private class Hideable : IHideable
        {
            public readonly List<bool> calls = new List<bool>();
            public void Hide(bool hide) => calls.Add(hide);
        }

        [Fact]
        public void AnAvatarStaysHiddenWhileAnyHideRequestStands()
        {
            Hideable hideable = new Hideable();
            HideRequestsManager hider = new HideRequestsManager(hideable);
            // Requests are kept per key. Releasing "block" leaves "menu" standing, so the last
            // call still hides. The avatar is shown only when no key is left, and
            // ResetHideRequestsAndShow drops every request and shows it at once.
            hider.SetHideRequest(true, "block");
            hider.SetHideRequest(true, "menu");
            hider.SetHideRequest(false, "block");
            Assert.True(hideable.calls.Last());
            hider.SetHideRequest(false, "menu");
            Assert.False(hideable.calls.Last());
            hider.SetHideRequest(true, "menu");
            hider.ResetHideRequestsAndShow();
            Assert.False(hideable.calls.Last());
        }
    }
}
