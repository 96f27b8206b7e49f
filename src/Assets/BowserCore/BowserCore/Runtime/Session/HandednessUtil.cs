namespace Bowser {

public static class HandednessUtil {
    /// <summary>The side of a controller; Invalid for any other device.</summary>
    public static Handedness FromDevice(RGXR_Device device) {
        switch (device) {
            case RGXR_Device.LeftController:
                return Handedness.Left;
            case RGXR_Device.RightController:
                return Handedness.Right;
            default:
                return Handedness.Invalid;
        }
    }
}

}
