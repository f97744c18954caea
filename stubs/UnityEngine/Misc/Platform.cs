// Part of the engine stand-in: Screen, Resolution, Cursor, CursorMode, QualitySettings, ColorSpace,
// SystemInfo, DeviceType, RuntimePlatform, SystemLanguage and CrashReport. Screen starts at
// 1920x1080 full screen; SetResolution changes it. SystemInfo reports this machine where .NET
// knows it and a plain "no GPU" device otherwise.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        static int screenWidth = 1920;
        static int screenHeight = 1080;
        static bool isFullScreen = true;

        public static int width {
            get { return screenWidth; }
        }

        public static int height {
            get { return screenHeight; }
        }

        /// <summary>
        /// Always 96 here. Unity reports the display's real DPI, or 0 when it cannot tell.
        /// </summary>
        public static float dpi {
            get { return 96f; }
        }

        public static bool fullScreen {
            get { return isFullScreen; }
            set { isFullScreen = value; }
        }

        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions {
            // A fixed list of three modes, whatever the display. Unity lists the modes the monitor
            // actually supports.
            get {
                return new[] {
                    new Resolution { width = 1024, height = 768 },
                    new Resolution { width = 1280, height = 720 },
                    new Resolution { width = 1920, height = 1080 }
                };
            }
        }

        /// <summary>
        /// The new size shows in width and height at once. Unity applies a resolution switch at the
        /// end of the current frame.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            screenWidth = Math.Max(1, width);
            screenHeight = Math.Max(1, height);
            isFullScreen = fullscreen;
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public static class Cursor
    {
        /// <summary>The last cursor image set (null for the system cursor).</summary>
        internal static Texture2D CurrentTexture;
        internal static Vector2 CurrentHotspot;

        /// <summary>
        /// Only records the texture and hotspot, and ignores cursorMode. Nothing on screen changes,
        /// unlike Unity, which shows the given image as the cursor.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            CurrentTexture = texture;
            CurrentHotspot = hotspot;
        }
    }

    public enum ColorSpace
    {
        Uninitialized = -1,
        Gamma = 0,
        Linear = 1
    }

    public static class QualitySettings
    {
        static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int level = 3;

        public static string[] names {
            get { return (string[])levelNames.Clone(); }
        }

        public static ColorSpace activeColorSpace {
            // Always Linear here. Unity reports the project's colour space setting, which may be
            // Gamma.
            get { return ColorSpace.Linear; }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        /// <summary>
        /// applyExpensiveChanges is ignored and only the index is stored. No settings change with
        /// the level, whereas Unity applies that quality level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
        }

        public static void IncreaseLevel(bool applyExpensiveChanges)
        {
            SetQualityLevel(level + 1, applyExpensiveChanges);
        }

        public static void DecreaseLevel(bool applyExpensiveChanges)
        {
            SetQualityLevel(level - 1, applyExpensiveChanges);
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public static class SystemInfo
    {
        static string uniqueId;

        public static string operatingSystem {
            get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; }
        }

        public static int processorCount {
            get { return Environment.ProcessorCount; }
        }

        public static string processorType {
            get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        /// <summary>In megabytes.</summary>
        public static int systemMemorySize {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        /// <summary>
        /// These are fixed values, whatever hardware is present. Unity reports the real graphics
        /// card and its capabilities.
        /// </summary>
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "Unknown"; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0 [1.0]"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static int graphicsShaderLevel { get { return 50; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool supportsImageEffects { get { return true; } }
        public static bool supportsShadows { get { return true; } }
        public static int supportedRenderTargetCount { get { return 8; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }

        public static string deviceName {
            get { return Environment.MachineName; }
        }

        public static string deviceModel {
            get { return "PC"; }
        }

        public static DeviceType deviceType {
            get { return DeviceType.Desktop; }
        }

        /// <summary>A stable id for this machine and user (a hash of their names).</summary>
        public static string deviceUniqueIdentifier {
            get {
                if (uniqueId == null) {
                    using (var sha = SHA1.Create()) {
                        byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                        uniqueId = Convert.ToHexString(hash).ToLowerInvariant();
                    }
                }
                return uniqueId;
            }
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans = 0,
        Arabic = 1,
        Basque = 2,
        Belarusian = 3,
        Bulgarian = 4,
        Catalan = 5,
        Chinese = 6,
        Czech = 7,
        Danish = 8,
        Dutch = 9,
        English = 10,
        Estonian = 11,
        Faroese = 12,
        Finnish = 13,
        French = 14,
        German = 15,
        Greek = 16,
        Hebrew = 17,
        Icelandic = 19,
        Indonesian = 20,
        Italian = 21,
        Japanese = 22,
        Korean = 23,
        Latvian = 24,
        Lithuanian = 25,
        Norwegian = 26,
        Polish = 27,
        Portuguese = 28,
        Romanian = 29,
        Russian = 30,
        SerboCroatian = 31,
        Slovak = 32,
        Slovenian = 33,
        Spanish = 34,
        Swedish = 35,
        Thai = 36,
        Turkish = 37,
        Ukrainian = 38,
        Vietnamese = 39,
        ChineseSimplified = 40,
        ChineseTraditional = 41,
        Unknown = 42,
        Hungarian = 18
    }

    /// <summary>Crash reports of earlier runs: a plain run has none.</summary>
    public sealed class CrashReport
    {
        public readonly DateTime time;
        public readonly string text;

        CrashReport(DateTime time, string text)
        {
            this.time = time;
            this.text = text;
        }

        /// <summary>
        /// Always null, and RemoveAll does nothing, so a caller never sees a report. Unity returns
        /// the latest saved report on platforms that keep them.
        /// </summary>
        public static CrashReport lastReport {
            get { return null; }
        }

        public static void RemoveAll()
        {
        }
    }
}
