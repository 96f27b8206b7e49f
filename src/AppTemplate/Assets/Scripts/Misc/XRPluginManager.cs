using UnityEngine;
using UnityEngine.XR;

namespace Bowser
{
    /// <summary>
    /// Starts and stops the XR runtime of the headset for the scene that owns it.
    /// </summary>
    public class XRPluginManager
    {
        public void InitializeXRSynchronously(bool restartIfRunning) {
            if (XRHeadset.IsRunning && !restartIfRunning) {
                return;
            }
            XRHeadset.Stop();
            XRHeadset.Start();
            Debug.Log("[XRPluginManager] XR started");
        }

        public void Stop(bool isQuitting) {
            if (!XRHeadset.IsRunning) {
                return;
            }
            XRHeadset.Stop();
            Debug.Log($"[XRPluginManager] XR stopped, quitting: {isQuitting}");
        }
    }
}
