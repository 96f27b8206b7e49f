/*
 * Coarser platform families than the device list; Unknown is zero.
 */
namespace Bowser.Platform
{
    public enum BowserPlatformGroup
    {
        Unknown,
        OculusQuest,
        OculusRift,
        Desktop,
        SteamVR,
        Pico,
        ViveXR
    }
}
