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
        var start = new System.Diagnostics.ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:80")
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

    /// <summary>Removes every settings file, envset.config included, as on a new phone.</summary>
    public static void FreshInstall()
    {
        _ = App;
        if (Directory.Exists(ConfigDir))
            Directory.Delete(ConfigDir, true);
        sysaRen.Mobile.Class.Helper.ConfigFileHelper.Reset();
    }
}
