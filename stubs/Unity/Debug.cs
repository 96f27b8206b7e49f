// Stand-in for UnityEngine.Debug: log lines go to Debug.sink (standard error unless the host sets it).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        public static Action<LogType, string> sink = (type, message) => Console.Error.WriteLine($"[{type}] {message}");

        public static void Log(object message) => sink?.Invoke(LogType.Log, message?.ToString());
        public static void Log(object message, Object context) => Log(message);
        public static void LogWarning(object message) => sink?.Invoke(LogType.Warning, message?.ToString());
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => sink?.Invoke(LogType.Error, message?.ToString());
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));
        public static void LogException(Exception exception) => sink?.Invoke(LogType.Exception, exception?.ToString());
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
    }

    public interface ILogger
    {
        void Log(LogType logType, object message);
    }

    internal sealed class Logger : ILogger
    {
        public void Log(LogType logType, object message) => Debug.sink?.Invoke(logType, message?.ToString());
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
