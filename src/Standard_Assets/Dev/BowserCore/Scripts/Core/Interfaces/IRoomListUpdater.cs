/*
 * Room list source set up with an app version and a change callback, driven by Tick, with the
 * latest list on demand.
 */
using System.Collections.Generic;

namespace Bowser
{
    public interface IRoomListUpdater
    {
        bool IsConnected { get; }
        bool IsTryingToConnect { get; }
        void Setup(string appVersion, System.Action<List<NetworkRoomInfo>> onRoomListChanged);
        void Tick();
        void Stop();
        List<NetworkRoomInfo> GetLatestRoomList();
    }
}
