/*
 * Callback receiving whether a player was blocked or unblocked.
 */
namespace Bowser.Core
{
    public interface IBlockTracking
    {
        void OnBlockedPlayer(bool blocked);
    }
}
