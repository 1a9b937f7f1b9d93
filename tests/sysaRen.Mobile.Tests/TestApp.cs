using Microsoft.Extensions.DependencyInjection;
using sysaRen.Mobile;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace sysaRen.Mobile.Tests;

/// <summary>
/// The app as the start builds it: MauiProgram.CreateMauiApp()'s services behind a bUnit context,
/// with the app's data folder in a fresh temporary folder (the settings files are shared, so the
/// tests run one at a time).
/// </summary>
public static class TestApp
{
    public static readonly string DataDir = Path.Combine(Path.GetTempPath(), $"sysaren-tests-{Environment.ProcessId}");
    private static MauiApp? _app;

    static TestApp()
    {
        Environment.SetEnvironmentVariable("SYSAREN_DATA_DIR", DataDir);
    }

    /// <summary>
    /// The tests wait synchronously for renders; on a two-core machine the thread pool's minimum
    /// would otherwise starve the renderer's dispatcher.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void RaiseMinThreads()
    {
        ThreadPool.GetMinThreads(out var workers, out var io);
        ThreadPool.SetMinThreads(Math.Max(workers, 16), io);
        BunitContext.DefaultWaitTimeout = TimeSpan.FromSeconds(15);
    }

    /// <summary>Built as MainApplication does, with the App (Application.Current) resolved from it.</summary>
    public static MauiApp App
    {
        get
        {
            if (_app == null)
            {
                _app = MauiProgram.CreateMauiApp();
                _app.Services.GetRequiredService<Microsoft.Maui.IApplication>();
            }
            return _app;
        }
    }

    public static string ConfigDir => Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "config");

    public static BunitContext NewContext()
    {
        var context = new BunitContext();
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        context.Services.AddFallbackServiceProvider(App.Services);
        // bUnit puts placeholders in front of these; they are registered as MauiProgram does.
        context.Services.AddAuthorizationCore();
        context.Services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationService, Microsoft.AspNetCore.Authorization.DefaultAuthorizationService>();
        context.Services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationPolicyProvider, Microsoft.AspNetCore.Authorization.DefaultAuthorizationPolicyProvider>();
        context.Services.AddScoped<Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider, sysaRen.Mobile.Class.Expansion.JwtAuthenticationStateProvider>();
        return context;
    }

    private static System.Diagnostics.Process? _server;

    /// <summary>
    /// The server stand-in on 127.0.0.1:80, which agency code 990001 reaches through the hosts entry
    /// (README). Started once from its build output with a fresh working copy of its seed.
    /// </summary>
    public static void EnsureServer()
    {
        if (_server != null) return;
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        string dll = Directory.GetFiles(Path.Combine(root, "stubs/Server/bin"), "Server.dll", SearchOption.AllDirectories).First();
        // A shell watches this test process and stops the server when it is gone, even when the
        // test host is ended without running exit handlers.
        var start = new System.Diagnostics.ProcessStartInfo("sh", ["-c", $"dotnet '{dll}' --urls http://127.0.0.1:80 & s=$!; while kill -0 {Environment.ProcessId} 2>/dev/null && kill -0 $s 2>/dev/null; do sleep 1; done; kill $s"])
        {
            WorkingDirectory = Path.GetDirectoryName(dll)!,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.Environment["SYSAREN_SERVER_DATA"] = Path.Combine(DataDir, "server");
        _server = System.Diagnostics.Process.Start(start)!;
        _server.OutputDataReceived += (_, _) => { };
        _server.ErrorDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        _server.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) => { try { _server.Kill(true); } catch { } };
        using var client = new HttpClient();
        for (int i = 0; i < 100; i++)
        {
            try
            {
                client.GetAsync("http://990001.mp.vendor.example/api/dict/basic").Wait();
                return;
            }
            catch { Thread.Sleep(200); }
        }
        throw new InvalidOperationException("The server stand-in did not start on 127.0.0.1:80.");
    }

    /// <summary>First launch already accepted, as after the privacy popup.</summary>
    public static void PrivacyAccepted()
    {
        var envSet = sysaRen.Mobile.Class.Helper.ConfigFileHelper.gEnvSet;
        envSet.IsFirstLaunch = false;
        sysaRen.Mobile.Class.Helper.ConfigFileHelper.gEnvSet = envSet;
    }

    /// <summary>
    /// Signs in through the login screen as a user does: agency code, user name, password, the
    /// privacy box, submit; returns the rendered app once it has left the login page.
    /// </summary>
    public static IRenderedComponent<sysaRen.Mobile.Components.Routes> LogIn(BunitContext context, string userName = "admin", string password = "123456")
    {
        EnsureServer();
        FreshInstall();
        PrivacyAccepted();
        var routes = context.Render<sysaRen.Mobile.Components.Routes>();
        routes.WaitForElement("#m-login");
        routes.Find("input[placeholder='请输入单位编码']").Change("990001");
        routes.Find("input[placeholder='请输入用户名']").Change(userName);
        routes.Find("input[placeholder='请输入密码']").Change(password);
        routes.Find(".check-privacy input[type=checkbox]").Change(true);
        routes.Find("form").Submit();
        return routes;
    }

    /// <summary>Removes every settings file, envset.config included, as on a new phone.</summary>
    public static void FreshInstall()
    {
        _ = App;
        if (Directory.Exists(ConfigDir))
            Directory.Delete(ConfigDir, true);
        sysaRen.Mobile.Class.Helper.ConfigFileHelper.Reset();
    }
}
