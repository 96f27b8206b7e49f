/*
 * Detects the running platform: GetPlatformInfo first chooses a group and then resolves the device
 * within that group. Group detection only separates mobile builds, reported as OculusQuest, from
 * everything else, reported as OculusRift with a warning.
 */
using System;
using UnityEngine;

namespace Bowser.Platform
{
    public static class BowserPlatformUtil
    {
        public static BowserPlatformInfo GetPlatformInfo() {
            var info = new BowserPlatformInfo();
            info.group = GetPlatformGroup();
            info.device = GetPlatformDevice(info.group);
            return info;
        }

        private static BowserPlatformGroup GetPlatformGroup() {
            if (Application.isMobilePlatform) {
                return BowserPlatformGroup.OculusQuest;
            }
            Debug.LogWarning($"BowserPlatformUtil.GetPlatformGroup could not determine platform - returning Rift");
            return BowserPlatformGroup.OculusRift;
        }

        private static BowserPlatformDevice GetPlatformDevice(BowserPlatformGroup group) {
            switch (group) {
                case BowserPlatformGroup.OculusQuest:
                    // Only an exact match on this device name counts as the first model; any other
                    // device name in this group yields OculusQuest2.
                    if (SystemInfo.deviceName.Equals("Oculus Quest")) {
                        return BowserPlatformDevice.OculusQuest1;
                    }
                    return BowserPlatformDevice.OculusQuest2;
                case BowserPlatformGroup.OculusRift:
                    return BowserPlatformDevice.OculusRift;
                case BowserPlatformGroup.SteamVR:
                    return BowserPlatformDevice.SteamVR;
                case BowserPlatformGroup.Desktop:
                    return BowserPlatformDevice.Desktop;
                case BowserPlatformGroup.Pico:
                    // Either spelling of the Neo 3 name is accepted as a substring; every other
                    // name in the Pico group is taken as Pico4.
                    if (SystemInfo.deviceName.Contains("Pico Neo3") ||  SystemInfo.deviceName.Contains("Pico Neo 3")) {
                        return BowserPlatformDevice.PicoNeo3;
                    } else {
                        return BowserPlatformDevice.Pico4;
                    }
                case BowserPlatformGroup.ViveXR:
                    return BowserPlatformDevice.ViveFocus3;
                // Unknown, or any group value not listed, has no device, so it throws instead of
                // returning BowserPlatformDevice.Unknown.
                case BowserPlatformGroup.Unknown:
                default:
                    throw new Exception($"GetPlatformDevice for group '{group}' failed - no supported device");
            }
        }
    }
}
