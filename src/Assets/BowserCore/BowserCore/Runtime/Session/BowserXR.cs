using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Bowser {

/// <summary>
/// Bowser's access to the XR devices: their poses, buttons and connection, and haptics.
/// </summary>
public class BowserXR {
    private static readonly Dictionary<XRNode, (Action connected, Action disconnected)> connectionCallbacks = new();
    private static bool listeningForConnections;

    private static bool TryGetNode(RGXR_Device device, out XRNode node) {
        switch (device) {
            case RGXR_Device.Head:
                node = XRNode.Head;
                return true;
            case RGXR_Device.LeftController:
                node = XRNode.LeftHand;
                return true;
            case RGXR_Device.RightController:
                node = XRNode.RightHand;
                return true;
            default:
                node = default;
                return false;
        }
    }

    private static T GetFeature<T>(RGXR_Device device, InputFeatureUsage<T> usage) {
        if (TryGetNode(device, out XRNode node) && InputDevices.GetDeviceAtXRNode(node).TryGetFeatureValue(usage, out T value)) {
            return value;
        }
        return default;
    }

    public static float GetDeviceFloat(RGXR_Device device, RGXR_Float kind) {
        return GetFeature(device, kind == RGXR_Float.GripAxis ? CommonUsages.grip : CommonUsages.trigger);
    }

    /// <summary>HasDevicePosition: the device is connected and tracked.</summary>
    public static bool GetDeviceBool(RGXR_Device device, RGXR_Bool kind) {
        return GetFeature(device, CommonUsages.isTracked);
    }

    public static Vector3 GetDeviceVector3(RGXR_Device device, RGXR_Vector3 kind) {
        return GetFeature(device, CommonUsages.devicePosition);
    }

    public static Quaternion GetDeviceQuaternion(RGXR_Device device, RGXR_Quaternion kind) {
        return TryGetNode(device, out _) ? GetFeature(device, CommonUsages.deviceRotation) : Quaternion.identity;
    }

    /// <summary>One pair of callbacks a device; null clears them.</summary>
    public static void SetConnectionCallbacks(RGXR_Device device, Action onConnected, Action onDisconnected) {
        if (!TryGetNode(device, out XRNode node)) {
            return;
        }
        if (onConnected == null && onDisconnected == null) {
            connectionCallbacks.Remove(node);
            return;
        }
        connectionCallbacks[node] = (onConnected, onDisconnected);
        if (!listeningForConnections) {
            listeningForConnections = true;
            InputDevices.deviceConnected += inputDevice => OnConnectionChanged(inputDevice, true);
            InputDevices.deviceDisconnected += inputDevice => OnConnectionChanged(inputDevice, false);
        }
    }

    private static void OnConnectionChanged(InputDevice inputDevice, bool connected) {
        foreach (var pair in connectionCallbacks) {
            if (InputDevices.GetDeviceAtXRNode(pair.Key).Equals(inputDevice)) {
                (connected ? pair.Value.connected : pair.Value.disconnected)?.Invoke();
                return;
            }
        }
    }

    public static void PlayHaptics(RGXR_Device device, float amplitude, float seconds) {
        if (TryGetNode(device, out XRNode node)) {
            InputDevices.GetDeviceAtXRNode(node).SendHapticImpulse(0, amplitude, seconds);
        }
    }
}

}
