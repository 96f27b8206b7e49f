/*
 * Two-axis reading kinds; JOYSTICK has the same value as Stick.
 */
namespace Bowser {

public enum RGXR_Vector2 {
    Stick,
    JOYSTICK = Stick
}

}
