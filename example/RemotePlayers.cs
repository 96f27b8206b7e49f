// The other players: remote clients of the Photon stand-in server, each its own LoadBalancingClient,
// serviced once a frame like the game's own client.
using System.Collections.Generic;
using System.Linq;
using Bowser.GameIntegration;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace Bowser.Example
{
    public class RemotePlayers
    {
        private readonly List<LoadBalancingClient> clients = new List<LoadBalancingClient>();
        private int joined;

        public void Service()
        {
            foreach (LoadBalancingClient client in clients.ToArray()) client.Service();
        }

        public void Command(string what, string room)
        {
            if (what == "join") Join(room);
            else if (what == "fill") while (Join(room) && clients.Last().CurrentRoom.PlayerCount < clients.Last().CurrentRoom.MaxPlayers) { }
            else if (what == "leave") Leave(clients.FirstOrDefault(c => c.CurrentRoom?.Name == room));
        }

        /// <summary>A new player enters the room (created as a public room of 12 if it does not exist); false when it could not.</summary>
        public bool Join(string room)
        {
            joined++;
            LoadBalancingClient client = new LoadBalancingClient
            {
                AppVersion = new SampleHostBowserNetworkParameters().GetMultiplayerProtocolVersion() + "_" + PhotonNetwork.PunVersion
            };
            client.ConnectToRegionMaster(BowserApplication.FIXED_PHOTON_REGION);
            client.Service();
            client.LocalPlayer.SetCustomProperties(new Hashtable
            {
                { BowserApplication.PLAYER_ID_KEY, $"remote{joined}" },
                { BowserApplication.PLAYER_NAME_KEY, $"Remote player {joined}" },
                { BowserApplication.PLAYER_RANK_KEY, joined },
            });
            client.OpJoinOrCreateRoom(new EnterRoomParams { RoomName = room, RoomOptions = new RoomOptions { MaxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT } });
            client.Service();
            if (!client.InRoom)
            {
                client.Disconnect();
                return false;
            }
            clients.Add(client);
            return true;
        }

        public void Leave(LoadBalancingClient client)
        {
            client?.Disconnect();
            clients.Remove(client);
        }
    }
}
