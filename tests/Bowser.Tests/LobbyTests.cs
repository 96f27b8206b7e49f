/*
 * Exercises the example lobby screen through host commands and remote-player commands. Assertions
 * read the screen text, the events recorded by the lobby API listener, and the routing info the
 * lobby hands to the entry scene. Public rooms are numbered from 1000, and private rooms are
 * created on the shared backend with five-digit codes. Several tests restart the host, or point it
 * at another backend URL, partway through.
 */
using System.Threading;
using System.Threading.Tasks;
using Bowser.Example;
using Bowser.PrivateRooms;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>The host game's lobby: BowserAPI as the BowserAPIIntegration screen joins it.</summary>
    public class LobbyTests : HostTest
    {
        /// <summary>
        /// Creates a room on the same backend the host uses, optionally with a custom id, and
        /// blocks on a worker task until it exists.
        /// </summary>
        private static PrivateRoom CreatePrivateRoomOnBackend(string customId = null) => Task.Run(() =>
            new PrivateRoomServiceFactory { cancellationTokenSource = new CancellationTokenSource() }
                .CreatePrivateRoomService(System.Environment.GetEnvironmentVariable("BOWSER_API_BASE_URL")).CreateRoom(1, customId)).Result;

        [Fact]
        public void RoomListShowsLoadingThenFollowsThePublicRooms()
        {
            host.Frames(1);
            Assert.Contains("loading", Screen);
            WaitForLobby();
            // Before any player joins, the list already shows room 1000.
            Assert.Contains("rooms [1000] |", Screen);
            host.Command("player join 1002");
            host.Command("player fill 1001");
            // Each player change must be followed by exactly the room order shown on screen.
            RunUntil(() => Screen.Contains("rooms [1001] [1002] |"));
            host.Command("player fill 1002");
            RunUntil(() => Screen.Contains("rooms [1001] [1002] [1000] |"));
            host.Command("player leave 1001");
            RunUntil(() => Screen.Contains("rooms [1001] [1002] |"));
            host.Command("player join 1003");
            RunUntil(() => Screen.Contains("rooms [1001] [1002] [1003] |"));
            host.Command("player leave 1003");
            RunUntil(() => Screen.Contains("rooms [1001] [1002] |"));
        }

        [Fact]
        public void CreatePublicRoomTakesTheLowestFreeNumberAndLoadsTheEntryScene()
        {
            host.Command("player join 1000");
            host.Command("player join 1002");
            WaitForLobby();
            // Rooms 1000 and 1002 are taken, so the new public room gets 1001, the lowest free
            // number.
            host.Command("createPublicRoomButton");
            // The transition event and the routing info are already set when the command returns;
            // the scene switches one frame later.
            Assert.Contains("transition", listener.events);
            Assert.Equal("1001", Routing.roomName);
            Assert.Null(Routing.privateRoomCode);
            host.Frames(1);
            Assert.Equal(Scenes.Entrypoint, SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void ListedRoomsAreJoinedByTheirButtonAndUnlistedOnesRefused()
        {
            host.Command("player join 1003");
            WaitForLobby();
            host.Command("JoinPublicRoom 1004");
            // Room 1004 is not in the list, so the request fails with no wait.
            Assert.Contains("error: Error! RequestFailedPublicRoomDoesNotExist", Screen);
            // A second player joins 1003 so that it stays listed as button 0.
            host.Command("player join 1003");
            host.Frames(2);
            host.Command("joinPublicRoomButton0");
            Assert.Equal("1003", Routing.roomName);
            Assert.DoesNotContain("error", Screen);
        }

        [Fact]
        public void QuickJoinEntersTheFirstListedRoomWithSpace()
        {
            host.Command("player fill 1000");
            host.Command("player join 1001");
            WaitForLobby();
            RunUntil(() => Screen.Contains("rooms [1000] [1001] |"));
            // Room 1000 is full, so quick join skips it for 1001.
            host.Command("QuickJoin");
            Assert.Equal("1001", Routing.roomName);
        }

        [Fact]
        public void PrivateRoomsAreCreatedAndJoinedWithTheKeypadCode()
        {
            WaitForLobby();
            host.Command("createPrivateRoomButton");
            RunUntil(() => Routing != null);
            string code = Routing.privateRoomCode, room = Routing.roomName;
            Assert.Matches("^[0-9]{5}$", code);

            // Restarting the host returns it to the lobby, so the code can be entered on the
            // keypad.
            host.Start();
            WaitForLobby();
            // The stray 9 is cleared first, which shows that clear empties the code before the
            // real digits are typed.
            host.Command("addNumberToRoomCodeButton9");
            host.Command("clearRoomCodeButton");
            foreach (char digit in code) host.Command($"addNumberToRoomCodeButton{digit}");
            Assert.Contains($"Join: {code}", Screen);
            host.Command("joinPrivateRoomButton");
            RunUntil(() => Routing != null);
            Assert.Equal(room, Routing.roomName);
            Assert.Equal(code, Routing.privateRoomCode);
        }

        [Fact]
        public void PrivateRoomFailuresAreShown()
        {
            WaitForLobby();
            host.Command("JoinPrivateRoom 99999");
            RunUntil(() => Screen.Contains("error: Error! RequestToPrivateRoomServiceFailedRoomNotFound"));

            // Port 1 on the loopback address offers no backend, so private room creation fails and
            // no routing is set.
            StartHost("http://127.0.0.1:1");
            WaitForLobby();
            host.Command("createPrivateRoomButton");
            RunUntil(() => Screen.Contains("error: Error! RequestToPrivateRoomServiceFailed"));
            Assert.Null(Routing);
        }

        [Fact]
        public void JoinWithCodeSortsPublicNumbersPrivateCodesAndTheRest()
        {
            host.Command("player join 1000");
            WaitForLobby();
            // "12" is not accepted as a code. "abcde" is sent to the private room service, which
            // does not find it, and "1000" joins the public room.
            host.Command("JoinWithCode 12");
            Assert.Contains("RequestFailedCodeIsNotValidPrivateOrPublicRoom", listener.events);
            host.Command("JoinWithCode abcde");
            RunUntil(() => listener.events.Contains("RequestToPrivateRoomServiceFailedRoomNotFound"));
            host.Command("JoinWithCode 1000");
            Assert.Equal("1000", Routing.roomName);
        }

        [Theory]
        [InlineData("1500", "1500", false)]
        [InlineData("private", null, true)]
        [InlineData("party-42", null, true)]
        [InlineData(null, "1000", false)]
        public void DeepLinksRouteByTheirRoomId(string roomId, string expectedRoom, bool expectPrivate)
        {
            PrivateRoom privateRoom = CreatePrivateRoomOnBackend(roomId == "party-42" ? roomId : null);
            WaitForLobby();
            // A link whose scheme is not "bowser" is rejected before any routing happens.
            host.Command("DeepLinkIntoBowser elsewhere 1000");
            Assert.Contains("NotABowserDeepLink", listener.events);
            // "1500" is a public room number, "private" is replaced by the backend room's access
            // code, "party-42" is that room's custom id, and a null id expects public room 1000.
            // Both private cases must land in the backend room's Photon room with its access code.
            host.Command($"DeepLinkIntoBowser bowser {(roomId == "private" ? privateRoom.accessCode : roomId)}");
            RunUntil(() => Routing != null);
            Assert.Equal(expectedRoom ?? privateRoom.photonRoomId, Routing.roomName);
            Assert.Equal(expectPrivate ? privateRoom.accessCode : null, Routing.privateRoomCode);
        }

        [Fact]
        public void ASecondRequestWhileOneIsInFlightIsRefused()
        {
            WaitForLobby();
            host.Command("createPrivateRoomButton");
            // The public request is refused while the private one is in flight, and the private
            // one still completes.
            host.Command("createPublicRoomButton");
            Assert.Contains("error: Error! RequestAlreadyInProgress", Screen);
            RunUntil(() => Routing != null);
            Assert.NotNull(Routing.privateRoomCode);
        }

        [Fact]
        public void LostLobbyConnectionIsShownAndReconnected()
        {
            WaitForLobby();
            host.Command("drop lobby");
            host.Frames(1);
            Assert.Contains("error: Connection lost", Screen);
            RunUntil(() => listener.events.Contains("ready") && !Screen.Contains("loading"));
            // After reconnecting, exactly one lobby client remains on the server.
            Assert.Equal(1, LobbyClientsOnServer());
        }

        [Theory]
        [InlineData(IBowserAPI.FailureReason.LostConnection, "Lost connection!")]
        [InlineData(IBowserAPI.FailureReason.FailedToJoinRoom, "Failed to join room!")]
        [InlineData(IBowserAPI.FailureReason.FailedToJoinRoomWasFull, "Failed to join room, room is full!")]
        public void FailureOfThePreviousSessionIsShownOnceThenCleared(IBowserAPI.FailureReason reason, string message)
        {
            // The failure from an earlier session is shown on the next frame, and its payload is
            // gone afterwards.
            Scenes.Integration.SetFailureReason(reason);
            host.Frames(1);
            Assert.Contains($"error: {message}", Screen);
            Assert.False(Scenes.Integration.HasPayloadForHost());
        }

        [Fact]
        public void LeavingTheScreenStopsTheServiceAndTheHeadset()
        {
            WaitForLobby();
            Assert.True(XRHeadset.IsRunning);
            Assert.Equal(1, LobbyClientsOnServer());
            // Leaving for a room stops the service, stops the headset and disconnects the lobby
            // client.
            host.Command("createPublicRoomButton");
            host.Frames(1);
            Assert.Contains("stopped", listener.events);
            Assert.False(XRHeadset.IsRunning);
            Assert.Equal(0, LobbyClientsOnServer());
        }

        [Fact]
        public void PayloadsForTheHostAreReadAndCleared()
        {
            BowserAPI api = new BowserAPI();
            ((IExitBowserAPI)api).Setup(Scenes.Integration);
            Assert.False(((IExitBowserAPI)api).HasPayloadForHost());
            // The payload handed back is the very DeepLinkData instance stored, and clearing it
            // empties the payload.
            DeepLinkData deepLink = new DeepLinkData("bowser", "1000", "match");
            Scenes.Integration.SetReturnDeepLinkInformation(deepLink);
            Assert.True(((IExitBowserAPI)api).HasPayloadForHost());
            Assert.Same(deepLink, ((IExitBowserAPI)api).GetPayload().returnDeepLinkData);
            ((IExitBowserAPI)api).ClearPayloadsForHostGame();
            Assert.False(((IExitBowserAPI)api).HasPayloadForHost());
        }
    }
}
