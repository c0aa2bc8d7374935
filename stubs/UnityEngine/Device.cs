// Stand-in for UnityEngine's Screen, SleepTimeout and SystemInfo: a 720x1280 portrait phone screen.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class SystemInfo
    {
        // Memory of this machine (or of its container) in megabytes.
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));

        public static string deviceModel => "Desktop (" + RuntimeInformation.OSArchitecture + ")";

        public static string operatingSystem => RuntimeInformation.OSDescription;

        // A GUID made once per data folder and kept in a file there.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.engineDataPath, "device_id");
                string value = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                if (value.Length == 0)
                {
                    value = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    File.WriteAllText(path, value);
                }
                return value;
            }
        }
    }
}
