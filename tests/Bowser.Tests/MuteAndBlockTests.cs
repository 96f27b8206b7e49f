/*
 * Runs the host into online Bowser rooms against a local BowserBackendServer and checks muting,
 * the talking icon and blocking through console commands, remote Photon clients and direct calls.
 * The constructor saves an unmuted self preference and starts the host at the server's URL, and
 * Dispose stops the server. The helpers make a room with a remote player, add a player with no
 * avatar, read the block RPCs a remote received, build a UserBlockingService, pick a closed port
 * and wait on async calls. The last tests call UserBlockingService directly to check what the
 * server stores and the error codes it returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Bowser.Backend;
using Bowser.Core;
using Bowser.Example;
using Fidelity.Authentication;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

namespace Bowser.Tests
{
    /// <summary>Muting, who is talking and blocking in a Bowser room, each test with its own backend stand-in.</summary>
    public class MuteAndBlockTests : HostTest, IDisposable
    {
        /// <summary>
        /// Self-mute is saved under this key; a test checks it holds 1 after muting oneself.
        /// </summary>
        private const string MuteSelfKey = "ozoMuteSelfPreferenceexampleId";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test has its own server and stored
        /// blocks.
        /// </summary>
        private readonly BowserBackendServer backend = new BowserBackendServer();

        public MuteAndBlockTests()
        {
            // Written before StartHost so every test begins with self-mute off.
            PlayerPrefs.SetInt(MuteSelfKey, 0);
            StartHost(backend.BaseUrl);
        }

        public void Dispose() => backend.Dispose();

        private IMuteManager Mute => GameState.MuteManager;
        /// <summary>
        /// The cast assumes the online block manager, which rooms entered from the lobby use.
        /// </summary>
        private BlockManager Blocks => (BlockManager)GameState.BlockPlayer;
        private static PlayerData Avatar(int actor) => GameState.AvatarHandler.GetAvatar(actor);
        private static bool Talking(int actor) => Host.TalkingIconOn(GameState, actor);
        private static PlayerManager.NetworkedPlayer Player(int actor) => GameState.PlayerManager.GetPlayer(actor);

        /// <summary>The local player makes a room (actor 1), a remote player ("remote1") joins it as actor 2.</summary>
        private LoadBalancingClient RoomWithARemote()
        {
            EnterFromLobby("createPublicRoomButton");
            host.Command("player join here");
            // Waits for the remote's avatar and for the blocked list loaded from the server, so
            // later block commands act on a known state.
            RunUntil(() => GameState.AvatarHandler.HasAvatar(2) && Blocks.HasLoadedBlockedList);
            return host.RemotePlayers.InOurRoom("2");
        }

        /// <summary>A player ("remote9") enters our room and has no avatar here yet, as right after it joined.</summary>
        private LoadBalancingClient PlayerWithoutAvatar()
        {
            // A raw Photon client with the same app version joins the current room by name and
            // instantiates nothing, so actor 2 exists as a player without an avatar.
            LoadBalancingClient client = new LoadBalancingClient { AppVersion = PhotonNetwork.AppVersion };
            client.ConnectToRegionMaster(BowserApplication.FIXED_PHOTON_REGION);
            client.Service();
            client.LocalPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { BowserApplication.PLAYER_ID_KEY, "remote9" } });
            client.OpJoinOrCreateRoom(new EnterRoomParams { RoomName = PhotonNetwork.CurrentRoom.Name });
            client.Service();
            RunUntil(() => Player(2) != null);
            return client;
        }

        /// <summary>
        /// Picks the block RPCs a client received about the given actor and returns each one's
        /// on/off flag in order of arrival.
        /// </summary>
        private static IEnumerable<bool> BlockRpcs(LoadBalancingClient client, int blocked) => client.Received
            .Where(e => e.Method == nameof(BlockManagerData.BowserBlockedPlayerRPC) && (int)e.Parameters[0] == blocked).Select(e => (bool)e.Parameters[1]);

        private UserBlockingService Service(string baseUrl)
        {
            CancellationTokenSource cancel = new CancellationTokenSource();
            // The endpoint is the server's base URL plus /userBlocks/secure, and the HTTP client
            // shares the service's cancellation source.
            return new UserBlockingService(cancel, new Fidelity.Authentication.HttpClient(null, cancel), baseUrl + "/userBlocks/secure");
        }

        /// <summary>
        /// Binding port 0 gets a free port from the OS; stopping the listener right away leaves
        /// nothing listening there, so requests to it are refused.
        /// </summary>
        private static int DeadPort()
        {
            System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// Task.Run moves the call off the calling thread before blocking on it, and
        /// GetAwaiter().GetResult() rethrows the task's own exception, not an AggregateException,
        /// so Assert.Throws can match APIException.
        /// </summary>
        private static T Wait<T>(Func<Task<T>> call) => Task.Run(call).GetAwaiter().GetResult();

        /// <summary>Records what the muted icon of an avatar's visuals was told.</summary>
        public class MutedIcon : DispatchProxy
        {
            public bool? muted;

            /// <summary>
            /// Only SetMutedIconActive is recorded, and returning null suits every other call on
            /// the interface.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name == nameof(IBowserAvatarVisuals.SetMutedIconActive)) muted = (bool)args[0];
                return null;
            }
        }

        [Fact]
        public void MutingAPlayerSilencesItsSpeakerAndTellsItsAvatar()
        {
            RoomWithARemote();
            IBowserAvatarVisuals icon = DispatchProxy.Create<IBowserAvatarVisuals, MutedIcon>();
            Avatar(2).visualsInstance = icon;
            host.Command("mute 2");
            Assert.True(Mute.IsPlayerMuted(2));
            Assert.True(Avatar(2).speakerAudioSource.mute);
            Assert.True(((MutedIcon)(object)icon).muted);
            host.Command("unmute 2");
            Assert.False(Mute.IsPlayerMuted(2));
            Assert.False(Avatar(2).speakerAudioSource.mute);
            Assert.False(((MutedIcon)(object)icon).muted);

            // Actor 9 is not in the room, so muting it only logs a message and leaves it unmuted.
            host.Command("mute 9");
            Assert.Contains(log, l => l.Contains("actor number 9 but this player has not been added as a muteable target!"));
            Assert.False(Mute.IsPlayerMuted(9));
        }

        [Fact]
        public void MutingOneselfStopsTheRecorderAndTheNextRoomStartsMuted()
        {
            EnterFromLobby("createPublicRoomButton");
            List<bool> changes = new List<bool>();
            // Collects every mute-state event; muting oneself must raise exactly one, with true.
            Mute.onMuteStateChanged += muted => changes.Add(muted);
            Assert.True(GameState.LocalPlayer.PlayerData.recorder.IsRecording());
            host.Command("mute me");
            Assert.False(GameState.LocalPlayer.PlayerData.recorder.IsRecording());
            Assert.Equal(new[] { true }, changes);

            // Leaving and making a new room keeps self-mute: the preference holds 1, the new room
            // starts muted and the recorder stays off.
            host.Command("leave ExitDoor");
            EnterFromLobby("createPublicRoomButton");
            Assert.True(Mute.IsPlayerMuted(GameState.PlayerManager.LocalPlayerActorNumber));
            Assert.False(GameState.LocalPlayer.PlayerData.recorder.IsRecording());
            Assert.Equal(1, PlayerPrefs.GetInt(MuteSelfKey));
        }

        [Fact]
        public void TheTalkingIconShowsAHeardVoiceUnlessMutedOrBlockedEitherWay()
        {
            RoomWithARemote();
            // The icon follows the voice one frame later, not in the same frame.
            host.Command("talk 2 on");
            Assert.False(Talking(2));
            host.Frames(1);
            Assert.True(Talking(2));
            // Muting, blocking and being blocked each clear the icon within 2 frames, and undoing
            // each brings it back.
            foreach ((string on, string off) in new[] { ("mute 2", "unmute 2"), ("block 2", "unblock 2"), ("player block 2", "player unblock 2") })
            {
                host.Command(on);
                host.Frames(2);
                Assert.False(Talking(2), on);
                host.Command(off);
                host.Frames(2);
                Assert.True(Talking(2), off);
            }
            host.Command("talk 2 off");
            host.Frames(1);
            Assert.False(Talking(2));
        }

        [Fact]
        public void BlockingHidesSilencesTellsTheRoomAndIsStored()
        {
            LoadBalancingClient remote = RoomWithARemote();
            // The second block adds nothing, and unmuting a blocked player leaves its speaker off.
            host.Command("block 2");
            host.Command("block 2");
            Assert.True(Host.Hidden(Avatar(2)));
            host.Command("unmute 2");
            Assert.True(Avatar(2).speakerAudioSource.mute);
            // The server stores remote1 as blocked by exampleId, and the request carried a Bearer
            // token.
            RunUntil(() => backend.BlocksOf("exampleId").Contains("remote1"));
            Assert.StartsWith("Bearer ", backend.LastAuthorization);
            host.Frames(2);
            // The remote received one block RPC with true, though block was sent twice.
            Assert.Equal(new[] { true }, BlockRpcs(remote, 2));
            Assert.Contains("[Log] [BowserGameState] blocked", log);

            // Unblocking reverses everything, and the remote's second RPC carries false.
            host.Command("unblock 2");
            Assert.False(Host.Hidden(Avatar(2)));
            Assert.False(Avatar(2).speakerAudioSource.mute);
            RunUntil(() => backend.BlocksOf("exampleId").Count == 0);
            host.Frames(2);
            Assert.Equal(new[] { true, false }, BlockRpcs(remote, 2));
            Assert.Contains("[Log] [BowserGameState] unblocked", log);
        }

        [Fact]
        public void StoredBlocksHideTheBlockedInTheRoomAndOnArrival()
        {
            UserBlockingService service = Service(backend.BaseUrl);
            // Two blocks are stored before entering; the room made by "player join 1000" is joined
            // by its list button, so its owner is actor 1 and is hidden and muted once the list
            // loads.
            Wait(async () => { await service.BlockUser("exampleId", "remote1"); await service.BlockUser("exampleId", "remote2"); return 0; });
            host.Command("player join 1000");
            EnterFromLobby("joinPublicRoomButton0");
            RunUntil(() => Blocks.HasLoadedBlockedList && GameState.AvatarHandler.HasAvatar(1));
            Assert.True(Host.Hidden(Avatar(1)));
            Assert.True(Avatar(1).speakerAudioSource.mute);

            // The next player to join the room gets actor 3, is hidden and muted on arrival, and
            // receives a block RPC with true.
            host.Command("player join here");
            RunUntil(() => GameState.AvatarHandler.HasAvatar(3));
            Assert.True(Host.Hidden(Avatar(3)));
            Assert.True(Avatar(3).speakerAudioSource.mute);
            host.Frames(2);
            Assert.Equal(new[] { true }, BlockRpcs(host.RemotePlayers.InOurRoom("3"), 3));
        }

        [Fact]
        public void BeingBlockedHidesTheBlockerUntilItUnblocksOrLeaves()
        {
            LoadBalancingClient remote = RoomWithARemote();
            // "player block" makes the remote block us, which hides and silences it until it
            // unblocks.
            host.Command("player block 2");
            host.Frames(2);
            Assert.True(Host.Hidden(Avatar(2)));
            Assert.True(Avatar(2).speakerAudioSource.mute);
            Assert.True(GameState.BlockPlayer.IsLocalPlayerBlockedByPlayer(Player(2)));
            host.Command("player unblock 2");
            host.Frames(2);
            Assert.False(Host.Hidden(Avatar(2)));
            Assert.False(Avatar(2).speakerAudioSource.mute);
            Assert.False(GameState.BlockPlayer.IsLocalPlayerBlockedByPlayer(Player(2)));

            // An RPC naming actor 7 is not about us, so avatar 2 stays visible.
            remote.SendRpc(UnityEngine.Object.FindObjectOfType<BlockManagerData>().photonView.ViewID, nameof(BlockManagerData.BowserBlockedPlayerRPC), RpcTarget.All, 7, true);
            host.Frames(2);
            Assert.False(Host.Hidden(Avatar(2)));

            host.Command("player block 2");
            host.Frames(2);
            // When the blocking player leaves, the blocked-by state for its player id "remote1" is
            // cleared.
            host.Command("player leave " + PhotonNetwork.CurrentRoom.Name);
            RunUntil(() => !GameState.AvatarHandler.HasAvatar(2));
            Assert.False(((IBlockManager)Blocks).IsLocalPlayerBlockedByPlayer("remote1"));
        }

        [Fact]
        public void APlayerWithoutAnAvatarYetCanBeUnblockedAndItsBlockHidesItOnArrival()
        {
            // remote9 is blocked on the server before the room exists, then joins without an
            // avatar and can still be unblocked as actor 2.
            Wait(async () => { await Service(backend.BaseUrl).BlockUser("exampleId", "remote9"); return 0; });
            EnterFromLobby("createPublicRoomButton");
            RunUntil(() => Blocks.HasLoadedBlockedList);
            LoadBalancingClient late = PlayerWithoutAvatar();
            host.Command("unblock 2");
            RunUntil(() => backend.BlocksOf("exampleId").Count == 0);
            Assert.Contains("[Log] [BowserGameState] unblocked", log);

            // The late client blocks actor 1; the blocked-by state is kept before any avatar
            // exists, and the avatar arrives hidden and muted.
            late.SendRpc(UnityEngine.Object.FindObjectOfType<BlockManagerData>().photonView.ViewID, nameof(BlockManagerData.BowserBlockedPlayerRPC), RpcTarget.All, 1, true);
            host.Frames(2);
            Assert.True(GameState.BlockPlayer.IsLocalPlayerBlockedByPlayer(Player(2)));
            late.Instantiate("Avatar", Vector3.zero, Quaternion.identity, 1);
            RunUntil(() => GameState.AvatarHandler.HasAvatar(2));
            Assert.True(Host.Hidden(Avatar(2)));
            Assert.True(Avatar(2).speakerAudioSource.mute);
        }

        [Fact]
        public void BlockedBothWaysStaysHiddenAndSilentUntilBothUnblock()
        {
            RoomWithARemote();
            // While either side still blocks, the avatar stays hidden and silent: first the remote
            // keeps blocking after our unblock, then our new block outlasts its unblock.
            host.Command("block 2");
            host.Command("player block 2");
            host.Frames(2);
            host.Command("unblock 2");
            Assert.True(Host.Hidden(Avatar(2)));
            Assert.True(Avatar(2).speakerAudioSource.mute);
            host.Command("block 2");
            host.Command("player unblock 2");
            host.Frames(2);
            Assert.True(Host.Hidden(Avatar(2)));
            Assert.True(Avatar(2).speakerAudioSource.mute);
        }

        [Fact]
        public void TheSpeakerStaysOffWhileMutedOrBlockedAndAnyMuteReasonKeepsTheMute()
        {
            RoomWithARemote();
            // Unblocking does not undo a separate mute; only unmute turns the speaker back on.
            host.Command("mute 2");
            host.Command("block 2");
            host.Command("unblock 2");
            Assert.True(Avatar(2).speakerAudioSource.mute);
            host.Command("unmute 2");
            Assert.False(Avatar(2).speakerAudioSource.mute);

            // Mute reasons count separately: the player stays muted until both "menu" and "report"
            // are removed.
            Mute.SetPlayerMuted(2, true, "menu");
            Mute.SetPlayerMuted(2, true, "report");
            Mute.SetPlayerMuted(2, false, "menu");
            Assert.True(Mute.IsPlayerMuted(2));
            Mute.SetPlayerMuted(2, false, "report");
            Assert.False(Mute.IsPlayerMuted(2));
        }

        [Fact]
        public void OfflineBlocksStayLocalAndSelfMuteWorks()
        {
            // Offline, blocks go to PlaceholderBlockManager and stay local, self-mute still stops
            // the recorder, and 30 frames later the server has seen no request and the log never
            // mentions userBlocks.
            host.Command($"load {PlayModeTestData.SCENE_NAME}");
            RunUntil(() => GameState != null);
            host.Command("block me");
            Assert.IsType<PlaceholderBlockManager>(GameState.BlockPlayer);
            Assert.True(GameState.BlockPlayer.HasLocalPlayerBlockedPlayer(Player(GameState.PlayerManager.LocalPlayerActorNumber)));
            host.Command("mute me");
            Assert.False(GameState.LocalPlayer.PlayerData.recorder.IsRecording());
            host.Frames(30);
            Assert.Null(backend.LastAuthorization);
            Assert.DoesNotContain(log, l => l.Contains("userBlocks"));
        }

        [Fact]
        public void WithTheBackendDownTheBlockListIsRetriedUntilItAnswersOrTheRoomIsLeft()
        {
            // With nothing on the port, loading the block list logs a retry every 1000ms; once a
            // server opens on that port the list loads within 300 frames, and the using block
            // stops it again.
            int port = DeadPort();
            StartHost($"http://127.0.0.1:{port}");
            EnterFromLobby("createPublicRoomButton");
            RunUntil(() => log.Any(l => l.Contains("will retry again in 1000ms")));
            Assert.False(Blocks.HasLoadedBlockedList);
            using (new BowserBackendServer(port))
            {
                RunUntil(() => Blocks.HasLoadedBlockedList, 300);
            }

            host.Command("leave ExitDoor");
            // In the next room the load fails and retries again, and leaving that room cancels the
            // retrying load.
            EnterFromLobby("createPublicRoomButton");
            RunUntil(() => log.Count(l => l.Contains("will retry again in 1000ms")) == 2);
            host.Command("leave ExitDoor");
            RunUntil(() => log.Any(l => l.Contains("LoadBlockedPlayersAsync canceled")), 300);
        }

        [Fact]
        public void TheBlockingServiceStoresBlocksOnceAndFailsWithAnAPIException()
        {
            // b blocked twice is stored once, c and d do not remain, so the list for "a" holds
            // only b; an unknown user has an empty list.
            UserBlockingService service = Service(backend.BaseUrl);
            List<string> blocked = Wait(async () =>
            {
                await service.BlockUser("a", "b");
                await service.BlockUser("a", "b");
                await service.BlockUser("a", "c", "report");
                await service.BlockUser("a", "d");
                await service.RemoveBlock("a", "d");
                return await service.GetListOfBlockedUsers("a");
            });
            Assert.Equal(new[] { "b" }, blocked);
            Assert.Empty(Wait(() => service.GetListOfBlockedUsers("nobody")));

            // An empty blocked id is refused with code 400, and an unreachable server gives code
            // 0, each wrapped in APIException.
            APIException refused = Assert.Throws<APIException>(() => Wait(async () => { await service.BlockUser("a", ""); return 0; }));
            Assert.Equal(400, ((RequestException)refused.InnerException).responseCode);
            APIException unanswered = Assert.Throws<APIException>(() => Wait(() => Service($"http://127.0.0.1:{DeadPort()}").GetListOfBlockedUsers("a")));
            Assert.Equal(0, ((RequestException)unanswered.InnerException).responseCode);
        }
    }
}
