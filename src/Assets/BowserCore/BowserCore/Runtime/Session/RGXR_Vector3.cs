/*
 * Position reading kinds; Device and PosePosition share DevicePosition's value.
 */
namespace Bowser {

public enum RGXR_Vector3 {
    DevicePosition,
    Device = DevicePosition,
    PosePosition = DevicePosition
}

}
