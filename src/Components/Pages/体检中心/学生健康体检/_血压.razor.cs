/*
 * Runs a form page for one student's XY record. A code, from the URL, a scan popup or the footer,
 * loads the record through API_SPE_Get. The user edits three whole-number readings, a situation
 * choice and a description, or a connected device fills the readings. Submitting validates against
 * the "XY" rule set only when the situation is 正常, then posts. A 20000 reply opens VerifiedModal,
 * whose confirmation calls the submit again with verification set. Each loaded or cleared model
 * gets a new EditContext, and device events are unsubscribed and the device closed on loss or
 * disposal.
 */
using System.Linq.Expressions;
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
using static sysaRen.Mobile.Class.Expansion.DeviceService;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检;

[Authorize]
[Route("/学生健康体检/_血压")]
public class _血压 : ComponentBase, IAsyncDisposable
{
    [Inject]
    private BackNavigationService _backNavigationService { get; set; } = null!;
    [Inject]
    private LoadingService _loadingService { get; set; } = null!;
    [Inject]
    private ToastService _toastService { get; set; } = null!;
    [Inject]
    private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
    [Inject]
    private HttpClientExtension _httpClientExtension { get; set; } = null!;
    [Inject]
    private IJSRuntime _jsRuntime { get; set; } = null!;
    [Inject]
    private NavigationManager _navigationManager { get; set; } = null!;
    /// <summary>
    /// One value drives the header title lookup, the validator rule set, both API calls and the
    /// footer, so changing it switches all of them together.
    /// </summary>
    private string _specialty = "XY";
    private string _tipMessage = "";
    private Spe_PE _model = new();
    private VerifiedModal _verifiedModal = null!;
    private EditContext _editContext = null!;
    private Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator = null!;
    /// <summary>
    /// Passed to the footer as DeviceConnStatus; OnClick_Device uses it as a guard, so any state
    /// other than 未连接 blocks a second connect.
    /// </summary>
    private ConnectState _deviceConnectState = ConnectState.未连接;
    private DeviceService _deviceService = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "wrap");
        builder.AddAttribute(2, "id", "m-pe-item");

        builder.OpenComponent<_Header>(3);
        builder.AddComponentParameter(4, "Title", DictHelper.ToSpecialtysName(_specialty));
        builder.AddComponentParameter(5, "IsDisplayBack", true);
        // The header's refresh button clears the form back to an empty model without calling the
        // API.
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
        // The fragment ignores its EditContext argument; BuildFormContent reads fields directly,
        // so the form always reflects whatever _model currently holds.
        builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildFormContent(formBuilder)));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<_Footer_PE>(15);
        // Passing an empty code makes OnClick_ScanCode open the scan popup; StudentOnClick below
        // hands a code straight in and skips the popup.
        builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode("")));
        builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
        builder.AddComponentParameter(18, "Specialty", _specialty);
        // The first submit is always unverified; only the modal's callback resubmits with true.
        builder.AddComponentParameter(19, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_Submit(false)));
        builder.AddComponentParameter(20, "IsDisplayDevice", true);
        builder.AddComponentParameter(21, "DeviceOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Device));
        builder.AddComponentParameter(22, "DeviceConnStatus", _deviceConnectState);
        builder.AddComponentParameter(23, "TipMessage", _tipMessage);
        builder.CloseComponent();

        builder.OpenComponent<VerifiedModal>(24);
        builder.AddComponentParameter(25, "VerifiedSubmit", EventCallback.Factory.Create<bool>(this, Verified_OnSubmit));
        // The captured reference is only assigned once this component renders, and OnClick_Submit
        // relies on it when the server asks for verification.
        builder.AddComponentReferenceCapture(26, value => _verifiedModal = (VerifiedModal)value);
        builder.CloseComponent();
    }

    private void BuildFormContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Blazored.FluentValidation.FluentValidationValidator>(0);
        // Limits validation to the rules in the set named by _specialty, matching the explicit
        // ValidateAsync call in OnClick_Submit.
        builder.AddComponentParameter(1, "Options", new Action<FluentValidation.Internal.ValidationStrategy<object>>(options => options.IncludeRuleSets(_specialty)));
        // OnClick_Submit calls this captured validator, so it must have rendered before a submit
        // that reaches validation.
        builder.AddComponentReferenceCapture(2, value => _fluentValidationValidator = (Blazored.FluentValidation.FluentValidationValidator)value);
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

        // Each region gives its BuildMeasurementField call its own sequence-number scope, so the
        // helper can reuse 0 to 13 for every field without confusing Blazor's diffing.
        builder.OpenRegion(13);
        // Each field gets the Ex_PE_Last value for display beside the label, the current value, a
        // setter for edits and an expression so ValidationMessage can find errors for that
        // property.
        BuildMeasurementField(builder, "col-6", "收缩压", _model.Ex_PE_Last?.XY_01, _model.XY_01, value => _model.XY_01 = value, () => _model.XY_01,
            "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mmHg</small>");
        builder.CloseRegion();

        builder.OpenRegion(14);
        BuildMeasurementField(builder, "col-6", "舒张压", _model.Ex_PE_Last?.XY_02, _model.XY_02, value => _model.XY_02 = value, () => _model.XY_02,
            "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\">mmHg</small>");
        builder.CloseRegion();

        builder.OpenRegion(15);
        BuildMeasurementField(builder, "col-12", "脉搏", _model.Ex_PE_Last?.XY_03, _model.XY_03, value => _model.XY_03 = value, () => _model.XY_03,
            "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\">bpm</small>");
        builder.CloseRegion();

        // Field sequence numbers continue from the region numbers; the helper's inner numbers
        // don't collide because of the regions above.
        builder.AddMarkupContent(16, "<hr class=\"line\">");

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "col-12");
        builder.AddMarkupContent(19, "<label class=\"form-label\">检查情况</label>");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "position-relative input_unit");
        builder.OpenComponent<InputExRadio<int>>(22);
        builder.AddComponentParameter(23, "Title", "检查情况");
        // Options come from DictHelper for the "GEN" group; the chosen int is stored in
        // XY_Situation, which also decides whether validation runs at submit.
        builder.AddComponentParameter(24, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
        builder.AddComponentParameter(25, "Value", _model.XY_Situation);
        builder.AddComponentParameter(26, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.XY_Situation = value));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
        builder.CloseElement();
        builder.OpenComponent<ValidationMessage<int>>(28);
        builder.AddComponentParameter(29, "For", (Expression<Func<int>>)(() => _model.XY_Situation));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "col-12");
        builder.AddMarkupContent(32, "<label class=\"form-label\">其他说明</label>");
        builder.OpenComponent<Blazorise.MemoEdit>(33);
        builder.AddComponentParameter(34, "Placeholder", "请输入其他说明");
        builder.AddComponentParameter(35, "Text", _model.XY_Description);
        builder.AddComponentParameter(36, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.XY_Description = value));
        // TextExpression ties the MemoEdit to the EditContext field, so validation messages for
        // XY_Description attach to it.
        builder.AddComponentParameter(37, "TextExpression", (Expression<Func<string>>)(() => _model.XY_Description));
        builder.CloseComponent();
        builder.OpenComponent<ValidationMessage<string>>(38);
        builder.AddComponentParameter(39, "For", (Expression<Func<string>>)(() => _model.XY_Description));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one labelled number input with a unit suffix and its validation message. Decimals is
    /// 0, so only whole numbers are accepted. The unit markup is inserted as raw HTML.
    /// </summary>
    private void BuildMeasurementField(RenderTreeBuilder builder, string columnClass, string text, object? lastValue, int? value,
        Action<int?> setValue, Expression<Func<int?>> valueExpression, string unitMarkup)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", columnClass);
        builder.OpenComponent<LabelExPE>(2);
        builder.AddComponentParameter(3, "Text", text);
        builder.AddComponentParameter(4, "Value", lastValue);
        builder.CloseComponent();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "position-relative input_unit");
        builder.OpenComponent<InputExNumber<int?>>(7);
        builder.AddComponentParameter(8, "Decimals", 0);
        builder.AddComponentParameter(9, "Value", value);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
        builder.CloseComponent();
        builder.AddMarkupContent(11, unitMarkup);
        builder.CloseElement();
        builder.OpenComponent<ValidationMessage<int?>>(12);
        builder.AddComponentParameter(13, "For", valueExpression);
        builder.CloseComponent();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // InitModel runs before any render so EditForm always has a non-null EditContext.
        await base.OnInitializedAsync();
        InitModel();

        // A code query parameter loads that student immediately, letting another page link
        // straight to a record.
        var tCode = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
        if (!string.IsNullOrEmpty(tCode))
        {
            await OnClick_ScanCode(tCode);
        }
    }
    private void InitModel()
    {
        _tipMessage = "";
        _model = new();
        _editContext = new(_model);
    }
    private async Task OnClick_ScanCode(string code = "")
    {
        // No code means open the scanner; an empty result, such as a cancelled scan, ends here
        // with the current model untouched.
        if (string.IsNullOrEmpty(code))
        {
            code = await ScanCodePopup.PopupScan();
        }
        if (string.IsNullOrEmpty(code))
        {
            return;
        }

        var tResult = await _httpClientExtension.API_SPE_Get(_specialty, code);
        // On any non-200 reply the message is shown and the previous model stays on screen.
        if (tResult.Code != 200)
        {
            _toastService.ShowToast(tResult.Message, "bottom", "warning", 3000, true);
            return;
        }
        _model = tResult.Data!;
        // A record still marked 未检 is shown as 正常 so the form starts from a normal result; any
        // other situation is kept.
        _model.XY_Situation = (_model.XY_Situation == (int)CheckSituation.未检) ? (int)CheckSituation.正常 : _model.XY_Situation;
        // A new EditContext is required because the model object was replaced; the old one would
        // keep tracking the discarded instance and its validation state.
        _editContext = new(_model);

        // The resulting tip text is shown in the footer through TipMessage.
        _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
        // Called through InvokeAsync because this method can be reached from the query-string path
        // as well as from UI events.
        await InvokeAsync(StateHasChanged);
    }
    private async Task OnClick_Submit(bool _isVerified = false)
    {
        // A Guid.Empty model means no student has been loaded, such as after InitModel or a failed
        // scan, so nothing is posted.
        if (_model.Guid == Guid.Empty)
        {
            _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
            return;
        }
        // Validation only runs when XY_Situation is 正常; any other situation posts without it. For
        // example, with 正常 and an invalid reading, ValidateAsync returns false and the method
        // stops.
        var _bValid = (_model.XY_Situation != (int)CheckSituation.正常) ? true : await _fluentValidationValidator.ValidateAsync(options =>
        {
            options.IncludeRuleSets(_specialty);
        });
        if (!_bValid)
        {
            return;
        }

        var tResult = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, _isVerified);
        if (tResult.Code == 20000)//需要短信验证
        {
            Vibration.Default.Vibrate(300);
            // The modal shows the server message; its confirmation arrives in Verified_OnSubmit
            // and repeats this whole method with _isVerified true, including validation.
            await _verifiedModal.ShowModal(tResult.Message);
            return;
        }
        else if (tResult.Code != 200)
        {
            _toastService.ShowToast(tResult.Message, "bottom", "warning", 3000, true);
            return;
        }

        _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);
        // Success clears the form first, then the scanner opens only if IsAutoOpenScan is set,
        // ready for the next student.
        await OnClick_Refresh();
        if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
        {
            await OnClick_ScanCode();
        }
    }
    private async Task Verified_OnSubmit()
    {
        await OnClick_Submit(true);//提交数据 短信验证
    }
    private async Task OnClick_Refresh()
    {
        InitModel();
        await InvokeAsync(StateHasChanged);
    }

    private async Task OnClick_Device()
    {
        // The service is created on the first click and then reused, so later connects and closes
        // act on the same instance.
        _deviceService = _deviceService ?? new DeviceService("血压计");
        if (_deviceService.tPEDevice == null)
        {
            _toastService.ShowToast("请连接相应设备！", "bottom", "warning", 3000, true);
            return;
        }
        // Blocks repeat clicks while a connection is 连接中 or 已连接.
        if (_deviceConnectState != ConnectState.未连接)
        {
            _toastService.ShowToast("设备已在连接！", "bottom", "warning", 3000, true);
            return;
        }

        // Setting 连接中 before the await means a second click during Connect hits the guard above
        // instead of starting another connection.
        _deviceConnectState = ConnectState.连接中;
        _deviceConnectState = await _deviceService.Connect();
        if (_deviceConnectState == ConnectState.已连接)
        {
            // Handlers are attached only after a successful connect; a failed connect leaves the
            // returned state and no subscriptions.
            SubscribeEvents();
        }
    }
    private void SubscribeEvents()
    {
        if (_deviceService != null)
        {
            // Pairs with UnsubscribeEvents; removing handlers that were never added has no effect
            // in C# events, so the unsubscribe path is harmless when no subscription exists.
            _deviceService.Handler_DeviceValue += OnDeviceValue;
            _deviceService.Handler_DeviceLost += OnDeviceLost;
        }
    }

    private void UnsubscribeEvents()
    {
        if (_deviceService != null)
        {
            _deviceService.Handler_DeviceValue -= OnDeviceValue;
            _deviceService.Handler_DeviceLost -= OnDeviceLost;
        }
    }

    /// <summary>
    /// Runs as an event handler from the device service. InvokeAsync moves the writes and the
    /// render onto the component's dispatcher. Data that is not a BloodPressure is ignored.
    /// </summary>
    private async void OnDeviceValue(object? sender, object? data)
    {
        var tResult = data as DeviceService.BloodPressure;
        if (tResult == null)
        {
            return;
        }
        await InvokeAsync(() =>
        {
            // Readings from the device overwrite whatever the user typed: systolic to XY_01,
            // diastolic to XY_02 and heart rate to XY_03.
            _model.XY_01 = tResult.Systolic;
            _model.XY_02 = tResult.Diastolic;
            _model.XY_03 = tResult.HeartRate;
            StateHasChanged();
        });

    }
    private async void OnDeviceLost(object? sender, string e)
    {
        // Marking the state 未连接 lets OnClick_Device connect again later through the same
        // _deviceService instance.
        _deviceConnectState = ConnectState.未连接;
        // Handlers are removed before Close, so no more values arrive while the device shuts down.
        UnsubscribeEvents();
        if (_deviceService != null)
        {
            await _deviceService.Close();
        }
        // The event may come from outside the render dispatcher, so the footer's status is
        // refreshed through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing stops the device service from calling handlers on a disposed component;
        // the device is then closed if one was ever created.
        UnsubscribeEvents();
        if (_deviceService != null)
        {
            await _deviceService.Close();
        }
    }
}
