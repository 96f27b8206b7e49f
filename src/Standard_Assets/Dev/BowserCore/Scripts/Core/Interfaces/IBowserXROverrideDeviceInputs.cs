using UnityEngine;

namespace Bowser
{
    public interface IBowserXROverrideDeviceInputs
    {
        bool IsOverrideActive { get; }
        Vector3 GetDeviceVector3(TELDEREX_Device device, Vector3 newPosition);
        Quaternion GetDeviceQuaternion(TELDEREX_Device device, Quaternion newRotation);
    }
}
