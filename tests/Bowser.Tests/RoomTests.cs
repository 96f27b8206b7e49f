/*
 * Takes a player from the host's lobby into a Bowser room and back, through the HostTest harness.
 * The tests create public and private rooms, follow players joining and leaving, and hit a full
 * room and a connection lost during entry. They also leave by the exit door or by a deep link and
 * run the entry scene on its own, offline. The host is driven by text commands and checked through
 * the rendered Screen text and Photon's state. ReturnToLobby waits for a settled lobby, so the
 * assertions made after it see the final state.
 */
using System.Linq;
using Bowser.Core;
using Bowser.Example;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>The entry scene's start: entering a Bowser room from the lobby and returning to the host.</summary>
    public class RoomTests : HostTest
    {
        private void ReturnToLobby(string command)
        {
            host.Command(command);
            // Waiting for the scene name alone is not enough: the lobby must also show its room
            // list and no longer show loading text.
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby && Screen.Contains(" rooms ") && !Screen.Contains("loading"));
        }

        [Fact]
        public void EnteringAPublicRoomJoinsItWithTheHostsPlayer()
        {
            EnterFromLobby("createPublicRoomButton");
            Room room = PhotonNetwork.CurrentRoom;
            // The first public room is numbered 1000, is visible, uses the game's maximum player
            // count and has a PlayerTtl of 1.
            Assert.Equal("1000", room.Name);
            Assert.Equal(BowserApplication.ROOM_MAX_PLAYER_COUNT, room.MaxPlayers);
            Assert.True(room.IsVisible);
            Assert.Equal(1, room.PlayerTtl);
            Assert.Equal("0.1.0_Development_2.33.3", PhotonNetwork.AppVersion);
            // The host's player id and name reach the room as the local player's custom
            // properties.
            Assert.Equal("exampleId", PhotonNetwork.LocalPlayer.CustomProperties[BowserApplication.PLAYER_ID_KEY]);
            Assert.Equal("exampleName", PhotonNetwork.LocalPlayer.CustomProperties[BowserApplication.PLAYER_NAME_KEY]);
            // A public entry leaves no routing info on the integration.
            Assert.Null(Scenes.Integration.bowserRoutingInfo);
        }

        [Fact]
        public void EnteringAPrivateRoomHidesItAndCarriesItsCode()
        {
            WaitForLobby();
            host.Command("createPrivateRoomButton");
            // The private code is read from Routing before the room exists, then compared with the
            // room's code property once GameState appears.
            RunUntil(() => Routing != null);
            string code = Routing.privateRoomCode;
            RunUntil(() => GameState != null);
            Assert.False(PhotonNetwork.CurrentRoom.IsVisible);
            Assert.Equal(code, PhotonNetwork.CurrentRoom.CustomProperties[BowserApplication.ROOM_PROP_CODE]);
        }

        [Fact]
        public void PlayerManagerFollowsThePlayersOfTheRoom()
        {
            EnterFromLobby("createPublicRoomButton");
            PlayerManager players = GameState.PlayerManager;
            Assert.Equal("exampleName", players.GetPlayerName(players.LocalPlayerActorNumber));
            host.Command("player join 1000");
            RunUntil(() => players.PlayerCount == 2);
            // Single also checks that exactly one player in the room is not the local one.
            PlayerManager.NetworkedPlayer remote = players.PlayersInRoom.Single(p => !p.isLocalPlayer);
            Assert.Equal("Remote player 1", remote.playerName);
            Assert.Equal("remote1", remote.playerId);
            Assert.Equal(1, remote.rank);
            host.Command("player leave 1000");
            RunUntil(() => players.PlayerCount == 1);
        }

        [Fact]
        public void AFullRoomSendsThePlayerBackToTheLobby()
        {
            // With room 1000 filled, the join fails; the player passes through the entry scene and
            // lands back in the lobby with the full-room error.
            host.Command("player fill 1000");
            WaitForLobby();
            host.Command("joinPublicRoomButton0");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Entrypoint);
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            host.Frames(1);
            Assert.Contains("error: Failed to join room, room is full!", Screen);
        }

        [Fact]
        public void ALostConnectionWhileEnteringSendsThePlayerBack()
        {
            WaitForLobby();
            host.Command("createPublicRoomButton");
            // The drop is issued as soon as Photon reports a connection, while the entry is still
            // under way.
            RunUntil(() => PhotonNetwork.IsConnected);
            host.Command("drop room");
            RunUntil(() => SceneManager.GetActiveScene().name == Scenes.Lobby);
            host.Frames(1);
            Assert.Contains("error: Lost connection!", Screen);
        }

        [Fact]
        public void LeavingTheRoomReturnsToTheHostLobby()
        {
            EnterFromLobby("createPublicRoomButton");
            PlayerManager players = GameState.PlayerManager;
            // An object kept across scene loads and queued on the integration must be destroyed on
            // exit; Unity's overloaded == makes a destroyed object compare equal to null.
            GameObject carried = new GameObject("carried into Bowser");
            Object.DontDestroyOnLoad(carried);
            Scenes.Integration.gameObjectsToDestroyUponExit.Enqueue(carried);
            ReturnToLobby("leave ExitDoor");
            // The PlayerManager taken from the room is empty afterwards, Photon is disconnected,
            // and no error text is shown.
            Assert.Equal(0, players.PlayerCount);
            Assert.False(PhotonNetwork.IsConnected);
            Assert.True(carried == null);
            Assert.DoesNotContain("error", Screen);
        }

        [Fact]
        public void LeavingByDeepLinkHandsItToTheHost()
        {
            EnterFromLobby("createPublicRoomButton");
            DeepLinkData returned = null;
            // When the host scene loads, the handler reads the deep link that the exit payload
            // hands back.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                IExitBowserAPI exitApi = new BowserAPI();
                exitApi.Setup(Scenes.Integration);
                returned = exitApi.GetPayload()?.returnDeepLinkData;
            };
            // The leave command carries room id 1500, which must come back as the payload's
            // roomId.
            ReturnToLobby("leave deeplink bowser 1500");
            Assert.Equal("1500", returned?.roomId);
        }

        [Fact]
        public void TheEntrySceneOnItsOwnRunsAnOfflineRoom()
        {
            // Loaded directly rather than from the lobby, the entry scene runs in Photon offline
            // mode with only the local player.
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            RunUntil(() => GameState != null);
            Assert.True(PhotonNetwork.OfflineMode);
            Assert.True(GameState.PlayerManager.IsLocalPlayer(GameState.PlayerManager.LocalPlayerActorNumber));
            Assert.Equal(1, GameState.PlayerManager.PlayerCount);
        }
    }
}
