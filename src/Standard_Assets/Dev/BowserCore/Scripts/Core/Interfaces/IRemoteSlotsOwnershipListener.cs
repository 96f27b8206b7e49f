/*
 * Notified when a seat slot is claimed or released for a remote player's actor number.
 */
namespace Bowser.SeatSystem
{
    public interface IRemoteSlotsOwnershipListener
    {
        void OnSlotClaimedForRemotePlayer(int groupIndex, int slotIndex, int actorNumber);
        void OnSlotRemovedForRemotePlayer(int groupIndex, int slotIndex, int actorNumber);
    }
}
