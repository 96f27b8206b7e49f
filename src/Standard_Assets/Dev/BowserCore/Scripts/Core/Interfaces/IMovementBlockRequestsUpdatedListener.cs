/*
 * Notified when the set of movement block requests changes.
 */
namespace Bowser
{
    public interface IMovementBlockRequestsUpdatedListener
    {
        void OnBlockRequestsUpdated();
    }
}
