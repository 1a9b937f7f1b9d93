/*
 * Lets a signed-in user load one student's examination record by a scanned or query-string code,
 * edit the per-eye fields, and submit them under the specialty key held in _specialty. Loading
 * replaces _model and rebuilds _editContext together. CheckPE then decides whether the record may
 * be worked on, and only an empty tip message lets DeviceOperation hand the student to a connected
 * device. A device connected through OnClick_Device pushes readings through OnDeviceValue into the
 * same _model that the form renders. Submitting validates only when QG_Situation is 正常, posts the
 * whole model, then clears the form and can reopen the scanner.
 */
#pragma warning disable 1591

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    using System;
    using System.Collections.Generic;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Json;
    using System.Threading.Tasks;
    using Blazored.FluentValidation;
    using Blazorise;
    using static sysaRen.Mobile.Class.Entity.Struct;
    using sysaRen.Mobile.Class.Expansion;
    using static sysaRen.Mobile.Class.Expansion.DeviceService;
    using sysaRen.Mobile.Class.Helper;
    using sysaRen.Mobile.Class.Model;
    using sysaRen.Mobile.Components.Layout;
    using sysaRen.Mobile.Components.Module;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.JSInterop;
#nullable restore
using sysaRen.Mobile.Maui;

#nullable disable

    /// <summary>
    /// The page needs an authenticated user and is reached at its route. It implements
    /// IAsyncDisposable so that DisposeAsync can detach from the device service and close it when
    /// the page is torn down. All page state lives in the private fields at the end of the class
    /// and is read on every render.
    /// </summary>
    [Authorize]
    [Route("/学生健康体检/_屈光")]
    public class _屈光 : ComponentBase, IAsyncDisposable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the page on each render from the current field values: a header, a student card,
        /// an edit form holding the measurement inputs, an optional device button, and a footer.
        /// Every input reads and writes _model directly. Replacing _model and _editContext and then
        /// calling StateHasChanged is therefore all that is needed to show a different student or
        /// an empty form.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // This wrapper div is not closed until the end of the method. That places the device
            // button inside the wrapper but outside the main element, and keeps the footer outside
            // the wrapper altogether.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wrap");
            __builder.AddAttribute(2, "id", "m-pe-item");
            __builder.OpenComponent<_Header>(3);
            // The header title is looked up from the fixed specialty key, so it stays the same for
            // every student loaded on this page.
            __builder.AddComponentParameter(4, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(DictHelper.ToSpecialtysName(_specialty)));
            __builder.AddComponentParameter(5, "IsDisplayBack", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            // The header's refresh button calls OnClick_Refresh, which throws away the loaded
            // student and any unsaved input without asking.
            __builder.AddComponentParameter(6, "RefreshOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Refresh)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n    ");
            __builder.OpenElement(8, "main");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "container");
            __builder.OpenComponent<Card_Spe_Student>(11);
            // The student card receives the current _model instance. After a scan assigns a new
            // instance, the next render passes that new object, so the card follows the loaded
            // student.
            __builder.AddComponentParameter(12, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<sysaRen.Mobile.Class.Model.Spe_PE>(_model));
            __builder.CloseComponent();
            __builder.AddMarkupContent(13, "\r\n\r\n            ");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(14);
            // The form is driven by _editContext rather than by a model parameter. The context has
            // to be recreated whenever _model is replaced, which InitModel and OnClick_ScanCode
            // both do. A stale context would keep field state and validation messages tied to the
            // previous model object.
            __builder.AddComponentParameter(15, "EditContext", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.Forms.EditContext>(_editContext));
            __builder.AddAttribute(16, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                __builder2.OpenComponent<global::Blazored.FluentValidation.FluentValidationValidator>(17);
                // Limits validation to the rule set named by _specialty. OnClick_Submit passes the
                // same filter when it validates explicitly, so the messages shown in the form and
                // the check at submit time agree.
                __builder2.AddComponentParameter(18, "Options", (System.Action<global::FluentValidation.Internal.ValidationStrategy<System.Object>>)((options) => options.IncludeRuleSets(_specialty)));
                // Captures the validator instance once it is rendered. OnClick_Submit calls
                // ValidateAsync through this field, so it is only usable after the form has
                // rendered at least once.
                __builder2.AddComponentReferenceCapture(19, (__value) => {
#nullable restore
                                        _fluentValidationValidator = (Blazored.FluentValidation.FluentValidationValidator)__value;

#nullable disable
                }
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(20, "\r\n                ");
                __builder2.OpenElement(21, "div");
                __builder2.AddAttribute(22, "class", "row mb-3");
                __builder2.OpenElement(23, "div");
                __builder2.AddAttribute(24, "class", "col");
                __builder2.OpenElement(25, "div");
                __builder2.AddAttribute(26, "class", "card rounded-4 border-0");
                __builder2.OpenElement(27, "div");
                __builder2.AddAttribute(28, "class", "card-body");
#nullable restore
                         // The summary badge shows only when SL_Situation equals 正常; for any other
                         // value nothing is shown above the grid. Inside that case the value of
                         // SL_01 chooses between a fixed warning badge and an R/L readout.
                         if (_model.SL_Situation == (int)CheckSituation.正常)
                        {
                            // When SL_01 is 3, the warning badge replaces the R/L values entirely.
                            // Every other value, including null, falls through to the readout of
                            // SL_03_R and SL_03_L.
                            if (_model.SL_01 == 3)
                            {

#nullable disable
                __builder2.AddMarkupContent(29, "<div class=\"pe_info_badge warning\">夜戴角膜塑形镜</div>");
#nullable restore
                            }
                            else
                            {

#nullable disable
                __builder2.OpenElement(30, "div");
                __builder2.AddAttribute(31, "class", "pe_info_badge");
                __builder2.AddMarkupContent(32, "R：");
                // AddContent renders the value as text, so a null SL_03_R leaves an empty spot
                // after "R：" rather than failing.
                __builder2.AddContent(33, 
#nullable restore
                                             _model.SL_03_R

#nullable disable
                );
                __builder2.AddMarkupContent(34, " / L：");
                __builder2.AddContent(35, 
#nullable restore
                                                                     _model.SL_03_L

#nullable disable
                );
                __builder2.CloseElement();
#nullable restore
                            }
                        }

#nullable disable
                // This grid holds every input. Each field follows the same pattern: a label
                // showing the previous record's value, a numeric input with a unit suffix, and a
                // ValidationMessage bound to the same model property.
                __builder2.OpenElement(36, "div");
                __builder2.AddAttribute(37, "class", "row gx-2 gy-2");
                __builder2.AddMarkupContent(38, "<div class=\"pe_item_badge w-100\"><hr>\r\n                                        <span class=\"badge rounded-pill\">右眼</span></div>\r\n\r\n                                    ");
                __builder2.OpenElement(39, "div");
                __builder2.AddAttribute(40, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(41);
                __builder2.AddComponentParameter(42, "Text", "球镜");
                // The label shows the matching value from Ex_PE_Last for comparison. The
                // null-conditional means a student with no previous record gets a null value here
                // instead of an exception.
                __builder2.AddComponentParameter(43, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_01_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(44, "\r\n                                        ");
                __builder2.OpenElement(45, "div");
                __builder2.AddAttribute(46, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(47);
                // Sphere and cylinder inputs take two decimals. The equivalent-sphere inputs take
                // three, because their value is derived rather than typed.
                __builder2.AddComponentParameter(48, "Decimals", 2);
                // IsAllowNegative is set on the dioptre fields, which can be negative. Axis, pupil
                // distance, corneal radius and axial length do not set it.
                __builder2.AddComponentParameter(49, "IsAllowNegative", true);
                __builder2.AddComponentParameter(50, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_01_R));
                // The setter first stores the typed value in QG_01_R and then runs CalcSE("右眼").
                // QG_04_R is therefore recomputed from the right-eye pair on every edit of either
                // field, and it is recomputed only after the new value is already on the model.
                __builder2.AddComponentParameter(51, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { _model.QG_01_R = __value; return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => CalcSE("右眼")); }, _model.QG_01_R), _model.QG_01_R))
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(52, "\r\n                                            ");
                __builder2.AddMarkupContent(53, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(54, "\r\n                                        ");
                // The For expression points at the same property the input writes. The message
                // appears under the input whenever the edit context holds errors for that field.
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(55);
                __builder2.AddComponentParameter(56, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_01_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(57, "\r\n                                    ");
                __builder2.OpenElement(58, "div");
                __builder2.AddAttribute(59, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(60);
                __builder2.AddComponentParameter(61, "Text", "柱镜");
                __builder2.AddComponentParameter(62, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_02_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(63, "\r\n                                        ");
                __builder2.OpenElement(64, "div");
                __builder2.AddAttribute(65, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(66);
                __builder2.AddComponentParameter(67, "Decimals", 2);
                __builder2.AddComponentParameter(68, "IsAllowNegative", true);
                __builder2.AddComponentParameter(69, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_02_R));
                // The right-eye cylinder uses the same store-then-recalculate setter as the
                // sphere, so editing either value refreshes QG_04_R.
                __builder2.AddComponentParameter(70, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { _model.QG_02_R = __value; return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => CalcSE("右眼")); }, _model.QG_02_R), _model.QG_02_R))
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(71, "\r\n                                            ");
                __builder2.AddMarkupContent(72, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(73, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(74);
                __builder2.AddComponentParameter(75, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_02_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(76, "\r\n                                    ");
                __builder2.OpenElement(77, "div");
                __builder2.AddAttribute(78, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(79);
                __builder2.AddComponentParameter(80, "Text", "轴位");
                __builder2.AddComponentParameter(81, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_03_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(82, "\r\n                                        ");
                __builder2.OpenElement(83, "div");
                __builder2.AddAttribute(84, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<int>>>(85);
                __builder2.AddComponentParameter(86, "Decimals", 0);
                __builder2.AddComponentParameter(87, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(_model.QG_03_R));
                // Axis is a plain two-way binding with no after-action. Changing it does not touch
                // QG_04_R, because CalcSE only uses sphere and cylinder.
                __builder2.AddComponentParameter(88, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<int>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_03_R = __value, _model.QG_03_R))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(89, "\r\n                                            ");
                __builder2.AddMarkupContent(90, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">°</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(91, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<int>>>(92);
                __builder2.AddComponentParameter(93, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<int>>>>(() => _model.QG_03_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(94, "\r\n                                    ");
                __builder2.OpenElement(95, "div");
                __builder2.AddAttribute(96, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(97);
                __builder2.AddComponentParameter(98, "Text", "等效球镜");
                __builder2.AddComponentParameter(99, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_04_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(100, "\r\n                                        ");
                __builder2.OpenElement(101, "div");
                __builder2.AddAttribute(102, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(103);
                // Read-only, so QG_04_R changes only through CalcSE after a sphere or cylinder
                // edit, or through a device reading in OnDeviceValue. The ValueChanged binding is
                // still wired, so the field keeps the usual two-way binding shape.
                __builder2.AddComponentParameter(104, "ReadOnly", true);
                __builder2.AddComponentParameter(105, "Class", "form-control-readonly");
                // Three decimals leaves room for a derived value that has more precision than the
                // two-decimal inputs it comes from.
                __builder2.AddComponentParameter(106, "Decimals", 3);
                __builder2.AddComponentParameter(107, "IsAllowNegative", true);
                __builder2.AddComponentParameter(108, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_04_R));
                __builder2.AddComponentParameter(109, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_04_R = __value, _model.QG_04_R))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(110, "\r\n                                            ");
                __builder2.AddMarkupContent(111, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(112, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(113);
                __builder2.AddComponentParameter(114, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_04_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(115, "\r\n\r\n                                    ");
                // The left-eye block mirrors the right-eye block field for field, using the _L
                // properties. Its sphere and cylinder setters call CalcSE("左眼") instead.
                __builder2.AddMarkupContent(116, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                        <span class=\"badge rounded-pill\">左眼</span></div>\r\n                                    ");
                __builder2.OpenElement(117, "div");
                __builder2.AddAttribute(118, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(119);
                __builder2.AddComponentParameter(120, "Text", "球镜");
                __builder2.AddComponentParameter(121, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_01_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(122, "\r\n                                        ");
                __builder2.OpenElement(123, "div");
                __builder2.AddAttribute(124, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(125);
                __builder2.AddComponentParameter(126, "Decimals", 2);
                __builder2.AddComponentParameter(127, "IsAllowNegative", true);
                __builder2.AddComponentParameter(128, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_01_L));
                // Stores QG_01_L and then recalculates QG_04_L through CalcSE("左眼"). A typo in
                // that eye string would match no case in CalcSE and silently skip the
                // recalculation.
                __builder2.AddComponentParameter(129, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { _model.QG_01_L = __value; return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => CalcSE("左眼")); }, _model.QG_01_L), _model.QG_01_L))
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(130, "\r\n                                            ");
                __builder2.AddMarkupContent(131, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(132, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(133);
                __builder2.AddComponentParameter(134, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_01_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(135, "\r\n                                    ");
                __builder2.OpenElement(136, "div");
                __builder2.AddAttribute(137, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(138);
                __builder2.AddComponentParameter(139, "Text", "柱镜");
                __builder2.AddComponentParameter(140, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_02_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(141, "\r\n                                        ");
                __builder2.OpenElement(142, "div");
                __builder2.AddAttribute(143, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(144);
                __builder2.AddComponentParameter(145, "Decimals", 2);
                __builder2.AddComponentParameter(146, "IsAllowNegative", true);
                __builder2.AddComponentParameter(147, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_02_L));
                // The left cylinder mirrors the left sphere. Both left inputs must keep passing
                // "左眼" so that QG_04_L stays in step with them.
                __builder2.AddComponentParameter(148, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredBindSetter(__value => { _model.QG_02_L = __value; return global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.InvokeAsynchronousDelegate(() => CalcSE("左眼")); }, _model.QG_02_L), _model.QG_02_L))
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(149, "\r\n                                            ");
                __builder2.AddMarkupContent(150, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(151, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(152);
                __builder2.AddComponentParameter(153, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_02_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(154, "\r\n                                    ");
                __builder2.OpenElement(155, "div");
                __builder2.AddAttribute(156, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(157);
                __builder2.AddComponentParameter(158, "Text", "轴位");
                __builder2.AddComponentParameter(159, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_03_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(160, "\r\n                                        ");
                __builder2.OpenElement(161, "div");
                __builder2.AddAttribute(162, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<int>>>(163);
                __builder2.AddComponentParameter(164, "Decimals", 0);
                __builder2.AddComponentParameter(165, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(_model.QG_03_L));
                __builder2.AddComponentParameter(166, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<int>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_03_L = __value, _model.QG_03_L))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(167, "\r\n                                            ");
                __builder2.AddMarkupContent(168, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">°</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(169, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<int>>>(170);
                __builder2.AddComponentParameter(171, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<int>>>>(() => _model.QG_03_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(172, "\r\n                                    ");
                __builder2.OpenElement(173, "div");
                __builder2.AddAttribute(174, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(175);
                __builder2.AddComponentParameter(176, "Text", "等效球镜");
                __builder2.AddComponentParameter(177, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_04_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(178, "\r\n                                        ");
                __builder2.OpenElement(179, "div");
                __builder2.AddAttribute(180, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(181);
                __builder2.AddComponentParameter(182, "ReadOnly", true);
                __builder2.AddComponentParameter(183, "Class", "form-control-readonly");
                __builder2.AddComponentParameter(184, "Decimals", 3);
                __builder2.AddComponentParameter(185, "IsAllowNegative", true);
                __builder2.AddComponentParameter(186, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_04_L));
                // The left equivalent sphere is read-only with three decimals, like its right-eye
                // twin. It is filled by CalcSE("左眼") or by a device reading.
                __builder2.AddComponentParameter(187, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_04_L = __value, _model.QG_04_L))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(188, "\r\n                                            ");
                __builder2.AddMarkupContent(189, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(190, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(191);
                __builder2.AddComponentParameter(192, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_04_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(193, "\r\n\r\n                                    ");
                __builder2.OpenElement(194, "div");
                __builder2.AddAttribute(195, "class", "col-12");
                __builder2.OpenComponent<LabelExPE>(196);
                __builder2.AddComponentParameter(197, "Text", "瞳距");
                // QG_51 is a single whole-number value shared by both eyes, entered with zero
                // decimals. It takes a full-width column instead of the half-width columns used by
                // the per-eye fields.
                __builder2.AddComponentParameter(198, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_51));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(199, "\r\n                                        ");
                __builder2.OpenElement(200, "div");
                __builder2.AddAttribute(201, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<int>>>(202);
                __builder2.AddComponentParameter(203, "Decimals", 0);
                __builder2.AddComponentParameter(204, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Int32>>(_model.QG_51));
                __builder2.AddComponentParameter(205, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<int>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_51 = __value, _model.QG_51))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(206, "\r\n                                            ");
                __builder2.AddMarkupContent(207, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mm</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(208, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<int>>>(209);
                __builder2.AddComponentParameter(210, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<int>>>>(() => _model.QG_51));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(211, "\r\n\r\n                                    ");
                // The two sections that follow each pair a right and a left input, and their
                // labels are the eye names themselves. Their values are bound plainly, with no
                // recalculation.
                __builder2.AddMarkupContent(212, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                        <span class=\"badge rounded-pill\">角膜曲率半径</span></div>\r\n                                    ");
                __builder2.OpenElement(213, "div");
                __builder2.AddAttribute(214, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(215);
                __builder2.AddComponentParameter(216, "Text", "右眼");
                // In these sections the eye name is the label text. The previous value comes from
                // the _R or _L property of Ex_PE_Last, in the same way as in the sections above.
                __builder2.AddComponentParameter(217, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_52_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(218, "\r\n                                        ");
                __builder2.OpenElement(219, "div");
                __builder2.AddAttribute(220, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(221);
                __builder2.AddComponentParameter(222, "Decimals", 2);
                __builder2.AddComponentParameter(223, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_52_R));
                // QG_52_R and QG_52_L take two decimals and have no after-action. A device reading
                // writes them directly in OnDeviceValue.
                __builder2.AddComponentParameter(224, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_52_R = __value, _model.QG_52_R))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(225, "\r\n                                            ");
                __builder2.AddMarkupContent(226, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mm</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(227, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(228);
                __builder2.AddComponentParameter(229, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_52_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(230, "\r\n                                    ");
                __builder2.OpenElement(231, "div");
                __builder2.AddAttribute(232, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(233);
                __builder2.AddComponentParameter(234, "Text", "左眼");
                __builder2.AddComponentParameter(235, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_52_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(236, "\r\n                                        ");
                __builder2.OpenElement(237, "div");
                __builder2.AddAttribute(238, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(239);
                __builder2.AddComponentParameter(240, "Decimals", 2);
                __builder2.AddComponentParameter(241, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_52_L));
                __builder2.AddComponentParameter(242, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_52_L = __value, _model.QG_52_L))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(243, "\r\n                                            ");
                __builder2.AddMarkupContent(244, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mm</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(245, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(246);
                __builder2.AddComponentParameter(247, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_52_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(248, "\r\n\r\n                                    ");
                // Axial length follows the same two-column pattern, with QG_53_R and QG_53_L bound
                // directly and suffixed in millimetres.
                __builder2.AddMarkupContent(249, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                        <span class=\"badge rounded-pill\">眼轴长度</span></div>\r\n                                    ");
                __builder2.OpenElement(250, "div");
                __builder2.AddAttribute(251, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(252);
                __builder2.AddComponentParameter(253, "Text", "右眼");
                __builder2.AddComponentParameter(254, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_53_R));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(255, "\r\n                                        ");
                __builder2.OpenElement(256, "div");
                __builder2.AddAttribute(257, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(258);
                __builder2.AddComponentParameter(259, "Decimals", 2);
                __builder2.AddComponentParameter(260, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_53_R));
                __builder2.AddComponentParameter(261, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_53_R = __value, _model.QG_53_R))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(262, "\r\n                                            ");
                __builder2.AddMarkupContent(263, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mm</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(264, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(265);
                __builder2.AddComponentParameter(266, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_53_R));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(267, "\r\n                                    ");
                __builder2.OpenElement(268, "div");
                __builder2.AddAttribute(269, "class", "col-6");
                __builder2.OpenComponent<LabelExPE>(270);
                __builder2.AddComponentParameter(271, "Text", "左眼");
                __builder2.AddComponentParameter(272, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.QG_53_L));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(273, "\r\n                                        ");
                __builder2.OpenElement(274, "div");
                __builder2.AddAttribute(275, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExNumber<global::System.Nullable<decimal>>>(276);
                __builder2.AddComponentParameter(277, "Decimals", 2);
                __builder2.AddComponentParameter(278, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Nullable<System.Decimal>>(_model.QG_53_L));
                __builder2.AddComponentParameter(279, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Nullable<decimal>>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_53_L = __value, _model.QG_53_L))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(280, "\r\n                                            ");
                __builder2.AddMarkupContent(281, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">mm</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(282, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Nullable<decimal>>>(283);
                __builder2.AddComponentParameter(284, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Nullable<decimal>>>>(() => _model.QG_53_L));
                __builder2.CloseComponent();
                __builder2.CloseElement();
#nullable restore
                                    // The document-scan button appears only when the quick-setup
                                    // flag allows report uploads and a student is loaded. Before
                                    // any scan, or after a refresh, the Guid is empty and the
                                    // button is left out of the render.
                                    if (ConfigFileHelper.gQuickSetup.IsReportScanUpload && _model.Guid != Guid.Empty)
                                    {

#nullable disable
                __builder2.OpenElement(285, "div");
                __builder2.AddAttribute(286, "class", "col-12");
                __builder2.AddMarkupContent(287, "<label class=\"form-label\">验光单</label>\r\n                                            ");
                __builder2.OpenComponent<DocScanButton>(288);
                // The button receives a fixed Type of 3 and the loaded student's Guid. It is
                // disabled whenever CheckPE has produced a tip message.
                __builder2.AddComponentParameter(289, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(3));
                __builder2.AddComponentParameter(290, "PEGuid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid>(_model.Guid));
                __builder2.AddComponentParameter(291, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!string.IsNullOrEmpty(_tipMessage)));
                // _docScanButton is filled only while this block renders. When the block is
                // skipped the field may stay null, which is why OnClick_Submit reads FilePath
                // through the null-conditional.
                __builder2.AddComponentReferenceCapture(292, (__value) => {
#nullable restore
                                                                    _docScanButton = (DocScanButton)__value;

#nullable disable
                }
                );
                __builder2.CloseComponent();
                __builder2.CloseElement();
#nullable restore
                                    }

#nullable disable
                __builder2.AddMarkupContent(293, "<hr class=\"line\">\r\n                                    ");
                __builder2.OpenElement(294, "div");
                __builder2.AddAttribute(295, "class", "col-12");
                __builder2.AddMarkupContent(296, "<label class=\"form-label\">检查情况</label>\r\n                                        ");
                __builder2.OpenElement(297, "div");
                __builder2.AddAttribute(298, "class", "position-relative input_unit");
                __builder2.OpenComponent<InputExRadio<System.Int32>>(299);
                __builder2.AddComponentParameter(300, "Title", "检查情况");
                // The radio options come from DictHelper.GetSymptoms("GEN", "检查情况", false).
                // QG_Situation is compared with CheckSituation values elsewhere, so the option
                // values must line up with that enum.
                __builder2.AddComponentParameter(301, "SelectItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<sysaRen.Mobile.Class.Entity.Struct.SelectItem>>(DictHelper.GetSymptoms("GEN", "检查情况", false)));
                // A freshly scanned record whose situation is 未检 arrives here already turned into
                // 正常 by OnClick_ScanCode. The radio therefore starts on 正常 for students who have
                // not been examined yet.
                __builder2.AddComponentParameter(302, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(_model.QG_Situation));
                __builder2.AddComponentParameter(303, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.Int32>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_Situation = __value, _model.QG_Situation))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(304, "\r\n                                            ");
                __builder2.AddMarkupContent(305, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(306, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.Int32>>(307);
                __builder2.AddComponentParameter(308, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.Int32>>>(() => _model.QG_Situation));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(309, "\r\n\r\n                                    ");
                __builder2.OpenElement(310, "div");
                __builder2.AddAttribute(311, "class", "col-12");
                __builder2.AddMarkupContent(312, "<label class=\"form-label\">其他说明</label>\r\n                                        ");
                __builder2.OpenComponent<MemoEdit>(313);
                __builder2.AddComponentParameter(314, "Placeholder", "请输入其他说明");
                // Text and TextChanged form a two-way binding on QG_Description. TextExpression
                // identifies that property to the component, and the ValidationMessage below uses
                // the same property.
                __builder2.AddComponentParameter(315, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_model.QG_Description));
                __builder2.AddComponentParameter(316, "TextChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<global::System.String>>(EventCallback.Factory.Create(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.QG_Description = __value, _model.QG_Description))));
                __builder2.AddComponentParameter(317, "TextExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => _model.QG_Description));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(318, "\r\n                                        ");
                __builder2.OpenComponent<ValidationMessage<global::System.String>>(319);
                __builder2.AddComponentParameter(320, "For", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => _model.QG_Description));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
             // The device button is rendered only while the page holds a connected state and the
             // configured device reports one particular model string. It sits outside the
             // EditForm, so pressing it does not submit or validate the form.
             if (_deviceConnectState == ConnectState.已连接)
            {
                if (_deviceService?.tPEDevice?.Model == "FKR-710")
                {

#nullable disable
                __builder.OpenElement(321, "button");
                __builder.AddAttribute(322, "class", "qg-opt-btn");
                __builder.AddAttribute(323, "type", "button");
                // The click runs DeviceSend, which checks the connection and the model again
                // before sending. This covers a connection that drops between the render and the
                // tap.
                __builder.AddAttribute(324, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, DeviceSend));
                __builder.AddMarkupContent(325, "获取屈光数据");
                __builder.CloseElement();
#nullable restore
                }
            }

#nullable disable
            __builder.CloseElement();
            __builder.AddMarkupContent(326, "\r\n\r\n");
            __builder.OpenComponent<_Footer_PE>(327);
            // The footer has two ways to load a student. ScanCodeOnClick passes an empty code,
            // which makes OnClick_ScanCode open the scan popup. StudentOnClick hands a code
            // straight in and skips the popup.
            __builder.AddComponentParameter(328, "ScanCodeOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_ScanCode(""))));
            __builder.AddComponentParameter(329, "StudentOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<System.String>>(EventCallback.Factory.Create<string>(this, OnClick_ScanCode)));
            __builder.AddComponentParameter(330, "Specialty", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_specialty));
            // Submit, device connection and the connection-state display are all driven from the
            // footer. TipMessage lets the footer show why the loaded record cannot be processed.
            __builder.AddComponentParameter(331, "SubmitOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Submit)));
            __builder.AddComponentParameter(332, "IsDisplayDevice", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            __builder.AddComponentParameter(333, "DeviceOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Device)));
            __builder.AddComponentParameter(334, "DeviceConnStatus", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState>(_deviceConnectState));
            __builder.AddComponentParameter(335, "TipMessage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_tipMessage));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998
        #nullable restore
       
#nullable disable
        /// <summary>
        /// Runs once when the page starts. A "code" query parameter loads that student at once, so
        /// a link that carries a code opens straight onto its record. Without the parameter the
        /// page waits for a scan.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // InitModel runs before any await that can yield, because ComponentBase's base method
            // completes immediately. The first render therefore already has a non-null
            // _editContext for the EditForm.
            InitModel();

            var code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(code))
                await OnClick_ScanCode(code);
        }

        /// <summary>
        /// Clears the tip message and creates a fresh model and a matching EditContext. The context
        /// must be created after the model is assigned, so that it tracks the new instance rather
        /// than the one being discarded.
        /// </summary>
        private void InitModel()
        {
            _tipMessage = "";
            _model = new Spe_PE();
            _editContext = new EditContext(_model);
        }

        /// <summary>
        /// Loads a student by code and makes them the current record. Any failure stops before
        /// _model is touched, so a cancelled scan or a rejected code leaves the current student and
        /// any unsaved edits on screen.
        /// </summary>
        private async Task OnClick_ScanCode(string code = "")
        {
            // An empty argument means "ask the user". If the popup also returns an empty string,
            // for example after a cancel, the next check returns without changes.
            if (string.IsNullOrEmpty(code))
                code = await ScanCodePopup.PopupScan();

            if (string.IsNullOrEmpty(code))
                return;

            var result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            // Any code other than 200 is treated as failure. The server's message is shown as a
            // three-second warning toast and the page state is left as it was.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            _model = result.Data;
            // Only the 未检 value is rewritten, to 正常; every other situation value is kept. For
            // example, a fresh record at 未检 opens with 正常 selected, while a record saved earlier
            // with another value keeps that value.
            _model.QG_Situation = _model.QG_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.QG_Situation;
            // A new context is needed because _model is a new instance. This also drops any
            // validation messages left over from the previous student.
            _editContext = new EditContext(_model);

            // CheckPE looks at the specialty, the record status and Ex_PESpecialtys. An empty
            // result means the record may be worked on. A non-empty one is shown by the footer,
            // disables the document-scan button and blocks the device hand-off below.
            _tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);

            // Sends the new student's details to a connected device only when the record passed
            // CheckPE. DeviceOperation returns at once if no device is connected.
            if (string.IsNullOrEmpty(_tipMessage))
                await DeviceOperation();

            // Called through InvokeAsync because this method also runs from OnInitializedAsync and
            // from footer callbacks. The render is requested once, after all fields have been
            // replaced.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Submits the current record. The steps are: check that a student is loaded, validate,
        /// check the scan button, post, and on success clear the form and optionally open the next
        /// scan. Any failing step returns early and leaves the form intact.
        /// </summary>
        private async Task OnClick_Submit()
        {
            // An empty Guid is treated as no student loaded, which is the state after InitModel or
            // a refresh.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            // 验证
            var isValid = _model.QG_Situation != (int)CheckSituation.正常;
            if (!isValid)
                isValid = await _fluentValidationValidator.ValidateAsync(options => options.IncludeRuleSets(_specialty));
            if (!isValid)
                return;

            // 体检单
            if (!string.IsNullOrEmpty(_docScanButton?.FilePath))
            {
                await _docScanButton.ShowValidMessage();
                return;
            }

            // The whole model, including the fields shown read-only, is sent.
            var result = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model, true);

            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            // After success, OnClick_Refresh clears the form before the optional scan. That way
            // the submitted student is gone even if the user then cancels the popup.
            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);
            await OnClick_Refresh();
            if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
                await OnClick_ScanCode();
        }

        private async Task OnClick_Refresh()
        {
            InitModel();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Recomputes the derived value for one eye from that eye's sphere and cylinder through
        /// CommandHelper.CalcSE. It is called only from the sphere and cylinder setters. Any eye
        /// string other than the two cases changes nothing.
        /// </summary>
        private void CalcSE(string eye)
        {
            switch (eye)
            {
                case "右眼":
                    _model.QG_04_R = CommandHelper.CalcSE(_model.QG_01_R, _model.QG_02_R);
                    break;
                case "左眼":
                    _model.QG_04_L = CommandHelper.CalcSE(_model.QG_01_L, _model.QG_02_L);
                    break;
            }
        }

        #region -----设备----

        /// <summary>
        /// Connects the device, or takes a single reading from it. The DeviceService is created on
        /// the first tap and reused for the life of the page. Taps while the state is anything
        /// other than 未连接 only show a toast.
        /// </summary>
        private async Task OnClick_Device()
        {
            _deviceService = _deviceService ?? new DeviceService("验光仪");

            // A service without a configured device cannot connect, so the user is told to connect
            // one and the state stays unchanged.
            if (_deviceService.tPEDevice == null)
            {
                _toastService.ShowToast("请连接相应设备！", "bottom", "warning", 3000, true);
                return;
            }

            if (_deviceConnectState != ConnectState.未连接)
            {
                _toastService.ShowToast("设备已在连接！", "bottom", "warning", 3000, true);
                return;
            }

            if (_deviceService.tPEDevice.ConnectionMode == "HTTP")
            {
                // In HTTP mode a single reading is fetched and applied, and the connection state
                // is left unchanged. The "获取屈光数据" button and the student hand-off in
                // DeviceOperation therefore stay inactive for HTTP devices.
                // A null or non-Refraction result is ignored by OnDeviceValue.
                OnDeviceValue(null, await _deviceService.HttpGet());
            }
            else
            {
                // Setting 连接中 before the await makes a second tap during the connect attempt hit
                // the guard above, instead of starting another connection.
                _deviceConnectState = ConnectState.连接中;
                // The state becomes whatever Connect returns. Handlers are attached only on 已连接.
                // Any other result leaves the page unsubscribed, and a 未连接 result lets the user
                // try again.
                _deviceConnectState = await _deviceService.Connect();

                if (_deviceConnectState == ConnectState.已连接)
                    SubscribeEvents();
            }
        }

        /// <summary>
        /// Attaches the value and lost handlers. It is reached only after a successful connect from
        /// the 未连接 state, and OnDeviceLost detaches before the state returns to 未连接. Each handler
        /// is therefore attached at most once at a time.
        /// </summary>
        private void SubscribeEvents()
        {
            if (_deviceService != null)
            {
                _deviceService.Handler_DeviceValue += OnDeviceValue;
                _deviceService.Handler_DeviceLost += OnDeviceLost;
            }
        }

        /// <summary>
        /// Removing a delegate that was never added has no effect in C#. This lets DisposeAsync
        /// call it whether or not a connection was ever made.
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
        /// This handler is raised by DeviceService from its own context, so the writes and the
        /// render are marshalled with InvokeAsync. Data that is not a Refraction is ignored.
        /// </summary>
        private async void OnDeviceValue(object sender, object data)
        {
            // The as-cast yields null both for a null payload and for any other payload type.
            // Either way the reading is dropped without touching the model.
            var value = data as DeviceService.Refraction;
            if (value == null)
                return;

            await InvokeAsync(() =>
            {
                // Each eye is overwritten only when the reading includes it, so a right-eye-only
                // reading leaves the left fields as they were. The device's EquivalentSphere is
                // stored directly; CalcSE is not run here.
                if (value.LeftEye != null)
                {
                    _model.QG_01_L = value.LeftEye?.Sphere;
                    _model.QG_02_L = value.LeftEye?.Cylinder;
                    _model.QG_03_L = value.LeftEye?.Axis;
                    _model.QG_04_L = value.LeftEye?.EquivalentSphere;
                    _model.QG_52_L = value.LeftEye?.CornealCurvatureRadius;
                    _model.QG_53_L = value.LeftEye?.AxialLength;
                }

                if (value.RightEye != null)
                {
                    _model.QG_01_R = value.RightEye?.Sphere;
                    _model.QG_02_R = value.RightEye?.Cylinder;
                    _model.QG_03_R = value.RightEye?.Axis;
                    _model.QG_04_R = value.RightEye?.EquivalentSphere;
                    _model.QG_52_R = value.RightEye?.CornealCurvatureRadius;
                    _model.QG_53_R = value.RightEye?.AxialLength;
                }

                // QG_51 is assigned outside the eye checks. Every reading replaces it, even one
                // where PupillaryDistance is null.
                _model.QG_51 = value.PupillaryDistance;
                StateHasChanged();
            });
        }

        /// <summary>
        /// Handles a dropped connection. It resets the state to 未连接, detaches the handlers, closes
        /// the service and re-renders. The service object is kept, so the next OnClick_Device
        /// reconnects with the same instance.
        /// </summary>
        private async void OnDeviceLost(object sender, string e)
        {
            _deviceConnectState = ConnectState.未连接;
            UnsubscribeEvents();

            if (_deviceService != null)
                await _deviceService.Close();

            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Detaches the handlers before closing, so that the service does not call back into a page
        /// that is being disposed.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            UnsubscribeEvents();

            if (_deviceService != null)
                await _deviceService.Close();
        }

        /// <summary>
        /// Sends the newly loaded student's details to a connected device. The device is chosen by
        /// joining brand and model with an underscore. Each of the three known keys calls a
        /// different send method with a different set of student fields; any other key, including
        /// "_" when no device is set, sends nothing.
        /// </summary>
        private async Task DeviceOperation()
        {
            if (_deviceService == null || _deviceConnectState != ConnectState.已连接)
                return;

            switch (_deviceService.tPEDevice?.Brand + "_" + _deviceService.tPEDevice?.Model)
            {
                case "美沃_V100":
                    await _deviceService.MeiWoTestSend(_model.Code, _model.Name, _model.Gender, _model.DateOfBirth);
                    break;

                case "安视康_Columba300":
                    await _deviceService.AskTestSend(_model.Code, _model.DateOfBirth);
                    break;

                case "万灵帮桥_SL-100":
                    await _deviceService.ManyLinksSend(1, _model.Code, _model.DateOfBirth);
                    break;
            }
        }

        /// <summary>
        /// Asks the connected device to send its reading. The reading arrives later through
        /// OnDeviceValue rather than as a return value. Only the one model named in the check
        /// sends; every other model returns without action.
        /// </summary>
        private async Task DeviceSend()
        {
            if (_deviceService == null || _deviceConnectState != ConnectState.已连接)
                return;

            if (_deviceService.tPEDevice?.Model == "FKR-710")
                await _deviceService.FKR710Send();
        }
        #endregion
        #nullable restore
       
        /// <summary>
        /// These services are injected by the framework before OnInitializedAsync runs. They are
        /// available from the first lifecycle method onward.
        /// </summary>
        [Inject]
        private BackNavigationService _backNavigationService { get; set; }
        [Inject]
        private LoadingService _loadingService { get; set; }
        [Inject]
        private ToastService _toastService { get; set; }
        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; }
        [Inject]
        private IJSRuntime _jsRuntime { get; set; }
        [Inject]
        private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// The specialty key is used for the header title, the validation rule set, the get and
        /// post API calls, CheckPE and the footer. Changing it changes all of them together.
        /// </summary>
        private string _specialty = "QG";
        /// <summary>
        /// Empty means the loaded record may be processed. InitModel clears it, and
        /// OnClick_ScanCode sets it from CheckPE.
        /// </summary>
        private string _tipMessage = "";
        /// <summary>
        /// This initial instance is replaced by InitModel during initialization and again by every
        /// successful scan. Code that keeps a reference to an old _model will not see later
        /// changes.
        /// </summary>
        private Spe_PE _model = new Spe_PE();

        private DocScanButton _docScanButton;
        /// <summary>
        /// Always paired with the current _model. InitModel and OnClick_ScanCode are the only
        /// places that set it, and both set it right after assigning the model.
        /// </summary>
        private EditContext _editContext;
        private FluentValidationValidator _fluentValidationValidator;
        /// <summary>
        /// Starts at the enum's default value. It is changed by OnClick_Device and OnDeviceLost,
        /// and read by the render, DeviceOperation and DeviceSend.
        /// </summary>
        private ConnectState _deviceConnectState;
        /// <summary>
        /// Null until the first OnClick_Device call, which is why the event, operation and dispose
        /// paths all check it for null.
        /// </summary>
        private DeviceService _deviceService;

#nullable disable
    }
}
#pragma warning restore 1591
