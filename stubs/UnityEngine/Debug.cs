// Stand-in for UnityEngine.Debug: writes to the console and to the log the host and tests read.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Each call forwards to Engine.Write with its log type; format strings are expanded first.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) { Engine.Write(LogType.Log, message); }
        public static void LogFormat(string format, params object[] args) { Engine.Write(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Engine.Write(LogType.Warning, message); }
        public static void LogError(object message) { Engine.Write(LogType.Error, message); }
        public static void LogErrorFormat(string format, params object[] args) { Engine.Write(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Engine.Write(LogType.Exception, exception); }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
