/*
 * Drives the host harness through text commands to check heartbeat handling in a room. A remote
 * player who stops sending heartbeats is shown as inactive, and shown as active again once it
 * resumes. A quiet master brings up an alert and a fade, and the master role then passes to the
 * first active player after it. A connection dropped in the room returns the player to the lobby
 * with a failure reason. Each test starts with JoinARemotesRoom, and waiting is counted in frames
 * through RunUntil and host.Frames, so the timing checks depend on frame counts.
 */
using System;
using System.Linq;
using Bowser.Core;
using Bowser.Example;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>The heartbeat of a Bowser room: inactive players, a quiet host, and a connection lost in the room.</summary>
    public class NetworkHeartbeatTests : HostTest
    {
        /// <summary>
        /// Evaluated on every access, so it follows whichever GameState is current after a scene
        /// load.
        /// </summary>
        private NetworkHeartbeatManager Heartbeat => GameState.NetworkHeartbeatManager;

        /// <summary>A remote player makes room 1000 (it is the master); the local player joins it as actor 2.</summary>
        private void JoinARemotesRoom()
        {
            host.Command("player join 1000");
            EnterFromLobby("joinPublicRoomButton0");
            // Asserting actor 2 fixes the numbering the other tests rely on: the remote creator is
            // actor 1 and players joined afterwards start at 3.
            Assert.Equal(2, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        [Fact]
        public void APlayerWhoseHeartbeatStopsShowsAsInactiveUntilItResumes()
        {
            JoinARemotesRoom();
            host.Command("player join here");
            LoadBalancingClient remote = host.RemotePlayers.InOurRoom("3");
            // Thirty frames pass before the first check, so player 3 is judged after it has been
            // in the room a while and not right after joining.
            host.Frames(30);
            Assert.False(Heartbeat.IsPlayerInactive(3));
            host.Command("player silent 3");
            RunUntil(() => Heartbeat.IsPlayerInactive(3));
            Assert.Contains("Remote player 2 #3 rank 2 (inactive)", Screen);
            host.Command("player resume 3");
            RunUntil(() => !Heartbeat.IsPlayerInactive(3));
            // Also checks the other direction: the local player, actor 2, sent its own heartbeat
            // RPC, and the remote client received it.
            Assert.Contains(remote.Received, e => e.Method == "BowserNetworkHeartbeatRPC" && e.Sender == 2);

            // Unlike silent, away marks the player inactive within two frames, with no heartbeat
            // timeout to wait for.
            host.Command("player away 3");
            host.Frames(2);
            Assert.True(Heartbeat.IsPlayerInactive(3));
        }

        [Fact]
        public void WhenTheHostGoesQuietTheLocalPlayerTakesOver()
        {
            JoinARemotesRoom();
            LoadBalancingClient remote = host.RemotePlayers.InOurRoom("1");
            host.Command("player silent 1");
            // The alert may take up to 300 frames to appear; the fade at 0.8 follows while the
            // local player is still not master.
            RunUntil(() => Screen.Contains("alert: The host seems to have lost connection"), 300);
            RunUntil(() => Screen.Contains("fade 0.8"));
            Assert.False(PhotonNetwork.IsMasterClient);
            // The take-over may need another 300 frames; afterwards the alert and the fade must be
            // gone, and the remote client must also see actor 2 as master.
            RunUntil(() => PhotonNetwork.IsMasterClient, 300);
            RunUntil(() => !Screen.Contains("alert:") && !Screen.Contains("fade"));
            Assert.Equal(2, remote.CurrentRoom.MasterClientId);
        }

        [Fact]
        public void OnlyTheFirstActivePlayerAfterTheQuietHostTakesOver()
        {
            JoinARemotesRoom();
            host.Command("player join here");
            // The local player leaves and joins again as actor 4, while player 3 stays in the room
            // and now comes before it.
            host.Command("leave ExitDoor");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            EnterFromLobby("joinPublicRoomButton0");
            Assert.Equal(4, PhotonNetwork.LocalPlayer.ActorNumber);
            host.Command("player silent 1");
            RunUntil(() => Screen.Contains("alert:"), 300);
            // After 240 further frames the master is still actor 1, because the local player is
            // not the first active player after the quiet host.
            host.Frames(240);
            Assert.Equal(1, PhotonNetwork.MasterClient.ActorNumber);
            // The master role reaches the local player only once player 3 also goes quiet.
            host.Command("player silent 3");
            RunUntil(() => PhotonNetwork.IsMasterClient, 300);
        }

        [Fact]
        public void ALostConnectionInTheRoomReturnsToTheLobbyWithItsReason()
        {
            JoinARemotesRoom();
            IBowserAPI.FailureReason? reason = null;
            // Subscribed before the drop, so when the lobby scene loads the handler reads the
            // failure reason that the exit left on the integration.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                IExitBowserAPI exitApi = new BowserAPI();
                exitApi.Setup(Scenes.Integration);
                reason = exitApi.GetPayload()?.failureReason;
            };
            host.Command("drop room");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            // One more frame lets the lobby draw its error before the screen text is checked.
            host.Frames(1);
            Assert.Contains("error: Lost connection!", Screen);
            Assert.Equal(IBowserAPI.FailureReason.LostConnection, reason);
        }
    }
}
