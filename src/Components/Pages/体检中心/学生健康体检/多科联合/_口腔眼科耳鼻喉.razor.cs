/*
 * A Blazor page, built by hand through RenderTreeBuilder, for recording a student's combined oral
 * (KQ), eye (YK) and ear-nose-throat (EB) exam results. A student is loaded by a scanned code,
 * which can come from the "code" query parameter at start-up, from the footer or from a scan
 * popup. The returned Spe_PE has its null findings set to 0 and any CheckSituation.未检 situation
 * set to 正常, and a new EditContext is then built around it. Every field writes back into the
 * shared _model through setter lambdas. On submit, the captured FluentValidation validator checks
 * one rule set for each specialty marked 正常, then all three specialties are posted and the page
 * resets.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using sysaRen.Mobile.Maui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Text.Json;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检.多科联合;

[Authorize]
[Route("/学生健康体检/多科联合/_口腔眼科耳鼻喉")]
public class _口腔眼科耳鼻喉 : ComponentBase
{
    [Inject] private BackNavigationService _backNavigationService { get; set; } = null!;

    [Inject] private LoadingService? _loadingService { get; set; }

    [Inject] private ToastService _toastService { get; set; } = default!;

    [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }

    [Inject] private HttpClientExtension _httpClientExtension { get; set; }

    [Inject] private IJSRuntime _jsRuntime { get; set; }

    [Inject] private NavigationManager _navigationManager { get; set; } = null!;

    /// <summary>
    /// Rebuilt each time _model is replaced, because an EditContext is tied to one model instance.
    /// Handing a new one to the EditForm means field state and messages from the previous student
    /// are not carried over.
    /// </summary>
    private EditContext _editContext;

    /// <summary>
    /// These codes are used as the validator's rule set names and as the specialty list for both
    /// the get and post API calls. The per-specialty checks in OnClick_Submit use the same three
    /// strings.
    /// </summary>
    private readonly string[] _specialtys = ["KQ", "YK", "EB"];
    /// <summary>
    /// Captured by reference while BuildFormContent renders, so it stays null until the form has
    /// rendered once. OnClick_Submit calls it directly.
    /// </summary>
    private Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator;

    /// <summary>
    /// Replaced rather than mutated on scan and refresh. The setter lambdas read _model when they
    /// run, so they always write into the current instance.
    /// </summary>
    private Spe_PE _model = new Spe_PE();

    /// <summary>
    /// Captured after render and used by ShowColorTest to open the color-vision panel.
    /// </summary>
    private ColorTest _colorTest;

    /// <summary>
    /// Drop-down arrow drawn over the right edge of each select-style input.
    /// </summary>
    private const string ChevronMarkup = "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>";

    /// <summary>
    /// Sequence numbers are fixed literals so the renderer can match frames across renders.
    /// ColorTest and the footer sit outside the "wrap" div, as siblings after it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wrap");
        builder.AddAttribute(2, "id", "m-pe-item");

        builder.OpenComponent<_Header>(3);
        builder.AddComponentParameter(4, "Title", "五官科");
        builder.AddComponentParameter(5, "IsDisplayBack", true);
        builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
        builder.CloseComponent();

        builder.OpenElement(7, "main");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "container");

        builder.OpenComponent<Card_Spe_Student>(10);
        builder.AddComponentParameter(11, "Model", _model);
        builder.CloseComponent();

        builder.OpenComponent<EditForm>(12);
        builder.AddComponentParameter(13, "EditContext", _editContext);
        // The lambda ignores its EditContext argument and returns the BuildFormContent method
        // group. The fields read the shared _model and _editContext instead.
        builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<ColorTest>(15);
        builder.AddComponentParameter(16, "OnValueChanged", EventCallback.Factory.Create<int>(this, ColorTestOnValueChanged));
        // Keeps the live ColorTest instance so ShowColorTest can call into it.
        builder.AddComponentReferenceCapture(17, value => _colorTest = (ColorTest)value);
        builder.CloseComponent();

        builder.OpenComponent<_Footer_PE>(18);
        // The scan button passes an empty code, which makes OnClick_ScanCode open the scan popup.
        // StudentOnClick passes a code straight through and skips the popup.
        builder.AddComponentParameter(19, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode("")));
        builder.AddComponentParameter(20, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
        builder.AddComponentParameter(21, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
        builder.CloseComponent();
    }

    /// <summary>
    /// 表单内容
    /// </summary>
    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Blazored.FluentValidation.FluentValidationValidator>(0);
        // These default options include all three rule sets, for validation that runs through the
        // EditContext. OnClick_Submit overrides them with one rule set per call.
        builder.AddComponentParameter(1, "Options", new Action<FluentValidation.Internal.ValidationStrategy<object>>(options => options.IncludeRuleSets(_specialtys)));
        builder.AddComponentReferenceCapture(2, value => _fluentValidationValidator = (Blazored.FluentValidation.FluentValidationValidator)value);
        builder.CloseComponent();

        // 口腔
        RenderCard(builder, 3, card =>
        {
            // Each radio field gets the current value, a setter that assigns into _model, and an
            // expression of the same property. The expression tells the ValidationMessage which
            // field's errors to show.
            RenderRadioField(card, 0, "col-12", "牙齿", "牙齿", "SYMPTOM_KQ_牙齿", _model.KQ_01, v => _model.KQ_01 = v, () => _model.KQ_01);
            RenderRadioField(card, 1, "col-12", "牙周", "牙周", "SYMPTOM_KQ_牙周", _model.KQ_02, v => _model.KQ_02 = v, () => _model.KQ_02);
            RenderRadioField(card, 2, "col-12", "齿列", "齿列", "SYMPTOM_KQ_齿列", _model.KQ_51, v => _model.KQ_51 = v, () => _model.KQ_51);
            RenderRadioField(card, 3, "col-12", "氟斑牙", "氟斑牙", "SYMPTOM_KQ_氟斑牙", _model.KQ_52, v => _model.KQ_52 = v, () => _model.KQ_52);

            card.AddMarkupContent(4, BadgeMarkup("乳牙"));
            // The first value comes from _model.Ex_PE_Last and is shown as a label beside the
            // input. The null-conditional passes null when Ex_PE_Last is absent, as it is after
            // InitModel.
            RenderNumberField(card, 5, "龋", _model.Ex_PE_Last?.KQ_11_D, _model.KQ_11_D, v => _model.KQ_11_D = v, () => _model.KQ_11_D);
            RenderNumberField(card, 6, "失", _model.Ex_PE_Last?.KQ_11_M, _model.KQ_11_M, v => _model.KQ_11_M = v, () => _model.KQ_11_M);
            RenderNumberField(card, 7, "补", _model.Ex_PE_Last?.KQ_11_F, _model.KQ_11_F, v => _model.KQ_11_F = v, () => _model.KQ_11_F);

            card.AddMarkupContent(8, BadgeMarkup("恒牙"));
            RenderNumberField(card, 9, "龋", _model.Ex_PE_Last?.KQ_12_D, _model.KQ_12_D, v => _model.KQ_12_D = v, () => _model.KQ_12_D);
            RenderNumberField(card, 10, "失", _model.Ex_PE_Last?.KQ_12_M, _model.KQ_12_M, v => _model.KQ_12_M = v, () => _model.KQ_12_M);
            RenderNumberField(card, 11, "补", _model.Ex_PE_Last?.KQ_12_F, _model.KQ_12_F, v => _model.KQ_12_F = v, () => _model.KQ_12_F);

            card.AddMarkupContent(12, "<hr class=\"line\">");
            RenderSituationField(card, 13, _model.KQ_Situation, v => _model.KQ_Situation = v, () => _model.KQ_Situation);
            RenderDescriptionField(card, 14, _model.KQ_Description, v => _model.KQ_Description = v, () => _model.KQ_Description);
        });

        // 眼科
        RenderCard(builder, 4, card =>
        {
            RenderRadioField(card, 0, "col-12", "眼外观", "眼外观", "SYMPTOM_YK_眼外观", _model.YK_01, v => _model.YK_01 = v, () => _model.YK_01);
            RenderRadioField(card, 1, "col-12", "眼位", "眼位", "SYMPTOM_YK_眼位", _model.YK_02, v => _model.YK_02 = v, () => _model.YK_02);
            // The true flag adds a badge that opens the ColorTest panel. The panel's result
            // reaches YK_03 through ColorTestOnValueChanged, the same property this radio binds.
            RenderRadioField(card, 2, "col-12", "色觉", "色觉", "SYMPTOM_YK_色觉", _model.YK_03, v => _model.YK_03 = v, () => _model.YK_03, true);
            RenderRadioField(card, 3, "col-12", "沙眼", "沙眼", "SYMPTOM_YK_沙眼", _model.YK_51, v => _model.YK_51 = v, () => _model.YK_51);
            RenderRadioField(card, 4, "col-12", "结膜炎", "结膜炎", "SYMPTOM_YK_结膜炎", _model.YK_52, v => _model.YK_52 = v, () => _model.YK_52);

            // The "其他" field binds the string YK_53 through a checkbox multi-select rather than an
            // int radio, so it is rendered inline instead of through RenderRadioField. Its symptom
            // list is fetched with true as the third argument, where the radios pass false.
            card.OpenRegion(5);
            card.OpenElement(0, "div");
            card.AddAttribute(1, "class", "col-12");
            card.AddMarkupContent(2, "<label class=\"form-label\">其他</label>");
            card.OpenElement(3, "div");
            card.AddAttribute(4, "class", "position-relative input_unit");
            card.OpenComponent<InputExCheckBox>(5);
            card.AddComponentParameter(6, "Title", "其他");
            card.AddComponentParameter(7, "PlaceHolder", "无");
            card.AddComponentParameter(8, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_YK_其他", true));
            card.AddComponentParameter(9, "Value", _model.YK_53);
            card.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _model.YK_53 = v));
            card.CloseComponent();
            card.AddMarkupContent(11, ChevronMarkup);
            card.CloseElement();
            // Takes sequences 12 and 13 inside this region, since RenderValidationMessage uses
            // sequence and sequence + 1.
            RenderValidationMessage(card, 12, () => _model.YK_53);
            card.CloseElement();
            card.CloseRegion();

            RenderRadioField(card, 6, "col-12", "异常视觉行为", "异常视觉行为", "SYMPTOM_YK_异常视觉行为", _model.YK_54, v => _model.YK_54 = v, () => _model.YK_54);

            card.AddMarkupContent(7, "<hr class=\"line\">");
            RenderSituationField(card, 8, _model.YK_Situation, v => _model.YK_Situation = v, () => _model.YK_Situation);
            RenderDescriptionField(card, 9, _model.YK_Description, v => _model.YK_Description = v, () => _model.YK_Description);
        });

        // 耳鼻喉
        RenderCard(builder, 5, card =>
        {
            // Both ears share the same title and symptom list. They differ only in label, in the
            // bound property, and in taking half-width "col-6" columns so they sit side by side.
            RenderRadioField(card, 0, "col-6", "右耳听力", "听力", "SYMPTOM_EB_听力", _model.EB_01_R, v => _model.EB_01_R = v, () => _model.EB_01_R);
            RenderRadioField(card, 1, "col-6", "左耳听力", "听力", "SYMPTOM_EB_听力", _model.EB_01_L, v => _model.EB_01_L = v, () => _model.EB_01_L);
            RenderRadioField(card, 2, "col-12", "外耳道与鼓膜", "外耳道与鼓膜", "SYMPTOM_EB_外耳道与鼓膜", _model.EB_02, v => _model.EB_02 = v, () => _model.EB_02);
            RenderRadioField(card, 3, "col-12", "外鼻", "外鼻", "SYMPTOM_EB_外鼻", _model.EB_03, v => _model.EB_03 = v, () => _model.EB_03);
            RenderRadioField(card, 4, "col-12", "嗅觉", "嗅觉", "SYMPTOM_EB_嗅觉", _model.EB_04, v => _model.EB_04 = v, () => _model.EB_04);
            RenderRadioField(card, 5, "col-12", "扁桃体", "扁桃体", "SYMPTOM_EB_扁桃体", _model.EB_05, v => _model.EB_05 = v, () => _model.EB_05);
            RenderRadioField(card, 6, "col-12", "唇腭", "唇腭", "SYMPTOM_EB_唇腭", _model.EB_51, v => _model.EB_51 = v, () => _model.EB_51);

            card.AddMarkupContent(7, "<hr class=\"line\">");
            RenderSituationField(card, 8, _model.EB_Situation, v => _model.EB_Situation = v, () => _model.EB_Situation);
            RenderDescriptionField(card, 9, _model.EB_Description, v => _model.EB_Description = v, () => _model.EB_Description);
        });
    }

    /// <summary>
    /// Inserts the text into raw markup as it stands. Every caller in this class passes a fixed
    /// literal.
    /// </summary>
    private static string BadgeMarkup(string text) =>
        $"<div class=\"pe_item_badge w-100 pt-1\"><hr><span class=\"badge rounded-pill\">{text}</span></div>";

    /// <summary>
    /// Wraps the content in nested Bootstrap row, card and card-body divs. The region keeps these
    /// fixed numbers 0–10 apart from the caller's sequence.
    /// </summary>
    private static void RenderCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row mb-3");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "col");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card rounded-4 border-0");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "card-body");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "row gx-2 gy-2");
        builder.AddContent(10, content);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The label and the chevron are raw markup, while the radio's items come from
    /// DictHelper.GetSymptoms("SPE", symptomKey, false). The field is nullable int, which is why
    /// scanning defaults these properties to 0.
    /// </summary>
    private void RenderRadioField(RenderTreeBuilder builder, int sequence, string columnClass, string label, string title, string symptomKey,
        int? value, Action<int?> setValue, Expression<Func<int?>> field, bool withColorTest = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddMarkupContent(2, $"<label class=\"form-label\">{label}</label>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "position-relative input_unit");
        builder.OpenComponent<InputExRadio<int?>>(5);
        builder.AddComponentParameter(6, "Title", title);
        builder.AddComponentParameter(7, "SelectItems", DictHelper.GetSymptoms("SPE", symptomKey, false));
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
        builder.CloseComponent();
        builder.AddMarkupContent(10, ChevronMarkup);
        // The badge's frames (11–14) appear only when withColorTest is true. Their numbers are
        // fixed, so either shape diffs correctly against itself.
        if (withColorTest)
        {
            builder.OpenElement(11, "small");
            builder.AddAttribute(12, "class", "position-absolute top-50 end-0 translate-middle-y badge input_test");
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowColorTest));
            builder.AddContent(14, "色觉检查");
            builder.CloseElement();
        }
        builder.CloseElement();
        // Takes 15 and 16. No other frame in this region uses 16.
        RenderValidationMessage(builder, 15, field);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Always a third-width "col-4" column. Negative counts are turned off on the input, and "颗" is
    /// drawn as a unit suffix.
    /// </summary>
    private void RenderNumberField(RenderTreeBuilder builder, int sequence, string text, object? lastValue,
        int? value, Action<int?> setValue, Expression<Func<int?>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-4");
        builder.OpenComponent<LabelExPE>(2);
        builder.AddComponentParameter(3, "Text", text);
        builder.AddComponentParameter(4, "Value", lastValue);
        builder.CloseComponent();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "position-relative input_unit");
        builder.OpenComponent<InputExNumber<int?>>(7);
        builder.AddComponentParameter(8, "IsAllowNegative", false);
        builder.AddComponentParameter(9, "Value", value);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">颗</small>");
        builder.CloseElement();
        RenderValidationMessage(builder, 12, field);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The situation is a non-nullable int, so it uses InputExRadio&lt;int&gt; with the general
    /// "GEN"/"检查情况" list. The value chosen here decides whether OnClick_Submit validates that
    /// specialty.
    /// </summary>
    private void RenderSituationField(RenderTreeBuilder builder, int sequence, int value, Action<int> setValue, Expression<Func<int>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.AddMarkupContent(2, "<label class=\"form-label\">检查情况</label>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "position-relative input_unit");
        builder.OpenComponent<InputExRadio<int>>(5);
        builder.AddComponentParameter(6, "Title", "检查情况");
        builder.AddComponentParameter(7, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<int>(this, setValue));
        builder.CloseComponent();
        builder.AddMarkupContent(10, ChevronMarkup);
        builder.CloseElement();
        RenderValidationMessage(builder, 11, field);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses Blazorise MemoEdit instead of an InputEx control. The same expression is passed as
    /// TextExpression and to the ValidationMessage below.
    /// </summary>
    private void RenderDescriptionField(RenderTreeBuilder builder, int sequence, string value, Action<string> setValue, Expression<Func<string>> field)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col-12");
        builder.AddMarkupContent(2, "<label class=\"form-label\">其他说明</label>");
        builder.OpenComponent<Blazorise.MemoEdit>(3);
        builder.AddComponentParameter(4, "Placeholder", "请输入其他说明");
        builder.AddComponentParameter(5, "Text", value);
        builder.AddComponentParameter(6, "TextChanged", EventCallback.Factory.Create<string>(this, setValue));
        builder.AddComponentParameter(7, "TextExpression", field);
        builder.CloseComponent();
        RenderValidationMessage(builder, 8, field);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses two sequence numbers, sequence for the component and sequence + 1 for its parameter, so
    /// callers must leave the next number free. For example, 15 uses 15 and 16.
    /// </summary>
    private static void RenderValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
    {
        builder.OpenComponent<ValidationMessage<TValue>>(sequence);
        builder.AddComponentParameter(sequence + 1, "For", field);
        builder.CloseComponent();
    }

    /// <summary>
    /// InitModel runs first so the first render has a model and an EditContext even when no code is
    /// given. A non-empty "code" query parameter then loads that student at once.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        InitModel();

        var code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
        if (!string.IsNullOrEmpty(code))
        {
            await OnClick_ScanCode(code);
        }
    }

    /// <summary>
    /// Pairs a blank Spe_PE with a fresh EditContext. Both must be replaced together, or the form
    /// would validate a stale object.
    /// </summary>
    private void InitModel()
    {
        _model = new Spe_PE();
        _editContext = new EditContext(_model);
    }

    /// <summary>
    /// 扫描学生编号
    /// </summary>
    /// <returns></returns>
    private async Task OnClick_ScanCode(string code = "")
    {
        // An empty code opens the scan popup. If the popup also yields nothing, as on cancel, the
        // method returns and leaves the current model as it was.
        if (string.IsNullOrEmpty(code))
        {
            code = await ScanCodePopup.PopupScan();
        }

        if (string.IsNullOrEmpty(code)) return;

        var result = await _httpClientExtension.API_SPE_Get(_specialtys, code);
        // Any non-200 result only shows a toast, so the student already on screen stays loaded.
        if (result.Code != 200)
        {
            _toastService.ShowToast(result.Message, "bottom", "warning", 3000);
            return;
        }

        // Assumes Data is present whenever Code is 200.
        _model = result.Data!;
        // Each null finding becomes 0 so the radio and number inputs start with a value. For
        // example, a null KQ_01 becomes 0, while an existing 2 stays 2.
        _model.KQ_01 = _model.KQ_01 ?? 0;
        _model.KQ_02 = _model.KQ_02 ?? 0;
        _model.KQ_51 = _model.KQ_51 ?? 0;
        _model.KQ_52 = _model.KQ_52 ?? 0;
        _model.KQ_11_D = _model.KQ_11_D ?? 0;
        _model.KQ_11_M = _model.KQ_11_M ?? 0;
        _model.KQ_11_F = _model.KQ_11_F ?? 0;
        _model.KQ_12_D = _model.KQ_12_D ?? 0;
        _model.KQ_12_M = _model.KQ_12_M ?? 0;
        _model.KQ_12_F = _model.KQ_12_F ?? 0;
        // Set to null so the later post carries null for this property.
        _model.KQ_QC_Details = null;
        // Only CheckSituation.未检 is rewritten, to 正常; any other situation is kept. A situation of
        // 正常 makes OnClick_Submit validate the KQ rule set.
        _model.KQ_Situation = _model.KQ_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.KQ_Situation;
        _model.YK_01 = _model.YK_01 ?? 0;
        _model.YK_02 = _model.YK_02 ?? 0;
        _model.YK_03 = _model.YK_03 ?? 0;
        _model.YK_51 = _model.YK_51 ?? 0;
        _model.YK_52 = _model.YK_52 ?? 0;
        _model.YK_54 = _model.YK_54 ?? 0;
        _model.YK_Situation = _model.YK_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.YK_Situation;
        _model.EB_01_L = _model.EB_01_L ?? 0;
        _model.EB_01_R = _model.EB_01_R ?? 0;
        _model.EB_02 = _model.EB_02 ?? 0;
        _model.EB_03 = _model.EB_03 ?? 0;
        _model.EB_04 = _model.EB_04 ?? 0;
        _model.EB_05 = _model.EB_05 ?? 0;
        _model.EB_51 = _model.EB_51 ?? 0;
        _model.EB_Situation = _model.EB_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.EB_Situation;



        // The model was just replaced, so the EditContext must be rebuilt to point at the new
        // instance.
        _editContext = new EditContext(_model);

        // InvokeAsync runs the re-render on the renderer's dispatcher, since this method can be
        // reached from the popup and the footer callbacks as well as from initialization.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    private async Task OnClick_Submit()
    {

        // Guid.Empty stops the submit when no student has been loaded by a scan, for example right
        // after a refresh.
        if (_model.Guid == Guid.Empty)
        {
            _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000);
            return;
        }

        bool verification = true;

        // Only specialties whose situation is 正常 are validated, each with its own rule set, and
        // the first failure returns. For example, if KQ is 正常 and fails, YK and EB are not checked
        // and their messages stay hidden until KQ passes.
        if (_model.KQ_Situation == (int)CheckSituation.正常)
        {
            verification = await _fluentValidationValidator.ValidateAsync(options =>
            {
                options.IncludeRuleSets("KQ");
            });
            if (!verification)
                return;
        }
        if (_model.YK_Situation == (int)CheckSituation.正常)
        {
            verification = await _fluentValidationValidator.ValidateAsync(options =>
            {
                options.IncludeRuleSets("YK");
            });
            if (!verification)
                return;
        }
        if (_model.EB_Situation == (int)CheckSituation.正常)
        {
            verification = await _fluentValidationValidator.ValidateAsync(options =>
            {
                options.IncludeRuleSets("EB");
            });
            if (!verification)
                return;
        }

        // Posts the whole model with all three specialty codes and the status EnumSubmitStatus.已检.
        var result = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialtys, _model, true);
        if (result.Code != 200)
        {
            _toastService.ShowToast(result.Message, "bottom", "warning", 3000);
            return;
        }

        _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000);

        // After a successful post the form is cleared. When the quick-setup flag IsAutoOpenScan is
        // on, the scan popup opens straight away for the next student.
        await OnClick_Refresh();

        if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            await OnClick_ScanCode();
    }

    /// <summary>
    /// Resets to a blank model without calling the API, so the header's refresh also unloads the
    /// current student.
    /// </summary>
    private async Task OnClick_Refresh()
    {
        InitModel();
        await InvokeAsync(StateHasChanged);
    }

    private async Task ShowColorTest()
    {
        // Relies on the reference captured at render.
        await _colorTest.ShowOffcanvas();
    }

    /// <summary>
    /// Writes the ColorTest result into YK_03, the property the "色觉" radio binds. Because the
    /// callback was created with this component, it re-renders afterwards and the radio shows the
    /// new value.
    /// </summary>
    private void ColorTestOnValueChanged(int value)
    {
        _model.YK_03 = value;
    }
}
