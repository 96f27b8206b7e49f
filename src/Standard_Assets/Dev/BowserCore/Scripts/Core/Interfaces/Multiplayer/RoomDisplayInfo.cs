/*
 * Room number and current versus maximum players for display.
 */
namespace Bowser
{
    public struct RoomDisplayInfo
    {
        public string roomNumber;
        public int playerCount;
        public int maxPlayers;
    }
}
