namespace Bowser {

/// <summary>
/// The tracked XR devices: the headset and the two controllers. Several names stand for each.
/// </summary>
public enum RGXR_Device {
    /// <summary>
    /// Aliases share one value, so a case on one matches all of them; Invalid is the default.
    /// </summary>
    Invalid = 0,
    None = Invalid,
    Unassigned = Invalid,
    Head = 1,
    Hmd = Head,
    Headset = Head,
    LeftController = 2,
    Left = LeftController,
    LeftHand = LeftController,
    LEFT_CONTROLLER = LeftController,
    RightController = 3,
    Right = RightController,
    RightHand = RightController,
    RIGHT_CONTROLLER = RightController,
}

}
