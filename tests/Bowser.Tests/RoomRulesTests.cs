/*
 * Pins the public room numbering of BowserRoomManager and the way PhotonRoomList merges room list
 * updates. Public rooms are the numbers 1000 to 1999 and are shown in ascending order. Names
 * outside that range and private names are left out of the list. When the listed rooms are full,
 * the next unused number is added to the list as a room to create. Room builds NetworkRoomInfo
 * values that are open and use the game's maximum player count, so only the name, the count and
 * the removal flag vary between cases.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Bowser.Tests
{
    public class RoomRulesTests
    {
        private static NetworkRoomInfo Room(string name, int players = 1, bool removed = false) =>
            new NetworkRoomInfo { Name = name, PlayerCount = players, MaxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT, IsOpen = true, RemovedFromList = removed };

        private static string[] Shown(List<RoomDisplayInfo> rooms) => rooms.Select(r => r.roomNumber).ToArray();

        [Fact]
        public void DisplayListsOnlyPublicNumbersInOrderAndFollowsRemovals()
        {
            BowserRoomManager manager = new BowserRoomManager();
            // Even with no rooms at all the list offers 1000, so an empty lobby still shows a room
            // to create.
            Assert.Equal(new[] { "1000" }, Shown(manager.CheckForRoomListUpdate(new List<NetworkRoomInfo>())));
            // Of these five names only 1000 and 1002 are public numbers; 999, 2000 and the private
            // name are dropped, and the remaining two are sorted.
            List<RoomDisplayInfo> shown = manager.CheckForRoomListUpdate(new List<NetworkRoomInfo> { Room("1002"), Room("999"), Room("private_1_x"), Room("2000"), Room("1000") });
            Assert.Equal(new[] { "1000", "1002" }, Shown(shown));
            // Updates are deltas: 1000, flagged as removed, disappears, and 1002 stays with its
            // new count of 5.
            shown = manager.CheckForRoomListUpdate(new List<NetworkRoomInfo> { Room("1000", removed: true), Room("1002", 5) });
            Assert.Equal(new[] { "1002" }, Shown(shown));
            Assert.Equal(5, shown[0].playerCount);
        }

        [Fact]
        public void FullRoomsOfferTheNextFreeNumber()
        {
            BowserRoomManager manager = new BowserRoomManager();
            // At 12 players these rooms count as full, so the gap 1002 is added after the full
            // rooms and returned as the first public room available.
            List<RoomDisplayInfo> shown = manager.CheckForRoomListUpdate(new List<NetworkRoomInfo> { Room("1000", 12), Room("1001", 12), Room("1003", 12) });
            Assert.Equal(new[] { "1000", "1001", "1003", "1002" }, Shown(shown));
            Assert.Equal("1002", manager.GetFirstPublicRoomAvailable());
        }

        [Fact]
        public void NewPublicRoomTakesTheLowestFreeNumber()
        {
            BowserRoomManager manager = new BowserRoomManager();
            // An empty list yields 1000; with 1000 and 1002 taken, the gap 1001 is chosen.
            Assert.Equal("1000", manager.GetNewPublicRoomName(new List<NetworkRoomInfo>()));
            Assert.Equal("1001", manager.GetNewPublicRoomName(new List<NetworkRoomInfo> { Room("1000"), Room("1002") }));
            Assert.Equal("1003", manager.GetNewPublicRoomName(new List<NetworkRoomInfo> { Room("1001") }));
        }

        [Fact]
        public void CodesAreSortedIntoPublicNumbersAndPrivateCodes()
        {
            BowserRoomManager manager = new BowserRoomManager();
            Assert.True(manager.IsValidPublicRoomNumber("1999"));
            Assert.False(manager.IsValidPublicRoomNumber("2000"));
            Assert.False(manager.IsValidPublicRoomNumber("abc"));
            // A five-character code is accepted as a private code and a four-character one is not.
            Assert.True(manager.IsValidPrivateRoomCode("04711"));
            Assert.False(manager.IsValidPrivateRoomCode("0471"));
        }

        [Fact]
        public void RoomListDeltasMergeIntoTheLatestList()
        {
            PhotonRoomList list = new PhotonRoomList();
            list.OnRoomListUpdate(new List<NetworkRoomInfo> { Room("1000"), Room("1001"), Room("1005", removed: true) });
            // The second update changes the count of 1000, removes 1001 and adds 1002; 1005
            // arrived already removed and never appears in the list.
            list.OnRoomListUpdate(new List<NetworkRoomInfo> { Room("1000", 7), Room("1001", removed: true), Room("1002") });
            Assert.Equal(new[] { "1000:7", "1002:1" }, list.GetLatestRoomList().Select(r => $"{r.Name}:{r.PlayerCount}").ToArray());
            list.Clear();
            Assert.Empty(list.GetLatestRoomList());
        }
    }
}
