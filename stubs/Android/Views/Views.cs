// Stands in for Android.Views (View, Window, WindowInsets, OverScrollMode) and
// Android.Webkit.WebView (Mono.Android). The system bars' insets come from SYSAREN_INSETS.
using Android.Content;
using Android.Runtime;

namespace Android.Views
{
    public enum OverScrollMode
    {
        Always = 0,
        IfContentScrolls = 1,
        Never = 2,
    }

    public class View
    {
        public View(Context? context)
        {
        }

        public virtual OverScrollMode OverScrollMode { get; set; } = OverScrollMode.IfContentScrolls;

        /// <summary>The insets the window hands its views: the system bars from SYSAREN_INSETS
        /// (pixels, default "0,63,0,42").</summary>
        public WindowInsets? RootWindowInsets => new WindowInsets(AndroidSettings.Insets);
    }

    public class Window
    {
        internal Window(Context context) => DecorView = new View(context);

        public View DecorView { get; }
    }

    public sealed class WindowInsets
    {
        readonly (int Left, int Top, int Right, int Bottom) _bars;

        internal WindowInsets((int Left, int Top, int Right, int Bottom) bars) => _bars = bars;

        public static class Type
        {
            internal static int StatusBars() => 1;
            internal static int NavigationBars() => 2;
            public static int SystemBars() => StatusBars() | NavigationBars();
        }

        /// <summary>Status bar = the top inset, navigation bar = the others.</summary>
        public Android.Graphics.Insets GetInsets(int typeMask)
        {
            var status = (typeMask & Type.StatusBars()) != 0;
            var navigation = (typeMask & Type.NavigationBars()) != 0;
            return new Android.Graphics.Insets(
                navigation ? _bars.Left : 0,
                status ? _bars.Top : 0,
                navigation ? _bars.Right : 0,
                navigation ? _bars.Bottom : 0);
        }

        public int SystemWindowInsetLeft => _bars.Left;
        public int SystemWindowInsetTop => _bars.Top;
        public int SystemWindowInsetRight => _bars.Right;
        public int SystemWindowInsetBottom => _bars.Bottom;
    }
}

namespace Android.Webkit
{
    /// <summary>The phone's web view. What it would show is a page that a browser on this machine
    /// opens: LoadUrl writes the address to the log.</summary>
    public class WebView : Android.Views.View
    {
        public WebView(Context? context) : base(context)
        {
        }

        public override Android.Views.OverScrollMode OverScrollMode
        {
            get => base.OverScrollMode;
            set
            {
                base.OverScrollMode = value;
                Console.WriteLine($"[WebView] OverScrollMode {value}");
            }
        }

        public virtual void LoadUrl(string url)
        {
            Console.WriteLine($"[WebView] LoadUrl {url} (open it in a browser)");
        }
    }
}
