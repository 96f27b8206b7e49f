/*
 * Keeps a set of mute reasons per actor number; a player counts as muted while any reason is
 * present.
 */
using System.Collections.Generic;

namespace Bowser.Core
{
    public class MuteRequestManager
    {
        Dictionary<int, HashSet<string>> setMuteReasons = new Dictionary<int, HashSet<string>>();

        public bool IsPlayerMuted(int actorNumber)
        {
            var muteReasons = GetMuteReasons(actorNumber);
            return muteReasons.Count > 0;
        }

        /// <summary>
        /// Adding a reason already present or removing an absent one changes nothing, since HashSet
        /// ignores both.
        /// </summary>
        public void SetPlayerMuted(int actorNumber, bool isMuted, string muteReason)
        {
            var muteReasons = GetMuteReasons(actorNumber);
            if (isMuted)
            {
                muteReasons.Add(muteReason);
            }
            else
            {
                muteReasons.Remove(muteReason);
            }
        }

        /// <summary>
        /// Creates an empty set on first use, so a query for an unknown actor adds an entry and
        /// reports unmuted.
        /// </summary>
        private HashSet<string> GetMuteReasons(int actorNumber)
        {
            if (!setMuteReasons.ContainsKey(actorNumber))
            {
                setMuteReasons[actorNumber] = new HashSet<string>();
            }

            return setMuteReasons[actorNumber];
        }
    }
}
