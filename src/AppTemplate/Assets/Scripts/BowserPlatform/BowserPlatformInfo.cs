/*
 * Pairs a platform group with a device; ToString prints both fields on one bracketed line.
 */
namespace Bowser.Platform {
    public struct BowserPlatformInfo {
        public BowserPlatformGroup group;
        public BowserPlatformDevice device;
        
        public override string ToString() {
            return $"[BowserPlatformInfo group={group} device={device}]";
        }
    }
}
