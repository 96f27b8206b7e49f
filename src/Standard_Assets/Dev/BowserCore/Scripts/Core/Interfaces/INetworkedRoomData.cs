/*
 * Exposes the code of the current networked room.
 */
using Bowser.Core;
using Photon.Realtime;

namespace Bowser.Core
{
    public interface INetworkedRoomData
    {
        string RoomCode { get; }
    }
}
