/*
 * Accepts grab trigger data for registration.
 */
namespace Bowser.Core
{
    public interface IGrabbableHandler
    {
        void RegisterGrabTrigger(GrabTriggerData seatTrigger);
    }
}
