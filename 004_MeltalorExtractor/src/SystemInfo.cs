/*
 * Reports system details for usage tracking: an agent string with the OS version and 64- or
 * 32-bit, the platform, and the primary screen size as width x height.
 */
using System;
using System.Windows.Forms;

namespace Meltalor.Extractor
{
    /// <summary>
    /// What the usage tracker tells of this system.
    /// </summary>
    static class SystemInfo
    {
        public static string userAgent { get { return string.Format("Mozilla/5.0 ({0}; {1})", Environment.OSVersion.VersionString, Environment.Is64BitOperatingSystem ? "x64" : "x86"); } }
        public static PlatformID deviceType { get { return Environment.OSVersion.Platform; } }
        public static string screenRes { get { return Screen.PrimaryScreen.Bounds.Width + "x" + Screen.PrimaryScreen.Bounds.Height; } }
    }
}
