// Stand-in for UnityEngine's Application, RuntimePlatform, Debug and LogType: folders named by
// settings, a desktop platform, Quit and OpenURL reported to the host, logs printed and raised.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // env GAME_DATA_DIR, else <working folder>/run/data; created on first use.
        public static string persistentDataPath
        {
            get
            {
                // Unlike Unity, whose folder is fixed per platform and named after the company and
                // product, this path is chosen by the environment or the working folder.
                string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                dir = Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(Directory.GetCurrentDirectory(), "run", "data") : dir);
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // What the engine itself keeps (PlayerPrefs, the device id): a folder beside persistentDataPath,
        // as Unity keeps them outside it.
        internal static string engineDataPath
        {
            get
            {
                string dir = persistentDataPath.TrimEnd(Path.DirectorySeparatorChar) + "-engine";
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        // env GAME_STREAMING_ASSETS, else <program folder>/StreamingAssets.
        public static string streamingAssetsPath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("GAME_STREAMING_ASSETS");
                return Path.GetFullPath(string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "StreamingAssets") : dir);
            }
        }

        public static string dataPath => Path.GetFullPath(AppContext.BaseDirectory).TrimEnd(Path.DirectorySeparatorChar);

        public static RuntimePlatform platform =>
            OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static bool isEditor => false;
        /// <summary>
        /// The value is only stored here, unlike Unity, where it caps the frame rate; frames step
        /// by EngineHost.FrameStep whatever it holds.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Unlike Unity, which closes the player, this only flags EngineHost.QuitRequested and logs
        /// a line; the calling code keeps running.
        /// </summary>
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
            EngineHost.Log.WriteLine("Application.Quit");
        }

        /// <summary>
        /// Opens nothing, unlike Unity, which hands the URL to the system; the URL is only logged.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.Log.WriteLine("OpenURL " + url);

        internal static void Raise(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
        internal static void ClearHandlers() => logMessageReceived = null;
    }

    public static class Debug
    {
        static bool raising;

        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write(LogType.Error, message, "");
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception)
        {
            EngineHost.Log.WriteLine("[Exception] " + exception);
            Raise(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception, false);
        }

        public static void LogException(Exception exception, Object context) => LogException(exception);

        static void Write(LogType type, object message, string stackTrace)
        {
            string text = message?.ToString() ?? "Null";
            EngineHost.Log.WriteLine("[" + type + "] " + text);
            Raise(text, stackTrace, type, true);
        }

        // Errors are kept for the host; handlers hear the main thread's logs, not their own.
        static void Raise(string text, string stackTrace, LogType type, bool printed)
        {
            if (type == LogType.Error || type == LogType.Exception || type == LogType.Assert)
                lock (EngineHost.Errors) EngineHost.Errors.Add(text);
            if (raising || Environment.CurrentManagedThreadId != EngineHost.mainThread) return;
            raising = true;
            try { Application.Raise(text, stackTrace, type); }
            catch (Exception e) { EngineHost.Log.WriteLine("[Exception] (in a log handler) " + e); }
            finally { raising = false; }
        }
    }
}
