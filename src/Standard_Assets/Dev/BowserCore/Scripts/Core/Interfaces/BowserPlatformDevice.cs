/*
 * Names headset models and desktop; Unknown is the default zero value.
 */
namespace Bowser.Platform
{
    public enum BowserPlatformDevice
    {
        Unknown,
        OculusQuest1,
        OculusQuest2,
        OculusRift,
        Desktop,
        SteamVR,
        PicoNeo3,
        Pico4,
        ViveFocus3
    }
}
