// Stand-in for UnityEngine.Application, Screen and SystemInfo: the Android phone the game runs on.
// persistentDataPath comes from the setting UNITY_PERSISTENT_DATA_PATH when it is set.
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    /// <summary>
    /// Each property reports a fixed value or one kept in memory; persistentDataPath is worked out
    /// and its folder created on the first read, then cached.
    /// </summary>
    public static class Application
    {
        static string dataPath;

        public static bool isEditor { get { return false; } }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                if (dataPath == null)
                {
                    dataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(dataPath))
                        dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
                    Directory.CreateDirectory(dataPath);
                }
                return dataPath;
            }
            internal set { dataPath = value; }
        }

        /// <summary>No browser here: the address is logged and kept for the host.</summary>
        public static void OpenURL(string url)
        {
            Engine.openedUrls.Add(url);
            Debug.Log("OpenURL " + url);
        }

        /// <summary>
        /// Ignores both arguments, unlike Unity, which changes how stack traces are logged.
        /// </summary>
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage { English = 10 }

    public enum StackTraceLogType { None, ScriptOnly, Full }

    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static float dpi { get { return 320f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Android phone"; } }
        public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
        public static int systemMemorySize { get { return 3072; } }
        public static int graphicsMemorySize { get { return 1024; } }
        public static int processorCount { get { return 8; } }
        public static int processorFrequency { get { return 2200; } }
    }
}
