// Stand-in for Unity's XR input (UnityEngine.XR InputDevices): the headset and the two controllers, whose
// connection, tracking, pose, grip/trigger axes and stick the host part sets; connection changes are raised
// as deviceConnected/deviceDisconnected; haptic impulses sent to a device are recorded. Poses are in the
// tracking space, whose centre InputTracking.Recenter moves to the headset's place and heading.
// TrackedPoseDriver (UnityEngine.SpatialTracking) puts a camera at the headset's pose.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { Head = 3, LeftHand = 4, RightHand = 5 }

    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string name) { this.name = name; }
        public string name { get; }
    }

    public static class CommonUsages
    {
        public static readonly InputFeatureUsage<bool> isTracked = new InputFeatureUsage<bool>("IsTracked");
        public static readonly InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition");
        public static readonly InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
        public static readonly InputFeatureUsage<float> grip = new InputFeatureUsage<float>("Grip");
        public static readonly InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
        public static readonly InputFeatureUsage<Vector2> primary2DAxis = new InputFeatureUsage<Vector2>("Primary2DAxis");
    }

    public struct InputDevice : IEquatable<InputDevice>
    {
        internal InputDevice(XRNode node) { this.node = node; }
        private readonly XRNode node;

        private XRDeviceState State => XRInput.Device(node);
        public bool isValid => node != default && State.connected;

        /// <summary>False while the device is not connected; a feature the host never set reads as its default.</summary>
        public bool TryGetFeatureValue<T>(InputFeatureUsage<T> usage, out T value)
        {
            value = State.values.TryGetValue(usage.name, out object v) ? (T)XRInput.FromCentre(v) : default;
            // While connected this returns true even for a feature the host never set, unlike
            // Unity, which returns false for a feature the device does not report.
            return isValid;
        }

        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f)
        {
            if (!isValid) return false;
            State.haptics.Add((amplitude, duration));
            return true;
        }

        public bool Equals(InputDevice other) => node == other.node;
        public override bool Equals(object obj) => obj is InputDevice d && Equals(d);
        public override int GetHashCode() => (int)node;
    }

    public static class InputDevices
    {
        public static event Action<InputDevice> deviceConnected;
        public static event Action<InputDevice> deviceDisconnected;

        /// <summary>The device connected at the node; an invalid device while none is.</summary>
        public static InputDevice GetDeviceAtXRNode(XRNode node) => XRInput.Device(node).connected ? new InputDevice(node) : default;

        internal static void Raise(XRNode node, bool connected) => (connected ? deviceConnected : deviceDisconnected)?.Invoke(new InputDevice(node));
    }

    /// <summary>Host side: what a device reports.</summary>
    public sealed class XRDeviceState
    {
        public bool connected = true;
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>Haptic impulses sent to the device: amplitude and seconds.</summary>
        public readonly List<(float amplitude, float duration)> haptics = new List<(float, float)>();

        public void Set<T>(InputFeatureUsage<T> usage, T value) => values[usage.name] = value;
    }

    /// <summary>Host side: the devices' states; connecting or disconnecting one raises the InputDevices event.</summary>
    public static class XRInput
    {
        private static readonly Dictionary<XRNode, XRDeviceState> devices = new Dictionary<XRNode, XRDeviceState>();
        private static Vector3 centre = Vector3.zero;
        private static Quaternion heading = Quaternion.identity;

        public static XRDeviceState Device(XRNode node)
        {
            if (!devices.TryGetValue(node, out XRDeviceState state)) devices[node] = state = new XRDeviceState();
            return state;
        }

        public static void SetConnected(XRNode node, bool connected)
        {
            if (Device(node).connected == connected) return;
            Device(node).connected = connected;
            InputDevices.Raise(node, connected);
        }

        /// <summary>Every device connected, untracked, at rest; no haptics recorded; the tracking space not recentred.</summary>
        public static void Reset()
        {
            devices.Clear();
            centre = Vector3.zero;
            heading = Quaternion.identity;
        }

        internal static void Recenter()
        {
            XRDeviceState head = Device(XRNode.Head);
            Vector3 position = head.values.TryGetValue(CommonUsages.devicePosition.name, out object p) ? (Vector3)p : Vector3.zero;
            Vector3 forward = (head.values.TryGetValue(CommonUsages.deviceRotation.name, out object r) ? (Quaternion)r : Quaternion.identity) * Vector3.forward;
            centre = new Vector3(position.x, 0, position.z);
            heading = Quaternion.LookRotation(new Vector3(forward.x, 0, forward.z));
        }

        /// <summary>A pose value as seen from the recentred tracking space; other values as they are.</summary>
        internal static object FromCentre(object value) => value switch
        {
            Vector3 position => Quaternion.Inverse(heading) * (position - centre),
            Quaternion rotation => Quaternion.Inverse(heading) * rotation,
            _ => value,
        };
    }

    public static class InputTracking
    {
        public static void Recenter() => XRInput.Recenter();
    }
}

namespace UnityEngine.SpatialTracking
{
    using UnityEngine.XR;

    /// <summary>
    /// Stand-in for Unity's tracked pose driver: each frame, before the scripts' Update (as after the input update),
    /// the headset's tracked pose becomes this object's local pose.
    /// </summary>
    public class TrackedPoseDriver : MonoBehaviour
    {
        private void OnEnable() => Engine.beforeUpdate += ApplyPose;

        private void OnDisable() => Engine.beforeUpdate -= ApplyPose;

        private void ApplyPose()
        {
            InputDevice head = InputDevices.GetDeviceAtXRNode(XRNode.Head);
            if (!head.TryGetFeatureValue(CommonUsages.isTracked, out bool tracked) || !tracked) return;
            head.TryGetFeatureValue(CommonUsages.devicePosition, out Vector3 position);
            head.TryGetFeatureValue(CommonUsages.deviceRotation, out Quaternion rotation);
            transform.localPosition = position;
            transform.localRotation = rotation;
        }
    }
}
