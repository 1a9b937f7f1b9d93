/*
 * Exercises first launch, the home counters, sign-out and the personal centre through the routed
 * app. The internal helpers sign in, navigate, tap by text and collect toasts. Tests share
 * ConfigFileHelper's global state (gUserSet, gSearch, gBasicDicts, gEnvSet) and the config
 * directory, so several tests set that state directly or start from TestApp.FreshInstall before
 * rendering. The password test changes a real account's password on the server and puts it back in
 * a finally block.
 */
using System.ComponentModel.DataAnnotations;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using IElement = AngleSharp.Dom.IElement;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components;
using static sysaRen.Mobile.Class.Entity.Struct;

namespace sysaRen.Mobile.Tests;

/// <summary>Issue 3: first-launch decline, home screen, sign-out and the personal centre, against the server stand-in.</summary>
public class PersonalTests
{
    /// <summary>
    /// Signs in, waits for home, and returns the routes for further navigation.
    /// </summary>
    internal static IRenderedComponent<Routes> Home(BunitContext context, string user = "admin", string password = "123456")
    {
        var routes = TestApp.LogIn(context, user, password);
        routes.WaitForElement("#m-index");
        return routes;
    }

    internal static void Go(BunitContext context, string uri) => context.Services.GetRequiredService<NavigationManager>().NavigateTo(uri);

    /// <summary>
    /// Matches on contained text and clicks the first match; there is no retry, so the element must
    /// already be rendered.
    /// </summary>
    internal static void Tap(IRenderedComponent<Routes> routes, string selector, string text) =>
        routes.FindAll(selector).First(e => e.TextContent.Contains(text)).Click();

    internal static List<string> Toasts(BunitContext context)
    {
        var toasts = new List<string>();
        // Each addition happens under a lock on the list itself, guarding against handler calls
        // that overlap.
        context.Services.GetRequiredService<ToastService>().OnShow += (message, _, _, _, _) => { lock (toasts) toasts.Add(message); };
        return toasts;
    }

    /// <summary>
    /// The first child of each counter column holds the number, and it shows "-" until a work scope
    /// is loaded.
    /// </summary>
    static string[] Counters(IRenderedComponent<Routes> routes) =>
        routes.FindAll(".anals .col > div:first-child").Select(e => e.TextContent.Trim()).ToArray();

    /// <summary>
    /// File names only; sign-out is checked by expecting envset.config to be the only file left.
    /// </summary>
    static string[] ConfigFiles() => Directory.GetFiles(TestApp.ConfigDir).Select(Path.GetFileName).ToArray()!;

