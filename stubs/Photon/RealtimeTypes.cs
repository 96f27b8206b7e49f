// Stand-in for Photon Realtime's small types: client state, disconnect causes, error codes, lobbies,
// app settings, room options and the enter-room parameters.
using ExitGames.Client.Photon;

namespace Photon.Realtime
{
    public enum ClientState
    {
        PeerCreated, ConnectingToMasterServer, ConnectedToMasterServer, JoiningLobby, JoinedLobby,
        Joining, Joined, Disconnecting, Disconnected
    }

    public enum DisconnectCause { None, DisconnectByClientLogic, ClientTimeout }

    public static class ErrorCode
    {
        public const short GameFull = 32765;
    }

    public enum LobbyType : byte { Default = 0 }

    public class TypedLobby
    {
        public static readonly TypedLobby Default = new TypedLobby(null, LobbyType.Default);

        public TypedLobby(string name, LobbyType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }
        public LobbyType Type { get; }

        /// <summary>The server's key for a lobby: null and "" are both the default lobby.</summary>
        internal static string Key(TypedLobby lobby) => string.IsNullOrEmpty(lobby?.Name) ? "" : lobby.Name;
    }

    /// <summary>Lobby statistics (the stand-in server sends none).</summary>
    public class TypedLobbyInfo : TypedLobby
    {
        private TypedLobbyInfo() : base(null, LobbyType.Default) { }
    }

    public class FriendInfo { }

    public class RegionHandler { }

    public class AppSettings
    {
        public string AppIdRealtime;
        public string AppVersion;
        public string FixedRegion;

        public void CopyTo(AppSettings target)
        {
            target.AppIdRealtime = AppIdRealtime;
            target.AppVersion = AppVersion;
            target.FixedRegion = FixedRegion;
        }
    }

    public class RoomOptions
    {
        /// <summary>0 means no limit.</summary>
        public int MaxPlayers;
        public bool IsVisible = true;
        public Hashtable CustomRoomProperties;
    }

    public class EnterRoomParams
    {
        public string RoomName;
        public RoomOptions RoomOptions;
        /// <summary>Lobby a new room is listed in; null: the lobby the client is in (or the default one).</summary>
        public TypedLobby Lobby;
    }
}

namespace Photon.Realtime
{
    using System;
    using System.Linq;
    using System.Text;
    using UnityEngine;

    /// <summary>A client's connection: while its traffic stats are enabled it counts the bytes of the PUN events it sends and gets.</summary>
    public class LoadBalancingPeer
    {
        public bool TrafficStatsEnabled { get; set; }
        public TrafficStats TrafficStatsIncoming { get; } = new TrafficStats();
        public TrafficStats TrafficStatsOutgoing { get; } = new TrafficStats();

        internal void Count(bool incoming, Pun.PunEvent e)
        {
            if (!TrafficStatsEnabled) return;
            (incoming ? TrafficStatsIncoming : TrafficStatsOutgoing).TotalPacketBytes += 12 + SizeOf(e.ViewId) + SizeOf(e.Method) + SizeOf(e.Parameters);
        }

        /// <summary>About the bytes a value takes on the wire (type code and payload).</summary>
        private static int SizeOf(object value) => value switch
        {
            null => 1,
            bool _ => 2,
            string s => 3 + Encoding.UTF8.GetByteCount(s),
            Vector2 _ => 9,
            Vector3 _ => 13,
            Quaternion _ => 17,
            double _ => 9,
            long _ => 9,
            Array array => 5 + array.Cast<object>().Sum(SizeOf),
            _ => 5,
        };
    }

    public class TrafficStats
    {
        public int TotalPacketBytes { get; internal set; }
    }
}
