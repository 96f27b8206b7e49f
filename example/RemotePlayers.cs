// The other players: remote clients of the Photon stand-in server, each its own LoadBalancingClient,
// serviced once a frame like the game's own client. In a room with the entry scene's heartbeat view they
// send their heartbeat RPC at its rate, unless silenced. Entering a room, each instantiates its avatar (the
// entry scene's "Avatar" prefab, one PhotonView) and sends its pose when told to move. Asked for a grabbable
// it owns, it gives it unless it holds it, as a Bowser client does.
// Told to block or unblock, it sends the entry scene's BlockManager view BowserBlockedPlayerRPC naming the
// local player; the BowserBlockedPlayerRPCs it receives are printed.
// Told to take or leave a chair, it sends the seats view's request or leave RPC; the seat owners it receives
// through that view's stream are printed when they change.
using System.Collections.Generic;
using System.Linq;
using Bowser.Core;
using Bowser.GameIntegration;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser.Example
{
    public class RemotePlayers
    {
        private readonly List<LoadBalancingClient> clients = new List<LoadBalancingClient>();
        /// <summary>
        /// Clients in this set skip heartbeats until "resume".
        /// </summary>
        private readonly HashSet<LoadBalancingClient> silent = new HashSet<LoadBalancingClient>();
        /// <summary>
        /// This holds each client's avatar view id, which Move serializes to.
        /// </summary>
        private readonly Dictionary<LoadBalancingClient, int> avatarViews = new Dictionary<LoadBalancingClient, int>();
        /// <summary>
        /// A (client, view id) pair held here is a grabbable that client holds; ownership requests
        /// for it are denied.
        /// </summary>
        private readonly HashSet<(LoadBalancingClient, int)> held = new HashSet<(LoadBalancingClient, int)>();
        /// <summary>
        /// answered and seenEvents are separate counts into the same Received list, because each
        /// reader consumes it independently.
        /// </summary>
        private readonly Dictionary<LoadBalancingClient, int> answered = new Dictionary<LoadBalancingClient, int>();
        private readonly Dictionary<LoadBalancingClient, int> seenEvents = new Dictionary<LoadBalancingClient, int>();
        private readonly Dictionary<LoadBalancingClient, string> seenOwners = new Dictionary<LoadBalancingClient, string>();
        /// <summary>
        /// A single schedule is shared by all clients, so every silent-free client in a room sends
        /// on the same frame.
        /// </summary>
        private float nextHeartbeat;
        /// <summary>
        /// This only grows, so each player id, name, rank and avatar x position is distinct.
        /// </summary>
        private int joined;

        public void Service()
        {
            // Each client is serviced before its received messages are scanned, so this frame's
            // messages are included.
            foreach (LoadBalancingClient client in clients.ToArray())
            {
                client.Service();
                AnswerOwnershipRequests(client);
                PrintBlockRpcs(client);
                PrintSeatOwners(client);
            }
            NetworkHeartbeatManagerData heartbeat = Object.FindObjectOfType<NetworkHeartbeatManagerData>();
            // Heartbeats exist only where the entry scene's heartbeat view is loaded.
            if (heartbeat == null || Time.time < nextHeartbeat) return;
            // For example, heartbeatFrequency 1 sends once a second, about every 60 frames.
            nextHeartbeat = Time.time + heartbeat.heartbeatFrequency;
            foreach (LoadBalancingClient client in clients.Where(c => c.InRoom && !silent.Contains(c)))
            {
                client.SendRpc(heartbeat.photonView.ViewID, nameof(heartbeat.BowserNetworkHeartbeatRPC), RpcTarget.Others);
            }
        }

        /// <summary>Prints the BowserBlockedPlayerRPCs this remote player received from others since last time.</summary>
        private void PrintBlockRpcs(LoadBalancingClient client)
        {
            seenEvents.TryGetValue(client, out int seen);
            foreach (PunEvent e in client.Received.Skip(seen)
                .Where(e => e.Method == nameof(BlockManagerData.BowserBlockedPlayerRPC) && e.Sender != client.LocalPlayer.ActorNumber))
            {
                System.Console.WriteLine($"player #{client.LocalPlayer.ActorNumber} got {e.Method}({string.Join(", ", e.Parameters)}) from #{e.Sender}");
            }
            seenEvents[client] = client.Received.Count;
        }

        /// <summary>join|fill|leave take a room name; silent|resume|away|block|unblock take the actor number of a player in our room.</summary>
        public void Command(string what, string arg)
        {
            if (what == "join") Join(arg);
            else if (what == "fill") while (Join(arg) && clients.Last().CurrentRoom.PlayerCount < clients.Last().CurrentRoom.MaxPlayers) { }
            else if (what == "leave") Leave(clients.FirstOrDefault(c => c.CurrentRoom?.Name == arg));
            else if (InOurRoom(arg) is LoadBalancingClient client)
            {
                if (what == "silent") silent.Add(client);
                else if (what == "resume") silent.Remove(client);
                else if (what == "away")
                {
                    NetworkHeartbeatManagerData heartbeat = Object.FindObjectOfType<NetworkHeartbeatManagerData>();
                    if (heartbeat != null) client.SendRpc(heartbeat.photonView.ViewID, nameof(heartbeat.BowserForcePlayerNetworkInactiveRPC), RpcTarget.Others);
                }
                else if (what == "block" || what == "unblock")
                {
                    BlockManagerData blocks = Object.FindObjectOfType<BlockManagerData>();
                    // The block names the game's own player, since that is the player being
                    // blocked.
                    client.SendRpc(blocks.photonView.ViewID, nameof(blocks.BowserBlockedPlayerRPC), RpcTarget.All, PhotonNetwork.LocalPlayer.ActorNumber, what == "block");
                }
            }
        }

        /// <summary>The remote client with that actor number in the room the game's client is in.</summary>
        public LoadBalancingClient InOurRoom(string actor) => clients.FirstOrDefault(c =>
            c.InRoom && c.CurrentRoom.Name == PhotonNetwork.CurrentRoom?.Name && c.LocalPlayer.ActorNumber.ToString() == actor);

        /// <summary>A new player enters the room (created as a public room of 12 if it does not exist); false when it could not.</summary>
        public bool Join(string room)
        {
            joined++;
            LoadBalancingClient client = new LoadBalancingClient
            {
                AppVersion = new SampleHostBowserNetworkParameters().GetMultiplayerProtocolVersion() + "_" + PhotonNetwork.PunVersion
            };
            client.ConnectToRegionMaster(BowserApplication.FIXED_PHOTON_REGION);
            // Each Service call processes the preceding operation, so connect and join complete
            // before InRoom is checked.
            client.Service();
            client.LocalPlayer.SetCustomProperties(new Hashtable
            {
                { BowserApplication.PLAYER_ID_KEY, $"remote{joined}" },
                { BowserApplication.PLAYER_NAME_KEY, $"Remote player {joined}" },
                { BowserApplication.PLAYER_RANK_KEY, joined },
            });
            client.OpJoinOrCreateRoom(new EnterRoomParams { RoomName = room, RoomOptions = new RoomOptions { MaxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT } });
            client.Service();
            // A client that could not enter is disconnected and never tracked.
            if (!client.InRoom)
            {
                client.Disconnect();
                return false;
            }
            clients.Add(client);
            // Avatars are spread along x by join count, at z 2, turned to face back toward the
            // origin.
            avatarViews[client] = client.Instantiate("Avatar", new Vector3(joined, 0, 2), Quaternion.Euler(0, 180, 0), 1);
            return true;
        }

        /// <summary>
        /// The player's avatar is sent to that pose: what its view's observed components write (root, proxy, head,
        /// left and right controller transform views: position, direction, rotation each; the proxy nothing).
        /// </summary>
        public void Move(string actor, Vector3 position, float yaw)
        {
            if (!(InOurRoom(actor) is LoadBalancingClient client)) return;
            Quaternion rotation = Quaternion.Euler(0, yaw, 0);
            object[] Pose(Vector3 offset) => new object[] { position + rotation * offset, Vector3.zero, rotation };
            // The arrays follow the observed components in order: root, the proxy's empty one,
            // head 1.6 up, then the left and right hands. For example, yaw 90 puts the left hand
            // offset (-0.3, 1, 0.2) at (0.2, 1, 0.3); velocity is zero.
            client.SendSerialized(avatarViews[client], Pose(Vector3.zero), new object[0], Pose(new Vector3(0, 1.6f, 0)),
                Pose(new Vector3(-0.3f, 1, 0.2f)), Pose(new Vector3(0.3f, 1, 0.2f)));
        }

        /// <summary>seat: asks the master for that chair (BowserRequestSlotRPC to all, as a Bowser client does); else leaves it.</summary>
        public void Seat(bool seat, string actor, int group, int slot)
        {
            if (!(InOurRoom(actor) is LoadBalancingClient client)) return;
            SeatSystem.SlotOwnershipManagerData seats = Object.FindObjectOfType<SeatSystem.SlotOwnershipManagerData>();
            // The RPC goes to all players; the room's master decides who gets the chair.
            if (seats != null) client.SendRpc(seats.photonView.ViewID, seat ? nameof(seats.BowserRequestSlotRPC) : nameof(seats.BowserLeaveSlotRPC), RpcTarget.All, group, slot);
        }

        /// <summary>Prints the seat owners this remote player last received through the seats view's stream, when they change.</summary>
        private void PrintSeatOwners(LoadBalancingClient client)
        {
            SeatSystem.SlotOwnershipManagerData seats = Object.FindObjectOfType<SeatSystem.SlotOwnershipManagerData>();
            // Only the latest serialized state of the seats view is read, with the owners as its
            // first parameter.
            if (seats == null || !client.Serialized.TryGetValue(seats.photonView.ViewID, out PunEvent e) || !(e.Parameters[0] is object[] owners)) return;
            string text = string.Join(", ", owners);
            if (seenOwners.TryGetValue(client, out string seen) && seen == text) return;
            seenOwners[client] = text;
            System.Console.WriteLine($"player #{client.LocalPlayer.ActorNumber} got seat owners [{text}] from #{e.Sender}");
        }

        private void AnswerOwnershipRequests(LoadBalancingClient client)
        {
            answered.TryGetValue(client, out int done);
            foreach (PunEvent request in client.Received.Skip(done).Where(e => e.Method == "BowserRequestOwnershipOfGrabbable"))
            {
                // A held grabbable is refused to the requester; anything else is handed over.
                if (held.Contains((client, request.ViewId))) client.SendRpcTo(request.ViewId, "BowserRequestOwnershipOfGrabbableDenied", request.Sender);
                else client.TransferOwnership(request.ViewId, request.Sender);
            }
            answered[client] = client.Received.Count;
        }

        /// <summary>
        /// grab: takes ownership of the grabbable and sends that it holds it in that hand (what GrabbableHandler
        /// writes: holder, device, forceKinematic); drop: sends that nobody holds it, and where it is;
        /// ask: asks the local player, its owner, for it.
        /// </summary>
        public void Grabbable(string what, string actor, Bowser.Core.GrabbableData grabbable, RGXR_Device hand)
        {
            if (!(InOurRoom(actor) is LoadBalancingClient client)) return;
            int viewId = grabbable.photonView.ViewID;
            if (what == "ask")
            {
                client.SendRpcTo(viewId, "BowserRequestOwnershipOfGrabbable", PhotonNetwork.LocalPlayer.ActorNumber);
            }
            else if (what == "grab")
            {
                // Ownership is taken before the holder state is sent, so the state comes from the
                // owner.
                client.TransferOwnership(viewId, client.LocalPlayer.ActorNumber);
                client.SendSerialized(viewId, new object[] { client.LocalPlayer.ActorNumber, (int)hand, false }, null);
                held.Add((client, viewId));
            }
            else
            {
                // A holder of -1 means nobody holds it, and the current transform goes with it so
                // the drop lands where it is.
                client.SendSerialized(viewId, new object[] { -1, 0, false }, new object[] { grabbable.transform.position, grabbable.transform.rotation });
                held.Remove((client, viewId));
            }
        }

        public void Leave(LoadBalancingClient client)
        {
            // A null client, when no client is in that room, is a no-op here and in the removals.
            client?.Disconnect();
            clients.Remove(client);
            silent.Remove(client);
        }
    }
}
