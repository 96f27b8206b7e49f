/*
 * Single query whether the player with an actor number is muted.
 */
namespace Bowser.Core
{
    public interface IPlayerMuted
    {
        bool IsPlayerMuted(int actorNumber);
    }
}
