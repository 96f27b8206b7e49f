/*
 * Kinds of analog float reading: the grip and trigger axes.
 */
namespace Bowser {

public enum RGXR_Float {
    GripAxis, TriggerAxis
}

}
