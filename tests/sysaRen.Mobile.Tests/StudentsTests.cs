/*
 * Runs the student features end to end from a signed-in app and compares each page with what the
 * same HttpClientExtension API returns for the same filters. After that it tests the helper rules
 * directly. Session signs in, records toasts and console output, and sets environment variables
 * that steer scanning, permissions and devices; its Dispose puts the console and the variables
 * back. ScanWindow, together with the Inline dispatcher, creates a MAUI window so the scanner
 * popup has a page to be pushed over. Console lines tagged "[Share]", "[BLE]", "[Camera]" and
 * "[Toast]" serve as evidence of actions with no markup.
 */
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Dispatching;
using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components;
using sysaRen.Mobile.Components.Pages.体检中心;
using sysaRen.Mobile.Maui;
using static sysaRen.Mobile.Class.Entity.Struct;

namespace sysaRen.Mobile.Tests;

/// <summary>
/// Issue 4: finding students, their lists, missed-exam analysis, one student's exam status,
/// registration, scanning, the class picker and the student card, run from the app's start against
/// the server stand-in; then the rules they rest on.
/// </summary>
public class StudentsTests
{
    /// <summary>The signed-in app, the toasts it showed and what it wrote to the log.</summary>
    sealed class Session : IDisposable
    {
        /// <summary>
        /// Created as a field initializer, before the constructor body runs, so Dispose can release
        /// it even when logging in throws.
        /// </summary>
        public readonly BunitContext Context = TestApp.NewContext();
        public readonly IRenderedComponent<Routes> Routes;
        public readonly List<string> Toasts = [];
        /// <summary>
        /// Keeps the original writer so Dispose can restore it after the redirect below.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        /// <summary>
        /// Receives everything written to Console; Log and Shared search it line by line.
        /// </summary>
        readonly StringWriter _log = new();
        /// <summary>
        /// Holds each variable's value from before the session, with null for one that was unset,
        /// so Dispose can restore or remove it.
        /// </summary>
        readonly Dictionary<string, string?> _env = [];

