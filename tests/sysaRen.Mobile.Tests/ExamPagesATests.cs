using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components;
using sysaRen.Mobile.Components.Module;
using Microsoft.Maui.Dispatching;
using IElement = AngleSharp.Dom.IElement;

namespace sysaRen.Mobile.Tests;

/// <summary>Issue 5 (first half): the exam pages 视力, 屈光, 血压, 肺活量, 脊柱弯曲, 视力屈光 and 三围
/// against the server stand-in, and the rules they rest on. Each test sets every value it checks, so a
/// second run against the same server gives the same result.</summary>
public class ExamPagesATests
{
    const string Student = "2026120001", Student2 = "2026120002", Locked = "2026110007";
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>A signed-in app with the toasts it shows.</summary>
    sealed class App(BunitContext context)
    {
        public readonly List<string> Toasts = [];
        public IRenderedComponent<Routes> Routes = null!;
        public NavigationManager Nav => context.Services.GetRequiredService<NavigationManager>();

        public App Start()
        {
            BunitContext.DefaultWaitTimeout = Wait; // a cold start renders the login screen slowly
            context.Services.GetRequiredService<ToastService>().OnShow += (m, _, _, _, _) => Toasts.Add(m);
            Routes = TestApp.LogIn(context);
            Routes.WaitForElement("#m-index", Wait);
            return this;
        }

        /// <summary>The student's status page, then a tap on the specialty's row, as the app reaches a page.</summary>
        public App FromStatus(string code, string specialty)
        {
            Nav.NavigateTo($"/学生信息/_体检情况?Code={code}");
            Routes.WaitForAssertion(() => Routes.FindAll(".title").First(t => t.TextContent.Trim() == specialty).Closest(".row")!.Click(), Wait);
            return Loaded(code);
        }

        /// <summary>The page by its address from home (a page reached again from itself keeps its state).</summary>
        public App Open(string url, string code)
        {
            Nav.NavigateTo("/");
            Nav.NavigateTo($"{url}?Code={code}");
            return Loaded(code);
        }

        App Loaded(string code)
        {
            Routes.WaitForAssertion(() => Assert.Contains($"体检编号：{code}", Routes.Find("#m-pe-item").TextContent), Wait);
            return this;
        }

        public IReadOnlyList<IElement> Numbers => Routes.FindAll("main input[type=number]").Where(e => !e.ClassList.Contains("d-none")).ToList();
        public void Type(int index, string value) => Numbers[index].Change(value);

        /// <summary>Opens a dictionary radio by its placeholder and picks an option by name.</summary>
        public void Pick(string placeholder, string name)
        {
            Routes.Find($"main input[placeholder='{placeholder}']").Click();
            Routes.WaitForAssertion(() => Routes.FindAll(".offcanvas.show .form-check").First(c => c.TextContent.Trim() == name).QuerySelector("input")!.Change(true));
        }

        /// <summary>Taps a vision field and a key of the vision keyboard ("清除" clears the field).</summary>
        public void Key(int index, string key)
        {
            Numbers[index].Click();
            Routes.WaitForAssertion(() => (key == "清除" ? Routes.Find(".offcanvas_keyboard_vision.show .right")
                : Routes.FindAll(".offcanvas_keyboard_vision.show button").First(b => b.TextContent.Trim() == key)).Click());
        }

        public void Save() => Routes.Find(".footer-pe .flex-grow-1 button").Click();

        public void Says(params string[] messages) =>
            Routes.WaitForAssertion(() => Assert.All(messages, m => Assert.Contains(m, Routes.FindAll(".validation-message").Select(e => e.TextContent))), Wait);

        /// <summary>The values the visible inputs show.</summary>
        public List<string> Values => Routes.FindAll("main input:not(.d-none), main textarea").Select(e => e.GetAttribute("value") ?? "").ToList();

        public void Saved() => Routes.WaitForAssertion(() => Assert.Contains("体检信息提交成功！", Toasts), Wait);

        /// <summary>The verify dialog with the server's finding, then 已核查，确定提交.</summary>
        public void Verify(string finding)
        {
            Routes.WaitForAssertion(() => Assert.Contains(finding, Routes.Find(".VerifiedModal.show").TextContent), Wait);
            Routes.Find(".VerifiedModal .btn_modal_submit").Click();
            Saved();
        }
    }

