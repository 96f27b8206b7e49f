/*
 * Holds only a settable room code to satisfy INetworkedRoomData.
 */
using UnityEngine;

namespace Bowser.Core
{
    public class MockNetworkedRoomData : INetworkedRoomData
    {
        public string RoomCode { get; set; }
    }
}
