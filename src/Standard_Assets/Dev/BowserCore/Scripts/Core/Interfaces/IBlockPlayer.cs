/*
 * Block queries keyed by networked player objects rather than ids, plus a setter for block state.
 */
namespace Bowser.Core
{
    public interface IBlockPlayer
    {
        bool IsLocalPlayerBlockedByPlayer(PlayerManager.NetworkedPlayer player);
        bool HasLocalPlayerBlockedPlayer(PlayerManager.NetworkedPlayer player);
        void SetPlayerIsBlocked(PlayerManager.NetworkedPlayer player, bool isBlocked);
    }
}
