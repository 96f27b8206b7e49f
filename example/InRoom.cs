// The example's inputs and outputs inside a Bowser room: the headset and controllers (XR stand-in), the other
// players' avatars, saved settings, and what the in-room systems show.
//   xr head|left|right <x> <y> <z> [yaw [pitch]]   that device is tracked at this pose in the rig's tracking
//                                          space (the world's while the rig stands at the origin); pitch > 0 aims down
//   xr left|right off|on                   that controller disconnects / connects
//   xr left|right grip|trigger <0..1>      that controller's grip or trigger axis
//   player move <actor> <x> <y> <z> [yaw]   that remote player's avatar is sent to this pose
//   player grab|drop <actor> <object> [left|right]   that remote player takes and holds / drops a grabbable
//   player ask <actor> <object>            that remote player asks us for a grabbable we own
//   mute|unmute <actor|me>                 MuteManager mutes / unmutes that player (me: one's own microphone)
//   block|unblock <actor|me>               the game state's IBlockPlayer blocks / unblocks that player
//   talk <actor|me> on|off                 that player's voice is heard / stops (its avatar's VoiceView)
//   blocks                                 the backend stand-in's stored blocks of my player id
// The room line shows per player: muted (MuteManager), silent (its avatar's speaker muted), blocked / blocked me
// (IBlockPlayer), talking and hidden as its avatar's visuals were last told (the template visuals keep
// nothing: "talking" is what TalkingPlayerHandler last passed to the icon, "hidden" what the avatar's hider
// last passed to Hide), and for me mic off (the recorder is not recording).
using System;
//   xr left|right stick <x> <y>            that controller's stick is held there (0 0: centred)
//   pref <key> <int>                       PlayerPrefs.SetInt, read when the next room starts (e.g. Bowser.MovementType 2)
//   player seat|unseat <actor> <group> <slot>   that remote player asks the room's master for that chair / leaves it
//                                          (its BowserRequestSlotRPC / BowserLeaveSlotRPC to all); abandonSeat0 clicks chair 0's
//                                          abandon button while it shows; pref Bowser.StandingMode 1 (Sitting) for the next room
// The seats line shows each chair's owner and what it shows, whether I sit (and movement off), and the hold-to-rise bar.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Bowser.Backend;
using Bowser.Core;
using Photon.Pun;
using UnityEngine;
using UnityEngine.XR;
using Object = UnityEngine.Object;

namespace Bowser.Example
{
    public partial class Host
    {
        private static readonly Dictionary<string, XRNode> devices = new Dictionary<string, XRNode>
        {
            { "head", XRNode.Head }, { "left", XRNode.LeftHand }, { "right", XRNode.RightHand },
        };

