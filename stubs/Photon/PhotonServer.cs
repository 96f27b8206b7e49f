// Stand-in for the Photon Cloud (master, lobby and game servers): an in-process server that keeps
// connections, lobbies and rooms in memory, partitioned by AppVersion. It queues each client's
// results and events on that client (see LoadBalancingClient.Post).
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    public static class PhotonServer
    {
        internal sealed class Session
        {
            public string App;
            /// <summary>Name of the lobby the client is in; null when in none.</summary>
            public string Lobby;
            public ServerRoom Room;
            public int Actor;
        }

        internal sealed class ServerRoom
        {
            public string App, Name, Lobby;
            public int MaxPlayers, PlayerTtl, MasterClientId, NextActor = 1;
            public bool IsOpen = true, IsVisible;
            /// <summary>What the lobby lists for it (count, open); null while not listed.</summary>
            public string ListedAs;
            public Hashtable Properties;
            /// <summary>PUN events kept for clients that join later: instantiations and the last owner of each view.</summary>
            public readonly List<PunEvent> Cached = new List<PunEvent>();
            public readonly SortedDictionary<int, (LoadBalancingClient Client, Hashtable Properties)> Actors =
                new SortedDictionary<int, (LoadBalancingClient, Hashtable)>();

            /// <summary>
            /// The lobby entry carries no custom properties here, whereas Photon lists the ones
            /// named in CustomRoomPropertiesForLobby.
            /// </summary>
            public RoomInfo Info(bool removed) => new RoomInfo(Name, Actors.Count, MaxPlayers, IsOpen, IsVisible, removed);

            /// <summary>The room as the client sees it on joining (the local player is added when it is delivered).</summary>
            public Room View(LoadBalancingClient client)
            {
                Room room = new Room(client, this, Name, MaxPlayers, IsOpen, IsVisible, Properties.Copy(), PlayerTtl, MasterClientId);
                foreach (var actor in Actors.Where(a => a.Value.Client != client))
                {
                    room.players.Add(actor.Key, new Player(client, actor.Key, false, actor.Value.Properties.Copy()));
                }
                return room;
            }
        }

        private static readonly List<LoadBalancingClient> clients = new List<LoadBalancingClient>();
        private static readonly List<ServerRoom> rooms = new List<ServerRoom>();

        /// <summary>Host control: a fresh server with no connections or rooms; also resets PhotonNetwork.</summary>
        public static void Reset()
        {
            foreach (LoadBalancingClient client in clients)
            {
                client.session = null;
                client.State = ClientState.Disconnected;
                client.CurrentRoom = null;
            }
            clients.Clear();
            rooms.Clear();
            PhotonNetwork.ResetForHost();
        }

        /// <summary>Host control: the matching clients lose their connection (OnDisconnected(ClientTimeout) on their next service).</summary>
        public static void DropConnections(Func<LoadBalancingClient, bool> which)
        {
            foreach (LoadBalancingClient client in clients.Where(which).ToArray()) Disconnect(client, DisconnectCause.ClientTimeout);
        }

        internal static void Connect(LoadBalancingClient client)
        {
            // Sessions are separated only by AppVersion here, whereas Photon also separates
            // clients by AppId and region.
            Session session = new Session { App = client.AppVersion };
            client.session = session;
            clients.Add(client);
            client.Post(() => client.Fire<IConnectionCallbacks>(t => t.OnConnected()));
            client.Post(() =>
            {
                client.State = ClientState.ConnectedToMasterServer;
                client.Fire<IConnectionCallbacks>(t => t.OnConnectedToMaster());
            });
        }

        internal static void Disconnect(LoadBalancingClient client, DisconnectCause cause)
        {
            if (client.session.Room != null) LeaveRoom(client);
            clients.Remove(client);
            client.session = null;
            client.PostDisconnected(cause);
        }

        internal static bool JoinLobby(LoadBalancingClient client, TypedLobby lobby)
        {
            Session session = client.session;
            if (session == null || session.Room != null || session.Lobby != null) return false;
            session.Lobby = TypedLobby.Key(lobby);
            List<RoomInfo> list = rooms.Where(r => r.ListedAs != null && r.App == session.App && r.Lobby == session.Lobby).Select(r => r.Info(false)).ToList();
            client.Post(() =>
            {
                client.State = ClientState.JoinedLobby;
                client.Fire<ILobbyCallbacks>(t => t.OnJoinedLobby());
            });
            client.Post(() => client.Fire<ILobbyCallbacks>(t => t.OnRoomListUpdate(list)));
            return true;
        }

        internal static bool EnterRoom(LoadBalancingClient client, EnterRoomParams p)
        {
            Session session = client.session;
            if (session == null || session.Room != null || string.IsNullOrEmpty(p?.RoomName)) return false;
            ServerRoom room = rooms.Find(r => r.App == session.App && r.Name == p.RoomName);
            // Only a full room refuses a join here, and a closed room (IsOpen false) is still
            // entered, whereas Photon refuses a closed room with its GameClosed error.
            if (room != null && room.MaxPlayers > 0 && room.Actors.Count >= room.MaxPlayers) client.PostJoinFailed(ErrorCode.GameFull, "Game full");
            else
            {
                bool created = room == null;
                if (created)
                {
                    RoomOptions options = p.RoomOptions ?? new RoomOptions();
                    // Only MaxPlayers, IsVisible and the custom properties are taken from the
                    // options here, whereas Photon also applies options such as IsOpen and
                    // PlayerTtl.
                    room = new ServerRoom
                    {
                        App = session.App, Name = p.RoomName, Lobby = p.Lobby != null ? TypedLobby.Key(p.Lobby) : session.Lobby ?? "",
                        MaxPlayers = options.MaxPlayers, IsVisible = options.IsVisible, Properties = options.CustomRoomProperties?.Copy() ?? new Hashtable()
                    };
                    rooms.Add(room);
                }
                int actor = room.NextActor++;
                Hashtable properties = client.LocalPlayer.CustomProperties.Copy();
                room.Actors.Add(actor, (client, properties));
                if (created) room.MasterClientId = actor;
                session.Room = room;
                session.Actor = actor;
                session.Lobby = null;
                client.PostJoined(room.View(client), actor, created);
                foreach (PunEvent cached in room.Cached.ToArray()) Deliver(client, room, cached);
                Hashtable sent = properties.Copy();
                ToMembers(room, client, (member, view) =>
                {
                    Player player = new Player(member, actor, false, sent.Copy());
                    view.players[actor] = player;
                    member.Fire<IInRoomCallbacks>(t => t.OnPlayerEnteredRoom(player));
                });
                RoomChanged(room);
            }
            return true;
        }

        private static void LeaveRoom(LoadBalancingClient client)
        {
            Session session = client.session;
            ServerRoom room = session.Room;
            int actor = session.Actor;
            // The actor is removed at once, whatever PlayerTtl holds, whereas Photon keeps a
            // disconnected player inactive in the room for PlayerTtl milliseconds when that is
            // above zero.
            room.Actors.Remove(actor);
            session.Room = null;
            foreach (PunEvent instantiation in room.Cached.Where(e => e.Kind == PunEventKind.Instantiate && e.Sender == actor).ToArray())
            {
                room.Cached.Remove(instantiation);
                PunEvent destroy = new PunEvent(PunEventKind.Destroy, instantiation.ViewId, null, null) { Sender = actor, ServerTimestamp = PhotonNetwork.ServerTimestamp };
                foreach (var member in room.Actors.Values) Deliver(member.Client, room, destroy);
            }
            bool masterSwitched = room.MasterClientId == actor && room.Actors.Count > 0;
            if (masterSwitched) room.MasterClientId = room.Actors.Keys.First();
            if (room.Actors.Count == 0) rooms.Remove(room);
            int master = room.MasterClientId;
            ToMembers(room, client, (member, view) =>
            {
                if (!view.players.TryGetValue(actor, out Player player)) return;
                view.players.Remove(actor);
                member.Fire<IInRoomCallbacks>(t => t.OnPlayerLeftRoom(player));
                if (!masterSwitched) return;
                view.MasterClientId = master;
                member.MasterClientSwitched(view.GetPlayer(master), player);
            });
            RoomChanged(room);
        }

        internal static void SetPlayerProperties(LoadBalancingClient client, Player player, Hashtable changed)
        {
            ServerRoom room = client.session?.Room;
            int actor = player.IsLocal ? client.session?.Actor ?? 0 : player.ActorNumber;
            if (room == null || !room.Actors.TryGetValue(actor, out var entry)) return;
            entry.Properties.Merge(changed);
            ToMembers(room, null, (member, view) =>
            {
                Player target = view.GetPlayer(actor);
                if (target == null) return;
                Hashtable received = changed.Copy();
                if (member != client) target.CustomProperties.Merge(received);
                member.Fire<IInRoomCallbacks>(t => t.OnPlayerPropertiesUpdate(target, received));
            });
        }

        internal static void SetRoomProperties(LoadBalancingClient client, ServerRoom room, Hashtable changed)
        {
            if (client.session?.Room != room) return;
            room.Properties.Merge(changed);
            ToMembers(room, null, (member, view) =>
            {
                Hashtable received = changed.Copy();
                if (member != client) view.CustomProperties.Merge(received);
                member.Fire<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(received));
            });
        }

        internal static void SetPlayerTtl(LoadBalancingClient client, ServerRoom room, int playerTtl)
        {
            if (client.session?.Room != room) return;
            room.PlayerTtl = playerTtl;
            ToMembers(room, client, (member, view) => view.playerTtl = playerTtl);
        }

        /// <summary>Routes a PUN event to the members of the sender's room whose actor number target accepts; false outside a room.</summary>
        internal static bool SendEvent(LoadBalancingClient client, PunEvent e, Func<int, bool> target)
        {
            ServerRoom room = client.session?.Room;
            if (room == null) return false;
            e.Sender = client.session.Actor;
            e.ServerTimestamp = PhotonNetwork.ServerTimestamp;
            client.LoadBalancingPeer.Count(false, e);
            if (e.Kind == PunEventKind.Instantiate) room.Cached.Add(e);
            else if (e.Kind == PunEventKind.Ownership || e.Kind == PunEventKind.Destroy)
            {
                room.Cached.RemoveAll(c => c.ViewId == e.ViewId && (c.Kind == PunEventKind.Ownership || e.Kind == PunEventKind.Destroy));
                if (e.Kind == PunEventKind.Ownership) room.Cached.Add(e);
            }
            foreach (var actor in room.Actors.Where(a => target(a.Key)).ToArray()) Deliver(actor.Value.Client, room, e);
            return true;
        }

        private static void Deliver(LoadBalancingClient member, ServerRoom room, PunEvent e) =>
            member.Post(() =>
            {
                if (member.CurrentRoom?.server != room) return;
                member.LoadBalancingPeer.Count(true, e);
                member.Receive(e);
            });

        /// <summary>Makes that actor the master; every member, the caller included, gets OnMasterClientSwitched.</summary>
        internal static bool SetMasterClient(LoadBalancingClient client, int actor)
        {
            ServerRoom room = client.session?.Room;
            if (room == null || !room.Actors.ContainsKey(actor)) return false;
            room.MasterClientId = actor;
            ToMembers(room, null, (member, view) =>
            {
                Player previous = view.GetPlayer(view.MasterClientId);
                view.MasterClientId = actor;
                member.MasterClientSwitched(view.GetPlayer(actor), previous);
            });
            return true;
        }

        /// <summary>Queues an event for every member but one; it is applied if the member still sees that room.</summary>
        private static void ToMembers(ServerRoom room, LoadBalancingClient except, Action<LoadBalancingClient, Room> apply)
        {
            foreach (LoadBalancingClient member in room.Actors.Values.Select(a => a.Client).Where(c => c != except))
            {
                member.Post(() =>
                {
                    Room view = member.CurrentRoom;
                    if (view != null && view.server == room) apply(member, view);
                });
            }
        }

        /// <summary>Sends the room's entry to the clients in its lobby when what they list for it changed.</summary>
        private static void RoomChanged(ServerRoom room)
        {
            bool listed = room.IsVisible && rooms.Contains(room);
            string entry = listed ? $"{room.Actors.Count} {room.IsOpen}" : null;
            if (entry == room.ListedAs) return;
            room.ListedAs = entry;
            foreach (LoadBalancingClient client in clients.Where(c => c.session.App == room.App && c.session.Lobby == room.Lobby))
            {
                List<RoomInfo> delta = new List<RoomInfo> { room.Info(!listed) };
                client.Post(() => client.Fire<ILobbyCallbacks>(t => t.OnRoomListUpdate(delta)));
            }
        }
    }
}
