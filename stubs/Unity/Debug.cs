// Stand-in for UnityEngine.Debug: log lines go to Debug.sink (standard error unless the host sets it) and to
// Application.logMessageReceived with their stack trace; lines drawn are recorded for the host part.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        public static Action<LogType, string> sink = (type, message) => Console.Error.WriteLine($"[{type}] {message}");

        /// <summary>Host side: the lines drawn with DrawLine, in order.</summary>
        public static readonly List<(Vector3 start, Vector3 end, Color color)> Lines = new List<(Vector3, Vector3, Color)>();

        public static void Log(object message) => Write(LogType.Log, message?.ToString());
        /// <summary>
        /// The context object is dropped here; Unity uses it to mark the object in the Console.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString());
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString());
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception?.ToString());
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) => Lines.Add((start, end, color));

        internal static void Write(LogType type, string message)
        {
            sink?.Invoke(type, message);
            Application.RaiseLogMessage(message, new System.Diagnostics.StackTrace(2, true).ToString(), type);
        }
        /// <summary>
        /// Nothing is recorded for DrawRay here, unlike DrawLine, though Unity draws the ray in the
        /// Scene view just as it draws a line.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
    }

    public interface ILogger
    {
        void Log(LogType logType, object message);
    }

    internal sealed class Logger : ILogger
    {
        public void Log(LogType logType, object message) => Debug.Write(logType, message?.ToString());
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
