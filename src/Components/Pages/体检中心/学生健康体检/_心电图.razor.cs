/*
 * Renders a mobile form page for the "XD" specialty. A student record is loaded by a scanned code,
 * which comes from the page's "code" query parameter, the header/footer scan popup or the footer's
 * student callback. The page then edits the diagnosis result, diagnosis hint, check situation and
 * notes, and submits the record with status 已检. Loading a record replaces `_model` and
 * `_editContext` together and recomputes `_tipMessage`. Submitting runs the "XD" FluentValidation
 * rule set only when the situation is 正常, checks the optional report-scan button, posts the record
 * and then resets the page through `OnClick_Refresh`.
 */
using System.Linq.Expressions;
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

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    [Authorize]
    [Route("/学生健康体检/_心电图")]
    public class _心电图 : ComponentBase
    {
        #region ==全局组件/变量==

        /// <summary>
        /// Specialty code used in five places: the header title lookup, the validator rule-set
        /// name, the API get/post calls, the footer parameter and the `CheckPE` call. Changing it
        /// affects all of them.
        /// </summary>
        private string _specialty = "XD";
        /// <summary>
        /// Non-empty means `CheckPE` reported a problem for the loaded record. It is shown by the
        /// footer and disables the report-scan button. `InitModel` resets it to empty.
        /// </summary>
        private string _tipMessage = "";
        /// <summary>
        /// Set by reference capture only when the report-scan block is rendered, so it stays null
        /// when that block is skipped and `OnClick_Submit` reads it with `?.`.
        /// </summary>
        private DocScanButton? _docScanButton;
        /// <summary>
        /// Replaced wholesale by each successful scan; a `Guid` of `Guid.Empty` marks that no
        /// student is loaded, which both the upload block and `OnClick_Submit` test.
        /// </summary>
        private Spe_PE _model = new Spe_PE();
        /// <summary>
        /// Bound to the `_model` instance it was created with, so every place that replaces
        /// `_model` also creates a new `EditContext`; otherwise validation and field tracking would
        /// follow the old object.
        /// </summary>
        private EditContext? _editContext;
        /// <summary>
        /// Captured from `BuildForm` on render; `OnClick_Submit` dereferences it with `!`, relying
        /// on the form having rendered at least once.
        /// </summary>
        private FluentValidationValidator? _fluentValidationValidator;
        #endregion

        #region ==参数列表==
        [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] private LoadingService _loadingService { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        #endregion

        #region ==页面布局==
        /// <summary>
        /// Hand-written render tree: sequence numbers are fixed constants that Blazor's diffing
        /// uses to match frames between renders, so they must stay unique and unchanged for each
        /// call site even where they skip values.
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

            builder.OpenElement(8, "main");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container");

            builder.OpenComponent<Card_Spe_Student>(11);
            builder.AddComponentParameter(12, "Model", _model);
            builder.CloseComponent();

            builder.OpenComponent<EditForm>(14);
            builder.AddComponentParameter(15, "EditContext", _editContext);
            // The `EditContext` argument passed to the child content is ignored; `BuildForm` reads
            // `_model` directly, which works because the form's `EditContext` is built over that
            // same object.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildForm));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer_PE>(95);
            // The scan button calls `OnClick_ScanCode` with no code, which opens the scan popup;
            // the student callback below passes a code string straight through and skips the
            // popup.
            builder.AddComponentParameter(96, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode()));
            builder.AddComponentParameter(97, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            builder.AddComponentParameter(98, "Specialty", _specialty);
            builder.AddComponentParameter(99, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_Submit()));
            builder.AddComponentParameter(100, "TipMessage", _tipMessage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the form body: the validator, two diagnosis inputs, the optional report-scan
        /// block and two situation/notes inputs. Each input pairs a `Value` read from `_model` with
        /// a `ValueChanged` lambda writing back to it.
        /// </summary>
        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentValidationValidator>(17);
            // Limits validation triggered by the form to the "XD" rule set, matching the explicit
            // `ValidateAsync` call in `OnClick_Submit`.
            builder.AddComponentParameter(18, "Options", (Action<ValidationStrategy<object>>)(options => options.IncludeRuleSets(_specialty)));
            builder.AddComponentReferenceCapture(19, value => _fluentValidationValidator = (FluentValidationValidator)value);
            builder.CloseComponent();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "row mb-3");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "col");
            builder.OpenElement(25, "div");
            builder.AddAttribute(26, "class", "card rounded-4 border-0");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "card-body");
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "row gx-2 gy-2");

            //诊断结果
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-12");
            builder.AddMarkupContent(33, "<label class=\"form-label\">诊断结果</label>");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(36);
            builder.AddComponentParameter(37, "Title", "诊断结果");
            builder.AddComponentParameter(38, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_XD_诊断结果", false));
            builder.AddComponentParameter(39, "Value", _model.XD_01);
            // Writes the choice back into the current `_model`; after a rescan the lambda targets
            // the new model because `_model` is read when the lambda runs.
            builder.AddComponentParameter(40, "ValueChanged", EventCallback.Factory.Create<int?>(this, (int? value) => _model.XD_01 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(42, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(44);
            // Ties the message to `XD_01` of the current model so errors from the "XD" rule set
            // for that field appear here.
            builder.AddComponentParameter(45, "For", (Expression<Func<int?>>)(() => _model.XD_01));
            builder.CloseComponent();
            builder.CloseElement();

            //诊断提示
            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "col-12");
            builder.AddMarkupContent(49, "<label class=\"form-label\">诊断提示</label>");
            builder.OpenComponent<Blazorise.MemoEdit>(50);
            builder.AddComponentParameter(51, "Placeholder", "请输入诊断提示");
            builder.AddComponentParameter(52, "Text", _model.XD_02);
            builder.AddComponentParameter(53, "TextChanged", EventCallback.Factory.Create<string>(this, (string value) => _model.XD_02 = value));
            builder.AddComponentParameter(54, "TextExpression", (Expression<Func<string>>)(() => _model.XD_02));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(56);
            builder.AddComponentParameter(57, "For", (Expression<Func<string>>)(() => _model.XD_02));
            builder.CloseComponent();
            builder.CloseElement();

            //心电图报告
            if (ConfigFileHelper.gQuickSetup.IsReportScanUpload && _model.Guid != Guid.Empty)
            {
                // Rendered only when report scan upload is enabled in the quick setup and a
                // student is loaded; before a scan the button is absent and `_docScanButton` keeps
                // any earlier reference or null.
                builder.OpenElement(58, "div");
                builder.AddAttribute(59, "class", "col-12");
                builder.AddMarkupContent(60, "<label class=\"form-label\">心电图报告</label>");
                builder.OpenComponent<DocScanButton>(61);
                builder.AddComponentParameter(62, "Type", 1);
                builder.AddComponentParameter(63, "PEGuid", _model.Guid);
                // The button is disabled whenever `CheckPE` produced a tip message for the loaded
                // record.
                builder.AddComponentParameter(64, "Disabled", !string.IsNullOrEmpty(_tipMessage));
                builder.AddComponentReferenceCapture(65, value => _docScanButton = (DocScanButton)value);
                builder.CloseComponent();
                builder.CloseElement();
            }

            builder.AddMarkupContent(66, "<hr class=\"line\">");

            //检查情况
            builder.OpenElement(67, "div");
            builder.AddAttribute(68, "class", "col-12");
            builder.AddMarkupContent(69, "<label class=\"form-label\">检查情况</label>");
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int>>(72);
            builder.AddComponentParameter(73, "Title", "检查情况");
            // Situation options come from the "GEN" dictionary rather than the "SPE" one used for
            // the diagnosis result.
            builder.AddComponentParameter(74, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
            builder.AddComponentParameter(75, "Value", _model.XD_Situation);
            builder.AddComponentParameter(76, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => _model.XD_Situation = value));
            builder.CloseComponent();
            builder.AddMarkupContent(78, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int>>(80);
            builder.AddComponentParameter(81, "For", (Expression<Func<int>>)(() => _model.XD_Situation));
            builder.CloseComponent();
            builder.CloseElement();

            //其他说明
            builder.OpenElement(83, "div");
            builder.AddAttribute(84, "class", "col-12");
            builder.AddMarkupContent(85, "<label class=\"form-label\">其他说明</label>");
            builder.OpenComponent<Blazorise.MemoEdit>(86);
            builder.AddComponentParameter(87, "Placeholder", "请输入其他说明");
            builder.AddComponentParameter(88, "Text", _model.XD_Description);
            builder.AddComponentParameter(89, "TextChanged", EventCallback.Factory.Create<string>(this, (string value) => _model.XD_Description = value));
            builder.AddComponentParameter(90, "TextExpression", (Expression<Func<string>>)(() => _model.XD_Description));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(92);
            builder.AddComponentParameter(93, "For", (Expression<Func<string>>)(() => _model.XD_Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        #endregion

        #region ==Init==
        /// <summary>
        /// `InitModel` runs first so `_editContext` exists before the first render; a "code" query
        /// parameter then loads a student immediately, without the popup.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            InitModel();

            //非扫码枪扫码打开源
            string code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(code))
            {
                await OnClick_ScanCode(code);
            }
        }

        /// <summary>
        /// Clears the tip message and starts from an empty model whose `Guid` is `Guid.Empty`, with
        /// a fresh `EditContext` bound to it.
        /// </summary>
        private void InitModel()
        {
            _tipMessage = "";
            _model = new();
            _editContext = new(_model);
        }
        #endregion

        #region ==事件区==
        /// <summary>
        /// 扫码枪输入
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private async Task OnClick_ScanCode(string code = "")
        {
            // With no code supplied, the scan popup is shown; an empty popup result, such as a
            // cancelled scan, ends the method with the current model untouched.
            if (string.IsNullOrEmpty(code))
            {
                code = await ScanCodePopup.PopupScan();
                if (string.IsNullOrEmpty(code))
                {
                    return;
                }
            }
            BasicResult<Spe_PE?> result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            // Any status other than 200 shows the API message as a warning toast and keeps the
            // previous model and tip message.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message!, "bottom", "warning", 3000, true);
                return;
            }
            // On a 200 response the data is assumed present.
            _model = result.Data!;
            // A null diagnosis result becomes 0.
            _model.XD_01 = _model.XD_01 ?? 0;

            // Example: a stored situation of 未检 is shown as 正常, so a new entry defaults to normal;
            // any other stored value is kept as is.
            _model.XD_Situation = _model.XD_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.XD_Situation;
            _editContext = new(_model);

            // Recomputed from the loaded record's status and its `Ex_PESpecialtys` for this
            // specialty.
            _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);

            // `InvokeAsync` marshals the re-render onto the renderer's context, since this method
            // runs from initialization, footer callbacks and after the popup.
            await InvokeAsync(StateHasChanged);
        }

        private async Task OnClick_Submit()
        {
            // Submitting before any successful scan only shows a toast.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            //验证1
            if (_model.XD_Situation == (int)CheckSituation.正常)
            {
                //验证
                bool isValid = await _fluentValidationValidator!.ValidateAsync((ValidationStrategy<object> options) =>
                {
                    // This validation runs only when the situation is 正常; any other situation
                    // skips the "XD" rule set and goes straight on.
                    options.IncludeRuleSets(_specialty);
                });
                // The validator shows its own messages, so an invalid form just stops here.
                if (!isValid)
                {
                    return;
                }
            }

            //验证2
            if (!string.IsNullOrEmpty(_docScanButton?.FilePath))
            {
                // When the report-scan button holds a file path, the button shows its validation
                // message and submission stops.
                await _docScanButton.ShowValidMessage();
                return;
            }

            // Posts the edited model with status 已检 for this specialty; a non-200 result shows the
            // message and leaves the form as it is.
            BasicResult<string> result = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, true);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message!, "bottom", "warning", 3000, true);
                return;
            }

            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);
            // After a successful post the page is reset to an empty model; with auto-open scan
            // enabled, the popup then opens right away for the next student.
            await OnClick_Refresh();
            if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                await OnClick_ScanCode();
            }
        }

        /// <summary>
        /// Resets the page to its initial empty state; used by the header refresh button and after
        /// a successful submit.
        /// </summary>
        private async Task OnClick_Refresh()
        {
            //刷新
            InitModel();

            // Forces a re-render through the renderer's context so the cleared model and tip
            // message are shown.
            await InvokeAsync(StateHasChanged);
        }

        #endregion
    }
}
