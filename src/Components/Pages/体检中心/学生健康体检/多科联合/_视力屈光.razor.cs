/*
 * Renders and drives a touch form for the vision (SL) and refraction (QG) parts of a student exam,
 * with the whole page built in code through RenderTreeBuilder. A student is loaded by a scanned
 * code, taken from the URL, the footer or the scan popup, through API_SPE_Get. The result replaces
 * _model and gets a new _editContext. Inputs write straight into _model. Vision values arrive
 * through a virtual keyboard that _selectinputID routes to the tapped field, and each eye's
 * spherical equivalent is recalculated when sphere or cylinder changes. Submitting checks that a
 * student is loaded, validates the SL and QG rule sets where the check situation is 正常, posts both
 * specialties, may ask for identity confirmation through a modal, and then resets the page.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Blazored.FluentValidation;
using FluentValidation.Internal;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Components.Module;
using sysaRen.Mobile.Maui;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检.多科联合
{
    /// <summary>
    /// 视力屈光 - 体检详情页面
    /// </summary>
    [Authorize]
    [Route("/学生健康体检/多科联合/_视力屈光")]
    public class _视力屈光 : ComponentBase
    {
        /// <summary>
        /// 下拉选择框右侧的箭头图标
        /// </summary>
        const string ChevronMarkup = "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>";

        /// <summary>
        /// 核验确认对话框的引用
        /// </summary>
        VerifiedModal _verifiedModal;

        /// <summary>
        /// 表单编辑上下文
        /// </summary>
        EditContext _editContext;

        /// <summary>
        /// FluentValidation验证器的引用
        /// </summary>
        FluentValidationValidator _fluentValidationValidator;

        /// <summary>
        /// 注入返回导航服务
        /// </summary>
        [Inject] BackNavigationService _backNavigationService { get; set; }
        /// <summary>
        /// 注入加载状态服务
        /// </summary>
        [Inject] LoadingService _loadingService { get; set; }
        /// <summary>
        /// 注入Toast通知服务
        /// </summary>
        [Inject] ToastService _toastService { get; set; }
        /// <summary>
        /// 注入认证状态提供者
        /// </summary>
        [Inject] AuthenticationStateProvider _authenticationStateProvider { get; set; }
        /// <summary>
        /// 注入HTTP客户端扩展服务
        /// </summary>
        [Inject] HttpClientExtension _httpClientExtension { get; set; }
        /// <summary>
        /// 注入JS运行时
        /// </summary>
        [Inject] IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// 注入导航管理器
        /// </summary>
        [Inject] NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// 当前页面关联的数据模型
        /// </summary>
        Class.Model.Spe_PE _model = new();

        /// <summary>
        /// 专科列表：SL(视力), QG(屈光)
        /// </summary>
        string[] _specialtys = new string[] { "SL", "QG" };

        /// <summary>
        /// 虚拟键盘的引用
        /// </summary>
        Module.Keyboard_Vision _keyboard_Vision;

        /// <summary>
        /// 当前选中的输入框ID
        /// </summary>
        string _selectinputID = "";

        /// <summary>
        /// 构建页面结构
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Each helper below opens a region, so its children can restart sequence numbering at
            // 0 without clashing with the fixed numbers used in this method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-pe-item");

            builder.OpenComponent<Layout._Header>(3);
            builder.AddComponentParameter(4, "Title", "视力屈光");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            // The header's refresh button discards the loaded student by calling OnClick_Refresh,
            // which swaps in an empty model.
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(7, "main");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");

            builder.OpenComponent<Card_Spe_Student>(10);
            // The card receives the current _model instance, and when a scan or refresh replaces
            // _model the next render passes the new one.
            builder.AddComponentParameter(11, "Model", _model);
            builder.CloseComponent();

            builder.OpenComponent<EditForm>(12);
            // The form is driven by _editContext rather than a Model parameter, so every place
            // that replaces _model must also build a new EditContext over it, as InitModel and
            // OnClick_ScanCode do.
            builder.AddComponentParameter(13, "EditContext", _editContext);
            // The EditContext handed to the child fragment is ignored, because the form content
            // reads and writes _model directly through the helpers.
            builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer_PE>(15);
            // Both footer callbacks reach the same loader. The scan button passes no code, which
            // makes OnClick_ScanCode open the scan popup, while StudentOnClick hands over a code
            // string that skips the popup.
            builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode()));
            builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            // A submit from the footer always starts unverified. The verified path comes only
            // through the modal's callback.
            builder.AddComponentParameter(18, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_Submit()));
            builder.CloseComponent();

            builder.OpenComponent<VerifiedModal>(19);
            builder.AddComponentParameter(20, "VerifiedSubmit", EventCallback.Factory.Create<bool>(this, Verified_OnSubmit));
            // The reference is filled in during rendering, so _verifiedModal is null until the
            // first render completes. OnClick_Submit uses it when the server asks for
            // confirmation.
            builder.AddComponentReferenceCapture(21, value => _verifiedModal = (VerifiedModal)value);
            builder.CloseComponent();

            builder.OpenComponent<Module.Keyboard_Vision>(22);
            // Key presses come back as decimal? values through OnClick_VisionKey, which writes
            // each one into whichever vision field was last tapped.
            builder.AddComponentParameter(23, "KeyOnClick", EventCallback.Factory.Create<decimal?>(this, OnClick_VisionKey));
            builder.AddComponentParameter(24, "AutoClose", true);
            builder.AddComponentParameter(25, "Direction", (int?)null);
            // OnClick_VisionInput opens the keyboard through this captured reference, so it too is
            // only set after the first render.
            builder.AddComponentReferenceCapture(26, value => _keyboard_Vision = (Module.Keyboard_Vision)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// 构建表单内容：验证器、视力卡片、屈光卡片
        /// </summary>
        void BuildFormContent(RenderTreeBuilder builder)
        {
            builder.OpenComponent<FluentValidationValidator>(0);
            // Both rule sets are active for live field validation while editing. OnClick_Submit
            // validates them one at a time, so a section whose check situation is not 正常 can be
            // skipped.
            builder.AddComponentParameter(1, "Options", (Action<ValidationStrategy<object>>)(options => options.IncludeRuleSets(_specialtys)));
            builder.AddComponentReferenceCapture(2, value => _fluentValidationValidator = (FluentValidationValidator)value);
            builder.CloseComponent();

            // Each card takes its body as a RenderFragment, so these method groups run when the
            // card's region renders.
            BuildCard(builder, 3, BuildVisionContent);
            BuildCard(builder, 4, BuildDiopterContent);
        }

        /// <summary>
        /// 构建视力卡片内容
        /// </summary>
        void BuildVisionContent(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.OpenComponent<LabelExPE>(2);
            builder.AddComponentParameter(3, "Text", "戴镜类型");
            builder.CloseComponent();
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "position-relative input_unit");
            // SL_01 decides what the rest of this card shows. Changing it re-renders the page, and
            // the conditional blocks below are evaluated again.
            builder.OpenComponent<InputExRadio<int?>>(6);
            builder.AddComponentParameter(7, "Title", "戴镜类型");
            // Options come from DictHelper for the SPE group under the given key, and the chosen
            // int? value is stored directly in SL_01.
            builder.AddComponentParameter(8, "SelectItems", Class.Helper.DictHelper.GetSymptoms("SPE", "SYMPTOM_SL_戴镜类型", false));
            builder.AddComponentParameter(9, "Value", _model.SL_01);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.SL_01 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(11, ChevronMarkup);
            builder.CloseElement();
            BuildValidationMessage(builder, 12, () => _model.SL_01);
            builder.CloseElement();

            // 夜戴角膜塑形镜
            if (_model.SL_01 == 3)
            {
                // These fields appear only when SL_01 is 3. Hiding them does not clear SL_02_R or
                // SL_02_L, so values already entered stay on the model.
                BuildBadge(builder, 13, "夜戴角膜塑形镜", true);
                // Values here take one decimal place and cannot be negative, because allowNegative
                // is left false.
                BuildNumberField(builder, 14, "col-6", "右眼", _model.Ex_PE_Last?.SL_02_R, _model.SL_02_R, value => _model.SL_02_R = value, () => _model.SL_02_R, 1, "D");
                BuildNumberField(builder, 15, "col-6", "左眼", _model.Ex_PE_Last?.SL_02_L, _model.SL_02_L, value => _model.SL_02_L = value, () => _model.SL_02_L, 1, "D");
            }

            BuildBadge(builder, 16, "裸眼视力", true);
            // The input ID string must match a case in OnClick_VisionInput and OnClick_VisionKey,
            // since it is how a keyboard press finds its target property.
            BuildVisionField(builder, 17, "右眼", _model.Ex_PE_Last?.SL_03_R, "SL_03_R", _model.SL_03_R, value => _model.SL_03_R = value, () => _model.SL_03_R);
            BuildVisionField(builder, 18, "左眼", _model.Ex_PE_Last?.SL_03_L, "SL_03_L", _model.SL_03_L, value => _model.SL_03_L = value, () => _model.SL_03_L);

            // 戴镜视力
            if (_model.SL_01 == 1 || _model.SL_01 == 2 || _model.SL_01 == 3)
            {
                // Corrected vision shows only for SL_01 values 1, 2 or 3. With the value 4 that a
                // scan sets when SL_01 is empty, this block stays hidden.
                BuildBadge(builder, 19, "戴镜视力", true);
                BuildVisionField(builder, 20, "右眼", _model.Ex_PE_Last?.SL_04_R, "SL_04_R", _model.SL_04_R, value => _model.SL_04_R = value, () => _model.SL_04_R);
                BuildVisionField(builder, 21, "左眼", _model.Ex_PE_Last?.SL_04_L, "SL_04_L", _model.SL_04_L, value => _model.SL_04_L = value, () => _model.SL_04_L);
            }

            // Each setter lambda and its field expression must name the same property, so that an
            // input writes where its validation message looks.
            BuildSituation(builder, 22,
                _model.SL_Situation, value => _model.SL_Situation = value, () => _model.SL_Situation,
                _model.SL_Description, value => _model.SL_Description = value, () => _model.SL_Description);
        }

        /// <summary>
        /// 构建屈光卡片内容
        /// </summary>
        void BuildDiopterContent(RenderTreeBuilder builder)
        {
            BuildBadge(builder, 0, "右眼", false);
            // Sphere and cylinder setters first store the value and then recalculate that eye's
            // spherical equivalent, so QG_04_R follows the two inputs without being typed.
            BuildNumberField(builder, 1, "col-6", "球镜", _model.Ex_PE_Last?.QG_01_R, _model.QG_01_R, value => { _model.QG_01_R = value; CalcSE("右眼"); }, () => _model.QG_01_R, 2, "D", allowNegative: true);
            BuildNumberField(builder, 2, "col-6", "柱镜", _model.Ex_PE_Last?.QG_02_R, _model.QG_02_R, value => { _model.QG_02_R = value; CalcSE("右眼"); }, () => _model.QG_02_R, 2, "D", allowNegative: true);
            // Axis is a whole number of degrees and cannot be negative.
            BuildNumberField(builder, 3, "col-6", "轴位", _model.Ex_PE_Last?.QG_03_R, _model.QG_03_R, value => _model.QG_03_R = value, () => _model.QG_03_R, 0, "°");
            // The spherical equivalent is read-only with three decimals, and in this page its
            // value changes only through CalcSE.
            BuildNumberField(builder, 4, "col-6", "等效球镜", _model.Ex_PE_Last?.QG_04_R, _model.QG_04_R, value => _model.QG_04_R = value, () => _model.QG_04_R, 3, "D", allowNegative: true, readOnly: true);

            // Only the right-eye badge leaves out the top padding, since it opens the card.
            BuildBadge(builder, 5, "左眼", true);
            BuildNumberField(builder, 6, "col-6", "球镜", _model.Ex_PE_Last?.QG_01_L, _model.QG_01_L, value => { _model.QG_01_L = value; CalcSE("左眼"); }, () => _model.QG_01_L, 2, "D", allowNegative: true);
            BuildNumberField(builder, 7, "col-6", "柱镜", _model.Ex_PE_Last?.QG_02_L, _model.QG_02_L, value => { _model.QG_02_L = value; CalcSE("左眼"); }, () => _model.QG_02_L, 2, "D", allowNegative: true);
            BuildNumberField(builder, 8, "col-6", "轴位", _model.Ex_PE_Last?.QG_03_L, _model.QG_03_L, value => _model.QG_03_L = value, () => _model.QG_03_L, 0, "°");
            BuildNumberField(builder, 9, "col-6", "等效球镜", _model.Ex_PE_Last?.QG_04_L, _model.QG_04_L, value => _model.QG_04_L = value, () => _model.QG_04_L, 3, "D", allowNegative: true, readOnly: true);

            // Pupil distance is entered in whole millimetres.
            BuildNumberField(builder, 10, "col-12", "瞳距", _model.Ex_PE_Last?.QG_51, _model.QG_51, value => _model.QG_51 = value, () => _model.QG_51, 0, "mm");

            BuildSituation(builder, 11,
                _model.QG_Situation, value => _model.QG_Situation = value, () => _model.QG_Situation,
                _model.QG_Description, value => _model.QG_Description = value, () => _model.QG_Description);
        }

        /// <summary>
        /// 构建卡片外框
        /// </summary>
        static void BuildCard(RenderTreeBuilder builder, int sequence, RenderFragment content)
        {
            // The region scopes the card's inner sequence numbers 0 to 10, so both cards can share
            // them under their different outer sequences 3 and 4.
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
            // The content renders inside the innermost grid row, so each field's column class
            // (col-6 or col-12) lays it out within this grid.
            builder.AddContent(10, content);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 构建分组标题
        /// </summary>
        static void BuildBadge(RenderTreeBuilder builder, int sequence, string text, bool spaced)
        {
            // The spaced flag only adds the pt-1 class. The text is inserted into the markup as
            // given, and the callers pass fixed labels.
            builder.AddMarkupContent(sequence, $"<div class=\"pe_item_badge w-100{(spaced ? " pt-1" : "")}\"><hr><span class=\"badge rounded-pill\">{text}</span></div>");
        }

        /// <summary>
        /// 构建字段的验证消息
        /// </summary>
        static void BuildValidationMessage<TValue>(RenderTreeBuilder builder, int sequence, Expression<Func<TValue>> field)
        {
            builder.OpenRegion(sequence);
            // The message shows what the current EditContext holds for the property named by the
            // For expression. That expression must point at a member of the model bound to
            // _editContext.
            builder.OpenComponent<ValidationMessage<TValue>>(0);
            builder.AddComponentParameter(1, "For", field);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// 构建带单位的数字输入项
        /// </summary>
        void BuildNumberField<TValue>(RenderTreeBuilder builder, int sequence, string columnClass, string label, object lastValue,
            TValue value, Action<TValue> setValue, Expression<Func<TValue>> field, int decimalPlaces, string unit,
            bool allowNegative = false, bool readOnly = false)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            builder.OpenComponent<LabelExPE>(2);
            builder.AddComponentParameter(3, "Text", label);
            // lastValue is typed object so that fields of any numeric type can pass their
            // Ex_PE_Last counterpart. The callers' null-conditional access yields null when
            // Ex_PE_Last is null.
            builder.AddComponentParameter(4, "Value", lastValue);
            builder.CloseComponent();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "position-relative input_unit");
            builder.OpenComponent<InputExNumber<TValue>>(7);
            // ReadOnly and IsAllowNegative are added only when they are true. Their fixed sequence
            // numbers keep the diff stable whether or not these branches run.
            if (readOnly)
            {
                // A read-only field also gets the form-control-readonly class as an extra
                // attribute on the input component.
                builder.AddComponentParameter(8, "ReadOnly", true);
                builder.AddAttribute(9, "class", "form-control-readonly");
            }
            builder.AddComponentParameter(10, "Decimals", decimalPlaces);
            if (allowNegative)
            {
                builder.AddComponentParameter(11, "IsAllowNegative", true);
            }
            builder.AddComponentParameter(12, "Value", value);
            // Each callback is created with this component as receiver, so after setValue runs,
            // CalcSE included for sphere and cylinder, the page re-renders and shows derived
            // values.
            builder.AddComponentParameter(13, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.CloseComponent();
            // The unit label sits over the right edge of the input, inside the relatively
            // positioned wrapper.
            builder.AddMarkupContent(14, $"<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">{unit}</small>");
            builder.CloseElement();
            BuildValidationMessage(builder, 15, field);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 构建使用虚拟键盘输入的视力项
        /// </summary>
        void BuildVisionField(RenderTreeBuilder builder, int sequence, string label, object lastValue, string inputID,
            decimal? value, Action<decimal?> setValue, Expression<Func<decimal?>> field)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-6");
            builder.OpenComponent<LabelExPE>(2);
            builder.AddComponentParameter(3, "Text", label);
            builder.AddComponentParameter(4, "Value", lastValue);
            builder.CloseComponent();
            builder.OpenComponent<InputExNumber<decimal?>>(5);
            // Clicking the input records which field it is and opens the virtual keyboard. Typing
            // is blocked by ReadOnly, so the values come through OnClick_VisionKey rather than
            // this ValueChanged.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_VisionInput(inputID)));
            builder.AddComponentParameter(7, "ReadOnly", true);
            // Vision values show one decimal place, matching the decimal? values the keyboard
            // returns.
            builder.AddComponentParameter(8, "Decimals", 1);
            builder.AddComponentParameter(9, "Value", value);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, setValue));
            builder.CloseComponent();
            BuildValidationMessage(builder, 11, field);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 构建检查情况与其他说明
        /// </summary>
        void BuildSituation(RenderTreeBuilder builder, int sequence,
            int situation, Action<int> setSituation, Expression<Func<int>> situationField,
            string description, Action<string> setDescription, Expression<Func<string>> descriptionField)
        {
            builder.OpenRegion(sequence);
            builder.AddMarkupContent(0, "<hr class=\"line\">");

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "col-12");
            builder.AddMarkupContent(3, "<label class=\"form-label\">检查情况</label>");
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "position-relative input_unit");
            // Unlike the glasses type, the check situation is a non-nullable int, so it always
            // holds one of the dictionary values or the model's default.
            builder.OpenComponent<InputExRadio<int>>(6);
            builder.AddComponentParameter(7, "Title", "检查情况");
            // Options come from the shared GEN dictionary, so both sections offer the same
            // situation choices.
            builder.AddComponentParameter(8, "SelectItems", Class.Helper.DictHelper.GetSymptoms("GEN", "检查情况", false));
            builder.AddComponentParameter(9, "Value", situation);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<int>(this, setSituation));
            builder.CloseComponent();
            builder.AddMarkupContent(11, ChevronMarkup);
            builder.CloseElement();
            BuildValidationMessage(builder, 12, situationField);
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col-12");
            builder.AddMarkupContent(15, "<label class=\"form-label\">其他说明</label>");
            builder.OpenComponent<Blazorise.MemoEdit>(16);
            builder.AddComponentParameter(17, "Placeholder", "请输入其他说明");
            builder.AddComponentParameter(18, "Text", description);
            builder.AddComponentParameter(19, "TextChanged", EventCallback.Factory.Create<string>(this, setDescription));
            // TextExpression tells MemoEdit which model property it edits, so that it can take
            // part in the surrounding EditContext's validation.
            builder.AddComponentParameter(20, "TextExpression", descriptionField);
            builder.CloseComponent();
            BuildValidationMessage(builder, 21, descriptionField);
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 异步初始化方法
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // InitModel runs before the query check, so _editContext exists for the first render
            // even when no code is given or loading fails.
            InitModel();

            // 检查URL参数,如果有扫码数据则自动加载
            string _code = Class.Helper.CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            // A non-empty code goes straight to the loader and skips the popup. An absent or empty
            // one leaves the blank form.
            if (!string.IsNullOrEmpty(_code))
            {
                // 传入扫码值,模拟已完成扫码
                await OnClick_ScanCode(_code);
            }
        }

        /// <summary>
        /// 初始化数据模型
        /// </summary>
        void InitModel()
        {
            // Replacing the model drops any loaded student, and the EditContext is rebuilt over
            // the new instance so that earlier field states and messages go with the old one.
            _model = new();
            _editContext = new(_model);
        }

        /// <summary>
        /// 扫码按钮点击事件处理
        /// </summary>
        async Task OnClick_ScanCode(string code = "")
        {
            if (string.IsNullOrEmpty(code))
            {
                // The popup returns the scanned text, and the next check treats an empty result as
                // a cancelled scan.
                code = await ScanCodePopup.PopupScan();
            }
            if (string.IsNullOrEmpty(code))
                return;

            // Both specialties are requested with the code. On any result code other than 200 the
            // server's message is shown and the current model is kept.
            var result = await _httpClientExtension.API_SPE_Get(_specialtys, code);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            // The loaded model replaces the current one wholesale, including Ex_PE_Last and the
            // student details shown on the card.
            _model = result.Data;
            _model.SL_01 ??= 4; // 默认戴镜类型为欠矫,便于填写
            _model.SL_Situation = _model.SL_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.SL_Situation; // 如果检查情况为未检,则默认设置为正常,便于填写
            _model.QG_Situation = _model.QG_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.QG_Situation; // 如果检查情况为未检,则默认设置为正常,便于填写
            // A new EditContext is needed because the previous one still tracks the old model
            // instance.
            _editContext = new(_model);

            // InvokeAsync runs the re-render on the renderer's context. This method is reached
            // from initialization, the footer and the auto-scan after a submit.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 提交体检信息
        /// </summary>
        async Task OnClick_Submit(bool _isVerified = false)
        {
            // **身份核验（扫码Guid）**
            if (_model.Guid == Guid.Empty)
            {
                // A Guid.Empty Guid means no student has been loaded by a scan, so nothing is
                // posted.
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            //验证裸眼视力数据  
            bool visionvalid = false;
            if (_model.SL_Situation != (int)CheckSituation.正常) // 如果检查情况不为正常,则跳过验证
            {
                visionvalid = true;
            }
            else
            {
                // Only the SL rule set runs here, and a failure stops the submit before QG is
                // checked. QG messages therefore appear only once the vision section passes.
                visionvalid = await _fluentValidationValidator.ValidateAsync(options => options.IncludeRuleSets("SL"));
            }

            if (!visionvalid)
                return;

            //验证屈光数据
            bool dioptervalid = false;
            if (_model.QG_Situation != (int)CheckSituation.正常) // 如果检查情况不为正常,则跳过验证
            {
                dioptervalid = true;
            }
            else
            {
                // Only the QG rule set runs here, so SL messages from the step above are not
                // checked again.
                dioptervalid = await _fluentValidationValidator.ValidateAsync(options => options.IncludeRuleSets("QG"));
            }

            if (!dioptervalid)
                return;

            // 提交体检数据
            var result = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialtys, _model, _isVerified);
            if (result.Code ==20000) // 需要身份核验确认
            {
                // The device vibrates so the examiner notices the confirmation request.
                Vibration.Default.Vibrate(300);

                // The modal shows the server's message. When the user confirms, its VerifiedSubmit
                // callback reaches Verified_OnSubmit, which repeats this whole method with
                // _isVerified set to true.
                await _verifiedModal.ShowModal(result.Message);

                return; // 等待用户扫码
            }
            else if (result.Code != 200)
            {
                // On any other non-200 code the data stays on screen, so the examiner can correct
                // it and submit again.
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            // The success toast is shown before the reset, so it stays visible while the form
            // clears.
            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);

            // 重置页面,准备加载下一名学生
            await OnClick_Refresh();

            // 体检上传成功，检查快捷配置是否开启了自动扫码功能,如果开启了,则直接打开扫码,加载下一名学生信息
            if (Class.Helper.ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                // After a successful post the blank form from OnClick_Refresh is shown. When the
                // quick-setup flag is on, the scan popup opens for the next student, because no
                // code is passed.
                await OnClick_ScanCode();
            }
        }

        /// <summary>
        /// 体检第一次上传，需要身份核验确认，弹出确认对话框，用户在对话框里扫码后，会调用这个方法提交体检数据
        /// </summary>
        /// <returns></returns>
        async Task Verified_OnSubmit()
        {
            // The bool from the modal's callback is not used. Any confirmation re-runs the full
            // submit, both validation steps included, with the verified flag set.
            await OnClick_Submit(_isVerified: true);
        }

        /// <summary>
        /// 刷新按钮点击事件
        /// </summary>
        async Task OnClick_Refresh()
        {
            // The reset leaves an empty model, so submitting is refused until the next scan loads
            // a student.
            InitModel();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 计算等效球镜
        /// </summary>
        void CalcSE(string eye)
        {
            // Only the two literal eye names used by the sphere and cylinder setters are handled,
            // and any other string changes nothing.
            switch (eye)
            {
                case "右眼":
                    // The helper combines the same eye's sphere and cylinder. It runs after either
                    // one changes, so the result is refreshed each time one of the pair is
                    // entered.
                    _model.QG_04_R = Class.Helper.CommandHelper.CalcSE(_model.QG_01_R, _model.QG_02_R);
                    break;
                case "左眼":
                    _model.QG_04_L = Class.Helper.CommandHelper.CalcSE(_model.QG_01_L, _model.QG_02_L);
                    break;
            }
        }

        /// <summary>
        /// 虚拟键盘输入框点击事件
        /// </summary>
        async Task OnClick_VisionInput(string inputID)
        {
            // The field ID is kept so that the keyboard's later key callback knows which property
            // to fill.
            _selectinputID = inputID;

            string eye = "";
            // The eye label follows from the ID suffix: _R fields are the right eye and _L fields
            // the left.
            switch (inputID)
            {
                case "SL_03_R":
                case "SL_04_R":
                    eye = "右眼";
                    break;
                case "SL_03_L":
                case "SL_04_L":
                    eye = "左眼";
                    break;
            }

            // The keyboard panel gets the student's name and the eye label. An unmatched ID passes
            // an empty eye label.
            await _keyboard_Vision.ShowOffcanvas(_model.Name, eye);
            return;
        }

        /// <summary>
        /// 虚拟键盘按键点击事件
        /// </summary>
        void OnClick_VisionKey(decimal? value)
        {
            // When _selectinputID is empty, because nothing has been tapped yet, or unknown, a key
            // press is ignored. Because the callback's receiver is this component, the page
            // re-renders after a value is set.
            switch (_selectinputID)
            {
                case "SL_03_R":
                    _model.SL_03_R = value;
                    break;
                case "SL_03_L":
                    _model.SL_03_L = value;
                    break;
                case "SL_04_R":
                    _model.SL_04_R = value;
                    break;
                case "SL_04_L":
                    _model.SL_04_L = value;
                    break;
            }
        }
    }
}
