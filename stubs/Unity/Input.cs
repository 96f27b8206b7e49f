// Stand-in for Unity's application state, device info and legacy input (no mouse is connected here, so no
// mouse button is ever pressed; the buttons and axes of the input manager are set by the host part), and for
// the editor's gizmos (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static bool isFocused { get; set; } = true;
        /// <summary>Host part: whether this is a mobile (standalone headset) build.</summary>
        public static bool isMobilePlatform { get; set; }

        internal static void RaiseLogMessage(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class SystemInfo
    {
        /// <summary>Host part: the device's name (the machine's name unless set).</summary>
        public static string deviceName { get; set; } = System.Environment.MachineName;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public enum KeyCode { None, Comma = 44, G = 103, K = 107, M = 109, N = 110 }

    public static class Input
    {
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static readonly HashSet<string> buttonsDown = new HashSet<string>();

        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0;
        public static bool GetButtonDown(string buttonName) => buttonsDown.Contains(buttonName);

        /// <summary>Host part: the value of an axis of the input manager.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        /// <summary>Host part: a button of the input manager goes down; GetButtonDown reads it until the frame ends.</summary>
        public static void PressButton(string buttonName) => buttonsDown.Add(buttonName);

        internal static void EndFrame() => buttonsDown.Clear();
    }

    public static class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
