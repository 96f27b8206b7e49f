/*
 * Network connection contract. Events report leaving a room, losing connection, failing to join
 * with an error code, and becoming ready to join. Tick and Stop drive its lifecycle, and
 * CreateOrJoinRoom returns a bool and calls back once connected to the room, with an optional
 * private room code.
 */
using System;

namespace Bowser
{
    public enum NetworkErrorCode
    {
        OK = 0,
        Unknown,
        /// <summary>
        /// Set to 1000, so it does not follow on from Unknown, which is 1.
        /// </summary>
        GameFull = 1000
    }
    
    public interface INetworkManager
    {
        event Action onLeftRoom;
        event Action onLostConnection;
        event Action<NetworkErrorCode> onFailedToJoinRoom;
        event Action onReadyToJoinRoom;
        bool TryingToConnect { get; }
        bool ReadyToJoinRoom { get; }
        bool InRoom { get; }
        string RoomName { get; }
        bool IsNetworkPaused { get; }
        string Version { get; }
        void Tick();
        void Stop();
        void SetupConnection(bool removeOldConnection);
        void TryConnecting(string appVersion);
        bool CreateOrJoinRoom(string roomName, Action onConnectedToRoom, string privateRoomCode = null);
        void PauseNetworking();
        void UnpauseNetworking();
        void SetupOfflineRoom();
        void Disconnect();
        void SetPlayerTimeToLive(int timeToLive);
    }
}
