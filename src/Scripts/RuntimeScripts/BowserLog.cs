using UnityEngine;
namespace Bowser {
    /// <summary>
    /// Bowser's log: Unity's log with the name of the type that wrote the line.
    /// </summary>
    public static class BowserLog {
        public static void Log(string message, object context = null) {
            Debug.Log(Format(message, context));
        }
        public static void LogWarning(string message, object context = null) {
            Debug.LogWarning(Format(message, context));
        }
        public static void LogError(string message, object context = null) {
            Debug.LogError(Format(message, context));
        }
        private static string Format(string message, object context) {
            return context == null ? $"[Bowser] {message}" : $"[{context.GetType().Name}] {message}";
        }
    }
}
