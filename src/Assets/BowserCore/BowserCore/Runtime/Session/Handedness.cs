/*
 * Which hand a controller is in; Invalid for any other device.
 */
namespace Bowser {

public enum Handedness {
    Invalid,
    Left,
    Right
}

}
