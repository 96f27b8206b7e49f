/*
 * Answers block queries from per-actor-number flags held in memory, so the state lasts only as
 * long as this instance and is lost when it is replaced.
 */
using System.Collections.Generic;

namespace Bowser.Core
{
    // A simple placeholder blockmanager that only keeps block states locally and never reaches a backend
    public class PlaceholderBlockManager : IBlockPlayer
    {
        private readonly Dictionary<int, bool> isLocalPlayerBlockedBy;
        private readonly Dictionary<int, bool> hasLocalPlayerBlocked;

        public PlaceholderBlockManager()
        {
            this.isLocalPlayerBlockedBy = new Dictionary<int, bool>();
            this.hasLocalPlayerBlocked = new Dictionary<int, bool>();
        }

        public bool IsLocalPlayerBlockedByPlayer(PlayerManager.NetworkedPlayer player)
        {
            if (player != null && isLocalPlayerBlockedBy.TryGetValue(player.actorNumber, out bool blocked))
            {
                return blocked;
            }

            return false;
        }

        /// <summary>
        /// A null player or an actor number never set reads as not blocked, the same as an explicit
        /// false.
        /// </summary>
        public bool HasLocalPlayerBlockedPlayer(PlayerManager.NetworkedPlayer player)
        {
            if (player != null && hasLocalPlayerBlocked.TryGetValue(player.actorNumber, out bool blocked))
            {
                return blocked;
            }

            return false;
        }

        /// <summary>
        /// The player must not be null, and a later call overwrites the earlier flag for the same
        /// actor number.
        /// </summary>
        public void SetPlayerIsBlocked(PlayerManager.NetworkedPlayer player, bool isBlocked)
        {            
            hasLocalPlayerBlocked[player.actorNumber] = isBlocked;
        }

    }

}
