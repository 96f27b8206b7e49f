/*
 * Notified when a seat slot is claimed for or removed from the local player.
 */
namespace Bowser.SeatSystem
{
    public interface ILocalSlotsOwnershipListener
    {
        void OnSlotClaimedForLocalPlayer(int groupIndex, int slotIndex);
        void OnSlotRemovedForLocalPlayer(int groupIndex, int slotIndex);
    }
}
