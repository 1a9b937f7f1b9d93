// Stands in for Android.App (Mono.Android): Application (with the static application Context),
// Activity, and the [Application] / [Activity] attributes the start-up looks for.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string? Theme { get; set; }
        public string? Label { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Application : Context
    {
        static Context? s_context;

        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The application's context: the app's [Application] object once Android created
        /// it, else (e.g. in tests that build the MauiApp directly) a plain one.</summary>
        public static Context Context => s_context ??= new Application();

        internal static void SetContext(Context context) => s_context = context;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        static readonly string? s_displayOrientationAtStart = Environment.GetEnvironmentVariable("SYSAREN_DISPLAY_ORIENTATION");
        ScreenOrientation _requestedOrientation = ScreenOrientation.Unspecified;

        public Activity()
        {
            Window = new Android.Views.Window(this);
        }

        public Android.Views.Window? Window { get; }

        /// <summary>Written to the log; the screen turns with it: Landscape and Portrait set
        /// SYSAREN_DISPLAY_ORIENTATION (which the display stand-in reads), any other value puts back
        /// the one the process started with.</summary>
        public virtual ScreenOrientation RequestedOrientation
        {
            get => _requestedOrientation;
            set
            {
                _requestedOrientation = value;
                Console.WriteLine($"[Activity] RequestedOrientation {value}");
                Environment.SetEnvironmentVariable("SYSAREN_DISPLAY_ORIENTATION", value switch
                {
                    ScreenOrientation.Landscape => "Landscape",
                    ScreenOrientation.Portrait => "Portrait",
                    _ => s_displayOrientationAtStart,
                });
            }
        }

        protected virtual void OnCreate(Bundle? savedInstanceState)
        {
        }

        internal void PerformCreate(Bundle? savedInstanceState) => OnCreate(savedInstanceState);
    }
}
