// Stands in for Android.Content (Mono.Android): Context, Intent, ActivityFlags, and
// Android.Content.PM's ScreenOrientation and ConfigChanges. Starting an activity is written to
// the log as "[Intent] ..." (nothing on this machine installs an APK or opens a viewer).
using Android.Runtime;

namespace Android.Content
{
    public abstract class Context
    {
        public const string LocationService = "location";

        /// <summary>The app's package name.</summary>
        public virtual string? PackageName => "com.sysaren.mobile";

        public virtual void StartActivity(Intent? intent)
        {
            ArgumentNullException.ThrowIfNull(intent);
            Console.WriteLine($"[Intent] {intent.Describe()}");
        }

        /// <summary>The location service; null for any other (no other is called).</summary>
        public virtual object? GetSystemService(string name)
            => name == LocationService ? new Android.Locations.LocationManager() : null;
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        readonly string? _action;
        Android.Net.Uri? _data;
        string? _type;
        ActivityFlags _flags;

        public Intent(string? action) => _action = action;

        public Intent SetDataAndType(Android.Net.Uri? data, string? type)
        {
            _data = data;
            _type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            _flags |= flags;
            return this;
        }

        /// <summary>One log line: "ACTION_VIEW /path/app.apk application/vnd.android.package-archive
        /// (content://…, 1234 bytes, flags GrantReadUriPermission, NewTask)".</summary>
        internal string Describe()
        {
            var action = _action == ActionView ? "ACTION_VIEW" : _action ?? "(no action)";
            var file = _data?.FilePath;
            var what = file ?? _data?.ToString() ?? "(no data)";
            var details = new List<string>();
            if (file != null)
            {
                details.Add(_data!.ToString());
                details.Add(System.IO.File.Exists(file) ? $"{new FileInfo(file).Length} bytes" : "file missing");
            }
            if (_flags != 0) details.Add($"flags {_flags}");
            return $"{action} {what} {_type ?? "(no type)"}" + (details.Count > 0 ? $" ({string.Join(", ", details)})" : "");
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }
}

namespace Android.Net
{
    /// <summary>A content:// URI; the stand-in remembers which file a FileProvider URI grants.</summary>
    public sealed class Uri
    {
        readonly string _text;

        internal Uri(string text, string? filePath = null)
        {
            _text = text;
            FilePath = filePath;
        }

        internal string? FilePath { get; }

        public override string ToString() => _text;
    }
}

namespace AndroidX.Core.Content
{
    public static class FileProvider
    {
        /// <summary>content://{authority}/root{path}. Like Android, an authority other than the app's
        /// own "{PackageName}.fileprovider" (the one the manifest declares) throws.</summary>
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file)
        {
            ArgumentNullException.ThrowIfNull(context);
            ArgumentNullException.ThrowIfNull(file);
            if (authority != context.PackageName + ".fileprovider")
                throw new ArgumentException($"Couldn't find meta-data for provider with authority {authority}");
            var path = file.Path;
            return new Android.Net.Uri($"content://{authority}/root{path}", path);
        }
    }
}

namespace Java.IO
{
    public class File
    {
        public File(string pathname)
        {
            ArgumentNullException.ThrowIfNull(pathname);
            Path = System.IO.Path.GetFullPath(pathname);
        }

        internal string Path { get; }
    }
}

namespace Android.Locations
{
    public class LocationManager
    {
        public const string GpsProvider = "gps";

        /// <summary>Location services on or off: SYSAREN_GPS_ENABLED (default 1).</summary>
        public bool IsProviderEnabled(string provider) => AndroidSettings.GpsEnabled;
    }
}

namespace Android.Content.Res
{
    /// <summary>Only here so that the namespace exists: src/Expansion.cs imports Android.Content.Res
    /// without using a type from it.</summary>
    public sealed class Resources
    {
        Resources() { }
    }
}
