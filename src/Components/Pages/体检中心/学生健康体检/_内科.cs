/*
 * Renders and drives the "NK" specialty page of a student health exam by building the render tree
 * by hand: a header, a student card, an EditForm with four symptom selects plus a check-situation
 * select and a free-text note, and a footer with scan and submit actions. Scanning a code, whether
 * from the URL, the footer or a popup, loads the student's record from the API into `_model`,
 * fills null results with defaults and rebuilds `_editContext` around the new instance. Submitting
 * validates only when the situation is normal, posts the record, clears the form and can reopen
 * the scanner for the next student. `_model`, `_editContext` and `_tipMessage` are the shared
 * state that every render reads.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
    /// <summary>
    /// The page builds its output in `BuildRenderTree` rather than in Razor markup, so the sequence
    /// numbers below are fixed literals that Blazor uses to match frames between renders.
    /// </summary>
    [Authorize]
    [Route("/学生健康体检/_内科")]
    public class _内科 : ComponentBase
    {
        /// <summary>
        /// Chevron icon overlaid on the right edge of every select; it is added after each
        /// `InputExRadio`, both in `BuildSymptomRadio` and for the situation select.
        /// </summary>
        private const string ChevronMarkup = "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>";

        [Inject] private BackNavigationService _backNavigationService { get; set; } = null!;
        [Inject] private LoadingService _loadingService { get; set; } = null!;
        [Inject] private ToastService _toastService { get; set; } = null!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = null!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
        [Inject] private NavigationManager _navigationManager { get; set; } = null!;

        /// <summary>
        /// Bound to one model instance, so it is recreated every time `_model` is replaced; keeping
        /// an old context would validate and track the previous object.
        /// </summary>
        private EditContext? _editContext;
        /// <summary>
        /// Filled by the component-reference capture in `BuildForm`, so it stays null until the
        /// form has rendered once; `OnClick_Submit` dereferences it with `!`.
        /// </summary>
        private FluentValidationValidator? _fluentValidationValidator;

        /// <summary>
        /// The same code serves as the header title key, the FluentValidation rule-set name, the
        /// API specialty argument and the input to `CheckPE`.
        /// </summary>
        private string _specialty = "NK";
        private string _tipMessage = "";
        private Spe_PE _model = new();

        /// <summary>
        /// The header's refresh button is wired to `OnClick_Refresh`, and the footer receives
        /// `_tipMessage` so it can show the result of `CheckPE` after a scan.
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
            // The lambda ignores the `EditContext` argument and calls `BuildForm`, which binds
            // directly to the `_model` field.
            builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildForm(formBuilder)));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer_PE>(15);
            // The scan button passes an empty string, which makes `OnClick_ScanCode` open the
            // popup; `StudentOnClick` passes a code straight through instead.
            builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode(String.Empty)));
            builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            builder.AddComponentParameter(18, "Specialty", _specialty);
            builder.AddComponentParameter(19, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
            builder.AddComponentParameter(20, "TipMessage", _tipMessage);
            builder.CloseComponent();

            builder.CloseElement();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentValidationValidator>(0);
            // Limits validation to the rule set named by `_specialty`, so only the "NK" rules of
            // the validator run.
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

            // Each region gives a `BuildSymptomRadio` call its own sequence space, which is
            // required because the helper numbers its frames from 0 every time.
            builder.OpenRegion(13);
            BuildSymptomRadio(builder, "心", _model.NK_01, value => _model.NK_01 = value, () => _model.NK_01);
            builder.CloseRegion();

            builder.OpenRegion(14);
            BuildSymptomRadio(builder, "肺", _model.NK_02, value => _model.NK_02 = value, () => _model.NK_02);
            builder.CloseRegion();

            builder.OpenRegion(15);
            BuildSymptomRadio(builder, "肝", _model.NK_03, value => _model.NK_03 = value, () => _model.NK_03);
            builder.CloseRegion();

            builder.OpenRegion(16);
            BuildSymptomRadio(builder, "脾", _model.NK_04, value => _model.NK_04 = value, () => _model.NK_04);
            builder.CloseRegion();

            builder.AddMarkupContent(17, "<hr class=\"line\">");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "col-12");
            builder.AddMarkupContent(20, "<label class=\"form-label\">检查情况</label>");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int>>(23);
            builder.AddComponentParameter(24, "Title", "检查情况");
            // The situation options come from the "GEN" dictionary, while the four symptom selects
            // use "SPE" entries.
            builder.AddComponentParameter(25, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
            builder.AddComponentParameter(26, "Value", _model.NK_Situation);
            builder.AddComponentParameter(27, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.NK_Situation = value));
            builder.CloseComponent();
            builder.AddMarkupContent(28, ChevronMarkup);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int>>(29);
            builder.AddComponentParameter(30, "For", (Expression<Func<int>>)(() => _model.NK_Situation));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-12");
            builder.AddMarkupContent(33, "<label class=\"form-label\">其他说明</label>");
            builder.OpenComponent<Blazorise.MemoEdit>(34);
            builder.AddComponentParameter(35, "Placeholder", "请输入其他说明");
            builder.AddComponentParameter(36, "Text", _model.NK_Description);
            builder.AddComponentParameter(37, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.NK_Description = value));
            builder.AddComponentParameter(38, "TextExpression", (Expression<Func<string>>)(() => _model.NK_Description));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(39);
            builder.AddComponentParameter(40, "For", (Expression<Func<string>>)(() => _model.NK_Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one labelled select: `value` is what it shows, `setValue` handles
        /// `ValueChanged`, and `valueFor` points its `ValidationMessage` at the same property. The
        /// dictionary key is "SYMPTOM_NK_" followed by the title, so the title "心" looks up
        /// "SYMPTOM_NK_心".
        /// </summary>
        private void BuildSymptomRadio(RenderTreeBuilder builder, string title, int? value, Action<int?> setValue, Expression<Func<int?>> valueFor)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, title);
            builder.CloseElement();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(7);
            builder.AddComponentParameter(8, "Title", title);
            builder.AddComponentParameter(9, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_NK_" + title, false));
            builder.AddComponentParameter(10, "Value", value);
            builder.AddComponentParameter(11, "ValueChanged", EventCallback.Factory.Create<int?>(this, setValue));
            builder.CloseComponent();
            builder.AddMarkupContent(12, ChevronMarkup);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(13);
            builder.AddComponentParameter(14, "For", valueFor);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// A fresh model is set up before any render. If the URL carries a `code` query parameter,
        /// the student is then loaded at once through the same path a scan uses.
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

        private void InitModel()
        {
            _tipMessage = "";
            _model = new Spe_PE();
            _editContext = new EditContext(_model);
        }

        /// <summary>
        /// An empty code opens the scan popup. An empty popup result, for example a cancelled scan,
        /// ends the method with the current form left as it was.
        /// </summary>
        private async Task OnClick_ScanCode(string code = "")
        {
            if (string.IsNullOrEmpty(code))
            {
                code = await ScanCodePopup.PopupScan();
            }

            if(string.IsNullOrEmpty(code))
            {
                return;
            }

            var response = await _httpClientExtension.API_SPE_Get(_specialty, code);

            // Any non-200 response shows the server message as a three-second warning toast and
            // leaves the previous model and context untouched.
            if(response.Code != 200)
            {
                _toastService.ShowToast(response.Message, "bottom", "warning", 3000, true);
                return;
            }

            _model = response.Data!;

            // Null organ results become 0 so each select starts with a value; which option 0
            // stands for depends on the dictionary entries.
            _model.NK_01 = _model.NK_01 ?? 0;
            _model.NK_02 = _model.NK_02 ?? 0;
            _model.NK_03 = _model.NK_03 ?? 0;
            _model.NK_04 = _model.NK_04 ?? 0;
            // A record still marked unchecked opens as normal, and any other situation value is
            // kept as loaded.
            _model.NK_Situation = _model.NK_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.NK_Situation;

            // A new context is needed because `_model` now refers to a different object; messages
            // from the old context are dropped with it.
            _editContext = new EditContext(_model);

            _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);

            // Wrapped in `InvokeAsync` because this method also runs from the popup and from
            // `OnClick_Submit` after several awaits, so the re-render is dispatched on the
            // renderer's context.
            await InvokeAsync(StateHasChanged);
        }

        private async Task OnClick_Submit()
        {
            // A `Guid.Empty` on the model is taken to mean no student has been loaded yet.
            if(_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            // The rule set runs only when the situation is normal; because `&&` short-circuits,
            // other situations are posted with no validation at all.
            if(_model.NK_Situation == (int)CheckSituation.正常 && !await _fluentValidationValidator!.ValidateAsync(options => { options.IncludeRuleSets(_specialty); }))
            {
                return;
            }

            // The record is posted with the submit status for a completed check.
            var response = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, true);

            if(response.Code != 200)
            {
                _toastService.ShowToast(response.Message, "bottom", "warning", 3000, true);
                return;
            }

            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);

            // After a successful post the form is cleared, and if quick setup enables auto-scan
            // the popup opens right away for the next student.
            await OnClick_Refresh();
            if(ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                await OnClick_ScanCode(String.Empty);
            }
        }

        /// <summary>
        /// Discards the loaded student and any unsaved edits, and resets the tip message.
        /// </summary>
        private async Task OnClick_Refresh()
        {
            InitModel();

            await InvokeAsync(StateHasChanged);
        }
    }
}