        /// <summary>
        /// Invariant culture, so "0.5" parses the same on every machine locale; a word that is not
        /// a number throws FormatException.
        /// </summary>
        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>An in-room input; false when the line is not one.</summary>
        private bool RoomCommand(string[] words)
        {
            // Only devices named in the devices table are handled. A third word that matches no
            // branch, with fewer than five words, returns false so the later handlers can try the
            // line.
            if (words[0] == "xr" && words.Length >= 3 && devices.TryGetValue(words[1], out XRNode node))
            {
                if (words[2] == "on" || words[2] == "off") XRInput.SetConnected(node, words[2] == "on");
                else if ((words[2] == "grip" || words[2] == "trigger") && words.Length == 4)
                {
                    // Grip and trigger take exactly one value, so the line must have four words.
                    XRInput.Device(node).Set(words[2] == "grip" ? CommonUsages.grip : CommonUsages.trigger, Number(words[3]));
                }
                else if (words[2] == "stick" && words.Length >= 5) XRInput.Device(node).Set(CommonUsages.primary2DAxis, new Vector2(Number(words[3]), Number(words[4])));
                else if (words.Length >= 5)
                {
                    XRDeviceState device = XRInput.Device(node);
                    // The device is marked tracked with every pose, so a pose also makes it count
                    // as tracked.
                    device.Set(CommonUsages.isTracked, true);
                    device.Set(CommonUsages.devicePosition, new Vector3(Number(words[2]), Number(words[3]), Number(words[4])));
                    // Euler takes (pitch, yaw, 0), and a positive x rotation tilts the device
                    // down. For example, "xr head 0 1.6 0 90 10" gives Euler(10, 90, 0). A missing
                    // yaw or pitch is 0.
                    device.Set(CommonUsages.deviceRotation, Quaternion.Euler(words.Length > 6 ? Number(words[6]) : 0, words.Length > 5 ? Number(words[5]) : 0, 0));
                }
                else return false;
                return true;
            }
            // The yaw is optional: six words give a pose facing yaw 0.
            if (words[0] == "player" && words.Length >= 6 && words[1] == "move")
            {
                remotePlayers.Move(words[2], new Vector3(Number(words[3]), Number(words[4]), Number(words[5])), words.Length > 6 ? Number(words[6]) : 0);
                return true;
            }
            // The object is looked up by GameObject name. When it is missing or has no
            // GrabbableData, the line falls through to the other handlers.
            if (words[0] == "player" && words.Length >= 4 && (words[1] == "grab" || words[1] == "drop" || words[1] == "ask")
                && GameObject.Find(words[3])?.GetComponent<GrabbableData>() is GrabbableData grabbable)
            {
                // The hand is the right controller unless the fifth word is exactly "left".
                remotePlayers.Grabbable(words[1], words[2], grabbable, words.ElementAtOrDefault(4) == "left" ? RGXR_Device.LeftController : RGXR_Device.RightController);
                return true;
            }
            if (words[0] == "player" && words.Length == 5 && (words[1] == "seat" || words[1] == "unseat"))
            {
                // Group and slot go through int.Parse and throw on a non-number.
                remotePlayers.Seat(words[1] == "seat", words[2], int.Parse(words[3]), int.Parse(words[4]));
                return true;
            }
            // These inputs need a Bowser room and an actor word that is "me" or a number; anything
            // else falls through.
            if (GameState is BowserGameState gameState && words.Length >= 2 && Actor(gameState, words[1]) is int actor)
            {
                if (words[0] == "mute" || words[0] == "unmute")
                {
                    // Muting is recorded under MuteManager.MutedByManagerKey, and unmuting passes
                    // the same key.
                    gameState.MuteManager.SetPlayerMuted(actor, words[0] == "mute", MuteManager.MutedByManagerKey);
                    return true;
                }
                if (words[0] == "block" || words[0] == "unblock")
                {
                    PlayerManager.NetworkedPlayer player = gameState.PlayerManager.GetPlayer(actor);
                    // An absent actor is still consumed as a handled input, so it is not reported
                    // as unknown.
                    if (player == null) Console.WriteLine($"no player #{actor} in the room");
                    else gameState.BlockPlayer.SetPlayerIsBlocked(player, words[0] == "block");
                    return true;
                }
                if (words[0] == "talk" && words.Length == 3 && Avatar(gameState, actor) is PlayerData avatar)
                {
                    // This sets the avatar's VoiceView flag directly, with nothing sent over the
                    // network.
                    avatar.voiceView.speaking = words[2] == "on";
                    return true;
                }
            }
            if (words[0] == "blocks" && GameState is BowserGameState room)
            {
                string me = room.PlayerManager.GetPlayerId(room.PlayerManager.LocalPlayerActorNumber);
                // With no backend set, the list prints as empty.
                Console.WriteLine($"blocks of {me}: [{string.Join(", ", Backend?.BlocksOf(me) ?? new List<string>())}]");
                return true;
            }
            if (words[0] == "pref" && words.Length == 3)
            {
                // This only stores the value; the next room reads it when it starts.
                PlayerPrefs.SetInt(words[1], int.Parse(words[2]));
                return true;
            }
            return false;
        }

        /// <summary>The backend stand-in the example started (for the blocks input).</summary>
        public BowserBackendServer Backend { get; set; }

        /// <summary>That player's avatar (mine is the local player's, offline too).</summary>
        private static PlayerData Avatar(BowserGameState gameState, int actor) => actor == gameState.PlayerManager.LocalPlayerActorNumber
            ? gameState.LocalPlayer.PlayerData : gameState.AvatarHandler.TryGettingAvatar(actor);

