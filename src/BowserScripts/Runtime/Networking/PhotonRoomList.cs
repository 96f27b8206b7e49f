/*
 * Keeps a running list of lobby rooms by merging the partial updates Photon sends.
 * ConvertToNetworkRoomInfo turns Photon's RoomInfo entries into NetworkRoomInfo objects.
 * OnRoomListUpdate applies those entries as a delta keyed by room name, and GetLatestRoomList
 * returns the merged result.
 */
using Photon.Realtime;
using System.Collections.Generic;

namespace Bowser
{
    public class PhotonRoomList
    {
        private List<NetworkRoomInfo> latestRoomList = new List<NetworkRoomInfo>();

        public void ConvertToNetworkRoomInfo(List<RoomInfo> photonRoomList, ref List<NetworkRoomInfo> result)
        {
            // result is cleared first, so it holds only this call's entries.
            result.Clear();

            foreach (var room in photonRoomList)
            {
                var networkRoom = new NetworkRoomInfo
                {
                    Name = room.Name,
                    PlayerCount = room.PlayerCount,
                    MaxPlayers = room.MaxPlayers,
                    IsOpen = room.IsOpen,
                    RemovedFromList = room.RemovedFromList
                };
                result.Add(networkRoom);
            }
        }

        /// <summary>
        /// For example, the list [A, B] with the delta [B removed, C] becomes [A, C]. A removal for
        /// a room not in the list is ignored, and an update for a known room replaces the stored
        /// entry.
        /// </summary>
        public void OnRoomListUpdate(List<NetworkRoomInfo> roomListDelta)
        {
            for (int i = 0; i < roomListDelta.Count; ++i)
            {
                var roomUpdate = roomListDelta[i];
                int currentIndex = latestRoomList.FindIndex(room => room.Name == roomUpdate.Name);
                if (currentIndex != -1)
                {
                    if (roomUpdate.RemovedFromList)
                    {
                        latestRoomList.RemoveAt(currentIndex);
                    }
                    else
                    {
                        latestRoomList[currentIndex] = roomUpdate;
                    }
                }
                else if (roomUpdate.RemovedFromList)
                {
                    // Do nothing.
                }
                else
                {
                    latestRoomList.Add(roomUpdate);
                }
            }
        }

        public List<NetworkRoomInfo> GetLatestRoomList()
        {
            // Returns the live list, not a copy, so later updates and Clear change what the caller
            // holds.
            return latestRoomList;
        }

        public void Clear()
        {
            latestRoomList.Clear();
        }
    }

}