    /// <summary>
    /// No signing credentials are passed, so the token is unsigned. notBefore sits two hours before
    /// expires, so only the expiry decides whether it is valid.
    /// </summary>
    static string Token(DateTime expires) => new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
        claims: [new Claim("RealName", "张医生"), new Claim("InstitutionalName", "示范区")], notBefore: expires.AddHours(-2), expires: expires));

    /// <summary>Records Application.Quit (the Terminate command), which the Android stand-in turns into the end of the app.</summary>
    sealed class QuitRecorder() : ApplicationHandler(null, new CommandMapper<Microsoft.Maui.IApplication, ApplicationHandler>(CommandMapper)
    {
        ["Terminate"] = (_, _, _) => Quits++,
    })
    {
        // Static, so it counts quits for the whole process, and the test expects exactly one.
        public static int Quits;
        // A plain object serves as the platform element, so the handler can exist without a native
        // view.
        protected override object CreatePlatformElement() => new object();
    }

    [Fact]
    public void DecliningPrivacyOnFirstLaunchQuits()
    {
        // A fresh install makes the first-launch privacy modal appear.
        TestApp.FreshInstall();
        var app = (Microsoft.Maui.Controls.Application)TestApp.App.Services.GetRequiredService<Microsoft.Maui.IApplication>();
        var handler = new QuitRecorder();
        handler.SetMauiContext(new Microsoft.Maui.MauiContext(TestApp.App.Services));
        // Swapping in the recorder routes the Terminate command to the counter; the finally clears
        // the handler again.
        app.Handler = handler;
        try
        {
            using var context = TestApp.NewContext();
            var routes = context.Render<Routes>();
            routes.WaitForElement(".PrivacyModal.show .btn_modal_cancal").Click();

            routes.WaitForAssertion(() => Assert.Equal(1, QuitRecorder.Quits));
            // Declining keeps IsFirstLaunch true, so the prompt returns on the next launch.
            Assert.True(ConfigFileHelper.gEnvSet.IsFirstLaunch);
        }
        finally { app.Handler = null; }
    }

    [Fact]
    public async Task HomeCountersFollowTheWorkScopeAndRefresh()
    {
        using var context = TestApp.NewContext();
        var routes = Home(context);

        routes.Find(".peschool_bottom").Click();
        // Submitting the scope form before anything is chosen is refused with the school message.
        routes.Find("form").Submit();
        routes.WaitForAssertion(() => Assert.Contains("请选择学校", routes.FindAll(".validation-message").Select(e => e.TextContent)));
        foreach (var (title, code) in new[] { ("体检类型", "1"), ("体检年度", "2027"), ("体检轮次", "2"), ("体检学校", "S003") })
        {
            routes.Find($"input[placeholder='请选择{title}']").Click();
            // Each picker is opened through its placeholder, and the option input with the wanted
            // value is checked.
            routes.WaitForElement($".offcanvas_keyboard_selectitem.show input[value='{code}']").Change("on");
        }
        routes.Find("form").Submit();
        // The counters leave "-" only once the scope has loaded.
        routes.WaitForAssertion(() => Assert.DoesNotContain("-", Counters(routes)));
        var before = Counters(routes).Select(int.Parse).ToArray();
        Assert.Contains("示范区职业技术学校", routes.Find(".peschool_bottom").TextContent);
        Assert.Equal((2027, 2, 1, "S003"), (ConfigFileHelper.gSearch.Year, ConfigFileHelper.gSearch.Round, ConfigFileHelper.gSearch.PEType, ConfigFileHelper.gSearch.School));

        // a student registered in this scope meanwhile shows after a refresh
        await context.Services.GetRequiredService<HttpClientExtension>().API_Post("api/pe/reg/post", new PE_Reg
        {
            PEType = 1, PECategory = Guid.Parse("00000000-0000-0000-0000-0000000000b1"), Round = 2, Year = 2027, Name = "刷新测试",
            DateOfBirth = new DateTime(2010, 3, 1), Gender = 1, IDNumber = $"W3{DateTime.Now:MMddHHmmssfff}", School = "S003", Stage = 4, Grade = "11", Class = 1,
        });
        // Tapping the counters refreshes them. The new student, whose ID number is built from the
        // current time so each run registers a new person, adds one to the first and fourth
        // counters and leaves the other two as they were.
        routes.Find(".anals").Click();
        routes.WaitForAssertion(() => Assert.Equal([before[0] + 1, before[1], before[2], before[3] + 1], Counters(routes).Select(int.Parse)));
    }

    [Fact]
    public void TokenTheServerRefusesSignsOutOnRefresh()
    {
        using var context = TestApp.NewContext();
        var routes = Home(context);
        // A scope is set so that the refresh sends a request carrying the token.
        ConfigFileHelper.gSearch = new Search { Year = 2026, Round = 1, PEType = 1, School = "S001" };
        string token = ConfigFileHelper.gUserSet.JwtToken!;
        // The header and payload are kept and the signature is replaced with "bad", so the token
        // still parses locally but the server refuses it.
        ConfigFileHelper.gUserSet = new UserSet { JwtToken = token[..(token.LastIndexOf('.') + 1)] + "bad" };

        routes.Find(".anals").Click();

        routes.WaitForElement("#m-login");
        // Signing out removes every config file except envset.config.
        Assert.Equal(["envset.config"], ConfigFiles());
    }

    [Fact]
    public void LogoutAndExpiredTokenSignOutAndPagesAreRefusedWhileSignedOut()
    {
        using (var context = TestApp.NewContext())
        {
            var routes = Home(context);
            Go(context, "/Account/_Logout");
            routes.WaitForElement("#m-login");
            Assert.Equal(["envset.config"], ConfigFiles());
            // While signed out, opening the personal centre ends on the login route.
            Go(context, "/_个人中心");
            routes.WaitForElement("#m-login");
            Assert.EndsWith("/Account/_Login", context.Services.GetRequiredService<NavigationManager>().Uri);
        }

        // The token expired a minute ago and is stored before the new context renders.
        ConfigFileHelper.gUserSet = new UserSet { JwtToken = Token(DateTime.UtcNow.AddMinutes(-1)) };
        using (var context = TestApp.NewContext())
        {
            var routes = context.Render<Routes>();
            // Home still renders with the expired token; the check happens when the personal
            // centre is opened, which signs out and clears the token.
            routes.WaitForElement("#m-index");
            Go(context, "/_个人中心");
            routes.WaitForElement("#m-login");
            Assert.True(string.IsNullOrEmpty(ConfigFileHelper.gUserSet.JwtToken));
        }
    }

    [Fact]
    public void TokenExpiryFollowsTheExpClaim()
    {
        TestApp.FreshInstall();
        // After a fresh install there is no token, and that counts as expired.
        Assert.True(JwtParser.IsTokenExpired());
        ConfigFileHelper.gUserSet = new UserSet { JwtToken = Token(DateTime.UtcNow.AddSeconds(-5)) };
        Assert.True(JwtParser.IsTokenExpired());
        ConfigFileHelper.gUserSet = new UserSet { JwtToken = Token(DateTime.UtcNow.AddMinutes(5)) };
        Assert.False(JwtParser.IsTokenExpired());
        Assert.Equal("张医生", JwtParser.GetClaimValue("RealName"));
    }

    [Fact]
    public void ProfileShowsTheSignedInUserFromTheServer()
    {
        using var context = TestApp.NewContext();
        var routes = Home(context);
        Go(context, "/_个人中心");
        routes.WaitForElement("#m-user");
        Assert.Contains("示范区学生健康体检中心", routes.Find(".user_info").TextContent);

        Tap(routes, "#m-user a", "个人信息");

        var panel = routes.WaitForElement(".offcanvas_info_list.show");
        foreach (var text in new[] { "admin", "系统管理员", "13800000001", "admin@example.org" })
            Assert.Contains(text, panel.TextContent);
    }

    [Fact]
    public async Task ChangedPasswordSignsOutAndOnlyTheNewOneWorks()
    {
        // A separate account is used, so the admin login the other tests rely on is untouched.
        const string user = "doctor02", old = "Doctor2026", changed = "Doctor2027x";
        using (var context = TestApp.NewContext())
        {
            var toasts = Toasts(context);
            var routes = Home(context, user, old);
            Go(context, "/_个人中心");
            routes.WaitForElement("#m-user");
            // Each call taps the menu entry, fills all three boxes and submits the open form.
            void Submit(string current)
            {
                Tap(routes, "#m-user a", "修改密码");
                routes.Find("input[placeholder='请输入原始密码']").Change(current);
                routes.Find("input[placeholder='请输入新密码']").Change(changed);
                routes.Find("input[placeholder='请输入重复新密码']").Change(changed);
                routes.Find(".offcanvas.show form").Submit();
            }

            // A wrong current password gives an error toast, and the session stays signed in for
            // the next attempt.
            Submit("wrong-old-1");
            routes.WaitForAssertion(() => Assert.Contains("原始密码错误！", toasts));
            Submit(old);
            routes.WaitForAssertion(() => Assert.Contains("密码修改成功，系统将引导您重新登录！", toasts));
            routes.WaitForElement("#m-login", TimeSpan.FromSeconds(10));
        }
        // Whatever the assertions do, the finally signs in with the new password and changes it
        // back, with every field SM4-encrypted before posting, so the account ends with its old
        // password again.
        try
        {
            using var again = TestApp.NewContext();
            Home(again, user, changed);
            using var refused = TestApp.NewContext();
            var toasts = Toasts(refused);
            // The old password is now refused.
            TestApp.LogIn(refused, user, old).WaitForAssertion(() => Assert.Contains("用户名或密码错误！", toasts));
        }
        finally
        {
            using var restore = TestApp.NewContext();
            Home(restore, user, changed);
            var encrypt = new EncryptHelper();
            await restore.Services.GetRequiredService<HttpClientExtension>().API_Post("api/personal/changepassword", new User.ChangePassword
            {
                CurrentPassword = encrypt.SM4Encrypt(changed), Password = encrypt.SM4Encrypt(old), RepeatPassword = encrypt.SM4Encrypt(old),
            });
        }
    }

    /// <summary>
    /// For "ab12" the messages come in this order: the new password fails length and complexity,
    /// then the repeat fails length. Matching eight-character passwords give an empty join.
    /// </summary>
    [Theory]
    [InlineData("", "", "", "请输入原始密码|请输入新密码|请输入重复新密码")]
    [InlineData("old", "ab12", "ab12", "新密码长度请设置在8至20位之间|新密码必须包含数字、大写、小写字母与特殊字符|新密码长度请设置在8至20位之间")]
    [InlineData("old", "abcd1234", "abcd1235", "新密码和重复新密码不一致")]
    [InlineData("old", "abcd1234", "abcd1234", "")]
    public void ChangePasswordFormRules(string current, string password, string repeat, string expected)
    {
        var model = new User.ChangePassword { CurrentPassword = current, Password = password, RepeatPassword = repeat };
        var results = new List<ValidationResult>();
        // validateAllProperties is true, so every attribute is checked and not only Required.
        Validator.TryValidateObject(model, new ValidationContext(model), results, true);

        Assert.Equal(expected, string.Join("|", results.Select(r => r.ErrorMessage)));
    }

    [Fact]
    public void LoginLogListsFailedAndSuccessfulAttempts()
    {
        using (var failed = TestApp.NewContext())
        {
            var toasts = Toasts(failed);
            // A failed attempt comes first, so the log holds a failure under the later success.
            TestApp.LogIn(failed, "admin", "not-the-password").WaitForAssertion(() => Assert.NotEmpty(toasts));
        }
        using var context = TestApp.NewContext();
        var routes = Home(context);
        Go(context, "/_个人中心");
        routes.WaitForElement("#m-user");

        Tap(routes, "#m-user a", "登录日志");

        var badges = routes.WaitForElement(".offcanvas-loginlog.show").QuerySelectorAll(".badge");
        // Newest first: the success from this login is the first badge and the failure before it
        // is the second, styled with the error class.
        Assert.Equal("成功", badges[0].TextContent);
        Assert.Equal("失败", badges[1].TextContent);
        Assert.Contains("error", badges[1].ClassName);
    }

    [Fact]
    public void CleanCacheShowsTheSizeThenEmptiesTheCache()
    {
        using var context = TestApp.NewContext();
        var toasts = Toasts(context);
        var routes = Home(context);
        // The cache is rebuilt holding one 2048-byte file, which the row shows as "2 KB".
        if (Directory.Exists(FileSystem.CacheDirectory)) Directory.Delete(FileSystem.CacheDirectory, true);
        Directory.CreateDirectory(Path.Combine(FileSystem.CacheDirectory, "colortest"));
        File.WriteAllBytes(Path.Combine(FileSystem.CacheDirectory, "colortest", "A1.txt"), new byte[2048]);
        Go(context, "/_个人中心");
        routes.WaitForElement("#m-user");
        IElement CacheRow() => routes.FindAll("#m-user a").First(e => e.TextContent.Contains("清理缓存"));
        Assert.Contains("2 KB", CacheRow().TextContent);

        CacheRow().Click();

        // After the click the row reads "0 B", the directory has no entries and the completion
        // toast is shown.
        routes.WaitForAssertion(() => Assert.Contains("0 B", CacheRow().TextContent));
        Assert.Empty(Directory.GetFileSystemEntries(FileSystem.CacheDirectory));
        Assert.Contains("缓存清理完成！", toasts);
    }

    /// <summary>Once the web view's components are gone, its layout no longer records navigation.</summary>
    [Fact]
    public async Task RemovedLayoutNoLongerRecordsNavigation()
    {
        using var context = TestApp.NewContext();
        Home(context);
        var back = context.Services.GetRequiredService<BackNavigationService>();
        // The components are disposed while BackNavigationService lives on, and the two pushes
        // happen after that.
        await context.DisposeComponentsAsync();
        back.Push("/before");
        back.Push("/last");

        // Navigation runs on the renderer's dispatcher. If it were still recorded, Back would
        // return "/last"; getting "/before" shows that nothing was pushed.
        await context.Renderer.Dispatcher.InvokeAsync(() => Go(context, "/_个人中心"));

        Assert.Equal("/before", back.Back());
    }

    [Fact]
    public void UpdateDictionariesReloadsThemFromTheServer()
    {
        using var context = TestApp.NewContext();
        var toasts = Toasts(context);
        var routes = Home(context);
        // The stored dictionaries are emptied and reloaded, so a 内科 specialty can only come from
        // the update.
        File.WriteAllText(Path.Combine(TestApp.ConfigDir, "basicdict.config"), "[]");
        ConfigFileHelper.Reset();

        Tap(routes, ".banner-boxs .card", "字典更新");

        routes.WaitForAssertion(() => Assert.Contains("字典信息更新成功！", toasts));
        Assert.Contains(ConfigFileHelper.gBasicDicts, d => d.PESpecialtys.Any(s => s.Name == "内科"));
    }
}