        /// <summary>
        /// A word that is neither "me" nor an integer gives null.
        /// </summary>
        private static int? Actor(BowserGameState gameState, string word) =>
            word == "me" ? gameState.PlayerManager.LocalPlayerActorNumber : int.TryParse(word, out int actor) ? actor : null;

        /// <summary>A player's mute and block flags for the room line.</summary>
        private static string VoiceFlags(BowserGameState gameState, PlayerManager.NetworkedPlayer player)
        {
            // Without an avatar, the silent, hidden and mic off flags are left out.
            PlayerData avatar = Avatar(gameState, player.actorNumber);
            return (gameState.MuteManager.IsPlayerMuted(player.actorNumber) ? " muted" : "") +
                (avatar != null && avatar.speakerAudioSource.mute ? " silent" : "") +
                (gameState.BlockPlayer.HasLocalPlayerBlockedPlayer(player) ? " blocked" : "") +
                (gameState.BlockPlayer.IsLocalPlayerBlockedByPlayer(player) ? " blocked me" : "") +
                (TalkingIconOn(gameState, player.actorNumber) ? " talking" : "") +
                (avatar != null && Hidden(avatar) ? " hidden" : "") +
                (player.isLocalPlayer && avatar != null && !avatar.recorder.IsRecording() ? " mic off" : "");
        }