    [Fact]
    public void VisionPageTakesKeyboardValuesVerifiesAndShowsThemReopened()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Student, "视力");

        app.Pick("请选择戴镜类型", "框架眼镜");
        app.Key(0, "5.0");
        app.Key(1, "清除");
        app.Key(2, "清除");
        app.Save();
        app.Says("请填写左眼裸眼视力", "请填写右眼戴镜视力");

        app.Key(1, "4.2");
        app.Key(2, "4.0");
        app.Key(3, "5.0");
        app.Save();
        app.Verify("右眼戴镜视力低于裸眼视力");

        app.FromStatus(Student, "视力");
        Assert.Equal(["框架眼镜", "5.0", "4.2", "4.0", "5.0", "已检", ""], app.Values);
    }

    [Fact]
    public void RefractionPageTakesNegativeValuesComputesSphericalEquivalentAndSaves()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Student, "屈光");

        app.Type(0, "-2.25");
        app.Type(1, "");
        app.Save();
        app.Says("请填写右眼柱镜");

        app.Type(1, "-0.5");
        app.Type(4, "-1.75");
        app.Type(5, "-0.75");
        app.Type(8, "62");
        Assert.Equal(["-2.25", "-0.5", "-2.50"], [app.Values[0], app.Values[1], app.Values[3]]);
        app.Save();
        app.Saved();

        app.FromStatus(Student, "屈光");
        Assert.Equal(["-2.25", "-0.5", "-2.50", "-1.75", "-0.75", "-2.125", "62"],
            [app.Values[0], app.Values[1], app.Values[3], app.Values[4], app.Values[5], app.Values[7], app.Values[8]]);
    }

    [Fact]
    public void BloodPressurePageRefusesMissingDiastolicAndVerifiesFlaggedValues()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Student, "血压");

        app.Type(0, "120");
        app.Type(1, "");
        app.Save();
        app.Says("请填写舒张压");

        app.Type(1, "130");
        app.Type(2, "80");
        app.Save();
        app.Verify("收缩压应高于舒张压");

        app.FromStatus(Student, "血压");
        Assert.Equal(["120", "130", "80", "已检", ""], app.Values);
    }

    [Fact]
    public void SpirometryPageRefusesAnEmptyValueAndVerifiesAnUnusualOne()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Student, "肺活量");

        app.Type(0, "");
        app.Save();
        app.Says("请填写肺活量");

        app.Type(0, "8000");
        app.Save();
        app.Verify("肺活量8000不在常见范围500～6000内");

        app.FromStatus(Student, "肺活量");
        Assert.Equal(["8000", "已检", ""], app.Values);
    }

    /// <summary>On the phone the sensor reports on MAUI's main thread, which is Blazor's dispatcher; here that is the test renderer's.</summary>
    sealed class RendererMainThread(Microsoft.AspNetCore.Components.Dispatcher renderer) : IDispatcherProvider, IDispatcher
    {
        public IDispatcher? GetForCurrentThread() => this;
        public bool IsDispatchRequired => !renderer.CheckAccess();
        public bool Dispatch(Action action) { _ = renderer.InvokeAsync(action); return true; }
        public bool DispatchDelayed(TimeSpan delay, Action action) => throw new NotSupportedException();
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }

    [Fact]
    public void SpinePageTakesRulerAnglesEvaluatesAndSaves()
    {
        // The phone on its side, tilted 7° (atan2(x, y) = 97°).
        Environment.SetEnvironmentVariable("SYSAREN_ACCELEROMETER", "9.74,-1.2,0");
        using var context = TestApp.NewContext();
        DispatcherProvider.SetCurrent(new RendererMainThread(context.Renderer.Dispatcher));
        try
        {
            var app = new App(context).Start().FromStatus(Student, "脊柱弯曲");

            app.Type(0, "35");
            app.Save();
            app.Says("躯干旋转角度范围0～30");

            Measure(app, motionTest: false);
            Measure(app, motionTest: true);
            app.Routes.Find(".bi-calculator-fill").ParentElement!.Click();
            var values = app.Values;
            Assert.Equal(["左低右高", "7", "阳性", "7", "异常", "Ⅱ度"], [values[3], values[4], values[9], values[10], values[14], values[16]]);
            app.Save();
            app.Saved();

            app.FromStatus(Student, "脊柱弯曲");
            Assert.Equal(values, app.Values);
        }
        finally
        {
            Environment.SetEnvironmentVariable("SYSAREN_ACCELEROMETER", null);
            DispatcherProvider.SetCurrent(null);
        }
    }

    /// <summary>Opens the ruler (optionally in motion-test mode), measures 胸段 and closes it.</summary>
    static void Measure(App app, bool motionTest)
    {
        app.Routes.Find(".badge_spinruler").Click();
        var ruler = app.Routes.FindComponent<SpineRuler>();
        if (motionTest)
            ruler.Find(".optbuttons button").Click();
        ruler.WaitForAssertion(() =>
        {
            ruler.Find(".locbuttons button").Click(); // the first tap starts the sensor, a later one stores its angle
            Assert.Contains("7 °", ruler.Find(".locbuttons button").TextContent);
        }, Wait);
        ruler.Find(".btn-ruler-close").Click();
        ruler.WaitForAssertion(() => Assert.Contains("待测", ruler.Find(".locbuttons button").TextContent), Wait); // closed and reset
    }

    [Fact]
    public void VisionRefractionPageValidatesBothAndPostsThemTogether()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().Open("/学生健康体检/多科联合/_视力屈光", Student2);

        app.Key(0, "4.0");
        app.Key(1, "清除");
        app.Save();
        app.Says("请填写左眼裸眼视力");

        app.Key(1, "4.1");
        app.Type(2, "-12");
        app.Type(3, "-1");
        app.Type(6, "-3");
        app.Type(7, "-0.5");
        app.Save();
        app.Verify("右眼球镜-12不在常见范围-10～6内");

        app.Open("/学生健康体检/多科联合/_视力屈光", Student2);
        Assert.Equal(["4.0", "4.1", "-12", "-1", "-12.5", "-3", "-0.5", "-3.25"],
            [app.Values[1], app.Values[2], app.Values[5], app.Values[6], app.Values[8], app.Values[9], app.Values[10], app.Values[12]]);
    }

    [Fact]
    public void BodyMeasurementPagePostsTheChosenItems()
    {
        Const.Cache_SWCheckItems = ["腰围"];
        using var context = TestApp.NewContext();
        var app = new App(context).Start().Open("/学生健康体检/多科联合/_三围", Student2);

        app.Type(1, "");
        app.Save();
        app.Says("请填写腰围");

        app.Routes.FindAll(".group-buttons button").First(b => b.TextContent.StartsWith("胸")).Click();
        app.Type(0, "61.2");
        app.Type(1, "250");
        app.Save();
        app.Says("腰围范围30～200");

        app.Type(1, "55.5");
        app.Save();
        app.Saved();

        app.Open("/学生健康体检/多科联合/_三围", Student2);
        Assert.Equal(["61.2", "55.5"], app.Values.Take(2));
    }

    [Fact]
    public void LockedRecordCannotBeSaved()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Locked, "视力");
        var save = app.Routes.Find(".footer-pe .flex-grow-1 button");
        Assert.True(save.HasAttribute("disabled"));
        Assert.Contains("已主检", save.TextContent);

        // The combined pages have no footer tip: the server refuses the post.
        app.Open("/学生健康体检/多科联合/_三围", Locked);
        app.Save();
        app.Routes.WaitForAssertion(() => Assert.Contains("该学生体检已主检，不能修改！", app.Toasts), Wait);
    }

    // ---------- rules ----------

    /// <summary>CalcJZ → JZ_41_01..05: abnormal, poor posture, scoliosis grade, lordosis, kyphosis.</summary>
    [Theory]
    [InlineData("", 0, null, null, null, "0,0,0,0,0")]  // nothing found
    [InlineData("1", 1, 3, 3, 3, "1,1,0,0,0")]          // asymmetric, motion test ATR < 5: poor posture
    [InlineData("1", 1, 6, 3, 3, "1,0,1,0,0")]          // ATR 5–7: grade Ⅰ
    [InlineData("1", 1, 3, 8, 3, "1,0,2,0,0")]          // ATR 7–10: grade Ⅱ
    [InlineData("1", 1, 3, 3, 10, "1,0,3,0,0")]         // ATR ≥ 10: grade Ⅲ
    [InlineData("", 0, null, 1, 1, "1,1,0,0,0")]        // lordosis sign gone when prone: poor posture
    [InlineData("", 0, null, 1, 2, "1,0,0,1,0")]        // lordosis sign persists
    [InlineData("", 0, null, 2, 3, "1,0,0,0,1")]        // kyphosis sign persists
    public void SpineEvaluation(string generalCheck, int motionTest, int? atr, int? jz21OrAtr2, int? jz22OrAtr3, string expected)
    {
        var model = new Spe_PE { JZ_01 = generalCheck, JZ_42 = "", JZ_02 = 0, JZ_04 = 0, JZ_06 = 0, JZ_03 = 0, JZ_05 = 0, JZ_07 = 0, JZ_08 = motionTest };
        if (motionTest == 1)
            (model.JZ_09, model.JZ_10, model.JZ_11) = (atr, jz21OrAtr2, jz22OrAtr3);
        else
            (model.JZ_21, model.JZ_22) = (jz21OrAtr2, jz22OrAtr3);

        var r = CommandHelper.CalcJZ(model);

        Assert.Equal(expected, $"{r.abnormal},{r.poorPosture},{r.scoliosis},{r.lordosis},{r.kyphosis}");
    }

    [Theory]
    [InlineData("-2.00", "-1.00", "-2.50")] // sphere + cylinder / 2
    [InlineData("999", "-1.00", "999")]     // 999 (取消) passes through
    [InlineData(null, "-1.00", null)]       // incomplete: no equivalent
    public void RefractionSphericalEquivalent(string? sphere, string cylinder, string? expected)
    {
        decimal? D(string? s) => s == null ? null : decimal.Parse(s, CultureInfo.InvariantCulture);
        Assert.Equal(D(expected), CommandHelper.CalcSE(D(sphere), D(cylinder)));
    }

    /// <summary>_视力 stores a night-lens (角膜塑形镜) reading as negative, and drops it for other glasses.</summary>
    [Fact]
    public void VisionPageNegatesNightLensReadings()
    {
        using var context = TestApp.NewContext();
        var app = new App(context).Start().FromStatus(Student, "视力");

        app.Pick("请选择戴镜类型", "角膜塑形镜");
        app.Type(0, "2.5");
        app.Type(1, "3");
        app.Key(2, "5.0");
        app.Key(3, "5.0");
        app.Key(4, "5.0");
        app.Key(5, "5.0");
        app.Save();
        app.Saved();

        app.FromStatus(Student, "视力");
        Assert.Equal(["角膜塑形镜", "-2.5", "-3"], app.Values.Take(3));
    }

    /// <summary>With a chart connected the keyboard stays open and its E row steps the value within 4.0–5.3.</summary>
    [Fact]
    public void VisionKeyboardStepsWithinTheChartRange()
    {
        using var context = TestApp.NewContext();
        var keys = new List<decimal?>();
        var keyboard = context.Render<Keyboard_Vision>(p => p
            .Add(k => k.AutoClose, false)
            .Add(k => k.KeyOnClick, (decimal? v) => keys.Add(v)));
        keyboard.InvokeAsync(() => keyboard.Instance.ShowOffcanvas(null, "右眼"));

        keyboard.FindAll("button").First(b => b.TextContent == "5.3").Click();
        keyboard.WaitForAssertion(() => Assert.Empty(keyboard.FindAll("button[disabled]")), Wait);
        keyboard.Find(".column.right").Click();   // 5.4: past the chart
        keyboard.Find(".column.left").Click();    // 5.2
        keyboard.Find(".column.left").Click();    // 5.1

        keyboard.WaitForAssertion(() => Assert.Equal([5.3m, 5.2m, 5.1m], keys), Wait);
        Assert.NotEmpty(keyboard.FindAll(".offcanvas.show"));
    }
}
