/*
 * Tracks reasons, as strings, for blocking movement and turning in two separate sets, and reports
 * changes to a single listener. A caller adds a reason to block and removes the same string to
 * unblock. A method stays blocked while any of its reasons remains, so independent systems can
 * block without clearing each other.
 */
using System.Collections.Generic;

namespace Bowser
{
    public class MovementBlockRequestManager
    {
        private IMovementBlockRequestsUpdatedListener movementBlockRequestsUpdatedListener;

        private readonly HashSet<string> movementBlockedReasons = new HashSet<string>();
        private readonly HashSet<string> turningBlockedReasons = new HashSet<string>();

        public void SetBlockRequestListener(IMovementBlockRequestsUpdatedListener newMovementBlockRequestsUpdatedListener)
        {
            movementBlockRequestsUpdatedListener = newMovementBlockRequestsUpdatedListener;
        }

        /// <summary>
        /// The flags select the sets, so All adds the reason to both. The listener is notified only
        /// if some set changed, so adding an existing reason again is silent.
        /// </summary>
        public void AddBlockReason(MovementManager.MovementMethod movementMethod, string reason)
        {
            bool addedBlockReason = false;

            if (movementMethod.HasFlag(MovementManager.MovementMethod.Movement))
            {
                addedBlockReason |= movementBlockedReasons.Add(reason);
            }
            if (movementMethod.HasFlag(MovementManager.MovementMethod.Turning))
            {
                addedBlockReason |= turningBlockedReasons.Add(reason);
            }

            if (addedBlockReason)
            {
                movementBlockRequestsUpdatedListener?.OnBlockRequestsUpdated();
            }
        }

        /// <summary>
        /// Removing a reason that was never added changes nothing and notifies no one.
        /// </summary>
        public void RemoveBlockReason(MovementManager.MovementMethod movementMethod, string reason)
        {
            bool removedBlockReason = false;

            if (movementMethod.HasFlag(MovementManager.MovementMethod.Movement))
            {
                removedBlockReason |= movementBlockedReasons.Remove(reason);
            }
            if (movementMethod.HasFlag(MovementManager.MovementMethod.Turning))
            {
                removedBlockReason |= turningBlockedReasons.Remove(reason);
            }

            if (removedBlockReason)
            {
                movementBlockRequestsUpdatedListener?.OnBlockRequestsUpdated();
            }
        }

        /// <summary>
        /// Movement is checked first, so for All only the movement set answers: with only a turning
        /// reason present, All returns false.
        /// </summary>
        public bool IsMovementTypeBlocked(MovementManager.MovementMethod movementMethod)
        {
            if (movementMethod.HasFlag(MovementManager.MovementMethod.Movement))
            {
                return movementBlockedReasons.Count > 0;
            }
            if (movementMethod.HasFlag(MovementManager.MovementMethod.Turning))
            {
                return turningBlockedReasons.Count > 0;
            }
            return false;
        }
    }
}
