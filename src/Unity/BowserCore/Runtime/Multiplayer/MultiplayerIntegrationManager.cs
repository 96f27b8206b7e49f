/*
 * Wraps a platform multiplayer integration and forwards Setup, Tick, Stop, the invite check and
 * the invite panel to it. The field is null when the constructor runs, so the constructor installs
 * FallbackMultiplayerIntegration. That fallback cannot invite and does nothing on every other
 * call.
 */
using Bowser.Core;
using UnityEngine;

namespace Bowser
{
    public class MultiplayerIntegrationManager
    {
        private IPlatformMultiplayerIntegration multiplayerIntegration;
        
        public MultiplayerIntegrationManager(MultiplayerIntegrationData data, BowserIntegration bowserIntegration, IMultiplayerIntegrationListener listener)
        {
            if (multiplayerIntegration == null)
            {
                Debug.Log("[MultiplayerManager] no multiplayer integration found for this platform, reverting to placeholder!");
                multiplayerIntegration = new FallbackMultiplayerIntegration();
            }
        }

        public void Setup()
        {
            multiplayerIntegration.Setup();
        }
        
        public void Tick()
        {
            multiplayerIntegration.Tick();
        }

        /// <summary>
        /// After Stop the field is null, so any later call on this manager throws a
        /// NullReferenceException.
        /// </summary>
        public void Stop()
        {
            multiplayerIntegration.Stop();
            multiplayerIntegration = null;
        }

        public bool CanInvitePlayer()
        {
            return multiplayerIntegration.CanInvitePlayer();
        }
        
        public void ShowPlatformInvitePanel()
        {
            multiplayerIntegration.ShowPlatformInvitePanel();
        }

        /// <summary>
        /// Setup is not declared here, so the interface's empty default body runs.
        /// </summary>
        public class FallbackMultiplayerIntegration : IPlatformMultiplayerIntegration
        {
            public bool CanInvitePlayer()
            {
                return false;
            }

            public void ShowPlatformInvitePanel()
            {
    
            }
            
            public void Stop()
            {
    
            }

            public void Tick()
            {
    
            }
        }
    }
}
