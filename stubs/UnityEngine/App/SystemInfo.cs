// Stand-in for UnityEngine (Unity engine): SystemInfo (the running machine, no graphics device) and QualitySettings.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// processorType, processorFrequency and systemMemorySize are fixed values here; Unity
        /// reports the machine's processor name, its frequency in MHz and its memory in MB.
        /// </summary>
        public static string processorType { get { return "Unknown"; } }
        public static int processorFrequency { get { return 0; } }
        public static int systemMemorySize { get { return 0; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsMemorySize { get { return 0; } }
    }

    public sealed class QualitySettings : Object
    {
        private static int level = 3;

        public static string[] names
        {
            get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; }
        }

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            level = Mathf.Clamp(index, 0, names.Length - 1);
        }
    }
}
