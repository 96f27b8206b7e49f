/*
 * Gives each test a fresh example host that starts in the lobby scene, plus helpers that step
 * frames until a condition holds, enter rooms, read the screen text and count lobby clients. The
 * backend server is static, so all tests in the process share one. The engine log and the lobby
 * API's events are captured per test for later assertions.
 */
using System;
using System.Collections.Generic;
using Bowser.Backend;
using Bowser.Example;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Bowser.Tests
{
    /// <summary>Runs the example's host (engine, scenes, stand-in servers) for one test, starting in the lobby scene.</summary>
    public abstract class HostTest
    {
        private static readonly BowserBackendServer backend = new BowserBackendServer();
        protected readonly Host host = new Host();
        protected readonly RecordingListener listener = new RecordingListener();
        /// <summary>The engine's log lines of this test.</summary>
        protected readonly List<string> log = new List<string>();

        protected HostTest()
        {
            // The sink is installed before the host starts, so log lines from startup are captured
            // as well.
            Debug.sink = (type, message) => log.Add($"[{type}] {message}");
            StartHost(backend.BaseUrl);
        }

        protected void StartHost(string backendUrl)
        {
            // The variable is set before Start so that the host reads this backend URL. LobbyTests
            // reads the same variable to create rooms on the same backend.
            Environment.SetEnvironmentVariable("BOWSER_API_BASE_URL", backendUrl);
            host.Start();
        }

        protected static string Screen => Host.Describe();
        protected static EnteringBowser Routing => Scenes.Integration.bowserRoutingInfo?.enteringBowserInfo;

        protected static BowserGameState GameState => Object.FindObjectOfType<BowserEntrypoint>()?.CurrentGameState as BowserGameState;

        /// <summary>
        /// Steps one frame at a time, checking done before each frame, for at most maxFrames
        /// frames. On timeout the assertion message includes the current screen text.
        /// </summary>
        protected void RunUntil(Func<bool> done, int maxFrames = 200)
        {
            for (int i = 0; i < maxFrames && !done(); i++) host.Frames(1);
            Assert.True(done(), $"still waiting; the screen shows: {Screen}");
        }

        /// <summary>From the lobby, clicks the button and waits until the game state runs in the room.</summary>
        protected void EnterFromLobby(string button)
        {
            WaitForLobby();
            host.Command(button);
            RunUntil(() => GameState != null && PhotonNetwork.IsMessageQueueRunning);
        }

        /// <summary>Waits for the lobby's room list, then listens to the lobby's BowserAPI as the screen does.</summary>
        protected void WaitForLobby()
        {
            // " rooms " marks a listed room line; "loading" must be gone before the listener is
            // attached.
            RunUntil(() => Screen != null && Screen.Contains(" rooms ") && !Screen.Contains("loading"));
            ((IBowserAPITest)Host.LobbyApi()).AddListener(listener);
        }

        protected static int LobbyClientsOnServer()
        {
            int count = 0;
            // The callback returns false, so no connection is dropped; it only counts the clients
            // in the lobby.
            PhotonServer.DropConnections(c => { if (c.InLobby) count++; return false; });
            return count;
        }

        public class RecordingListener : IBowserAPIListener
        {
            public readonly List<string> events = new List<string>();
            public void OnConnecting() => events.Add("connecting");
            public void OnConnectionReady() => events.Add("ready");
            public void OnConnectionLost() => events.Add("lost");
            public void OnRoomListUpdate(List<RoomDisplayInfo> roomDisplayInfos) { }
            /// <summary>
            /// Records the enum name, which tests compare with strings such as
            /// "NotABowserDeepLink".
            /// </summary>
            public void OnRoomRequestError(IBowserAPI.FailureReason failureReason) => events.Add(failureReason.ToString());
            public void OnServiceStopped() => events.Add("stopped");
            public void OnWillStartTransition() => events.Add("transition");
        }
    }
}
