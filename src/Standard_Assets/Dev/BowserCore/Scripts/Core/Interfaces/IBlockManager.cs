/*
 * Answers both directions of blocking between the local player and a player id.
 */
namespace Bowser.Core
{
    public interface IBlockManager
    {
        bool IsLocalPlayerBlockedByPlayer(string playerId);
        bool HasLocalPlayerBlockedPlayer(string playerId);
    }
}
