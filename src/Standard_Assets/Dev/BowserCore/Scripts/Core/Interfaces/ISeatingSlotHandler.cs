/*
 * Seat slot contract addressed by group and slot index. It seats or moves the local player,
 * toggles grabbability, nameplates and abandon buttons, and reports group and seat counts.
 */
using System;

namespace Bowser.SeatSystem
{
    public interface ISeatingSlotHandler
    {
        void SetListeners(Action<int, int> onSeatGrabbed, Action<int, int> onAbandonSeatPressed);
        bool IsLocalPlayerSeatedAt(int groupIndex, int slotIndex);
        void SeatLocalPlayer(int groupIndex, int slotIndex);
        void SetSeatGrabbableLocally(int groupIndex, int slotIndex, bool enabled);
        void UpdateSeatNamePlateIfNeeded(int groupIndex, int slotIndex, string playerName, bool slotVacant);
        void SetSeatAbandonButtonEnabledIfNeeded(int groupIndex, int slotIndex, bool enabled);
        /// <summary>
        /// Parameter order is both groups then both slots, unlike the group-then-slot pairs
        /// elsewhere.
        /// </summary>
        void ChangeLocalPlayerSeat(int fromGroupIndex, int toGroupIndex, int fromSlotIndex, int toSlotIndex);
        int GetSeatingGroupsCount();
        int GetSeatsCount(int groupIndex);
    }
}
