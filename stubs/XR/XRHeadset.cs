// Stand-in for the XR device (headset): whether its runtime has been started. The host part may read
// it; the project's XRPluginManager starts and stops it.
namespace UnityEngine.XR
{
    public static class XRHeadset
    {
        public static bool IsRunning { get; private set; }

        public static void Start() => IsRunning = true;

        public static void Stop() => IsRunning = false;
    }
}
