/*
 * Kinds of boolean device reading; only device-position availability exists.
 */
namespace Bowser {

public enum RGXR_Bool {
    HasDevicePosition
}

}
