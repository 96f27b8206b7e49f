/*
 * Shows or hides a talking indicator for one player.
 */
namespace Bowser.Core
{
    public interface ITalkingPlayerIconDisplay
    {
        void SetTalkingIconActive(bool isActive);
    }
}
