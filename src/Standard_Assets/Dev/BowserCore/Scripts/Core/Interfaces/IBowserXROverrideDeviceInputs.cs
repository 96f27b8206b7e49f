/*
 * When active, lets an override replace a tracked device's incoming position and rotation values.
 */
using UnityEngine;

namespace Bowser
{
    public interface IBowserXROverrideDeviceInputs
    {
        bool IsOverrideActive { get; }
        Vector3 GetDeviceVector3(RGXR_Device device, Vector3 newPosition);
        Quaternion GetDeviceQuaternion(RGXR_Device device, Quaternion newRotation);
    }
}
