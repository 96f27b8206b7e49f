using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

namespace Bowser {

/// <summary>
/// Bowser's access to the XR devices: their poses, buttons, sticks and connection, and haptics.
/// The devices are tracked in the space of the main camera's parent (under the XR rig), or of the tracking
/// space an instance was made with; the poses read here are world poses. An instance also keeps its camera at
/// the headset's pose there (as the camera's tracked pose driver does in the entry scene) and can override
/// the device poses.
/// </summary>
public class BowserXR {
    /// <summary>
    /// Holds the callbacks given to SetConnectionCallbacks, per node. Only nodes listed here are
    /// matched on connection changes.
    /// </summary>
    private static readonly Dictionary<XRNode, (Action connected, Action disconnected)> connectionCallbacks = new();
    /// <summary>The device each node last reported: a disconnected one is no longer at its node.</summary>
    private static readonly Dictionary<XRNode, InputDevice> nodeDevices = new();
    private static bool listeningForConnections;
    /// <summary>
    /// These are static, so constructing an instance replaces the tracking space and override for
    /// every static call, including those made on behalf of earlier instances.
    /// </summary>
    private static Transform trackingSpace;
    private static IBowserXROverrideDeviceInputs overrideDeviceInputs;

    private readonly Transform cameraTransform;

    public BowserXR(Transform trackingSpace, GameObject mainCamera, IBowserXROverrideDeviceInputs overrideDeviceInputs) {
        BowserXR.trackingSpace = trackingSpace;
        BowserXR.overrideDeviceInputs = overrideDeviceInputs;
        cameraTransform = mainCamera.transform;
    }

    /// <summary>
    /// An explicit tracking space wins; otherwise the main camera's parent is looked up on each
    /// call.
    /// </summary>
    private static Transform TrackingSpace => trackingSpace != null ? trackingSpace : Camera.main?.transform.parent;

    /// <summary>As Unity's tracked pose driver: the camera takes the headset's pose while it is tracked.</summary>
    public void Tick() {
        if (GetDeviceBool(RGXR_Device.Head, RGXR_Bool.HasDevicePosition)) {
            // The pose is set as local, relative to the tracking space, so it agrees with
            // GetDeviceVector3 only when the camera's parent is that space. An untracked headset
            // leaves the camera at its last pose.
            cameraTransform.localPosition = GetFeature(RGXR_Device.Head, CommonUsages.devicePosition);
            cameraTransform.localRotation = GetFeature(RGXR_Device.Head, CommonUsages.deviceRotation);
        }
    }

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

    /// <summary>
    /// No node for the device, or a feature it can't read, gives default(T): false, zero, a zero
    /// vector, or an all-zero quaternion.
    /// </summary>
    private static T GetFeature<T>(RGXR_Device device, InputFeatureUsage<T> usage) {
        if (TryGetNode(device, out XRNode node) && InputDevices.GetDeviceAtXRNode(node).TryGetFeatureValue(usage, out T value)) {
            return value;
        }
        return default;
    }

    public static float GetDeviceFloat(RGXR_Device device, RGXR_Float kind) {
        // Any kind but GripAxis reads the trigger.
        return GetFeature(device, kind == RGXR_Float.GripAxis ? CommonUsages.grip : CommonUsages.trigger);
    }

    /// <summary>HasDevicePosition: the device is connected and tracked.</summary>
    public static bool GetDeviceBool(RGXR_Device device, RGXR_Bool kind) {
        return GetFeature(device, CommonUsages.isTracked);
    }

    /// <summary>The device's world position.</summary>
    public static Vector3 GetDeviceVector3(RGXR_Device device, RGXR_Vector3 kind) {
        Vector3 position = GetFeature(device, CommonUsages.devicePosition);
        // This converts from tracking space to world, scale included. Example: space at (0, 1, 0),
        // unrotated, unit scale; a device at (0, 1.6, 0.2) gives (0, 2.6, 0.2).
        position = TrackingSpace != null ? TrackingSpace.TransformPoint(position) : position;
        // The override receives the world value and may replace it.
        return overrideDeviceInputs?.IsOverrideActive == true ? overrideDeviceInputs.GetDeviceVector3(device, position) : position;
    }

    /// <summary>The device's world rotation; identity for no device.</summary>
    public static Quaternion GetDeviceQuaternion(RGXR_Device device, RGXR_Quaternion kind) {
        // Checked first because default(Quaternion) is all zeros, not identity.
        if (!TryGetNode(device, out _)) {
            return Quaternion.identity;
        }
        Quaternion rotation = GetFeature(device, CommonUsages.deviceRotation);
        rotation = TrackingSpace != null ? TrackingSpace.rotation * rotation : rotation;
        return overrideDeviceInputs?.IsOverrideActive == true ? overrideDeviceInputs.GetDeviceQuaternion(device, rotation) : rotation;
    }

    public static Quaternion GetDeviceQuaternion(RGXR_Device device) {
        return GetDeviceQuaternion(device, RGXR_Quaternion.Device);
    }

    public static Vector2 GetDeviceVector2(RGXR_Device device, RGXR_Vector2 kind) {
        return GetRawDeviceVector2(device);
    }

    /// <summary>The controller's stick; zero for no device.</summary>
    public static Vector2 GetRawDeviceVector2(RGXR_Device device) {
        return GetFeature(device, CommonUsages.primary2DAxis);
    }

    /// <summary>The headset's current place and heading become the centre of the tracking space.</summary>
    public static void Recenter() {
        InputTracking.Recenter();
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
        // Either callback alone is stored with the other as null, which is skipped when invoked.
        connectionCallbacks[node] = (onConnected, onDisconnected);
        // Snapshot of the device now at the node. After a disconnect the node no longer reports
        // it, so the disconnect is matched against this.
        nodeDevices[node] = InputDevices.GetDeviceAtXRNode(node);
        // The event handlers are added once; later calls only change the dictionaries.
        if (!listeningForConnections) {
            listeningForConnections = true;
            InputDevices.deviceConnected += inputDevice => OnConnectionChanged(inputDevice, true);
            InputDevices.deviceDisconnected += inputDevice => OnConnectionChanged(inputDevice, false);
        }
    }

    private static void OnConnectionChanged(InputDevice inputDevice, bool connected) {
        foreach (var pair in connectionCallbacks) {
            // A connect matches the device the node reports now and records it; a disconnect
            // matches the recorded one. Only the first matching node is notified.
            if ((connected ? InputDevices.GetDeviceAtXRNode(pair.Key) : nodeDevices[pair.Key]).Equals(inputDevice)) {
                nodeDevices[pair.Key] = inputDevice;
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
