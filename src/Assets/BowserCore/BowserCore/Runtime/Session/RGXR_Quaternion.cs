/*
 * Rotation reading kinds; Device and PoseRotation share DeviceRotation's value.
 */
namespace Bowser {

public enum RGXR_Quaternion {
    DeviceRotation,
    Device = DeviceRotation,
    PoseRotation = DeviceRotation
}

}
