/*
 * Tests the software update offer from the home screen and the personal centre, and the quick
 * settings. Each test builds a new bUnit context from TestApp and drives the rendered Routes
 * through helpers imported from PersonalTests. The app's reported version comes from
 * SYSAREN_APP_VERSION, which WithVersion sets for one test body. Test parallelization is disabled
 * for the assembly, so that variable, Const.CacheIsSoftUpgrade and the shared settings files are
 * not touched by two tests at once.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using static sysaRen.Mobile.Class.Entity.Struct;
using static sysaRen.Mobile.Tests.PersonalTests;

namespace sysaRen.Mobile.Tests;

/// <summary>Issue 7: software update from the home screen and the personal centre, and the quick settings.</summary>
public class UpdateTests
{
    /// <summary>
    /// Five levels up from the build output is the repository root; the downloaded file must match
    /// this package byte for byte.
    /// </summary>
    static readonly string Package = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/data/upgrade/sysaRen.Mobile-1.0.1.apk"));

    /// <summary>Runs the test with the app reporting this version (SYSAREN_APP_VERSION).</summary>
    static async Task WithVersion(string version, Func<Task> test)
    {
        Environment.SetEnvironmentVariable("SYSAREN_APP_VERSION", version);
        // Cleared in finally, even when the test fails, so the version does not leak into later
        // tests.
        try { await test(); }
        finally { Environment.SetEnvironmentVariable("SYSAREN_APP_VERSION", null); }
    }

    [Fact]
    public void HomeOffersTheNewerPackageDownloadsItAndHandsItToTheInstaller()
    {
        var log = new StringWriter();
        var console = Console.Out;
        // The installer launch is written to the console, so output is captured. Synchronized
        // because the renderer may write from another thread.
        Console.SetOut(TextWriter.Synchronized(log));
        try
        {
            // Reset so a value left by an earlier test does not carry over; the update modal is
            // then expected on Home.
            Const.CacheIsSoftUpgrade = false;
            using var context = TestApp.NewContext();
            var routes = Home(context);
            var modal = routes.WaitForElement(".SoftUpdateModal.show");
            Assert.Contains("最新版本：V1.0.1", modal.TextContent);
            Assert.Contains("当前使用：V1.0.0", modal.TextContent);
            string saved = Path.Combine(FileSystem.CacheDirectory, "sysaRen.Mobile-1.0.1.apk");
            // Removed first, so the byte comparison proves this download wrote the file.
            File.Delete(saved);

            routes.Find(".SoftUpdateModal .btn_modal_down").Click();

            // The install button appears only after the download, so waiting for it also waits for
            // the file.
            routes.WaitForElement(".SoftUpdateModal.show .btn_modal_install");
            Assert.Equal(File.ReadAllBytes(Package), File.ReadAllBytes(saved));
            Assert.Contains($"[Intent] ACTION_VIEW {saved} application/vnd.android.package-archive", log.ToString());
        }
        finally { Console.SetOut(console); }
    }

    /// <summary>
    /// At 1.0.0 the served 1.0.1 package is newer and is offered. At 1.0.1 nothing is newer, so
    /// only a toast appears.
    /// </summary>
    [Theory]
    [InlineData("1.0.0", true)]
    [InlineData("1.0.1", false)]
    public Task PersonalCentreOpensTheUpdateOrSaysTheAppIsCurrent(string version, bool offered) => WithVersion(version, () =>
    {
        using var context = TestApp.NewContext();
        var toasts = Toasts(context);
        var routes = Home(context);
        Go(context, "/_个人中心");
        routes.WaitForElement("#m-user");

        Tap(routes, "#m-user a", "软件更新");

        if (offered)
            Assert.Contains("最新版本：V1.0.1", routes.WaitForElement(".SoftUpdateModal.show").TextContent);
        else
        {
            routes.WaitForAssertion(() => Assert.Contains("当前已是最新版本！", toasts));
            Assert.Empty(routes.FindAll(".SoftUpdateModal.show"));
        }
        return Task.CompletedTask;
    });

    [Fact]
    public void QuickSettingsSwitchesAreSavedAtOnceAndReadBack()
    {
        using var context = TestApp.NewContext();
        var routes = Home(context);
        Go(context, "/_个人中心");
        routes.WaitForElement("#m-user");
        bool[] Switches() => routes.FindAll(".offcanvas-set input[type=checkbox]").Select(e => e.HasAttribute("checked")).ToArray();
        Tap(routes, "#m-user a", "便捷配置");
        // The defaults: only the fourth and seventh switches are on.
        Assert.Equal([false, false, false, true, false, false, true], Switches());
        Assert.Contains("设备管理", routes.Find("main").TextContent);

        // Sets every switch to the opposite of its default.
        for (int i = 0; i < 7; i++)
            routes.FindAll(".offcanvas-set.show input[type=checkbox]")[i].Change(i is not 3 and not 6);

        // The file is checked before the panel closes, so each change must be saved as it is made.
        // Its property order differs from the switches' order on screen.
        Assert.Equal("""{"IsAutoOpenScan":true,"IsCameraFront":true,"IsAutoOpenTorch":true,"IsSpeechPETip":true,"IsReportScanUpload":true,"IsVibration":false,"IsOpenDevice":false}""",
            File.ReadAllText(Path.Combine(TestApp.ConfigDir, "quicksetup.config")));
        routes.Find(".offcanvas-set + .offcanvas-backdrop").Click();
        routes.WaitForAssertion(() => Assert.DoesNotContain("设备管理", routes.Find("main").TextContent));
        Tap(routes, "#m-user a", "便捷配置");
        Assert.Equal([true, true, true, false, true, true, false], Switches());
    }

    [Fact]
    public void ReportScanSwitchShowsTheScanButtonOnTheEcgPage()
    {
        using var context = TestApp.NewContext();
        var routes = Home(context);
        foreach (var on in new[] { true, false })
        {
            ConfigFileHelper.gQuickSetup = new QuickSetup { IsReportScanUpload = on };
            Go(context, "/");
            routes.WaitForElement("#m-index");
            // Leaving for "/" first makes each pass navigate to the ECG page again, so it reads
            // the newly assigned setting.
            Go(context, "/学生健康体检/_心电图?code=2026110001");
            routes.WaitForAssertion(() => Assert.Contains("张小明", routes.Markup));
            Assert.Equal(on, routes.Markup.Contains("心电图报告"));
        }
    }
}