        public Session(params (string Name, string? Value)[] settings)
        {
            foreach (var (name, value) in settings)
            {
                _env[name] = Environment.GetEnvironmentVariable(name);
                Environment.SetEnvironmentVariable(name, value);
            }
            // Synchronized because writes can come from task-pool threads, such as
            // Inline.DispatchDelayed continuations, while a test reads Log.
            Console.SetOut(TextWriter.Synchronized(_log));
            // Subscribed before logging in, so toasts raised during sign-in are recorded too.
            Context.Services.GetRequiredService<ToastService>().OnShow += (message, _, _, _, _) => Toasts.Add(message);
            try
            {
                // A constructor that throws never reaches the caller's using, so the catch calls
                // Dispose itself to restore the console and the variables before rethrowing.
                Routes = TestApp.LogIn(Context);
                Routes.WaitForElement("#m-index", TimeSpan.FromSeconds(10));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public HttpClientExtension Http => Context.Services.GetRequiredService<HttpClientExtension>();
        /// <summary>
        /// Unescaped so assertions can compare the Chinese path segments literally instead of their
        /// percent-encoded form.
        /// </summary>
        public string Uri => System.Uri.UnescapeDataString(Context.Services.GetRequiredService<NavigationManager>().Uri);
        public string Log => _log.ToString();

        /// <summary>Waits until the renderer has run what was dispatched before (an event handler).</summary>
        public void Settle() => Routes.InvokeAsync(() => { }).Wait();

        /// <summary>
        /// Goes through NavigationManager, so the router renders the page as if a link had been
        /// followed.
        /// </summary>
        public void Go(string uri) => Context.Services.GetRequiredService<NavigationManager>().NavigateTo(uri);

        public void Tab(string name) => Click("footer.footer-nav li", name);

        /// <summary>Clicks the first element under selector whose text, or its first text, is text (spaces ignored).</summary>
        public void Click(string selector, string text) => Routes.WaitForAssertion(() => Routes.FindAll(selector)
            .First(e => Regex.Replace(e.TextContent, @"\s", "") == text || e.FirstChild?.TextContent.Trim() == text).Click());

        /// <summary>Opens a dictionary picker (InputExDict) by its placeholder and chooses an item.</summary>
        public void Pick(string placeholder, string item)
        {
            // Last picks the input rendered last when several share a placeholder, such as a form
            // page plus an opened panel.
            Routes.WaitForAssertion(() => Routes.FindAll($"input[placeholder='{placeholder}']").Last().Click());
            // Retried until the offcanvas has opened and listed the item; Change(true) checks the
            // item's input.
            Routes.WaitForAssertion(() => Routes.FindAll(".offcanvas.show .form-check").First(f => f.TextContent.Trim() == item)
                .QuerySelector("input")!.Change(true));
        }

        /// <summary>
        /// Only the first child's text is taken, so text in later children of the element is left
        /// out of the name.
        /// </summary>
        public List<string> Names(string selector) => Routes.FindAll(selector).Select(e => e.FirstChild!.TextContent.Trim()).ToList();

        /// <summary>The file the app handed to the Share stand-in under this title.</summary>
        public string Shared(string title)
        {
            Routes.WaitForAssertion(() => Assert.Contains($"[Share] {title}: ", Log));
            // Split with a count of 2 keeps any further ": " inside the path. Trim drops a
            // trailing "\r". For example, "[Share] 体检学生名单: /tmp/a.csv" gives "/tmp/a.csv".
            return Log.Split('\n').First(l => l.StartsWith($"[Share] {title}: ")).Split(": ", 2)[1].Trim();
        }

        public List<string> Messages() => Routes.FindAll(".validation-message").Select(m => m.TextContent).ToList();

        public void Dispose()
        {
            // The context is disposed first, while output still goes to _log. The console and the
            // variables are restored after that.
            Context.Dispose();
            Console.SetOut(_console);
            foreach (var (name, value) in _env) Environment.SetEnvironmentVariable(name, value);
        }
    }

    /// <summary>
    /// Five levels up from the test output directory
    /// (tests/&lt;project&gt;/bin/&lt;configuration&gt;/&lt;framework&gt;/) is the repository root,
    /// which holds the stubs folder.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

    /// <summary>The search of 学生信息 for one class of the seed school, as a user fills it in.</summary>
    static void SearchClass(Session s, string grade = "一年级", string cls = "1 班")
    {
        // The defaults pick grade 一年级, class 1 of 示范区实验小学; the tests compare them with Server(s,
        // "S001", "11", 1).
        s.Tab("学生信息");
        s.Pick("请选择体检类型", "中小学生健康体检");
        s.Pick("请选择体检年度", "2026年");
        s.Pick("请选择体检轮次", "第一轮");
        s.Pick("请选择体检学校", "示范区实验小学");
        s.Pick("请选择年级", grade);
        s.Pick("请选择班级", cls);
        s.Routes.Find("#m-student form").Submit();
        // Reaching the list URL shows that the submit passed the form's validation.
        s.Routes.WaitForAssertion(() => Assert.EndsWith("/学生信息/_学生列表", s.Uri));
    }

    /// <summary>
    /// Blocks on .Result and assumes Data is set. The year, round and exam-type defaults match the
    /// picks in SearchClass.
    /// </summary>
    static List<Spe_PE> Server(Session s, string school, string? grade, int? cls, int year = 2026, int round = 1, int peType = 1) =>
        s.Http.API_SPE_List(school, grade, null, cls, year, round, peType).Result.Data!;

    // ---------- the jobs ----------

    [Fact]
    public void SearchFromTheFooterAsksForCriteriaThenListsTheClass()
    {
        using var s = new Session();
        s.Tab("学生信息");
        s.Routes.Find("#m-student form").Submit();
        // An empty submit must give exactly these four messages, in this order.
        s.Routes.WaitForAssertion(() => Assert.Equal(["请选择体检类型", "请选择体检轮次", "请选择学校", "请选择年级"], s.Messages()));

        SearchClass(s);

        // The expected names keep the server's order, so the page may neither reorder nor drop
        // rows.
        var expected = Server(s, "S001", "11", 1).Select(p => p.Name).ToList();
        s.Routes.WaitForAssertion(() => Assert.Equal(expected, s.Names("main .title")));
        Assert.Contains("示范区实验小学 / 一年级 / 1 班", s.Routes.Find(".top_badge").TextContent);

        // a 专业 picked by class, then hidden by the name search, no longer filters it
        s.Tab("学生信息");
        s.Pick("请选择体检学校", "示范区职业技术学校");
        s.Pick("请选择专业", "护理");
        s.Click(".group-buttons button", "学生姓名");
        s.Pick("请选择体检学校", "示范区实验小学");
        // Only the surname is entered. The match must still include 刘子轩 at the primary school even
        // though 护理 was picked earlier.
        s.Routes.WaitForElement("input[placeholder='学生姓名']").Change("刘");
        s.Routes.Find("#m-student form").Submit();
        s.Routes.WaitForAssertion(() => Assert.Contains("刘子轩", s.Names("main .title")));
    }

    [Fact]
    public void ListShowsOneStatusAndExportsItsRowsToShare()
    {
        using var s = new Session();
        SearchClass(s, "三年级");
        var busy = Server(s, "S001", "13", 1).Where(p => p.Status == 2).Select(p => p.Name).ToList();
        // Guards against a vacuous pass if no student in the class has Status 2.
        Assert.NotEmpty(busy);

        s.Click(".btns button", "体检中");
        s.Routes.WaitForAssertion(() => Assert.Equal(busy, s.Names("main .title")));
        s.Routes.Find(".right-botoom-button").Click();

        // The shared path is read as UTF-8 to match the Chinese header.
        var lines = File.ReadAllLines(s.Shared("体检学生名单"), Encoding.UTF8);
        Assert.Equal("学校,年级,专业,班级,姓名,体检状态", lines[0]);
        // Each exported row leaves the 专业 column empty, gives the class as a bare number and
        // writes the status as 检中.
        Assert.Equal(busy.Select(n => $"示范区实验小学,三年级,,1,{n},检中"), lines.Skip(1));
    }

    [Fact]
    public void MissedAnalysisCountsTheChosenSpecialtiesListsAndExportsTheMissed()
    {
        using var s = new Session();
        s.Tab("漏检分析");
        s.Routes.Find("form").Submit();
        s.Routes.WaitForAssertion(() => Assert.Contains("请选择学校", s.Messages()));
        s.Pick("请选择体检类型", "中小学生健康体检");
        s.Pick("请选择体检年度", "2026年");
        s.Pick("请选择体检轮次", "第一轮");
        s.Pick("请选择学校", "示范区实验小学");
        // Both specialties are ticked in one multi-select panel and confirmed with 确定. The direct
        // API call below passes them as the codes "SL,QG".
        s.Routes.Find("input[placeholder='全部科目']").Click();
        foreach (var name in new[] { "视力", "屈光" })
            s.Routes.WaitForAssertion(() => s.Routes.FindAll(".offcanvas.show .form-check").First(f => f.TextContent.Trim() == name)
                .QuerySelector("input")!.Change(true));
        s.Click(".offcanvas.show button", "确定");
        s.Routes.Find("form").Submit();

        var expected = s.Http.API_SPE_Misseds("S001", null, 2026, 1, 1, "SL,QG").Result.Data!;
        // The four summary numbers appear in the order total, waiting, complete, missed.
        s.Routes.WaitForAssertion(() => Assert.Equal(
            [expected.Total.ToString(), expected.Wait.ToString(), expected.Complete.ToString(), expected.Missed.ToString()],
            s.Routes.FindAll(".top_anal .num").Select(n => n.TextContent)));
        // Makes sure the list and export checks below are not run against an empty result.
        Assert.True(expected.Missed > 0);
        Assert.Equal(expected.Datas.Select(p => p.Name), s.Names("main .title"));
        s.Routes.Find(".right-botoom-button").Click();
        // One line more than Missed for the header row, so the export holds every missed student.
        Assert.Equal(expected.Missed + 1, File.ReadAllLines(s.Shared("漏检学生名单")).Length);
    }

    [Fact]
    public void StatusPageShowsTheSpecialtiesAndOpensOneOrGoesBackOnAnUnknownCode()
    {
        using var s = new Session();
        // The same record is fetched directly with an empty first argument, giving the expected
        // specialties and situations.
        var pe = s.Http.API_SPE_Get("", "2026110006").Result.Data!;
        s.Go("/学生信息/_体检情况?Code=2026110006");
        s.Routes.WaitForAssertion(() => Assert.Equal(pe.Ex_PESpecialtys.Select(x => x.Name), s.Names("#m-student-anal .row .title")));

        // The filter button's text, with spaces removed, is the count followed by 未检; for example,
        // three specialties with situation 0 give "3未检".
        s.Click("#m-student-anal .btns button", $"{pe.Ex_PESpecialtys.Count(x => CommandHelper.GetSPESituation(pe, x.Code) == 0)}未检");
        var waiting = pe.Ex_PESpecialtys.Where(x => CommandHelper.GetSPESituation(pe, x.Code) == 0).Select(x => x.Name).ToList();
        s.Routes.WaitForAssertion(() => Assert.Equal(waiting, s.Names("#m-student-anal .row .title")));
        s.Click("#m-student-anal .row .title", waiting[0]);
        s.Routes.WaitForAssertion(() => Assert.EndsWith($"/学生健康体检/_{waiting[0]}?Code=2026110006", s.Uri));

        // An unknown code must show the toast and call history.back through JS interop.
        // VerifyInvoke throws until that call is recorded, so WaitForAssertion retries it.
        s.Go("/智能扫码/_体检情况?code=NO-SUCH-CODE");
        s.Routes.WaitForAssertion(() => Assert.Contains("未查询到该学生的体检信息！", s.Toasts));
        s.Routes.WaitForAssertion(() => s.Context.JSInterop.VerifyInvoke("history.back"));
    }

    [Fact]
    public void RegistrationChecksTheFormFillsFromTheIDCardAndOpensTheNewStudent()
    {
        using var s = new Session();
        s.Click("#m-index .title", "体检登记");
        s.Routes.WaitForElement("#m-pe-item");
        s.Routes.Find("footer button").Click();
        s.Routes.WaitForAssertion(() => Assert.Contains("请输入证件号码", s.Messages()));
        // The empty submit produces eleven messages in all.
        Assert.Equal(11, s.Messages().Count);

        s.Pick("请选择体检年度", "2027年");
        s.Pick("请选择体检轮次", "第一轮");
        s.Pick("请选择体检类型", "中小学生健康体检");
        s.Pick("请选择体检类别", "中小学生常规体检（中学）");
        AngleSharp.Dom.IElement Box(string label) => s.Routes.FindAll("#m-pe-item .col-12").First(c => c.QuerySelector("label")?.TextContent == label).QuerySelector("input")!;
        Box("学生姓名").Change("钱多多");
        Box("证件号码").Change("110105201803150024"); // wrong check digit: nothing is filled
        s.Routes.Find(".input_scancode").Click();
        // Settle is used instead of waiting, because the expected result is that nothing changes,
        // and a wait for a change would only time out.
        s.Settle();
        // ?? "" treats a missing value attribute the same as an empty one.
        Assert.Equal("", s.Routes.Find("input[placeholder='请选择性别']").GetAttribute("value") ?? "");
        // With the correct check digit, digits 7 to 14 give the birth date 20180315, and the even
        // 17th digit 2 gives 女.
        Box("证件号码").Change("110105201803150023");
        s.Routes.Find(".input_scancode").Click();
        s.Routes.WaitForAssertion(() => Assert.Equal("女", s.Routes.Find("input[placeholder='请选择性别']").GetAttribute("value")));
        Assert.Equal("2018-03-15", Box("出生日期").GetAttribute("value"));
        s.Pick("请选择学校", "示范区第一中学");
        s.Pick("请选择学段", "初中");
        s.Pick("请选择年级", "七年级");
        s.Pick("请选择班级", "5 班");
        s.Routes.Find("footer button").Click();

        // The new exam code starts with 2027, the year picked above.
        s.Routes.WaitForAssertion(() => Assert.Contains("/体检登记/_体检情况?Code=2027", s.Uri));
        s.Routes.WaitForAssertion(() => Assert.Contains("钱多多", s.Routes.Find(".top_student .name").TextContent));
        Assert.Contains("体检登记信息提交成功！", s.Toasts);
        Assert.Equal(10, s.Routes.FindAll("#m-student-anal .row .title").Count);
    }

    /// <summary>A window with the app's page, as MainActivity shows it, for the scanner to be pushed
    /// over, and a dispatcher for the pages (the main thread's, which the tests do not run); both are
    /// gone again when it is disposed, so later scans find no window as before.</summary>
    sealed class ScanWindow : IDisposable
    {
        /// <summary>
        /// The provider in place before the window; Dispose puts it back.
        /// </summary>
        readonly IDispatcherProvider _previous = DispatcherProvider.Current;
        readonly Microsoft.Maui.IWindow _window;

        public ScanWindow()
        {
            // Set before the window is created, so pages made for it get the inline dispatcher.
            DispatcherProvider.SetCurrent(Inline.Instance);
            var app = TestApp.App.Services.GetRequiredService<Microsoft.Maui.IApplication>();
            _window = app.CreateWindow(new Microsoft.Maui.ActivationState(new Microsoft.Maui.MauiContext(TestApp.App.Services)));
            _window.Created();
            _window.Activated();
        }

        public void Dispose()
        {
            // Returns early once the provider has been changed back, so a second Dispose does
            // nothing; the scan-guard test disposes explicitly and then again through using.
            if (DispatcherProvider.Current != Inline.Instance) return;
            _window.Destroying();
            DispatcherProvider.SetCurrent(_previous);
        }
    }

    /// <summary>
    /// Runs every dispatched action at once on the caller's thread and reports that no dispatch is
    /// required. Any page that needs a timer fails under it, because CreateTimer throws.
    /// </summary>
    sealed class Inline : IDispatcher, IDispatcherProvider
    {
        public static readonly Inline Instance = new();
        public bool IsDispatchRequired => false;
        public bool Dispatch(Action action) { action(); return true; }
        /// <summary>
        /// The action runs on a task-pool continuation after the delay, not on the caller's thread.
        /// </summary>
        public bool DispatchDelayed(TimeSpan delay, Action action) { Task.Delay(delay).ContinueWith(_ => action()); return true; }
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
        public IDispatcher GetForCurrentThread() => this;
    }

    [Fact]
    public void FooterScanOpensTheScannedStudentAndADeniedCameraShowsTheToast()
    {
        using var window = new ScanWindow();
        // The scan returns the code after 100 ms, and the camera permission is denied.
        using var s = new Session(("SYSAREN_SCAN_CODE", "2026110003"), ("SYSAREN_SCAN_DELAY_MS", "100"), ("SYSAREN_DENY_PERMISSIONS", "Camera"));
        s.Tab("学生信息");
        s.Routes.Find("footer.footer-nav li.scancode").Click();
        s.Routes.WaitForAssertion(() => Assert.Contains("[Toast] 请授予摄像头访问权限！", s.Log));
        // After the denial, the page must stay on 学生信息.
        Assert.EndsWith("/_学生信息", s.Uri);

        // Cleared in the middle of the test; Session.Dispose still restores the value saved when
        // the session started.
        Environment.SetEnvironmentVariable("SYSAREN_DENY_PERMISSIONS", null);
        s.Routes.Find("footer.footer-nav li.scancode").Click();
        // The longer timeout allows for the 100 ms scan delay plus pushing and popping the scanner
        // page.
        s.Routes.WaitForAssertion(() => Assert.EndsWith("/智能扫码/_体检情况?code=2026110003", s.Uri), TimeSpan.FromSeconds(5));
        s.Routes.WaitForAssertion(() => Assert.Contains("体检编号：2026110003", s.Routes.Find(".top_student").TextContent));
        Assert.Contains("[Camera] sees 2026110003", s.Log);
    }

    [Fact]
    public void LongPressOpensTheClassPickerWhichAsksForTheClassAndLoadsThePickedStudent()
    {
        using var s = new Session();
        s.Go("/学生健康体检/_血压?Code=2026110003");
        s.Routes.WaitForAssertion(() => Assert.Contains("体检编号：2026110003", s.Routes.Find(".top_student").TextContent));
        // Waits until the page has registered the JS listener, then calls the handler directly,
        // because no JS runs to raise a long press.
        s.Routes.WaitForAssertion(() => s.Context.JSInterop.VerifyInvoke("LongPressHelper.addLongPressListener"));
        var footer = s.Routes.FindComponent<_Footer_PE>();
        footer.InvokeAsync(() => footer.Instance.Handle_OnLongPress()).Wait();

        s.Routes.WaitForElement(".offcanvas_select_student.show form");
        s.Pick("请选择体检类型", "中小学生健康体检");
        s.Pick("请选择体检年度", "2026年");
        s.Pick("请选择体检轮次", "第一轮");
        s.Pick("请选择体检学校", "示范区实验小学");
        s.Pick("请选择年级", "一年级");
        s.Routes.Find(".offcanvas_select_student form").Submit();
        // Submitting without a class must be refused with a class message before the list loads.
        s.Routes.WaitForAssertion(() => Assert.Contains("请选择班级", s.Messages()));
        s.Pick("请选择班级", "1 班");
        s.Routes.Find(".offcanvas_select_student form").Submit();

        // The picker must order classmates by XY_Situation, then by Ex_PYName.
        var classmates = Server(s, "S001", "11", 1).OrderBy(p => p.XY_Situation).ThenBy(p => p.Ex_PYName).Select(p => p.Name).ToList();
        s.Routes.WaitForAssertion(() => Assert.Equal(classmates, s.Names(".offcanvas_select_student .name")));
        s.Click(".offcanvas_select_student .name", "李思雨");
        s.Routes.WaitForAssertion(() => Assert.Contains("体检编号：2026110002", s.Routes.Find(".top_student").TextContent));
        // Choosing a student loads that student's record and closes the picker.
        Assert.Empty(s.Routes.FindAll(".offcanvas_select_student.show"));
    }

    [Fact]
    public void CardDrawsTheQRCodeAndPrintsTheGuideLabelOnTheConfiguredPrinter()
    {
        // The BLE device list comes from the repository's stubs folder.
        using var s = new Session(("SYSAREN_BLE_DEVICES", Path.Combine(Repo, "stubs/Devices/ble/Printer-TSPL.json")));
        s.Go("/学生信息/_体检情况?Code=2026110003");
        s.Routes.WaitForElement(".top_student .details").Click();
        s.Settle();
        // The QR code is drawn with the exam code as the only argument to makeCode.
        Assert.Equal("2026110003", s.Context.JSInterop.VerifyInvoke("XQRCode.makeCode").Arguments.Single());
        s.Routes.WaitForAssertion(() => Assert.Contains("王浩然", s.Routes.Find(".offcanvas_info_list.show").TextContent));

        s.Routes.Find(".btn_print").Click();
        // Before any printer is configured, printing only shows the toast.
        s.Routes.WaitForAssertion(() => Assert.Contains("请先在设备管理中配置打印机！", s.Toasts));

        // Sets a device id in Config on the TSPL entry and assigns the list to gPEDevices.
        ConfigFileHelper.gPEDevices = Const.PE_Devices.Select(d =>
        {
            if (d.Model == "TSPL指令") d.Config = "00000000-0000-0000-0000-a4c138750000";
            return d;
        }).ToList();
        s.Routes.Find(".btn_print").Click();
        // The write line is read only after the disconnect line has appeared, so Single finds the
        // one write.
        s.Routes.WaitForAssertion(() => Assert.Contains("[BLE] disconnect Printer-TSPL", s.Log), TimeSpan.FromSeconds(10));
        var written = s.Log.Split('\n').Single(l => l.StartsWith("[BLE] write Printer-TSPL"));
        // The log shows the bytes as hyphenated hex, so the expected text is encoded the same way.
        // For example, "AB" becomes "41-42". The Chinese text is expected in GBK.
        Assert.Contains(BitConverter.ToString(Encoding.ASCII.GetBytes("BARCODE 20,15,\"128\",100,0,0,3,2,\"2026110003\"")), written);
        Assert.Contains(BitConverter.ToString(Encoding.GetEncoding("GBK").GetBytes("王浩然 / 男")), written);
    }

    // ---------- the rules ----------

    [Theory]
    [InlineData("110105201803150023", true, 2, "2018-03-15")]  // valid; even sequence number: woman
    [InlineData("110105201803150031", true, 1, "2018-03-15")]  // valid; odd sequence number: man
    [InlineData("11010520180315003x", false, null, null)]     // wrong check digit (1)
    [InlineData("11010520180315002", false, null, null)]      // 17 digits
    [InlineData("990105201803150027", false, null, null)]     // no such region
    [InlineData("110105201802300026", false, null, null)]     // 30 February
    [InlineData("110105194909300015", false, null, null)]     // before 1949-10-01
    [InlineData("110105209912310037", false, null, null)]     // born in the future
    public void IDCardNumbersGiveGenderAndBirthOnlyWhenEveryCheckPasses(string number, bool valid, int? gender, string? birth)
    {
        var info = IDCardHelper.GetIDCardInfo(number);
        Assert.Equal(valid, info.IsVerify);
        Assert.Equal(gender, info.Gender);
        // DateOfBirth is null for invalid numbers, so ?. yields null to match the null cases.
        Assert.Equal(birth, info.DateOfBirth?.ToString("yyyy-MM-dd"));
    }

    [Fact]
    public async Task ScanGuardRefusesASecondScanWhileOneIsOpenAndIsReleasedAfterIt()
    {
        using var window = new ScanWindow();
        // Both variables are saved first and restored in finally, whatever the outcome.
        var saved = new[] { "SYSAREN_SCAN_CODE", "SYSAREN_SCAN_DELAY_MS" }.ToDictionary(n => n, Environment.GetEnvironmentVariable);
        try
        {
            Environment.SetEnvironmentVariable("SYSAREN_SCAN_CODE", "2026110001");
            Environment.SetEnvironmentVariable("SYSAREN_SCAN_DELAY_MS", "300");
            // Left running without being awaited, so the scanner stays open during the next call.
            var first = ScanCodePopup.PopupScan();
            // While one scan is open, a second returns "" at once.
            Assert.Equal("", await ScanCodePopup.PopupScan());
            Assert.Equal("2026110001", await first.WaitAsync(TimeSpan.FromSeconds(5)));

            // A code seen at once, while the page is still being pushed, is returned too.
            Environment.SetEnvironmentVariable("SYSAREN_SCAN_DELAY_MS", "0");
            Assert.Equal("2026110001", await ScanCodePopup.PopupScan().WaitAsync(TimeSpan.FromSeconds(5)));
            // A second scan in a row also succeeds, so the guard is released after each scan.
            Assert.Equal("2026110001", await ScanCodePopup.PopupScan().WaitAsync(TimeSpan.FromSeconds(5)));
            window.Dispose();
            // With the window destroyed, a scan returns "" because there is nothing to push the
            // scanner over.
            Assert.Equal("", await ScanCodePopup.PopupScan());
        }
        finally
        {
            foreach (var (name, value) in saved) Environment.SetEnvironmentVariable(name, value);
        }
    }

    [Fact]
    public void MissedSpecialtiesFollowTheStudentsListAndReadTheExtensionRecord()
    {
        var pe = new Spe_PE
        {
            SL_Situation = 0, QG_Situation = 10, KQ_Situation = 0, XY_Situation = 2,
            Spe_PE_Ext = new Spe_PE_Ext { Guid = Guid.NewGuid(), ZE_Situation = 0 },
            Ex_PESpecialtys = [new() { Code = "ZE", Name = "心理行为", Type = 2 }, new() { Code = "XY", Name = "血压", Type = 1 },
                               new() { Code = "QG", Name = "屈光", Type = 1 }, new() { Code = "SL", Name = "视力", Type = 1 }],
        };
        // ZE (0 in the extension record) and SL (0) are missed, in the student's list order. XY is
        // 2 and QG is 10, and KQ is 0 but not in the list, so none of these is returned.
        Assert.Equal(["ZE", "SL"], CommandHelper.GetSPESpecialtyBySituation(pe, (int)PE_Situation_Record.miss).Select(x => x.Code));
        // Any situation value can be asked for; 2 matches only XY.
        Assert.Equal(["XY"], CommandHelper.GetSPESpecialtyBySituation(pe, 2).Select(x => x.Code));
    }

    [Fact]
    public void MissedListShowsAHundredRowsAtATime()
    {
        using var s = new Session();
        // 101 students, one more than a page holds, each registered and then posted with
        // XT_Situation set to 10.
        for (int i = 0; i < 101; i++)
        {
            var code = s.Http.API_Post("api/pe/reg/post", new PE_Reg
            {
                PEType = 2, PECategory = Guid.Parse("00000000-0000-0000-0000-0000000000c1"), Round = 2, Year = 2027, Name = $"翻页{i:000}",
                DateOfBirth = new DateTime(2010, 1, 1), Gender = 1, IDType = "9", IDNumber = $"PAGE{i:00000}", School = "S003", Stage = 4, Grade = "41", Class = 1,
            }).Result.Data!;
            var pe = s.Http.API_SPE_Get("", code).Result.Data!;
            pe.XT_Situation = 10;
            Assert.Equal(200, s.Http.API_SPE_Post(1, "XT", pe, true).Result.Code);
        }
        var search = ConfigFileHelper.gSearch;
        (search.PEType, search.Year, search.Round, search.School, search.Grade, search.PESpecialtys) = (2, 2027, 2, "S003", "41", null);
        ConfigFileHelper.gSearch = search;
        s.Go("/漏检分析/_学生列表");

        // The first page shows 100 rows. Loading more adds the last one, and the load-more button
        // then goes away.
        s.Routes.WaitForAssertion(() => Assert.Equal(100, s.Routes.FindAll("main .title").Count));
        s.Click("main button", "···加载更多···");
        s.Routes.WaitForAssertion(() => Assert.Equal(101, s.Routes.FindAll("main .title").Count));
        Assert.Empty(s.Routes.FindAll(".btn-custom-loadmore"));
    }

    /// <summary>The picker's clear button hands the cleared value to the title-click callback too.</summary>
    [Fact]
    public void DictionaryPickerClearPassesTheClearedValueOn()
    {
        using var context = TestApp.NewContext();
        var keys = new List<int?>();
        // The picker starts at value 2 with one item, and every key it hands to KeyOnClick is
        // recorded.
        var dict = context.Render<sysaRen.Mobile.Components.Module.InputExDict<int?>>(p => p
            .Add(d => d.Title, "体检类型")
            .Add(d => d.Value, 2)
            .Add(d => d.SelectItems, [new SelectItem { Code = "2", Name = "学生体检" }])
            .Add(d => d.KeyOnClick, (int? v) => keys.Add(v)));
        dict.Find("input[readonly]").Click();

        // The clear button is the parent of the reboot icon. It is retried until the opened panel
        // renders it.
        dict.WaitForAssertion(() => dict.Find(".bi-bootstrap-reboot").ParentElement!.Click());

        // Exactly one call, carrying null, shows the cleared value was passed on.
        dict.WaitForAssertion(() => Assert.Equal([(int?)null], keys));
    }
}
