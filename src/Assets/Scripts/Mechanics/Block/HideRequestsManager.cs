/*
 * Keeps the wrapped IHideable hidden while any named request source is active, so callers hide it
 * independently; a source added twice is stored once and one show request removes it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Bowser.Core
{
    public class HideRequestsManager
    {
        private IHideable hideable;
        private List<string> hideRequests = new List<string>();

        public HideRequestsManager(IHideable hideable)
        {
            this.hideable = hideable;
        }

        public void SetHideRequest(bool hide, string requestSource)
        {
            if (hide)
            {
                if (!hideRequests.Contains(requestSource))
                {
                    hideRequests.Add(requestSource);
                }
            }
            else
            {
                hideRequests.Remove(requestSource);
            }

            Refresh();
        }

        /// <summary>
        /// Hidden when at least one request remains, shown when none do.
        /// </summary>
        public void Refresh()
        {
            hideable.Hide(hideRequests.Count > 0);
        }

        public void ResetHideRequestsAndShow()
        {
            hideRequests.Clear();
            hideable.Hide(false);
        }
    }
}
