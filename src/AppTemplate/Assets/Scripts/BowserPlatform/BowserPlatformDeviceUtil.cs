/*
 * Maps each concrete device to its platform group as an extension method. Both Quest models share
 * OculusQuest and both Pico models share Pico, while any unlisted device falls to Unknown.
 */
namespace Bowser.Platform {
	public static class BowserPlatformDeviceUtil {
		public static BowserPlatformGroup GetGroup(this BowserPlatformDevice device) {
			switch (device) {
				case BowserPlatformDevice.Desktop:
					return BowserPlatformGroup.Desktop;
				case BowserPlatformDevice.OculusQuest1:
				case BowserPlatformDevice.OculusQuest2:
					return BowserPlatformGroup.OculusQuest;
				case BowserPlatformDevice.OculusRift:
					return BowserPlatformGroup.OculusRift;
				case BowserPlatformDevice.SteamVR:
					return BowserPlatformGroup.SteamVR;
				case BowserPlatformDevice.PicoNeo3:
				case BowserPlatformDevice.Pico4:
					return BowserPlatformGroup.Pico;
				case BowserPlatformDevice.ViveFocus3:
					return BowserPlatformGroup.ViveXR;
				default:
					return BowserPlatformGroup.Unknown;
			}
		}
	}
}
