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
