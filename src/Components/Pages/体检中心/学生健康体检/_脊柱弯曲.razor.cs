/*
 * Renders and drives a spine-screening form for one student record held in `_model`. A code from
 * the query string, the scan popup or the footer goes to `API_SPE_Get`. The returned record has
 * its nulls defaulted and is wrapped in a fresh `EditContext`, and every input writes straight
 * back into `_model`. Trunk-rotation readings can also arrive from the `SpineRuler` offcanvas or
 * from a measuring device raising `DeviceService` events; each reading is placed into the first
 * empty segment slot. Submitting validates the "JZ" rule set (skipped when the check situation is
 * not 正常), recomputes the screening results through `CalcJZ`, posts the record as 已检 and resets
 * the page. `_model` and `_editContext` must always be replaced together, and device event
 * handlers are attached only after a successful connect and detached on loss or disposal.
 */
using Blazored.FluentValidation;
using FluentValidation.Internal;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using static sysaRen.Mobile.Class.Expansion.DeviceService;
using static sysaRen.Mobile.Class.Expansion.DeviceService.Scoliosis;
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
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    /// <summary>
    /// Routable page component that builds its render tree by hand and implements IAsyncDisposable
    /// so an open device connection is closed and its events are detached when the page goes away.
    /// </summary>
    [Authorize]
    [Route("/学生健康体检/_脊柱弯曲")]
    public class _脊柱弯曲 : ComponentBase, IAsyncDisposable
    {
        /// <summary>
        /// Specialty key used three ways: as the header title lookup, as the FluentValidation rule
        /// set name, and as the specialty argument of the get/post API calls, so changing it
        /// changes all three together.
        /// </summary>
        private string _specialty = "JZ";
        /// <summary>
        /// Always rebuilt over the current `_model` instance; validation and the ValidationMessage
        /// components only see the model the context was created with.
        /// </summary>
        private EditContext _editContext = null!;
        /// <summary>
        /// Captured from the render tree inside the EditForm content, so it is only usable after
        /// the first render; OnClick_Submit calls ValidateAsync on it.
        /// </summary>
        private FluentValidationValidator _fluentValidationValidator = null!;
        /// <summary>
        /// Captured by reference capture when the SpineRuler component is rendered; OpenRuler and
        /// RulerOnValueChanged read it and depend on that render having happened.
        /// </summary>
        private SpineRuler _spineRuler = null!;

        /// <summary>
        /// Starts at the enum default and is passed to the footer so it can show the connection
        /// status; OnClick_Device only starts a connection while this is 未连接.
        /// </summary>
        private ConnectState _deviceConnectState;
        /// <summary>
        /// Created lazily on the first device button press and then reused for every later connect,
        /// event subscription and close.
        /// </summary>
        private DeviceService? _deviceService;
        /// <summary>
        /// Message shown in the footer; filled from CommandHelper.CheckPE after a student is loaded
        /// and cleared by InitModel.
        /// </summary>
        private string _tipMessage = "";
        /// <summary>
        /// The record being edited; a new empty instance has an empty Guid, which OnClick_Submit
        /// treats as "no student loaded".
        /// </summary>
        private Spe_PE _model = new();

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
        /// Builds the page shell: header with a refresh button, the student card, the EditForm
        /// whose body comes from BuildFormContent, the spine ruler offcanvas and the footer with
        /// scan, submit and device buttons. The sequence numbers are literal and unique per source
        /// position so the diffing algorithm can match frames between renders; they must not be
        /// renumbered or reused when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-pe-item");

            builder.OpenComponent<_Header>(3);
            // The header title is looked up from the specialty key rather than written here.
            builder.AddComponentParameter(4, "Title", DictHelper.ToSpecialtysName(_specialty));
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            // Refresh calls OnClick_Refresh, which discards the current record and any unsaved
            // input.
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(8, "main");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container");

            builder.OpenComponent<Card_Spe_Student>(11);
            // The card receives the same `_model` reference, so when OnClick_ScanCode replaces
            // `_model` the next render passes the new record.
            builder.AddComponentParameter(12, "Model", _model);
            builder.CloseComponent();

            // EditForm is given the explicit EditContext (not a Model), so the context and the
            // model must be kept in step by InitModel and OnClick_ScanCode.
            builder.OpenComponent<EditForm>(14);
            builder.AddComponentParameter(15, "EditContext", _editContext);
            // The ChildContent fragment ignores the supplied context argument and returns the
            // BuildFormContent method group, so the form body always reads fields directly from
            // `_model`.
            builder.AddAttribute(16, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Rendered outside the wrap div; its sequence numbers continue after the range used by
            // BuildFormContent so the two never overlap.
            builder.OpenComponent<SpineRuler>(416);
            // The ruler reports an array of nullable readings; RulerOnValueChanged reads indices 0
            // to 2.
            builder.AddComponentParameter(417, "OnValueChanged", EventCallback.Factory.Create<int?[]>(this, RulerOnValueChanged));
            // Stores the rendered component instance so OpenRuler can show it and
            // RulerOnValueChanged can read its TestMode.
            builder.AddComponentReferenceCapture(418, value => _spineRuler = (SpineRuler)value);
            builder.CloseComponent();

            builder.OpenComponent<_Footer_PE>(420);
            // An empty code makes OnClick_ScanCode open the scan popup instead of loading
            // directly.
            builder.AddComponentParameter(421, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode("")));
            // A student chosen in the footer passes its code as a string, which is loaded without
            // the popup.
            builder.AddComponentParameter(422, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            builder.AddComponentParameter(423, "Specialty", _specialty);
            builder.AddComponentParameter(424, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
            builder.AddComponentParameter(425, "IsDisplayDevice", true);
            builder.AddComponentParameter(426, "DeviceOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Device));
            // The footer is re-rendered with the current connection state on each render of this
            // page, including renders triggered from device events.
            builder.AddComponentParameter(427, "DeviceConnStatus", _deviceConnectState);
            builder.AddComponentParameter(428, "TipMessage", _tipMessage);
            builder.CloseComponent();
        }

        /// <summary>
        /// Builds the form body: validator, spine history, scoliosis segment fields with ATR
        /// inputs, the motion test (with three ATR inputs only when it is 1), sagittal curvature
        /// (with the prone test only when it is 1 or 2), the five screening results, the check
        /// situation and free text. Each field follows the same pattern of input bound to a
        /// `_model` property plus a ValidationMessage keyed on that same property.
        /// </summary>
        private void BuildFormContent(RenderTreeBuilder builder)
        {
            // Decorative markup appended inside the positioned input wrapper to draw a dropdown
            // arrow over select-style inputs.
            const string chevron = "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>";
            // Same positioning as the chevron but shows a degree sign next to numeric ATR inputs.
            const string degree = "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\">°</small>";

            // The validator lives inside the EditForm so it attaches to the cascaded EditContext.
            builder.OpenComponent<FluentValidationValidator>(17);
            // Only rules in the rule set named by `_specialty` run during field-level validation,
            // matching the rule set OnClick_Submit passes to ValidateAsync.
            builder.AddComponentParameter(18, "Options", (Action<ValidationStrategy<object>>)(options => options.IncludeRuleSets(_specialty)));
            // Reference captured so OnClick_Submit can call ValidateAsync on the whole model.
            builder.AddComponentReferenceCapture(19, value => _fluentValidationValidator = (FluentValidationValidator)value);
            builder.CloseComponent();

            // Opens five nested containers (row, col, card, card-body, inner row) that are closed
            // together at the end of this method.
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

            //脊柱病史
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "col-12");
            builder.AddMarkupContent(33, "<label class=\"form-label\">脊柱病史</label>");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "position-relative input_unit");
            builder.OpenComponent<InputExCheckBox>(36);
            builder.AddComponentParameter(37, "Title", "脊柱病史");
            builder.AddComponentParameter(38, "PlaceHolder", "无");
            // Option list comes from the symptom dictionary; the multi-select inputs store their
            // value as a string, which OnClick_ScanCode defaults to "" when null.
            builder.AddComponentParameter(39, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱病史", true));
            builder.AddComponentParameter(40, "Value", _model.JZ_31);
            // The callback writes into the current `_model`; because the EditContext wraps that
            // same object, validation sees the new value immediately.
            builder.AddComponentParameter(41, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.JZ_31 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(43, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<string>>(45);
            // The expression must name the same property the input writes to, or the validation
            // message for it will not appear.
            builder.AddComponentParameter(46, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.JZ_31));
            builder.CloseComponent();
            builder.CloseElement();

            //脊柱侧弯
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "pe_item_badge w-100 pt-1");
            builder.AddMarkupContent(50, "<hr>");
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "badge rounded-pill badge_spinruler");
            // Tapping this badge opens the spine ruler offcanvas through OpenRuler; its readings
            // come back in RulerOnValueChanged.
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenRuler));
            builder.AddMarkupContent(54, "<i class=\"bi bi-rulers text-warning\"></i>\r\n脊柱侧弯");
            builder.CloseElement();
            builder.CloseElement();

            //一般检查
            builder.OpenElement(56, "div");
            builder.AddAttribute(57, "class", "col-12");
            builder.AddMarkupContent(58, "<label class=\"form-label\">一般检查</label>");
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "position-relative input_unit");
            builder.OpenComponent<InputExCheckBox>(61);
            builder.AddComponentParameter(62, "Title", "一般检查");
            builder.AddComponentParameter(63, "PlaceHolder", "正常");
            // The spine history field uses a 无 placeholder while this and the next field use 正常.
            builder.AddComponentParameter(64, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱侧弯-一般检查", true));
            builder.AddComponentParameter(65, "Value", _model.JZ_01);
            builder.AddComponentParameter(66, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.JZ_01 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(68, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<string>>(70);
            builder.AddComponentParameter(71, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.JZ_01));
            builder.CloseComponent();
            builder.CloseElement();

            //前屈试验
            builder.OpenElement(73, "div");
            builder.AddAttribute(74, "class", "col-12");
            builder.AddMarkupContent(75, "<label class=\"form-label\">前屈试验</label>");
            builder.OpenElement(76, "div");
            builder.AddAttribute(77, "class", "position-relative input_unit");
            builder.OpenComponent<InputExCheckBox>(78);
            builder.AddComponentParameter(79, "Title", "前屈试验");
            builder.AddComponentParameter(80, "PlaceHolder", "正常");
            builder.AddComponentParameter(81, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱侧弯-前屈试验", true));
            builder.AddComponentParameter(82, "Value", _model.JZ_42);
            builder.AddComponentParameter(83, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _model.JZ_42 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(85, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<string>>(87);
            builder.AddComponentParameter(88, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.JZ_42));
            builder.CloseComponent();
            builder.CloseElement();

            //胸段
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "col-6");
            builder.AddMarkupContent(92, "<label class=\"form-label\">胸段</label>");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(95);
            builder.AddComponentParameter(96, "Title", "前屈试验");
            // The three segment radios share one dictionary list; RulerOnValueChanged and
            // SetAtrValue write 0, 1 or 2 (or a device-derived value) into these fields.
            builder.AddComponentParameter(97, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_前屈试验", false));
            builder.AddComponentParameter(98, "Value", _model.JZ_02);
            builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_02 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(101, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(103);
            builder.AddComponentParameter(104, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_02));
            builder.CloseComponent();
            builder.CloseElement();

            // Each segment is a radio plus a numeric ATR field in a half-width column; the label
            // shows the previous examination's value from Ex_PE_Last when one exists.
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "col-6");
            builder.OpenComponent<LabelExPE>(108);
            builder.AddComponentParameter(109, "Text", "躯干旋转角度");
            // The null-conditional means a record without a previous examination simply shows no
            // prior value.
            builder.AddComponentParameter(110, "Value", _model.Ex_PE_Last?.JZ_03);
            builder.CloseComponent();
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "position-relative input_unit");
            builder.OpenComponent<InputExNumber<int?>>(114);
            builder.AddComponentParameter(115, "PlaceHolder", "ATR");
            // Negative entry is disabled here; signed ruler readings are converted in
            // RulerOnValueChanged, with the sign kept only in the segment radio.
            builder.AddComponentParameter(116, "IsAllowNegative", false);
            builder.AddComponentParameter(117, "Value", _model.JZ_03);
            builder.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_03 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(120, degree);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(122);
            builder.AddComponentParameter(123, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_03));
            builder.CloseComponent();
            builder.CloseElement();

            //腰胸段
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "col-6");
            builder.AddMarkupContent(127, "<label class=\"form-label\">腰胸段</label>");
            builder.OpenElement(128, "div");
            builder.AddAttribute(129, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(130);
            builder.AddComponentParameter(131, "Title", "前屈试验");
            builder.AddComponentParameter(132, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_前屈试验", false));
            builder.AddComponentParameter(133, "Value", _model.JZ_04);
            builder.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_04 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(136, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(138);
            builder.AddComponentParameter(139, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_04));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(141, "div");
            builder.AddAttribute(142, "class", "col-6");
            builder.OpenComponent<LabelExPE>(143);
            builder.AddComponentParameter(144, "Text", "躯干旋转角度");
            builder.AddComponentParameter(145, "Value", _model.Ex_PE_Last?.JZ_05);
            builder.CloseComponent();
            builder.OpenElement(147, "div");
            builder.AddAttribute(148, "class", "position-relative input_unit");
            builder.OpenComponent<InputExNumber<int?>>(149);
            builder.AddComponentParameter(150, "PlaceHolder", "ATR");
            builder.AddComponentParameter(151, "IsAllowNegative", false);
            builder.AddComponentParameter(152, "Value", _model.JZ_05);
            builder.AddComponentParameter(153, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_05 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(155, degree);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(157);
            builder.AddComponentParameter(158, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_05));
            builder.CloseComponent();
            builder.CloseElement();

            //腰段
            builder.OpenElement(160, "div");
            builder.AddAttribute(161, "class", "col-6");
            builder.AddMarkupContent(162, "<label class=\"form-label\">腰段</label>");
            builder.OpenElement(163, "div");
            builder.AddAttribute(164, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(165);
            builder.AddComponentParameter(166, "Title", "前屈试验");
            builder.AddComponentParameter(167, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_前屈试验", false));
            builder.AddComponentParameter(168, "Value", _model.JZ_06);
            builder.AddComponentParameter(169, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_06 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(171, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(173);
            builder.AddComponentParameter(174, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_06));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "col-6");
            builder.OpenComponent<LabelExPE>(178);
            builder.AddComponentParameter(179, "Text", "躯干旋转角度");
            builder.AddComponentParameter(180, "Value", _model.Ex_PE_Last?.JZ_07);
            builder.CloseComponent();
            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "position-relative input_unit");
            builder.OpenComponent<InputExNumber<int?>>(184);
            builder.AddComponentParameter(185, "PlaceHolder", "ATR");
            builder.AddComponentParameter(186, "IsAllowNegative", false);
            builder.AddComponentParameter(187, "Value", _model.JZ_07);
            builder.AddComponentParameter(188, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_07 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(190, degree);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(192);
            builder.AddComponentParameter(193, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_07));
            builder.CloseComponent();
            builder.CloseElement();

            //脊柱运动试验
            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "col-12");
            builder.AddMarkupContent(197, "<label class=\"form-label\">脊柱运动试验</label>");
            builder.OpenElement(198, "div");
            builder.AddAttribute(199, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(200);
            builder.AddComponentParameter(201, "Title", "脊柱运动试验");
            builder.AddComponentParameter(202, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱运动试验", false));
            // CheckValueChanged fires CheckedChanged_脊柱运动试验, which clears the three motion-test
            // ATR values when the test is switched away from 1.
            builder.AddComponentParameter(203, "CheckValueChanged", EventCallback.Factory.Create<int?>(this, CheckedChanged_脊柱运动试验));
            builder.AddComponentParameter(204, "Value", _model.JZ_08);
            builder.AddComponentParameter(205, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_08 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(207, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(209);
            builder.AddComponentParameter(210, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_08));
            builder.CloseComponent();
            builder.CloseElement();

            // The three motion-test ATR inputs exist only while JZ_08 is 1; hidden values are
            // cleared by CheckedChanged_脊柱运动试验, and GetPosition_脊柱运动试验 refuses device readings
            // otherwise.
            if (_model.JZ_08 == 1)
            {
                // Third-width columns hold the three segment readings for the motion test, each
                // labelled with the previous value from Ex_PE_Last.
                builder.OpenElement(211, "div");
                builder.AddAttribute(212, "class", "col-4");
                builder.OpenComponent<LabelExPE>(213);
                builder.AddComponentParameter(214, "Text", "胸段");
                builder.AddComponentParameter(215, "Value", _model.Ex_PE_Last?.JZ_09);
                builder.CloseComponent();
                builder.OpenElement(217, "div");
                builder.AddAttribute(218, "class", "position-relative input_unit");
                builder.OpenComponent<InputExNumber<int?>>(219);
                builder.AddComponentParameter(220, "PlaceHolder", "ATR");
                builder.AddComponentParameter(221, "IsAllowNegative", false);
                builder.AddComponentParameter(222, "Value", _model.JZ_09);
                builder.AddComponentParameter(223, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_09 = value));
                builder.CloseComponent();
                builder.AddMarkupContent(225, degree);
                builder.CloseElement();
                builder.OpenComponent<ValidationMessage<int?>>(227);
                builder.AddComponentParameter(228, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_09));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(230, "div");
                builder.AddAttribute(231, "class", "col-4");
                builder.OpenComponent<LabelExPE>(232);
                builder.AddComponentParameter(233, "Text", "腰胸段");
                builder.AddComponentParameter(234, "Value", _model.Ex_PE_Last?.JZ_10);
                builder.CloseComponent();
                builder.OpenElement(236, "div");
                builder.AddAttribute(237, "class", "position-relative input_unit");
                builder.OpenComponent<InputExNumber<int?>>(238);
                builder.AddComponentParameter(239, "PlaceHolder", "ATR");
                builder.AddComponentParameter(240, "IsAllowNegative", false);
                builder.AddComponentParameter(241, "Value", _model.JZ_10);
                builder.AddComponentParameter(242, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_10 = value));
                builder.CloseComponent();
                builder.AddMarkupContent(244, degree);
                builder.CloseElement();
                builder.OpenComponent<ValidationMessage<int?>>(246);
                builder.AddComponentParameter(247, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_10));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(249, "div");
                builder.AddAttribute(250, "class", "col-4");
                builder.OpenComponent<LabelExPE>(251);
                builder.AddComponentParameter(252, "Text", "腰段");
                builder.AddComponentParameter(253, "Value", _model.Ex_PE_Last?.JZ_11);
                builder.CloseComponent();
                builder.OpenElement(255, "div");
                builder.AddAttribute(256, "class", "position-relative input_unit");
                builder.OpenComponent<InputExNumber<int?>>(257);
                builder.AddComponentParameter(258, "PlaceHolder", "ATR");
                builder.AddComponentParameter(259, "IsAllowNegative", false);
                builder.AddComponentParameter(260, "Value", _model.JZ_11);
                builder.AddComponentParameter(261, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_11 = value));
                builder.CloseComponent();
                builder.AddMarkupContent(263, degree);
                builder.CloseElement();
                builder.OpenComponent<ValidationMessage<int?>>(265);
                builder.AddComponentParameter(266, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_11));
                builder.CloseComponent();
                builder.CloseElement();
            }

            //脊柱前后弯曲
            builder.AddMarkupContent(267, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n<span class=\"badge rounded-pill\">脊柱前后弯曲</span></div>");

            builder.OpenElement(268, "div");
            builder.AddAttribute(269, "class", "col-12");
            builder.AddMarkupContent(270, "<label class=\"form-label\">一般检查</label>");
            builder.OpenElement(271, "div");
            builder.AddAttribute(272, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(273);
            builder.AddComponentParameter(274, "Title", "一般检查");
            builder.AddComponentParameter(275, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱弯曲-一般检查", false));
            builder.AddComponentParameter(276, "Value", _model.JZ_21);
            builder.AddComponentParameter(277, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_21 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(279, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(281);
            builder.AddComponentParameter(282, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_21));
            builder.CloseComponent();
            builder.CloseElement();

            // The prone test is rendered only when the general sagittal check is 1 or 2; with 0
            // the section is absent from the tree.
            if (_model.JZ_21 == 1 || _model.JZ_21 == 2)
            {
                builder.OpenElement(283, "div");
                builder.AddAttribute(284, "class", "col-12");
                builder.AddMarkupContent(285, "<label class=\"form-label\">俯卧试验</label>");
                builder.OpenElement(286, "div");
                builder.AddAttribute(287, "class", "position-relative input_unit");
                builder.OpenComponent<InputExRadio<int?>>(288);
                builder.AddComponentParameter(289, "Title", "俯卧试验");
                builder.AddComponentParameter(290, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_俯卧试验", false));
                builder.AddComponentParameter(291, "Disabled", _model.JZ_21 == 0);
                builder.AddComponentParameter(292, "Value", _model.JZ_22);
                builder.AddComponentParameter(293, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_22 = value));
                builder.CloseComponent();
                builder.AddMarkupContent(295, chevron);
                builder.CloseElement();
                builder.OpenComponent<ValidationMessage<int?>>(297);
                builder.AddComponentParameter(298, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_22));
                builder.CloseComponent();
                builder.CloseElement();
            }

            //自动评价初筛结果
            builder.AddMarkupContent(299, "<hr class=\"line\">");
            // This badge triggers AutoEvaluate, which overwrites the five screening result fields
            // below.
            builder.OpenElement(300, "div");
            builder.AddAttribute(301, "class", "pe_item_badge w-100 pt-1");
            builder.AddMarkupContent(302, "<hr>");
            builder.OpenElement(303, "span");
            builder.AddAttribute(304, "class", "badge rounded-pill");
            builder.AddAttribute(305, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutoEvaluate));
            builder.AddMarkupContent(306, "<i class=\"bi bi-calculator-fill text-warning\"></i>\r\n自动评价初筛结果");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(308, "div");
            builder.AddAttribute(309, "class", "col-12");
            builder.AddMarkupContent(310, "<label class=\"form-label\">是否正常</label>");
            builder.OpenElement(311, "div");
            builder.AddAttribute(312, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(313);
            builder.AddComponentParameter(314, "Title", "是否正常");
            // JZ_41_01 to JZ_41_05 are the fields AutoEvaluate and OnClick_Submit fill from
            // CommandHelper.CalcJZ, so manual edits to them are replaced on submit.
            builder.AddComponentParameter(315, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_初筛结果-是否正常", false));
            builder.AddComponentParameter(316, "Value", _model.JZ_41_01);
            builder.AddComponentParameter(317, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_41_01 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(319, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(321);
            builder.AddComponentParameter(322, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_41_01));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(324, "div");
            builder.AddAttribute(325, "class", "col-6");
            builder.AddMarkupContent(326, "<label class=\"form-label\">姿态不良</label>");
            builder.OpenElement(327, "div");
            builder.AddAttribute(328, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(329);
            builder.AddComponentParameter(330, "Title", "姿态不良");
            // The 姿态不良, 前凸 and 后凸 results share one dictionary list while the scoliosis result
            // uses its own.
            builder.AddComponentParameter(331, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_初筛结果-是否异常", false));
            builder.AddComponentParameter(332, "Value", _model.JZ_41_02);
            builder.AddComponentParameter(333, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_41_02 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(335, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(337);
            builder.AddComponentParameter(338, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_41_02));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(340, "div");
            builder.AddAttribute(341, "class", "col-6");
            builder.AddMarkupContent(342, "<label class=\"form-label\">脊柱侧弯</label>");
            builder.OpenElement(343, "div");
            builder.AddAttribute(344, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(345);
            builder.AddComponentParameter(346, "Title", "脊柱侧弯");
            builder.AddComponentParameter(347, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_脊柱侧弯", false));
            builder.AddComponentParameter(348, "Value", _model.JZ_41_03);
            builder.AddComponentParameter(349, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_41_03 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(351, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(353);
            builder.AddComponentParameter(354, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_41_03));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(356, "div");
            builder.AddAttribute(357, "class", "col-6");
            builder.AddMarkupContent(358, "<label class=\"form-label\">脊柱前凸异常</label>");
            builder.OpenElement(359, "div");
            builder.AddAttribute(360, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(361);
            builder.AddComponentParameter(362, "Title", "脊柱前凸异常");
            builder.AddComponentParameter(363, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_初筛结果-是否异常", false));
            builder.AddComponentParameter(364, "Value", _model.JZ_41_04);
            builder.AddComponentParameter(365, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_41_04 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(367, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(369);
            builder.AddComponentParameter(370, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_41_04));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(372, "div");
            builder.AddAttribute(373, "class", "col-6");
            builder.AddMarkupContent(374, "<label class=\"form-label\">脊柱后凸异常</label>");
            builder.OpenElement(375, "div");
            builder.AddAttribute(376, "class", "position-relative input_unit");
            builder.OpenComponent<InputExRadio<int?>>(377);
            builder.AddComponentParameter(378, "Title", "脊柱后凸异常");
            builder.AddComponentParameter(379, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_JZ_初筛结果-是否异常", false));
            builder.AddComponentParameter(380, "Value", _model.JZ_41_05);
            builder.AddComponentParameter(381, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.JZ_41_05 = value));
            builder.CloseComponent();
            builder.AddMarkupContent(383, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int?>>(385);
            builder.AddComponentParameter(386, "For", (System.Linq.Expressions.Expression<Func<int?>>)(() => _model.JZ_41_05));
            builder.CloseComponent();
            builder.CloseElement();

            //检查情况
            builder.AddMarkupContent(387, "<hr class=\"line\">");
            builder.OpenElement(388, "div");
            builder.AddAttribute(389, "class", "col-12");
            builder.AddMarkupContent(390, "<label class=\"form-label\">检查情况</label>");
            builder.OpenElement(391, "div");
            builder.AddAttribute(392, "class", "position-relative input_unit");
            // The check situation uses a non-nullable int radio; OnClick_ScanCode changes a 未检
            // value to 正常 so the field starts preselected.
            builder.OpenComponent<InputExRadio<int>>(393);
            builder.AddComponentParameter(394, "Title", "检查情况");
            // Options come from the general GEN dictionary rather than the SPE one used by the
            // other fields.
            builder.AddComponentParameter(395, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
            builder.AddComponentParameter(396, "Value", _model.JZ_Situation);
            builder.AddComponentParameter(397, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.JZ_Situation = value));
            builder.CloseComponent();
            builder.AddMarkupContent(399, chevron);
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<int>>(401);
            builder.AddComponentParameter(402, "For", (System.Linq.Expressions.Expression<Func<int>>)(() => _model.JZ_Situation));
            builder.CloseComponent();
            builder.CloseElement();

            //其他说明
            builder.OpenElement(404, "div");
            builder.AddAttribute(405, "class", "col-12");
            builder.AddMarkupContent(406, "<label class=\"form-label\">其他说明</label>");
            // A Blazorise memo editor is bound with TextChanged plus TextExpression so it
            // participates in the same EditContext as the other inputs.
            builder.OpenComponent<Blazorise.MemoEdit>(407);
            builder.AddComponentParameter(408, "Placeholder", "请输入其他说明");
            builder.AddComponentParameter(409, "Text", _model.JZ_Description);
            builder.AddComponentParameter(410, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.JZ_Description = value));
            builder.AddComponentParameter(411, "TextExpression", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.JZ_Description));
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(413);
            builder.AddComponentParameter(414, "For", (System.Linq.Expressions.Expression<Func<string>>)(() => _model.JZ_Description));
            builder.CloseComponent();
            builder.CloseElement();

            // Closes the inner row, card-body, card, column and outer row opened at the start of
            // the method.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// On first load the page starts with an empty model; if the URL carries a code query
        /// parameter, the student is fetched immediately instead of waiting for a scan.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // InitModel must run first so `_editContext` is non-null before the first render
            // reaches the EditForm.
            InitModel();
            string code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(code))
            {
                // A non-empty code skips the scan popup inside OnClick_ScanCode.
                await OnClick_ScanCode(code);
            }
        }

        /// <summary>
        /// Runs CommandHelper.CalcJZ on the current model and copies its five results into the
        /// screening fields, replacing whatever the examiner chose. It is used by the badge button
        /// and unconditionally before every submit.
        /// </summary>
        private void AutoEvaluate()
        {
            (int jZ_41_01, int jZ_41_02, int jZ_41_03, int jZ_41_04, int jZ_41_05) = CommandHelper.CalcJZ(_model);
            _model.JZ_41_01 = jZ_41_01;
            _model.JZ_41_02 = jZ_41_02;
            _model.JZ_41_03 = jZ_41_03;
            _model.JZ_41_04 = jZ_41_04;
            _model.JZ_41_05 = jZ_41_05;
        }
        /// <summary>
        /// Resets the page to an empty record; the model and its EditContext are replaced together
        /// so validation state from the previous student is dropped.
        /// </summary>
        private void InitModel()
        {
            _tipMessage = "";
            _model = new();
            // A new EditContext is required whenever `_model` is replaced, because the old context
            // still points at the old object.
            _editContext = new(_model);
        }

        /// <summary>
        /// 扫描二维码
        /// </summary>
        /// <returns></returns>
        private async Task OnClick_ScanCode(string code = "")
        {
            // An empty code means the call came from the scan button or the auto-scan setting, so
            // the popup is opened to obtain one.
            if (string.IsNullOrEmpty(code))
            {
                code = await ScanCodePopup.PopupScan();
            }
            // A still-empty code (for example a dismissed popup) leaves the current record
            // untouched.
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            //通过二维码获取学生基本信息
            BasicResult<Spe_PE> response = await _httpClientExtension.API_SPE_Get(_specialty, code);
            // Any non-200 response shows the server message and keeps the previously loaded record
            // on screen.
            if (response.Code != 200)
            {
                _toastService.ShowToast(response.Message, "bottom", "warning");
                return;
            }
            // The fetched record replaces the model entirely; everything below normalises it
            // before it is rendered.
            _model = response.Data;

            //防止undfined和null值
            _model.JZ_31 ??= "";
            // Null selection fields are set to "" or 0 so the inputs start with a concrete value.
            // The ATR fields (JZ_03, JZ_05, JZ_07, JZ_09 to JZ_11) are deliberately left
            // untouched, because SetAtrValue uses null to find the next slot a device reading
            // should fill.
            _model.JZ_01 ??= "";
            _model.JZ_42 ??= "";
            _model.JZ_02 ??= 0;
            _model.JZ_04 ??= 0;
            _model.JZ_06 ??= 0;
            _model.JZ_08 ??= 0;
            _model.JZ_21 ??= 0;
            _model.JZ_41_01 ??= 0;
            _model.JZ_41_02 ??= 0;
            _model.JZ_41_03 ??= 0;
            _model.JZ_41_04 ??= 0;
            _model.JZ_41_05 ??= 0;

            // A record still marked 未检 is shown as 正常; any other stored situation is kept. With 正常
            // the submit path runs full validation.
            _model.JZ_Situation = (_model.JZ_Situation == (int)CheckSituation.未检) ? (int)CheckSituation.正常 : _model.JZ_Situation;

            // Rebuilt because `_model` was replaced above; leaving the old context would validate
            // the previous object.
            _editContext = new(_model);
            // The tip is derived from the record status and its list of specialties; its wording
            // comes from CommandHelper.
            _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
            // Rendering through InvokeAsync keeps it on the renderer's context whether this runs
            // from initialisation, a footer callback or the submit flow.
            await InvokeAsync(StateHasChanged);

        }

        /// <summary>
        /// 提交
        /// </summary>
        /// <returns></returns>
        private async Task OnClick_Submit()
        {
            // A model built by InitModel has an empty Guid, so this blocks submission until a
            // student has been loaded.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning");
                return;
            }

            // When the situation is not 正常, the || short-circuits and validation is skipped; with
            // 正常, the JZ rule set must pass, and failures appear through the ValidationMessage
            // components with nothing posted.
            if (_model.JZ_Situation!=(int)CheckSituation.正常 || await _fluentValidationValidator.ValidateAsync(options => options.IncludeRuleSets(_specialty)))
            {
                // Screening results are recomputed from the current inputs right before posting,
                // so the posted JZ_41_* values always come from CalcJZ.
                AutoEvaluate();
                // Posts the record with status 已检 under this specialty; the meaning of the
                // trailing true is defined by the API helper.
                var response = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, true);
                // On a failed post the record stays on screen so the examiner can retry without
                // re-entering data.
                if (response.Code != 200)
                {
                    _toastService.ShowToast(response.Message, "bottom", "warning");
                    return;
                }

                // Only after success is the page reset and, if configured, the scanner reopened
                // for the next student.
                _toastService.ShowToast("体检信息提交成功！", "bottom", "success");

                //重置页面状态
                await OnClick_Refresh();

                //若用户设置了自动扫码设置
                if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
                {
                    // Calling with no code opens the popup, chaining straight into the next
                    // student when the quick setup enables it.
                    await OnClick_ScanCode();
                }
            }
        }

        /// <summary>
        /// 刷新 重置页面输入状态
        /// </summary>
        /// <returns></returns>
        private async Task OnClick_Refresh()
        {
            // Discards the loaded student and unsaved inputs; the tip message is cleared by
            // InitModel too.
            InitModel();
            // InvokeAsync lets the refresh be called from the header callback or from
            // OnClick_Submit without assuming which context it runs on.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// 检查脊柱运动试验时
        /// </summary>
        /// <param name="val"></param>
        private void CheckedChanged_脊柱运动试验(int? val)
        {
            // Any value other than 1 (including null) hides the motion-test ATR inputs, so their
            // values are cleared to keep hidden readings out of the posted record and out of
            // CalcJZ.
            if (val != 1)
            {
                _model.JZ_09 = null;
                _model.JZ_10 = null;
                _model.JZ_11 = null;
            }
        }

        /// <summary>
        /// 开启量脊柱侧弯的尺子页面
        /// </summary>
        /// <returns></returns>
        private async Task OpenRuler()
        {
            // Requires the ruler to have been rendered at least once so `_spineRuler` is set.
            await _spineRuler.ShowOffcanvas();
        }

        /// <summary>
        /// Applies up to three ruler readings, one per segment in index order 0, 1, 2; the array
        /// must hold at least three entries. TestMode 1 routes them to the motion-test fields, any
        /// other mode to the general segment fields.
        /// </summary>
        private void RulerOnValueChanged(int?[] values)
        {
            // TestMode is read from the captured ruler instance at the moment the values arrive.
            if (_spineRuler.TestMode == 1)
            {
                // Forcing JZ_08 to 1 makes the motion-test inputs render so the values written
                // below are visible.
                _model.JZ_08 = 1;
                // A null reading leaves the existing value in place through the ?? fallback, so a
                // partial measurement only updates the segments actually read.
                _model.JZ_09 = CommandHelper.ToAbs(values[0]) ?? _model.JZ_09;
                _model.JZ_10 = CommandHelper.ToAbs(values[1]) ?? _model.JZ_10;
                _model.JZ_11 = CommandHelper.ToAbs(values[2]) ?? _model.JZ_11;
            }
            else
            {
                // In the general mode a null reading skips its segment entirely, leaving both its
                // radio and its ATR untouched.
                if (values[0] != null)
                {
                    // The non-null check above is what makes the null-forgiving .Value here rely
                    // on ToAbs returning a value for a non-null input.
                    var atr = CommandHelper.ToAbs(values[0])!.Value;
                    // Below 5 the segment radio is 0; at 5 or more the sign of the raw reading
                    // chooses 1 (non-negative) or 2 (negative). For a raw -7 whose ToAbs result is
                    // 7, JZ_02 becomes 2 and JZ_03 becomes 7; for a raw 3 whose ToAbs result is 3,
                    // JZ_02 becomes 0 and JZ_03 becomes 3.
                    _model.JZ_02 = (atr >= 5) ? (values[0] >= 0 ? 1 : 2) : 0;
                    // The ATR field stores the ToAbs result, which is why the numeric inputs
                    // disallow negative entry.
                    _model.JZ_03 = atr;
                }

                // Index 1 feeds the 腰胸段 segment with the same threshold and sign rule.
                if (values[1] != null)
                {
                    var atr = CommandHelper.ToAbs(values[1])!.Value;
                    _model.JZ_04 = (atr >= 5) ? (values[1] >= 0 ? 1 : 2) : 0;
                    _model.JZ_05 = atr;
                }

                // Index 2 feeds the 腰段 segment with the same threshold and sign rule.
                if (values[2] != null)
                {
                    var atr = CommandHelper.ToAbs(values[2])!.Value;
                    _model.JZ_06 = (atr >= 5) ? (values[2] >= 0 ? 1 : 2) : 0;
                    _model.JZ_07 = atr;
                }
            }
        }

        /// <summary>
        /// 连接测量仪
        /// </summary>
        /// <returns></returns>
        private async Task OnClick_Device()
        {
            // The service is created once with the device name string and reused on later presses.
            _deviceService = _deviceService ?? new DeviceService("脊柱侧弯电子测量仪");
            // A null tPEDevice on the service is treated as "no matching device", and no
            // connection is attempted.
            if (_deviceService.tPEDevice == null)
            {
                _toastService.ShowToast("请连接相应设备！", "bottom", "warning");
                return;
            }

            // Both 连接中 and 已连接 stop a second connect attempt.
            if (_deviceConnectState != ConnectState.未连接)
            {
                _toastService.ShowToast("设备已在连接！", "bottom", "warning");
                return;
            }
            // Setting 连接中 before the await makes a second press during the connection hit the
            // guard above instead of starting another connect.
            _deviceConnectState = ConnectState.连接中;
            // Connect returns the resulting state, which replaces 连接中 whether it succeeded or not.
            _deviceConnectState = await _deviceService.Connect();
            // Handlers are attached only on success, so a failed attempt leaves nothing subscribed
            // and the state allows retrying.
            if (_deviceConnectState == ConnectState.已连接)
            {
                // Each successful connect follows a state of 未连接, which OnDeviceLost sets after
                // unsubscribing, so handlers are not attached twice across reconnects.
                SubscribeEvents();
            }
        }
        /// <summary>
        /// Attaches the reading and loss handlers to the current service; must stay paired with
        /// UnsubscribeEvents so a handler is never attached twice.
        /// </summary>
        private void SubscribeEvents()
        {
            if (_deviceService != null)
            {
                // OnDeviceValue receives readings and OnDeviceLost handles disconnects.
                _deviceService.Handler_DeviceValue += OnDeviceValue;
                _deviceService.Handler_DeviceLost += OnDeviceLost;
            }

        }

        /// <summary>
        /// Detaches both handlers; removing a handler that is not attached has no effect, so
        /// calling this from both OnDeviceLost and DisposeAsync is harmless.
        /// </summary>
        private void UnsubscribeEvents()
        {
            if (_deviceService != null)
            {
                _deviceService.Handler_DeviceValue -= OnDeviceValue;
                _deviceService.Handler_DeviceLost -= OnDeviceLost;
            }
        }

        /// <summary>
        /// async void because it is an event handler; exceptions here are not observed by any
        /// caller. The reading is written and rendered through InvokeAsync on the renderer's
        /// context, since the device may raise the event on another thread.
        /// </summary>
        private async void OnDeviceValue(object? sender, object? data)
        {
            // Anything other than a non-empty List<ATRData> is ignored, so SetAtrValue can index
            // element 0.
            if (data is not List<ATRData> datas || datas.Count == 0)
            {
                return;
            }

            await InvokeAsync(() =>
            {
                SetAtrValue(datas);
                StateHasChanged();
            });
        }

        /// <summary>
        /// Places one device reading, using only the first list element, into the first empty slot.
        /// While any of JZ_03, JZ_05, JZ_07 is null, it fills that segment's radio and ATR; once
        /// all three are set it fills the next empty motion-test value, provided JZ_08 is 1. When
        /// every slot is full the reading is dropped.
        /// </summary>
        private void SetAtrValue(List<ATRData> datas)
        {
            // A null first element makes atr null here and the dir expression below null as well.
            int? atr = datas[0]?.ATR;
            // Readings under 5 give a segment value of 0, otherwise the device Direction plus one:
            // ATR 3 gives 0, ATR 6 with Direction 0 gives 1, ATR 6 with Direction 1 gives 2.
            int? dir = datas[0]?.ATR < 5 ? 0 : (datas[0]?.Direction + 1);
            // Computed once before filling, so a single reading updates at most one slot.
            int pos = GetPosition_一般检查();

            // Returns 1, 2 or 3 for the first segment whose ATR is null, in 胸段, 腰胸段, 腰段 order, and
            // 0 when all three are filled. With JZ_03 set and JZ_05 null the result is 2.
            int GetPosition_一般检查()
            {
                // When all three are set, 0 switches SetAtrValue over to the motion-test slots.
                if (_model.JZ_03 != null && _model.JZ_05 != null && _model.JZ_07 != null)
                {
                    return 0;
                }
                // Only the ATR values decide the slot; a segment radio set without an ATR still
                // counts as empty.
                if (_model.JZ_03 == null)
                {
                    return 1;
                }
                if (_model.JZ_05 == null)
                {
                    return 2;
                }
                if (_model.JZ_07 == null)
                {
                    return 3;
                }
                return 0;
            }

            // Writes both the segment radio and its ATR for the slot chosen in pos; pos 0 writes
            // nothing.
            void Fill_一般检查()
            {
                // A segment that receives a reading gets both values at once, keeping the radio
                // consistent with the ATR threshold above.
                switch (pos)
                {
                    case 1:
                        _model.JZ_02 = dir;
                        _model.JZ_03 = atr;
                        break;
                    case 2:
                        _model.JZ_04 = dir;
                        _model.JZ_05 = atr;
                        break;
                    case 3:
                        _model.JZ_06 = dir;
                        _model.JZ_07 = atr;
                        break;
                    default:
                        break;
                }
            }

            // Writes only the ATR value into the first empty motion-test slot; the motion test has
            // no per-segment radio.
            void Fill_脊柱运动试验(int? atr)
            {
                // A result of -1 (motion test not set to 1) or 0 (all three filled) falls to
                // default and the reading is not stored.
                switch (GetPosition_脊柱运动试验())
                {
                    case 1:
                        _model.JZ_09 = atr;
                        break;
                    case 2:
                        _model.JZ_10 = atr;
                        break;
                    case 3:
                        _model.JZ_11 = atr;
                        break;
                    default:
                        break;
                }
            }

            // Returns -1 unless JZ_08 is 1, so device readings never fill the hidden motion-test
            // inputs; otherwise it returns the first null slot among JZ_09, JZ_10, JZ_11 as 1, 2
            // or 3, or 0 when all three are set.
            int GetPosition_脊柱运动试验()
            {
                // Without this check a reading could land in fields that are not rendered and are
                // cleared when the test changes.
                if (_model.JZ_08 != 1)
                {
                    return -1;
                }
                else if (_model.JZ_09 == null)
                {
                    // Fill order mirrors the on-screen order 胸段, 腰胸段, 腰段.
                    return 1;
                }
                else if (_model.JZ_10 == null)
                {
                    return 2;
                }
                else if (_model.JZ_11 == null)
                {
                    return 3;
                }
                // Reached when all three motion-test values already hold readings.
                return 0;
            }

            // pos is never negative, so the two branches cover every case: an empty segment slot,
            // or all segment slots filled.
            if (pos > 0)
            {
                //一般检查 脊柱检查
                Fill_一般检查();
            }
            else if (pos == 0)
            {
                // The motion-test fill reuses the same atr, but ignores the direction.
                Fill_脊柱运动试验(atr);
            }
        }
        /// <summary>
        /// Handles a device disconnect: marks the page as not connected so a new connect is
        /// allowed, detaches the handlers, closes the service and re-renders. As an async void
        /// event handler, its exceptions are not observed by any caller.
        /// </summary>
        private async void OnDeviceLost(object? sender, string e)
        {
            // The state is reset first so the footer and the OnClick_Device guard see 未连接 even
            // before Close completes.
            _deviceConnectState = ConnectState.未连接;
            // Detaching here means a later reconnect can subscribe again without doubling the
            // handlers.
            UnsubscribeEvents();
            if (_deviceService != null)
            {
                // The service instance is kept after closing so a later press of the device button
                // reuses it.
                await _deviceService.Close();
            }
            // Marshalled through InvokeAsync because the loss event may arrive on a non-renderer
            // thread.
            await InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// Runs when the page is torn down: handlers are detached first so no device event reaches
        /// a disposed component, then any service that was created is closed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            UnsubscribeEvents();
            // A page that never pressed the device button has no service, so only the unsubscribe
            // runs.
            if (_deviceService != null)
            {
                await _deviceService.Close();
            }
        }
    }
}
