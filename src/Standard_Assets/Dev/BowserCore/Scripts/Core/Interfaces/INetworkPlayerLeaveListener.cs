/*
 * Events for leaving a room and for another player leaving the room.
 */
using System;
using Bowser.Core;
using Photon.Realtime;

namespace Bowser
{
    public interface INetworkPlayerLeaveListener
    {
        event Action onLeftRoom;
        event NetworkManager.OnPlayerLeftRoomHandler onPlayerLeftRoom;
    }
}
