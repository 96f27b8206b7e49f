/*
 * Holds the room name and optional private room code chosen for entering a room; BowserRouting
 * reads them through enteringBowserInfo when joining.
 */
namespace Bowser {
    public class BowserTransitionRoutingInfo {
        public EnteringBowser enteringBowserInfo;
        public BowserTransitionRoutingInfo(string roomName, string privateRoomCode) {
            enteringBowserInfo = new EnteringBowser() {
                roomName = roomName,
                privateRoomCode = privateRoomCode,
            };
        }
    }
    public class EnteringBowser {
        public string roomName;
        public string privateRoomCode;
    }
}
