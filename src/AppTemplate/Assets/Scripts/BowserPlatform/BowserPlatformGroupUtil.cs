/*
 * Picks one device per platform group, the reverse of GetGroup: for every listed group,
 * GetGroup(GetDefaultDevice(g)) returns g, e.g. OculusQuest → OculusQuest2 → OculusQuest. Unlisted
 * groups give Unknown.
 */
namespace Bowser.Platform {
	public static class BowserPlatformGroupUtil {
		public static BowserPlatformDevice GetDefaultDevice(this BowserPlatformGroup group) {
			switch (group) {
				case BowserPlatformGroup.Desktop:
					return BowserPlatformDevice.Desktop;
				case BowserPlatformGroup.OculusQuest:
					return BowserPlatformDevice.OculusQuest2;
				case BowserPlatformGroup.OculusRift:
					return BowserPlatformDevice.OculusRift;
				case BowserPlatformGroup.SteamVR:
					return BowserPlatformDevice.SteamVR;
				case BowserPlatformGroup.Pico:
					return BowserPlatformDevice.Pico4;
				case BowserPlatformGroup.ViveXR:
					return BowserPlatformDevice.ViveFocus3;
				default:
					return BowserPlatformDevice.Unknown;
			}
		}
	}

}
