// Stands in for MAUI's Android-only Microsoft.Maui.MauiApplication and MauiAppCompatActivity
// (Microsoft.Maui.dll for net-android): the [Application] base that builds the MauiApp, and the
// activity base that creates the app's window and shows its page.
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
            : base(handle, ownership)
        {
        }

        internal static MauiApplication? Current { get; private set; }

        internal MauiApp? MauiApp { get; private set; }

        internal IServiceProvider Services => MauiApp?.Services ?? throw new InvalidOperationException("OnCreate has not run yet");

        internal IApplication? Application { get; private set; }

        IServiceProvider IPlatformApplication.Services => Services;

        IApplication IPlatformApplication.Application => Application ?? throw new InvalidOperationException("OnCreate has not run yet");

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Builds the MauiApp, resolves the app's IApplication and gives it a handler (whose
        /// Terminate command, Application.Quit, ends the app).</summary>
        public override void OnCreate()
        {
            Current = this;
            IPlatformApplication.Current = this;
            MauiApp = CreateMauiApp();
            Application = Services.GetRequiredService<IApplication>();
            var context = new MauiContext(Services);
            var handler = new AndroidApplicationHandler(this);
            handler.SetMauiContext(context);
            Application.Handler = handler;
            base.OnCreate();
        }

        sealed class AndroidApplicationHandler : ApplicationHandler
        {
            static readonly CommandMapper<IApplication, ApplicationHandler> s_commands = new(CommandMapper)
            {
                ["Terminate"] = (_, _, _) =>
                {
                    Console.WriteLine("[Activity] finish (Application.Quit)");
                    AndroidHost.Quit();
                },
            };

            readonly MauiApplication _platformApplication;

            public AndroidApplicationHandler(MauiApplication platformApplication)
                : base(null, s_commands) => _platformApplication = platformApplication;

            protected override object CreatePlatformElement() => _platformApplication;
        }
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>Creates the app's window (IApplication.CreateWindow with a window-scoped
        /// MauiContext), raises Created and Activated (the page appears and is Loaded), and attaches
        /// the handlers that stand-ins provide (BlazorWebView) to its page and to pages shown later.</summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var platformApplication = MauiApplication.Current ?? throw new InvalidOperationException("The [Application] has not been created");
            var application = platformApplication.Application ?? throw new InvalidOperationException("MauiApplication.OnCreate has not run");
            ActivityStateManager.SetCurrent(this);

            var scope = platformApplication.Services.CreateScope();
            var context = new MauiContext(scope.ServiceProvider);
            var window = application.CreateWindow(new ActivationState(context));
            if (window is Microsoft.Maui.Controls.Window controlsWindow)
            {
                controlsWindow.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(Microsoft.Maui.Controls.Window.Page))
                        Show(controlsWindow.Page, context);
                };
                controlsWindow.ModalPushed += (_, e) => Show(e.Modal, context);
            }
            window.Created();
            window.Activated();
            Console.WriteLine($"[Activity] {GetType().FullName} shows window \"{window.Title}\" with {window.Content?.GetType().FullName ?? "no page"}");
            Show(window.Content, context);
        }

        /// <summary>MAUI's own handlers have no platform view on this machine; a view whose handler
        /// comes from a stand-in assembly gets it, as Android would create its platform view.</summary>
        static void Show(IElement? page, IMauiContext context)
        {
            if (page is not IVisualTreeElement root) return;
            foreach (var element in root.GetVisualTreeDescendants().OfType<IElement>())
            {
                if (element.Handler != null) continue;
                var handlerType = context.Handlers.GetHandlerType(element.GetType());
                if (handlerType == null || handlerType.Assembly.GetName().Name!.StartsWith("Microsoft.Maui", StringComparison.Ordinal))
                    continue;
                Console.WriteLine($"[Activity] attach {element.GetType().Name} to {handlerType.Name}");
                element.ToHandler(context);
            }
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    public interface IActivityStateManager
    {
        Android.App.Activity? GetCurrentActivity();
    }

    public static class ActivityStateManager
    {
        static readonly Manager s_default = new();

        /// <summary>Null until Android has created the launcher activity.</summary>
        public static IActivityStateManager Default => s_default;

        internal static void SetCurrent(Android.App.Activity activity) => s_default.Current = activity;

        sealed class Manager : IActivityStateManager
        {
            public Android.App.Activity? Current { get; set; }

            public Android.App.Activity? GetCurrentActivity() => Current;
        }
    }

    public static class Platform
    {
        /// <summary>The activity on screen; null until Android has created the launcher activity.</summary>
        public static Android.App.Activity? CurrentActivity => ActivityStateManager.Default.GetCurrentActivity();
    }
}
