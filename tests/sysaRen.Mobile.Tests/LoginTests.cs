/*
 * Checks sign-in through TestApp.LogIn. A good login lands on home, stores a token that JwtParser
 * can read claims from, and fills the dictionaries. Wrong credentials show the server's message,
 * stay on the login page and leave no token. A separate test stores dictionaries after a fresh
 * install and reads them back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;

namespace sysaRen.Mobile.Tests;

/// <summary>Issue 3: sign-in against the server stand-in, its failures, and the rules it rests on.</summary>
public class LoginTests
{
    [Fact]
    public void LogInStoresTokenAndDictionariesAndOpensHome()
    {
        using var context = TestApp.NewContext();
        var routes = TestApp.LogIn(context);

        // Up to ten seconds are allowed for the login round trip and the redirect to the root.
        routes.WaitForAssertion(() => Assert.Equal("http://localhost/", context.Services.GetRequiredService<NavigationManager>().Uri), TimeSpan.FromSeconds(10));
        Assert.False(JwtParser.IsTokenExpired());
        Assert.Equal("系统管理员", JwtParser.GetClaimValue("RealName"));
        Assert.Contains(ConfigFileHelper.gBasicDicts, d => d.PESpecialtys.Any());
        routes.WaitForElement("#m-index");
    }

    /// <summary>Dictionaries stored after a read (as on a sign-in after a page looked them up) are read back.</summary>
    [Fact]
    public void DictionariesStoredAfterAReadAreReadBack()
    {
        TestApp.FreshInstall();
        Assert.Empty(ConfigFileHelper.gBasicDicts);

        ConfigFileHelper.gBasicDicts = [new sysaRen.Mobile.Class.Entity.Struct.BasicDict { Area = "PE" }];

        Assert.Equal("PE", Assert.Single(ConfigFileHelper.gBasicDicts).Area);
    }

    [Fact]
    public void WrongCredentialsShowTheServersMessageAndStayOnLogin()
    {
        using var context = TestApp.NewContext();
        string? toast = null;
        // The handler is subscribed before LogIn, so the failure toast cannot be missed.
        context.Services.GetRequiredService<ToastService>().OnShow += (message, _, _, _, _) => toast = message;
        var routes = TestApp.LogIn(context, "admin", "wrong-password");

        routes.WaitForAssertion(() => Assert.Equal("用户名或密码错误！", toast), TimeSpan.FromSeconds(10));
        Assert.NotNull(routes.Find("#m-login"));
        // No token is stored after a refused login.
        Assert.True(string.IsNullOrEmpty(ConfigFileHelper.gUserSet.JwtToken));
    }
}
