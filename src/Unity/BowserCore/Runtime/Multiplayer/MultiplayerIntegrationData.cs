/*
 * Component with debug hooks to exit a session or replay a deep link. Each hook forwards to a
 * delegate assigned elsewhere and does nothing while that delegate is unset.
 */
using System;
using UnityEngine;

namespace Bowser
{
    public class MultiplayerIntegrationData : MonoBehaviour
    {
        public DeepLinkData debugDeepLinkData;

        public Action bowserDebugExitSession;
        public Action<DeepLinkData> bowserDebugDeepLink;
        
        public void DebugDeepLink(DeepLinkData deepLinkData)
        {
            bowserDebugDeepLink?.Invoke(deepLinkData);
        }

        public void DebugBowserExitSession()
        {
            bowserDebugExitSession?.Invoke();
        }
    }
}
