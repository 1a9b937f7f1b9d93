// Stand-in helper (no real counterpart): the SYSAREN_* settings that stand in for the phone's
// Android facts. Read on each use, so a test can change them while the app runs.
using System.Globalization;

namespace Android.Runtime;

internal static class AndroidSettings
{
    public static string? Get(string name)
    {
        var value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    /// <summary>SYSAREN_GPS_ENABLED: "1" (default) or "0".</summary>
    public static bool GpsEnabled => Get("SYSAREN_GPS_ENABLED") is not ("0" or "false" or "off");

    /// <summary>The API level of SYSAREN_ANDROID_VERSION (default "14.0" = API 34), the same setting
    /// the Essentials stand-in reports as DeviceInfo.Version.</summary>
    public static int SdkInt
    {
        get
        {
            var text = Get("SYSAREN_ANDROID_VERSION") ?? "14.0";
            if (!text.Contains('.')) text += ".0";
            var version = Version.TryParse(text, out var v) ? v : new Version(14, 0);
            return version.Major switch
            {
                <= 7 => 24,
                8 => version.Minor >= 1 ? 27 : 26,
                9 => 28,
                10 => 29,
                11 => 30,
                12 => version.Minor >= 1 ? 32 : 31,
                _ => 20 + version.Major,   // 13 = 33, 14 = 34, 15 = 35, 16 = 36
            };
        }
    }

    /// <summary>SYSAREN_INSETS: the system bars' insets in pixels "left,top,right,bottom",
    /// default "0,63,0,42" (24 dp status bar, 16 dp navigation bar at density 2.625).</summary>
    public static (int Left, int Top, int Right, int Bottom) Insets
    {
        get
        {
            var parts = (Get("SYSAREN_INSETS") ?? "0,63,0,42").Split(',', ' ', ';');
            var numbers = parts.Where(p => p.Length > 0)
                .Select(p => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n) ? n : 0)
                .ToArray();
            return numbers.Length == 4 ? (numbers[0], numbers[1], numbers[2], numbers[3]) : (0, 63, 0, 42);
        }
    }
}
