/*
 * Runs one screen of the student health exam for the "EB" specialty, with the page built by hand
 * through RenderTreeBuilder rather than markup. A student record is loaded by a code taken from
 * the page's query string, the footer or a scan popup. The record becomes the shared _model, and
 * _editContext is rebuilt with it. Radio and memo fields edit the record in place. On submit, the
 * FluentValidation rule set named by _specialty may be checked, the record is posted as 已检, and
 * the page resets to an empty model, optionally reopening the scanner.
 */
using Blazored.FluentValidation;
using FluentValidation.Internal;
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

using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检;

[Authorize]
[Route("/学生健康体检/_耳鼻喉")]
public class _耳鼻喉 : ComponentBase
{
    [Inject] BackNavigationService _backNavigationService { get; set; } = default!;
    [Inject] LoadingService _loadingService { get; set; } = default!;
    [Inject] ToastService _toastService { get; set; } = default!;
    [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
    [Inject] HttpClientExtension _httpClientExtension { get; set; } = default!;
    [Inject] IJSRuntime _jsRuntime { get; set; } = default!;
    [Inject] NavigationManager _navigationManager { get; set; } = default!;


    /// <summary>
    /// One key drives the header title, the validation rule set, both API calls and CheckPE, so
    /// changing it moves all of them together.
    /// </summary>
    private string _specialty = "EB";
    /// <summary>
    /// Passed to the footer; it is filled from CheckPE after a record loads and cleared whenever
    /// InitModel runs.
    /// </summary>
    private string _tipMessage = "";

    /// <summary>
    /// Replaced on every load and reset, so _editContext must be rebuilt with it or validation
    /// would still track the previous object.
    /// </summary>
    Spe_PE _model = new();
    EditContext _editContext = default!;

    /// <summary>
    /// Set only through the reference capture in BuildFormContent, so it stays null until the form
    /// content has rendered.
    /// </summary>
    FluentValidationValidator _fluentValidationValidator = default!;


    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames between renders; the footer
    /// sits outside main, after the container closes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wrap");
        builder.AddAttribute(2, "id", "m-pe-item");

        builder.OpenComponent<_Header>(3);
        builder.AddComponentParameter(4, "Title", DictHelper.ToSpecialtysName(_specialty));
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
        // The supplied context is ignored, and the form content reads _model directly, which stays
        // consistent because _editContext is always built from that same _model.
        builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<_Footer_PE>(15);
        // The footer button passes no code, so OnClick_ScanCode opens the scan popup, while
        // StudentOnClick hands a code straight in.
        builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode()));
        builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
        builder.AddComponentParameter(18, "Specialty", _specialty);
        builder.AddComponentParameter(19, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
        builder.AddComponentParameter(20, "TipMessage", _tipMessage);
        builder.CloseComponent();
    }

    void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FluentValidationValidator>(0);
        // Restricts validation to rules in the rule set named by _specialty, matching the set used
        // again in OnClick_Submit.
        builder.AddComponentParameter(1, "Options", (Action<ValidationStrategy<object>>)(options => { options.IncludeRuleSets(_specialty); }));
        builder.AddComponentReferenceCapture(2, value => _fluentValidationValidator = (FluentValidationValidator)value);
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "row mb-3");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "col");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "card rounded-4 border-0");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "card-body");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "row gx-2 gy-2");

        // Each call passes the value to show, a setter for the edit and an expression that ties
        // ValidationMessage to the same property.
        BuildRadioField(builder, "col-6", "右耳听力", "听力", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_听力", false),
            _model.EB_01_R, value => _model.EB_01_R = value, () => _model.EB_01_R);
        BuildRadioField(builder, "col-6", "左耳听力", "听力", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_听力", false),
            _model.EB_01_L, value => _model.EB_01_L = value, () => _model.EB_01_L);
        BuildRadioField(builder, "col-12", "外耳道与鼓膜", "外耳道与鼓膜", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_外耳道与鼓膜", false),
            _model.EB_02, value => _model.EB_02 = value, () => _model.EB_02);
        BuildRadioField(builder, "col-12", "外鼻", "外鼻", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_外鼻", false),
            _model.EB_03, value => _model.EB_03 = value, () => _model.EB_03);
        BuildRadioField(builder, "col-12", "嗅觉", "嗅觉", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_嗅觉", false),
            _model.EB_04, value => _model.EB_04 = value, () => _model.EB_04);
        BuildRadioField(builder, "col-12", "扁桃体", "扁桃体", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_扁桃体", false),
            _model.EB_05, value => _model.EB_05 = value, () => _model.EB_05);
        BuildRadioField(builder, "col-12", "唇腭", "唇腭", DictHelper.GetSymptoms("SPE", "SYMPTOM_EB_唇腭", false),
            _model.EB_51, value => _model.EB_51 = value, () => _model.EB_51);

        // Separates the per-symptom fields from the overall situation field, whose options come
        // from the "GEN" dictionary rather than "SPE".
        builder.AddMarkupContent(13, "<hr class=\"line\">");

        BuildRadioField(builder, "col-12", "检查情况", "检查情况", DictHelper.GetSymptoms("GEN", "检查情况", false),
            _model.EB_Situation, value => _model.EB_Situation = value, () => _model.EB_Situation);

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "col-12");
        builder.AddMarkupContent(16, "<label class=\"form-label\">其他说明</label>");
        // Bound manually: Text shows the value, TextChanged writes it back, and TextExpression
        // lets validation find the field.
        builder.OpenComponent<Blazorise.MemoEdit>(17);
        builder.AddComponentParameter(18, "Placeholder", "请输入其他说明");
        builder.AddComponentParameter(19, "Text", _model.EB_Description);
        builder.AddComponentParameter(20, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.EB_Description = value));
        builder.AddComponentParameter(21, "TextExpression", (Expression<Func<string>>)(() => _model.EB_Description));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(22);
        builder.AddComponentParameter(23, "For", (Expression<Func<string>>)(() => _model.EB_Description));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// TValue is inferred from the value argument. Because the callback is created with this as
    /// receiver, each selection rerenders the page, and the new value is read on that render.
    /// </summary>
    void BuildRadioField<TValue>(RenderTreeBuilder builder, string columnClass, string label, string title, List<SelectItem> selectItems,
        TValue value, Action<TValue> setValue, Expression<Func<TValue>> validationFor)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.AddMarkupContent(2, $"<label class=\"form-label\">{label}</label>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "position-relative input_unit");
        builder.OpenComponent<InputExRadio<TValue>>(5);
        builder.AddComponentParameter(6, "Title", title);
        builder.AddComponentParameter(7, "SelectItems", selectItems);
        builder.AddComponentParameter(8, "Value", value);
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
        builder.CloseElement();
        builder.OpenComponent<ValidationMessage<TValue>>(11);
        builder.AddComponentParameter(12, "For", validationFor);
        builder.CloseComponent();
        builder.CloseElement();
    }


    protected override async Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();

        // Runs before any load so the first render already has a non-null EditContext for the
        // EditForm.
        InitModel();

        string _code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
        // A code in the query string loads the record at once, with no scan popup.
        if (!string.IsNullOrEmpty(_code))
        {
            await OnClick_ScanCode(_code);
        }
    }

    /// <summary>
    /// Resets to a blank record; OnClick_Submit treats a Guid of Guid.Empty as no student loaded.
    /// </summary>
    void InitModel()
    {
        _tipMessage = "";

        _model = new();
        _editContext = new EditContext(_model);
    }


    async Task OnClick_ScanCode(string code = "")
    {
        if (string.IsNullOrEmpty(code))
        {
            code = await ScanCodePopup.PopupScan();
        }
        // Cancelling the popup leaves an empty code, so the current record stays unchanged.
        if (string.IsNullOrEmpty(code))
        {
            return;
        }

        BasicResult<Spe_PE> _res = await _httpClientExtension.API_SPE_Get(_specialty, code);
        // On any non-200 code the server message is shown and the previously loaded record is
        // kept.
        if (_res.Code != 200)
        {
            _toastService.ShowToast(_res.Message!, "bottom", "warning", 3000);
            return;
        }

        _model = _res.Data!;

        //填入缺失值
        _model.EB_01_L = _model.EB_01_L ?? 0;
        _model.EB_01_R = _model.EB_01_R ?? 0;
        _model.EB_02 = _model.EB_02 ?? 0;
        _model.EB_03 = _model.EB_03 ?? 0;
        _model.EB_04 = _model.EB_04 ?? 0;
        _model.EB_05 = _model.EB_05 ?? 0;
        _model.EB_51 = _model.EB_51 ?? 0;

        // Only 未检 is turned into 未见异常; any other stored situation is kept, which decides whether
        // OnClick_Submit validates.
        _model.EB_Situation = _model.EB_Situation == (int)CheckSituation.未检 ? (int)EnumSymptom.未见异常 : _model.EB_Situation;

        // A fresh EditContext is needed because _model now points to a different object.
        _editContext = new EditContext(_model);
        _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);

        await InvokeAsync(StateHasChanged);
    }



    /// <summary>
    /// The submit path runs in this order: a student must be loaded, validation may run, the record
    /// is posted, then the page resets and may rescan.
    /// </summary>
    async Task OnClick_Submit()
    {
        if (_model.Guid == Guid.Empty)
        {
            _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000);
            return;
        }

        // The rule set is checked only when the situation is 未见异常; any other situation is posted
        // without validation. A failed check returns, and ValidationMessage shows the errors.
        bool _isValid = _model.EB_Situation != (int)EnumSymptom.未见异常
                 ? true
                 : await _fluentValidationValidator.ValidateAsync(options => { options.IncludeRuleSets(_specialty); });

        if (!_isValid)
        {
            return;
        }

        BasicResult<string> _basicResult = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model);
        if (_basicResult.Code != 200)
        {
            _toastService.ShowToast(_basicResult.Message!, "bottom", "warning", 3000);
            return;
        }

        _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000);

        // Resetting first means a cancelled auto-scan leaves a blank page rather than the record
        // just submitted.
        await OnClick_Refresh();
        if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
        {
            await OnClick_ScanCode();
        }
    }

    /// <summary>
    /// Also used by the header's refresh button, and it discards any unsaved edits.
    /// </summary>
    async Task OnClick_Refresh()
    {
        InitModel();
        await InvokeAsync(StateHasChanged);
    }


}
