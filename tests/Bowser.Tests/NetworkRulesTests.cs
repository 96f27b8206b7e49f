/*
 * Tests NetworkManager and BowserRouting directly, without the host harness. The cases cover
 * reconnecting under a new app version, mapping Photon join errors to NetworkErrorCode values, and
 * mapping room exit reasons to the failure reason handed back to the host. The constructor resets
 * the engine and the Photon server stub, so each test starts from a fresh state.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bowser.Tests
{
    public class NetworkRulesTests
    {
        public NetworkRulesTests()
        {
            Engine.Reset();
            PhotonServer.Reset();
        }

        [Fact]
        public void NetworkManagerRemovesTheOldConnectionThenConnectsAndIsReadyToJoin()
        {
            // A connection under app version old is made first, so the manager has to replace it;
            // the test then asserts that onLostConnection does not fire while it does so.
            PhotonNetwork.ConnectUsingSettings(new AppSettings { AppVersion = "old" });
            Engine.RunFrames(2);
            Assert.True(PhotonNetwork.IsConnectedAndReady);
            NetworkManager networkManager = new NetworkManager();
            bool lost = false, connected = false, ready = false;
            networkManager.onLostConnection += () => lost = true;
            networkManager.onConnected += () => connected = true;
            networkManager.onReadyToJoinRoom += () => ready = true;
            networkManager.SetupConnection(true);
            networkManager.TryConnecting("new");
            // The manager is ticked by hand after each engine frame, at most ten times, and the
            // loop stops as soon as onReadyToJoinRoom fires.
            for (int i = 0; i < 10 && !ready; i++)
            {
                Engine.RunFrame();
                networkManager.Tick();
            }
            Assert.False(lost);
            Assert.True(connected && ready);
            // The version passed to TryConnecting gets an underscore and the PUN version appended,
            // so new becomes new_ followed by PhotonNetwork.PunVersion.
            Assert.Equal("new_" + PhotonNetwork.PunVersion, PhotonNetwork.AppVersion);
        }

        [Fact]
        public void JoinFailuresMapToNetworkErrorCodes()
        {
            NetworkManager networkManager = new NetworkManager();
            NetworkErrorCode received = NetworkErrorCode.OK;
            networkManager.onFailedToJoinRoom += code => received = code;
            networkManager.OnJoinRoomFailed(ErrorCode.GameFull, "full");
            Assert.Equal(NetworkErrorCode.GameFull, received);
            // A code with no mapping of its own, 0 here, falls back to Unknown, and the handler
            // still fires.
            networkManager.OnJoinRoomFailed(0, "other");
            Assert.Equal(NetworkErrorCode.Unknown, received);
        }

        [Theory]
        [InlineData(IBowserRoomTracking.ExitReason.Disconnect, IBowserAPI.FailureReason.LostConnection)]
        [InlineData(IBowserRoomTracking.ExitReason.FailedToJoinRoom, IBowserAPI.FailureReason.FailedToJoinRoom)]
        [InlineData(IBowserRoomTracking.ExitReason.FailedToJoinRoomWasFull, IBowserAPI.FailureReason.FailedToJoinRoomWasFull)]
        [InlineData(IBowserRoomTracking.ExitReason.ExitDoor, IBowserAPI.FailureReason.None)]
        public void ExitReasonsMapToTheFailureReasonForTheHost(IBowserRoomTracking.ExitReason exitReason, IBowserAPI.FailureReason expected)
        {
            // A stub Host scene is registered as the return target, so the scene change can be
            // observed.
            SceneManager.RegisterScene("Host", () => { });
            BowserIntegration integration = ScriptableObject.CreateInstance<BowserIntegration>();
            integration.SetGameProperties(new BowserGameProperties { returnScene = "Host" });
            // The failure reason is seeded with Unknown so the assert shows that the exit
            // overwrote it; ExitDoor sets it to None.
            integration.SetFailureReason(IBowserAPI.FailureReason.Unknown);
            new BowserRouting(new NetworkManager(), integration).Start().LeaveRoomAndReturnToHost(exitReason);
            Assert.Equal(expected, integration.GetFailureReason());
            // The scene switch happens on the next frame, and after it the integration's game
            // properties are cleared.
            Engine.RunFrame();
            Assert.Equal("Host", SceneManager.GetActiveScene().name);
            Assert.Null(integration.gameProperties);
        }
    }
}