        /// <summary>What the avatar's hider last passed to the visuals' Hide: true while it holds a hide request.</summary>
        public static bool Hidden(PlayerData avatar) => avatar.hider != null &&
            ((List<string>)typeof(HideRequestsManager).GetField("hideRequests", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(avatar.hider)).Count > 0;

        /// <summary>Remembers what TalkingPlayerHandler passes to an avatar's talking icon and passes it on to the visuals.</summary>
        private class TalkingIconTap : ITalkingPlayerIconDisplay
        {
            /// <summary>
            /// This is the display the tap replaced; every call is forwarded to it.
            /// </summary>
            public ITalkingPlayerIconDisplay visuals;
            public bool on;

            public void SetTalkingIconActive(bool isActive)
            {
                // The value is recorded before forwarding, so it matches what the visuals were
                // last told.
                on = isActive;
                visuals.SetTalkingIconActive(isActive);
            }
        }

        /// <summary>
        /// Whether the game state's TalkingPlayerHandler last told that player's icon "on"; its entries' displays
        /// are tapped (TalkingIconTap) as they appear, from the value AddInstance set (off).
        /// </summary>
        public static bool TalkingIconOn(BowserGameState gameState, int actorNumber)
        {
            const BindingFlags field = BindingFlags.Instance | BindingFlags.NonPublic;
            // This reads private fields by name. A null handler, as before the handler exists,
            // reads as "not talking".
            object handler = typeof(BowserGameState).GetField("talkingPlayerHandler", field).GetValue(gameState);
            if (handler == null) return false;
            List<TalkingPlayerHandler.TalkingPlayerEntry> entries = (List<TalkingPlayerHandler.TalkingPlayerEntry>)
                typeof(TalkingPlayerHandler).GetField("talkingPlayerEntries", field).GetValue(handler);
            bool on = false;
            for (int i = 0; i < entries.Count; i++)
            {
                TalkingPlayerHandler.TalkingPlayerEntry entry = entries[i];
                // Reading here has a side effect: each display not yet wrapped is replaced by a
                // tap. The tap starts off, the value AddInstance set.
                if (!(entry.display is TalkingIconTap tap))
                {
                    tap = new TalkingIconTap { visuals = entry.display };
                    entry.display = tap;
                    // The entry is written back so the wrapped display stays in the list even if
                    // TalkingPlayerEntry is a value type read as a copy.
                    entries[i] = entry;
                }
                on |= entry.actorNumber == actorNumber && tap.on;
            }
            return on;
        }

        /// <summary>
        /// This is null when there is no entrypoint or its current state is not a BowserGameState.
        /// </summary>
        private static BowserGameState GameState => Object.FindObjectOfType<BowserEntrypoint>()?.CurrentGameState as BowserGameState;

        /// <summary>Lines printed when they change: the avatars and the objects' visibility flags; null outside a room.</summary>
        private static IEnumerable<(string key, string text)> RoomLines()
        {
            BowserGameState gameState = GameState;
            // A null text outside a room is stored by Report, so the line prints again when a room
            // returns.
            yield return ("avatars", gameState == null ? null : "avatars: " + string.Join(", ", gameState.AvatarHandler.ActiveAvatars
                .OrderBy(a => a.photonView.CreatorActorNr).Select(a =>
                {
                    // The cast assumes the sample visuals; any other visuals type throws
                    // InvalidCastException.
                    SampleBowserAvatarVisualsData visuals = (SampleBowserAvatarVisualsData)a.visualsData;
                    return $"#{a.photonView.CreatorActorNr} {visuals.nameTag.text} rank {visuals.rankTag.text}" +
                        (visuals.namePlateParent.activeSelf ? " plate" : "") + $" head {a.headset.position}" +
                        (a.leftHandReferences.transform.gameObject.activeSelf ? "" : " no left hand") +
                        (a.rightHandReferences.transform.gameObject.activeSelf ? "" : " no right hand");
                })));
            yield return ("visibility", gameState == null ? null : "visibility: " + string.Join(", ", Object.FindObjectsOfType<ObjectVisibilityData>()
                .Select(v => $"{v.name}{(v.passVisibilityCheck ? " visible" : "")}{(v.passDistanceCheck ? " near" : "")}{(v.passAllChecks ? " pass" : "")}")));
            // Rig and camera are looked up even outside a room, but are only dereferenced when a
            // game state exists.
            Transform rig = gameState?.MovementManager.GetXrRigTransform();
            Transform head = Object.FindObjectOfType<CameraManagerData>()?.mainCamera.transform;
            // The modulo folds a rounded 360 back to 0. For example, eulerAngles.y 359.6 rounds to
            // 360 and prints yaw 0.
            yield return ("rig", gameState == null ? null : $"rig: {rig.position} yaw {Mathf.RoundToInt(rig.eulerAngles.y) % 360} | camera {head.position} yaw {Mathf.RoundToInt(head.eulerAngles.y) % 360}");
            // Passing true includes inactive children, so a hidden beam is still found and its
            // enabled flag decides.
            LineRenderer beam = GameObject.Find("TeleportBaseObject")?.GetComponentInChildren<LineRenderer>(true);
            GameObject arrow = GameObject.Find("TeleportArrow(Clone)");
            yield return ("teleport", gameState == null ? null : "teleport: " + (beam != null && beam.enabled ? $"beam {beam.material?.name}" : "no beam") +
                (arrow != null ? $" | arrow at {arrow.transform.position} yaw {Mathf.RoundToInt(arrow.transform.eulerAngles.y) % 360}" : ""));
            yield return ("door", gameState == null ? null : "doors: " + string.Join(", ", Object.FindObjectsOfType<DoorTriggerData>()
                .Select(d => d.name + (d.highlightGameObject.activeSelf ? " highlighted" : ""))));
            yield return ("grabbables", gameState == null ? null : "grabbables: " + string.Join(", ", Object.FindObjectsOfType<GrabbableData>()
                .OrderBy(g => g.name).Select(g => $"{g.name} {g.transform.position}" +
                    (g.IsLocallyGrabbed ? $" held by me {g.HeldByHand}" + (g.IsLocalGrabbedWithTwoHands ? " two hands" : "") : "") +
                    (g.IsRemoteGrabbed ? $" held by #{g.remoteHeldBy} {g.HeldByHand}" : "") +
                    (g.rigidBody.isKinematic ? " kinematic" : "") + (g.highlightData.IsHighlighted ? " highlight" : ""))));
            yield return ("seats", gameState == null ? null : Seats(gameState));
            // Sounds, haptics and telemetry are yielded with key "", which Report never
            // deduplicates; New already limits them to unprinted entries.
            foreach (string line in New("sound", AudioSource.PlayedAtPoint.Select(s => $"{s.clip} at {s.position} volume {s.volume:0.00}"))) yield return ("", line);
            foreach (XRNode node in devices.Values)
            {
                // Haptics are counted per node, under the kinds "haptics Head", "haptics LeftHand"
                // and "haptics RightHand".
                foreach (string line in New($"haptics {node}", XRInput.Device(node).haptics.Select(h => $"{h.amplitude:0.00} for {h.duration:0.00} s"))) yield return ("", line);
            }
            foreach (string line in New("telemetry", Fidelity.Telemetry.Tracking.TrackingService.Sent
                .Select(e => e.Name + string.Concat(e.Parameters.Select(p => $" {p.Key}={p.Value}"))))) yield return ("", line);
        }

        /// <summary>
        /// The chairs' owners (name or free) and what each shows (nameplate text, grabbable, abandon button), then whether
        /// I sit, movement off, and the hold-to-rise bar's progress while it shows.
        /// </summary>
        private static string Seats(BowserGameState gameState)
        {
            SeatSystem.SeatingSlotHandlerData data = Object.FindObjectOfType<SeatSystem.SeatingSlotHandlerData>();
            List<string> chairs = new List<string>();
            string me = "standing";
            for (int g = 0; g < data.seatingGroups.Length; g++)
            {
                for (int i = 0; i < data.seatingGroups[g].seats.Length; i++)
                {
                    SeatSystem.SeatingSlotData seat = data.seatingGroups[g].seats[i];
                    int owner = gameState.SlotOwnershipManager.GetOwnerOfSlot(g, i);
                    // VACANT prints as "free"; any other owner is shown by the player name
                    // PlayerManager gives for that actor.
                    chairs.Add($"{g}.{i} " + (owner == SeatSystem.SlotOwnershipManager.VACANT ? "free" : gameState.PlayerManager.GetPlayerName(owner)) +
                        (seat.useExitButtonAndNameplate && seat.namePlateObject.activeSelf ? $" plate \"{seat.namePlate.text}\"" : "") +
                        (seat.slotGrabTrigger.enabled ? " grabbable" : "") +
                        (seat.useExitButtonAndNameplate && seat.abandonSeatButton.gameObject.activeSelf ? $" {seat.abandonSeatButton.name}" : ""));
                    // If the local player seems seated in more than one chair, the last one in
                    // group then slot order is shown.
                    if (gameState.SeatingSlotHandler.IsLocalPlayerSeatedAt(g, i)) me = $"seated {g}.{i}";
                }
            }
            MaterialPropertyBlock bar = new MaterialPropertyBlock();
            // The progress value is read from the renderer's property block, not its material.
            data.holdToRiseVisuals.progressBarRenderer.GetPropertyBlock(bar);
            return $"seats: {string.Join(", ", chairs)} | me: {me}" + (gameState.MovementManager.IsMovementDisabled ? " movement off" : "") +
                (data.holdToRiseVisuals.visualRoot.activeSelf ? $" | rising {bar.GetFloat("_Progress"):0.0}" : "");
        }

        /// <summary>
        /// This maps each record kind to how many of its entries were already printed.
        /// </summary>
        private static readonly Dictionary<string, int> printed = new Dictionary<string, int>();

        /// <summary>The sounds, haptics and telemetry recorded so far are forgotten (XRInput.Reset clears haptics).</summary>
        private static void ClearRecords()
        {
            AudioSource.PlayedAtPoint.Clear();
            Fidelity.Telemetry.Tracking.TrackingService.Sent.Clear();
            // The printed counts are reset with the records. Stale counts would otherwise hide the
            // first new entries until a record grew past its old length.
            printed.Clear();
        }

        /// <summary>The entries of a record that were not printed yet, as "kind: entry" lines.</summary>
        private static IEnumerable<string> New(string kind, IEnumerable<string> entries)
        {
            // A single snapshot is taken, so the stored count and the skipped entries come from
            // the same contents.
            string[] all = entries.ToArray();
            printed.TryGetValue(kind, out int done);
            // The count is stored when New is called, not when the result is enumerated. For
            // example, with 5 entries and 3 printed, entries 4 and 5 are returned and 5 is stored.
            printed[kind] = all.Length;
            return all.Skip(done).Select(entry => $"{kind}: {entry}");
        }
    }
}
