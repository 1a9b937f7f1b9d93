/*
 * Drives the app from a fresh install through the Routes root component and checks the signed-out
 * start path. Each test resets state with TestApp.FreshInstall and builds its own context. It then
 * waits through RenderSignedOut until the login element exists. Only after that does it assert on
 * the navigation URI, on what the privacy modal writes to the saved config, or on the login form's
 * validation messages.
 */
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components;

namespace sysaRen.Mobile.Tests;

/// <summary>Issue 2: the start path ends on the login screen, first-launch privacy, the form's own messages.</summary>
public class StartTests
{
    /// <summary>
    /// WaitForElement throws when it times out, so a start path that never reaches #m-login fails
    /// the test here rather than in a later assertion.
    /// </summary>
    private static IRenderedComponent<Routes> RenderSignedOut(BunitContext context)
    {
        var routes = context.Render<Routes>();
        routes.WaitForElement("#m-login");
        return routes;
    }

    [Fact]
    public void SignedOutUserEndsOnLoginScreen()
    {
        TestApp.FreshInstall();
        using var context = TestApp.NewContext();
        var routes = RenderSignedOut(context);

        Assert.EndsWith("/Account/_Login", context.Services.GetRequiredService<NavigationManager>().Uri);
        foreach (var placeholder in new[] { "请输入单位编码", "请输入用户名", "请输入密码" })
            Assert.NotNull(routes.Find($"input[placeholder='{placeholder}']"));
        Assert.Contains("1.0.0", routes.Markup);
    }

    [Fact]
    public void FirstLaunchPrivacyAcceptClearsIsFirstLaunch()
    {
        TestApp.FreshInstall();
        using var context = TestApp.NewContext();
        var routes = RenderSignedOut(context);

        routes.WaitForElement(".PrivacyModal");
        routes.Find(".PrivacyModal .btn_modal_ok").Click();

        routes.WaitForAssertion(() => Assert.Empty(routes.FindAll(".PrivacyModal.show")));
        // Both the in-memory setting and the envset.config file are checked, so the accept button
        // has to persist the change to disk as well as set it.
        Assert.False(ConfigFileHelper.gEnvSet.IsFirstLaunch);
        Assert.Contains("\"IsFirstLaunch\":false", File.ReadAllText(Path.Combine(TestApp.ConfigDir, "envset.config")));
    }

    [Fact]
    public void EmptySubmitShowsTheFormsMessages()
    {
        TestApp.FreshInstall();
        // The setting is read, changed and assigned back to gEnvSet, so the change holds whether
        // gEnvSet hands out a copy or the stored object. With first launch off, no privacy modal
        // covers the form.
        var envSet = ConfigFileHelper.gEnvSet;
        envSet.IsFirstLaunch = false;
        ConfigFileHelper.gEnvSet = envSet;
        using var context = TestApp.NewContext();
        var routes = RenderSignedOut(context);

        routes.Find("form").Submit();

        // At least three messages are expected, one for each of the three empty inputs the first
        // test finds.
        routes.WaitForAssertion(() => Assert.True(routes.FindAll(".validation-message").Count >= 3));
    }
}
