// Stand-in for Photon Realtime's RoomInfo (an entry of the lobby's room list) and Room (a client's
// view of the room it is in).
using System.Collections.Generic;
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public class RoomInfo
    {
        private readonly int playerCount;
        protected internal bool isOpen;
        protected internal bool isVisible;

        internal RoomInfo(string name, int playerCount, int maxPlayers, bool isOpen, bool isVisible, bool removedFromList)
        {
            Name = name;
            this.playerCount = playerCount;
            MaxPlayers = maxPlayers;
            this.isOpen = isOpen;
            this.isVisible = isVisible;
            RemovedFromList = removedFromList;
        }

        public string Name { get; }
        public virtual int PlayerCount => playerCount;
        /// <summary>0 means no limit.</summary>
        public int MaxPlayers { get; }
        public bool IsOpen => isOpen;
        public bool IsVisible => isVisible;
        /// <summary>True in a room-list update when the room is gone from the lobby (removed, hidden).</summary>
        public bool RemovedFromList { get; }
    }

    public class Room : RoomInfo
    {
        internal readonly LoadBalancingClient client;
        /// <summary>The server's room; null for PhotonNetwork's offline room.</summary>
        internal readonly PhotonServer.ServerRoom server;
        internal readonly SortedDictionary<int, Player> players = new SortedDictionary<int, Player>();
        internal int playerTtl;

        internal Room(LoadBalancingClient client, PhotonServer.ServerRoom server, string name, int maxPlayers, bool isOpen,
            bool isVisible, Hashtable properties, int playerTtl, int masterClientId)
            : base(name, 0, maxPlayers, isOpen, isVisible, false)
        {
            this.client = client;
            this.server = server;
            CustomProperties = properties;
            this.playerTtl = playerTtl;
            MasterClientId = masterClientId;
        }

        public override int PlayerCount => players.Count;
        public Hashtable CustomProperties { get; }
        public int MasterClientId { get; internal set; }

        /// <summary>Stored on the server; inactive actors are not modelled, so a leaver leaves at once.</summary>
        public int PlayerTtl
        {
            get => playerTtl;
            set
            {
                playerTtl = value;
                if (server != null) PhotonServer.SetPlayerTtl(client, server, playerTtl);
            }
        }

        /// <summary>The player with that actor number; with findMaster, 0 stands for the master client.</summary>
        public Player GetPlayer(int id, bool findMaster = false)
        {
            if (findMaster && id == 0) id = MasterClientId;
            return players.TryGetValue(id, out Player player) ? player : null;
        }

        /// <summary>Merges the properties in at once; the server copy is updated and every member gets OnRoomPropertiesUpdate.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            CustomProperties.Merge(propertiesToSet);
            Hashtable changed = propertiesToSet.Copy();
            if (server == null) client.Post(() => client.Fire<IInRoomCallbacks>(t => t.OnRoomPropertiesUpdate(changed)));
            else PhotonServer.SetRoomProperties(client, server, changed);
            return true;
        }
    }
}
