// The example: Unity's and the host game's part. It starts the stand-in servers on 127.0.0.1, loads
// the host lobby scene and runs the frame loop on the lines it reads from standard input:
//   <button name>                     click that button (its GameObject name)
//   <number>                          run that many frames (60 a second)
//   <IBowserAPI method> [args]        a host game call the screen has no button for, e.g.
//                                     QuickJoin | JoinWithCode 12345 | JoinPublicRoom 1003 |
//                                     DeepLinkIntoBowser <destination> [roomId]
//   payload | clearpayload            IExitBowserAPI: show / clear the payload for the host
//   player join|leave|fill <room>     other players (remote clients) in a room ("here": the room we are in)
//   player silent|resume|away <actor> that player stops / resumes its heartbeat, or says it is away
//   player block|unblock <actor>      that player blocks / unblocks me (BowserBlockedPlayerRPC)
//   drop lobby | drop room            the stand-in server drops the lobby's / the room client's connection
//   leave <ExitReason>                the game state exits the room (e.g. leave ExitDoor)
//   leave deeplink <destination> [roomId]   leave by deep link (MultiplayerIntegrationData.DebugDeepLink)
//   load <scene>                      loads a scene on its own, e.g. load BowserTestEntrypoint
// It prints what the lobby screen shows, and in a Bowser room the room, the local actor number and the
// players (with their mute and block flags, see InRoom.cs), whenever that changes; and each transition and scene load.
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Bowser.Backend;
using Bowser.GameIntegration;
using Fidelity.Localization;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Bowser.Example
{
    public static class Program
    {
        public static void Main()
        {
            using BowserBackendServer backend = new BowserBackendServer();
            if (Environment.GetEnvironmentVariable("BOWSER_API_BASE_URL") == null)
            {
                Environment.SetEnvironmentVariable("BOWSER_API_BASE_URL", backend.BaseUrl);
            }
            // Engine logging goes to standard error, so standard output carries only the report
            // lines.
            Debug.sink = (type, message) => Console.Error.WriteLine($"[{type}] {message}");
            Host host = new Host { Backend = backend };
            Console.WriteLine($"backend stand-in at {backend.BaseUrl}, BOWSER_API_BASE_URL={Environment.GetEnvironmentVariable("BOWSER_API_BASE_URL")}");
            host.Start();
            // One frame lets the lobby scene start and its first screen print before any input is
            // read.
            host.Frames(1);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit") break;
                host.Command(line.Trim());
            }
            // Reached on "quit" or at end of input; the backend is disposed after this by the
            // using declaration.
            Engine.Quit();
        }
    }

    /// <summary>Drives the engine and the stand-in servers, and prints what changed.</summary>
    public partial class Host
    {
        private readonly RemotePlayers remotePlayers = new RemotePlayers();
        public RemotePlayers RemotePlayers => remotePlayers;
        private string lastScreen;
        /// <summary>
        /// This holds the last text printed per RoomLines/DebugLines key; key "" holds no
        /// meaningful history.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<string, string> lastLines = new System.Collections.Generic.Dictionary<string, string>();
        private BowserTransitionRoutingInfo lastRouting;

        public void Start()
        {
            Engine.Reset();
            Photon.Realtime.PhotonServer.Reset();
            UnityEngine.XR.XRInput.Reset();
            ClearRecords();
            Scenes.Register();
            PerformanceWidget = Scenes.NewPerformanceWidget();
            // Remote players are serviced before each frame's update, so their messages are in
            // when the game's code runs.
            Engine.beforeUpdate += remotePlayers.Service;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                Console.WriteLine($"scene loaded: {scene.name}");
                // The payload is printed on every lobby load, including a return from a room.
                if (scene.name == Scenes.Lobby) PrintPayload();
            };
            SceneManager.LoadScene(Scenes.Lobby);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.RunFrame();
                // Each engine frame is given about one 60 Hz frame of wall-clock time.
                Thread.Sleep(16);
                // A report after every frame means a multi-frame run prints each change as it
                // happens, not only the final state.
                Report();
            }
        }

        public void Command(string line)
        {
            // Repeated spaces are ignored; an empty line does nothing.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            // A leading number always means frames. Three-word "player" inputs go to
            // RemotePlayers, where they act as the remote player ("player block 2": player 2
            // blocks me). Longer player inputs reach RoomCommand.
            if (int.TryParse(words[0], out int frames)) Frames(frames);
            else if (words[0] == "player" && words.Length == 3) remotePlayers.Command(words[1], words[2] == "here" ? PhotonNetwork.CurrentRoom?.Name : words[2]);
            else if (line == "drop lobby") Photon.Realtime.PhotonServer.DropConnections(c => c.InLobby);
            else if (line == "drop room") Photon.Realtime.PhotonServer.DropConnections(c => c == PhotonNetwork.NetworkingClient);
            else if (words[0] == "load" && words.Length == 2) SceneManager.LoadScene(words[1]);
            else if (words[0] == "leave" && words.Length > 1 && words[1] == "deeplink")
            {
                Object.FindObjectOfType<MultiplayerIntegrationData>()?.DebugDeepLink(new DeepLinkData(words.ElementAtOrDefault(2), words.ElementAtOrDefault(3), null));
            }
            else if (words[0] == "leave" && words.Length == 2 && Enum.TryParse(words[1], out IBowserRoomTracking.ExitReason reason))
            {
                Object.FindObjectOfType<BowserEntrypoint>()?.CurrentGameState?.Exit(reason);
            }
            else if (words[0] == "payload") PrintPayload();
            else if (words[0] == "clearpayload") ((IExitBowserAPI)LobbyApi()).ClearPayloadsForHostGame();
            else if (!RoomCommand(words) && !DebugCommand(words) && !Click(words[0]) && !CallApi(words)) Console.WriteLine($"unknown input: {line}");
            Report();
        }

        private static bool Click(string name)
        {
            // FindObjectsOfType skips inactive objects, so hidden buttons cannot be clicked.
            Button button = Object.FindObjectsOfType<Button>().FirstOrDefault(b => b.name == name);
            button?.onClick.Invoke();
            return button != null;
        }

        /// <summary>The lobby screen's BowserAPI, as the host game holds it.</summary>
        public static IBowserAPI LobbyApi()
        {
            BowserAPIIntegration screen = Object.FindObjectOfType<BowserAPIIntegration>();
            // This reads the private bowserAPI field; it returns null when no lobby screen is
            // loaded.
            return screen == null ? null : (IBowserAPI)typeof(BowserAPIIntegration)
                .GetField("bowserAPI", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        private static bool CallApi(string[] words)
        {
            IBowserAPI api = LobbyApi();
            MethodInfo method = typeof(IBowserAPI).GetMethod(words[0]);
            if (api == null || method == null) return false;
            // Int parameters are parsed and others get the word as a string; parameters without a
            // word take their default. For example, "JoinPublicRoom 1003" passes 1003.
            object[] args = method.GetParameters().Select((p, i) => i + 1 < words.Length
                ? (p.ParameterType == typeof(int) ? int.Parse(words[i + 1]) : (object)words[i + 1]) : p.DefaultValue).ToArray();
            if (method.Name == nameof(IBowserAPI.DeepLinkIntoBowser))
            {
                // DeepLinkIntoBowser takes a DeepLinkData, so the words are rebuilt into one:
                // destination, then an optional room id.
                args = new object[] { new DeepLinkData(words.ElementAtOrDefault(1), words.ElementAtOrDefault(2), null) };
            }
            method.Invoke(api, args);
            return true;
        }

        private static void PrintPayload()
        {
            // A fresh BowserAPI set up on Scenes.Integration reads the payload held there.
            IExitBowserAPI exit = new BowserAPI();
            exit.Setup(Scenes.Integration);
            BowserDataToHostGame payload = exit.HasPayloadForHost() ? exit.GetPayload() : null;
            Console.WriteLine(payload == null ? "payload: none" :
                $"payload: failure {payload.failureReason}, deep link {payload.returnDeepLinkData?.ToString() ?? "none"}");
        }

        private void Report()
        {
            string screen = Describe();
            if (screen != lastScreen)
            {
                lastScreen = screen;
                // A null screen is recorded but not printed, so the same screen prints again when
                // it reappears.
                if (screen != null) Console.WriteLine(screen);
            }
            BowserTransitionRoutingInfo routing = Scenes.Integration.bowserRoutingInfo;
            // The transition prints only when the routing info is a different value from the last
            // one.
            if (routing != null && routing != lastRouting)
            {
                Console.WriteLine($"transition: room {routing.enteringBowserInfo.roomName}" +
                    (routing.enteringBowserInfo.privateRoomCode == null ? "" : $", private code {routing.enteringBowserInfo.privateRoomCode}"));
            }
            // This is updated even when routing is null, so a routing seen again after a null
            // prints again.
            lastRouting = routing;
            foreach ((string key, string text) in RoomLines().Concat(DebugLines()))
            {
                // Keyed lines print only on change; key "" lines always print.
                if (key != "" && lastLines.TryGetValue(key, out string last) && last == text) continue;
                lastLines[key] = text;
                if (text != null) Console.WriteLine(text);
            }
        }

        /// <summary>What the lobby screen shows, or the Bowser room and its players; null when neither is there.</summary>
        public static string Describe()
        {
            BowserAPIIntegration screen = Object.FindObjectOfType<BowserAPIIntegration>();
            if (screen == null) return DescribeRoom();
            string rooms = string.Join(" ", screen.joinPublicRoomButtons.Where(b => b.gameObject.activeSelf)
                .Select(b => $"[{b.GetComponentInChildren<TMPro.TextMeshProUGUI>().text}]"));
            return "lobby:" +
                (screen.loadingPanel.activeSelf ? " loading |" : "") +
                (screen.joinPublicRoomLabel.activeSelf ? $" rooms {rooms} |" : " no rooms |") +
                $" {screen.joinPrivateRoomLabel.text ?? "Join:"}" +
                (screen.errorMessageParent.activeSelf ? $" | error: {screen.errorMessage.text}" : "");
        }

        private static string DescribeRoom()
        {
            if (!(Object.FindObjectOfType<BowserEntrypoint>()?.CurrentGameState is BowserGameState gameState)) return null;
            PlayerManager players = gameState.PlayerManager;
            LocalizedText alert = Object.FindObjectOfType<LocalizedText>();
            Renderer fadePlane = Object.FindObjectsOfType<Renderer>().FirstOrDefault(r => r.name == "FadePlane(Clone)");
            MaterialPropertyBlock fade = new MaterialPropertyBlock();
            // Without a fade plane, the block stays empty and the fade part is left out.
            fadePlane?.GetPropertyBlock(fade);
            return $"room: {PhotonNetwork.CurrentRoom?.Name}{(PhotonNetwork.OfflineMode ? " (offline)" : "")} | master #{PhotonNetwork.MasterClient?.ActorNumber}" +
                $" | me: actor {players.LocalPlayerActorNumber} | players: " +
                string.Join(", ", players.PlayersInRoom.OrderBy(p => p.actorNumber).Select(p => $"{p.playerName} #{p.actorNumber} rank {p.rank}" +
                    (gameState.NetworkHeartbeatManager.IsPlayerInactive(p.actorNumber) ? " (inactive)" : "") + VoiceFlags(gameState, p))) +
                (alert != null ? $" | alert: {alert.GetComponent<TMPro.TMP_Text>().text}" : "") +
                (fadePlane != null ? $" | fade {fade.GetColor("_BaseColor").a:0.0}" : "");
        }
    }
}
