namespace Bowser {

public static class RGXR_DeviceExtensions {
    /// <summary>The controller in the other hand; any other device stays as it is.</summary>
    public static RGXR_Device GetOppositeController(this RGXR_Device device) {
        switch (device) {
            case RGXR_Device.LeftController:
                return RGXR_Device.RightController;
            case RGXR_Device.RightController:
                return RGXR_Device.LeftController;
            default:
                return device;
        }
    }

    /// <summary>The device's stick, as BowserXR.GetDeviceVector2 reads it.</summary>
    public static UnityEngine.Vector2 GetDeviceVector2(this RGXR_Device device, RGXR_Vector2 kind) {
        return BowserXR.GetDeviceVector2(device, kind);
    }
}

}
