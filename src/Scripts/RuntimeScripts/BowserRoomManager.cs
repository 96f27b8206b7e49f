/*
 * Tracks public rooms by number from incremental room list updates, and derives from them both the
 * list shown to players and free room numbers. CheckForRoomListUpdate is the only method that adds
 * or removes tracked rooms and rebuilds the display list; GetNewPublicRoomName and
 * GetFirstPublicRoomAvailable read that state. Public room numbers are integers from 1000 to 1999,
 * and all other room names are ignored.
 */
using System;
using System.Collections.Generic;
using InspectorToolkit;
namespace Bowser {
    public class BowserRoomManager {
        private readonly Dictionary<int, NetworkRoomInfo> roomNumberToRoomInfo = new Dictionary<int, NetworkRoomInfo>();
        private readonly List<int> activeRoomNumbers = new List<int>();
        /// <summary>
        /// Rebuilt on each update and returned directly, so a caller holding the returned list sees
        /// it change on the next update.
        /// </summary>
        private readonly List<RoomDisplayInfo> roomsToDisplay = new List<RoomDisplayInfo>();
        public string GetNewPublicRoomName(List<NetworkRoomInfo> updatedRoomList, int floor = -1) {
            CheckForRoomListUpdate(updatedRoomList);
            return GetNewPublicRoomName(floor);
        }
        /// <summary>
        /// Returns the first gap in the sorted numbers, counting up from the floor's base number
        /// (index 0). For example, with rooms base, base+1 and base+3 it returns base+2. With no
        /// rooms it returns base; with no gap it returns the number after the last one, up to
        /// base+999. All tracked numbers are compared, so they are assumed to belong to that floor.
        /// </summary>
        private string GetNewPublicRoomName(int floor = -1) {
            activeRoomNumbers.Sort();
            int maxRoomNumberForFloor = GetFullRoomNumberFromIndex(999, floor);
            int newRoomNumber = GetFullRoomNumberFromIndex(0, floor) - 1;
            for (int i = 0; i < activeRoomNumbers.Count; i++) {
                newRoomNumber = GetFullRoomNumberFromIndex(i, floor);
                if (newRoomNumber != activeRoomNumbers[i]) {
                    return newRoomNumber.ToString();
                }
            }
            newRoomNumber++;
            if (newRoomNumber <= maxRoomNumberForFloor) {
                return newRoomNumber.ToString();
            }
            BowserLog.LogError($"Could not create public room name, all allowed instance names already in use!");
            return string.Empty;
        }
        /// <summary>
        /// Floors below 1, including the default -1, count as floor 1.
        /// </summary>
        private int GetFullRoomNumberFromIndex(int index, int floor) {
            floor = Math.Max(floor, 1);
            return (BowserApplication.MAX_PUBLIC_ROOM_INSTANCES_PER_FLOOR * floor) + index;
        }
        /// <summary>
        /// Applies a change list. Entries whose name is not a public number are skipped, removed
        /// entries drop out, known ones are overwritten and new ones are added. The display list
        /// then shows all tracked rooms in number order. With none, it shows an empty room 1000;
        /// when all are full, it adds an empty room with the next free number.
        /// </summary>
        public List<RoomDisplayInfo> CheckForRoomListUpdate(List<NetworkRoomInfo> roomList) {
            for (int i = 0; i < roomList.Count; i++) {
                NetworkRoomInfo roomInfo = roomList[i];
                if (!int.TryParse(roomInfo.Name, out int roomNumber) || !IsValidPublicRoomNumber(roomNumber)) {
                    continue;
                }
                bool roomExists = roomNumberToRoomInfo.ContainsKey(roomNumber);
                if (roomInfo.RemovedFromList) {
                    if (roomExists) {
                        roomNumberToRoomInfo.Remove(roomNumber);
                        activeRoomNumbers.Remove(roomNumber);
                    }
                    continue;
                }

                if (roomExists) {
                    roomNumberToRoomInfo[roomNumber] = roomInfo;
                    continue;
                }

                roomNumberToRoomInfo.Add(roomNumber, roomInfo);
                activeRoomNumbers.Add(roomNumber);
            }
            activeRoomNumbers.Sort();
            bool anyRoomHasSpace = false;
            roomsToDisplay.Clear();
            for (int i = 0; i < activeRoomNumbers.Count; i++) {
                NetworkRoomInfo room = roomNumberToRoomInfo[activeRoomNumbers[i]];
                roomsToDisplay.Add(new RoomDisplayInfo() { roomNumber = room.Name, playerCount = room.PlayerCount, maxPlayers = room.MaxPlayers});
                if (room.PlayerCount < room.MaxPlayers) {
                    anyRoomHasSpace = true;
                }
            }

            if (roomsToDisplay.Count == 0) {
                roomsToDisplay.Add(new RoomDisplayInfo() {roomNumber = 1000.ToString(), playerCount = 0,  maxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT});
            } else if (!anyRoomHasSpace) {
                string nextAvailableRoomNumber = GetNewPublicRoomName();
                if (!nextAvailableRoomNumber.IsNullOrEmpty()) {
                    roomsToDisplay.Add(new RoomDisplayInfo() {roomNumber = nextAvailableRoomNumber, playerCount = 0, maxPlayers = BowserApplication.ROOM_MAX_PLAYER_COUNT});
                }
            }

            return roomsToDisplay;
        }
        public bool PublicRoomExists(List<NetworkRoomInfo> updatedRoomList, string roomName) {
            return updatedRoomList.Exists(x => x.Name == roomName);
        }
        public bool IsValidPublicRoomNumber(string room) {
            // A string that does not parse yields 0 and is therefore rejected.
            int.TryParse(room, out int roomNumber);
            return IsValidPublicRoomNumber(roomNumber); 
        }
        public bool IsValidPublicRoomNumber(int number) {
            if (number >= 1000 && number < 2000) {
                return true;
            }
            return false; 
        }

        public int ExtractFloorFromPublicRoomNumber(int roomNumber) {
            return roomNumber / BowserApplication.MAX_PUBLIC_ROOM_INSTANCES_PER_FLOOR;
        }
        /// <summary>
        /// Only the length is checked, not the characters, and a null code throws.
        /// </summary>
        public bool IsValidPrivateRoomCode(string code) {
            if (code.Length == BowserApplication.PRIVATE_ROOM_CODE_LENGTH) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the display list from the last update, so it can return the placeholder room 1000
        /// or the extra free room added there. The name is empty when no number is free.
        /// </summary>
        public string GetFirstPublicRoomAvailable() {
            for (int i = 0; i < roomsToDisplay.Count; i++) {
                RoomDisplayInfo room = roomsToDisplay[i];
                if (room.playerCount < room.maxPlayers) {
                    return room.roomNumber;
                }
            }
            return GetNewPublicRoomName();
        }
    }}
