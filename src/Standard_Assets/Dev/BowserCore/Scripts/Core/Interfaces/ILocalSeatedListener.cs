/*
 * Local seating callbacks by group and slot index: before sitting, standing or changing seats, and
 * after sitting or standing.
 */
namespace Bowser.SeatSystem
{
    public interface ILocalSeatedListener
    {
        void OnLocallyWillSitDown(int groupIndex, int slotIndex);
        void OnLocallyWillStandUp(int groupIndex, int slotIndex);
        void OnWillChangeSeats(int toGroupIndex, int toSlotIndex);
        void OnLocallySatDown(int groupIndex, int slotIndex);
        void OnLocallyStoodUp(int groupIndex, int slotIndex);
    }
}
