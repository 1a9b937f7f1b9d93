/*
 * Renders a vision exam form for one student and sends it to the server: a scanned or query-string
 * code loads a Spe_PE record into _model, the form edits it, and submit posts it under the
 * specialty and rule set "SL". The glasses type in SL_01 decides which sections appear: value 3
 * adds the SL_02 pair, values 1 to 3 add the SL_04 pair, and the SL_03 pair always shows. The
 * SL_03 and SL_04 boxes are read-only and take their values from a Keyboard_Vision panel, with
 * _selectinputID recording which field the next key fills. When a vision chart device is
 * connected, each non-null key outside PE_SkipVisions is also sent to it, and its Vision events
 * pass a direction back to the keyboard. _model and _editContext are replaced together on every
 * load and reset, and the device link is closed on loss, on a failed send and on disposal.
 */
#pragma warning disable 1591

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.Maui.Devices;
    /// <summary>
    /// Only authorized users reach this page at its route; a "code" query value on the route URL
    /// loads that student as soon as the page initializes.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/学生健康体检/_视力")]
    public class _视力 : global::Microsoft.AspNetCore.Components.ComponentBase, global::System.IAsyncDisposable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Rebuilds the whole page from current fields on every render, so each branch below reads
        /// _model afresh. The integer first argument of each builder call is a sequence number
        /// fixed to that spot in the code; the renderer matches frames between renders by it, so
        /// numbers must stay unique and rising, and frames inside the switch and if blocks keep
        /// their numbers whether or not the block runs.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wrap");
            __builder.AddAttribute(2, "id", "m-pe-item");
            // The header shows the specialty name looked up from _specialty, a back button, and a
            // refresh button that resets the form through OnClick_Refresh.
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Layout._Header>(3);
            __builder.AddComponentParameter(4, "Title", sysaRen.Mobile.Class.Helper.DictHelper.ToSpecialtysName(_specialty));
            __builder.AddComponentParameter(5, "IsDisplayBack", true);
            __builder.AddComponentParameter(6, "RefreshOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Refresh));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n    ");
            __builder.OpenElement(8, "main");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "container");
            // The student card gets the current _model, so it changes whenever a scan replaces the
            // model or a refresh resets it.
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.Card_Spe_Student>(11);
            __builder.AddComponentParameter(12, "Model", _model);
            __builder.CloseComponent();
            __builder.AddMarkupContent(13, "\r\n\r\n            ");
            // The form works on _editContext, not on _model directly, which is why every place
            // that replaces _model also builds a new EditContext for it.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(14);
            __builder.AddComponentParameter(15, "EditContext", _editContext);
            // The form renders this fragment with its EditContext, which is the same _editContext
            // passed above; the context parameter is not read inside.
            __builder.AddAttribute(16, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                __builder2.OpenComponent<global::Blazored.FluentValidation.FluentValidationValidator>(17);
                // Limits on-screen validation to the rules in the rule set named by _specialty,
                // the same set OnClick_Submit runs, so both check the same rules.
                __builder2.AddComponentParameter(18, "Options", (global::System.Action<FluentValidation.Internal.ValidationStrategy<object>>)((FluentValidation.Internal.ValidationStrategy<object> options) => { options.IncludeRuleSets(new string[]{_specialty});}));
                // The captured validator is what OnClick_Submit calls ValidateAsync on; it is
                // assigned when this component is built during render, and submit is reached only
                // through the footer after that render.
                __builder2.AddComponentReferenceCapture(19, (__value) => {
_fluentValidationValidator = (global::Blazored.FluentValidation.FluentValidationValidator)__value;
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

                // Builds the refraction badge text from the dictionary name of QG_Situation in the
                // GEN / 检查情况 dictionary; it is computed on every render even when no badge shows.
                var qg_situation_desc = "屈光：" + sysaRen.Mobile.Class.Helper.DictHelper.ToDictName(_model.QG_Situation,  "GEN", "检查情况");
                // Only QG_Situation 1 or 2 shows the warning badge with that text; any other value
                // renders no badge.
                switch (_model.QG_Situation)
                {
                    case 1:
                    case 2:
                        
                __builder2.OpenElement(29, "div");
                __builder2.AddAttribute(30, "class", "pe_info_badge warning");
                __builder2.AddContent(31, qg_situation_desc);
                __builder2.CloseElement();
                        break;
                }
                
                __builder2.OpenElement(32, "div");
                __builder2.AddAttribute(33, "class", "row gx-2 gy-2");
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "class", "col-12");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(36);
                __builder2.AddComponentParameter(37, "Text", "戴镜类型");
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(38, "\r\n                                        ");
                __builder2.OpenElement(39, "div");
                __builder2.AddAttribute(40, "class", "position-relative input_unit");
                // The glasses type radio takes its items from the SPE / SYMPTOM_SL_戴镜类型 dictionary
                // and writes the pick into SL_01; since SL_01 drives both sections below, a pick
                // re-renders the form with those sections shown or hidden.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExRadio_0(__builder2, 41, 42, 
#nullable restore
 "戴镜类型"

#nullable disable
                , 43, 
#nullable restore
sysaRen.Mobile.Class.Helper.DictHelper.GetSymptoms("SPE", "SYMPTOM_SL_戴镜类型",false )

#nullable disable
                , 44, 
#nullable restore
_model.SL_01

#nullable disable
                , 45, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_01 = __value, _model.SL_01)));
                __builder2.AddMarkupContent(46, "\r\n                                            ");
                __builder2.AddMarkupContent(47, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(48, "\r\n                                        ");
                // Shows any validation message the EditContext holds for SL_01.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_1(__builder2, 49, 50, 
#nullable restore
             () => _model.SL_01

#nullable disable
                );
                __builder2.CloseElement();

                    // The SL_02 pair exists only while SL_01 is 3. Switching away hides the inputs
                    // but keeps their values in the model until OnClick_Submit clears them.
                    if (_model.SL_01 == 3)
                    {
                        
                // Section header "夜戴角膜塑形镜" above the SL_02 right and left inputs.
                __builder2.AddMarkupContent(51, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                            <span class=\"badge rounded-pill\">夜戴角膜塑形镜</span></div>\r\n                                        ");
                __builder2.OpenElement(52, "div");
                __builder2.AddAttribute(53, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(54);
                __builder2.AddComponentParameter(55, "Text", "右眼");
                // The label receives the previous exam's right-eye SL_02 value, or null when
                // Ex_PE_Last is null.
                __builder2.AddComponentParameter(56, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_02_R ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(57, "\r\n                                            ");
                __builder2.OpenElement(58, "div");
                __builder2.AddAttribute(59, "class", "position-relative input_unit");
                // Unlike the SL_03 and SL_04 boxes, the SL_02 inputs are typed directly: no
                // ReadOnly and no OnClick, one decimal place, bound two-way to SL_02_R.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_2(__builder2, 60, 61, 
#nullable restore
                                               1

#nullable disable
                , 62, 
#nullable restore
                _model.SL_02_R

#nullable disable
                , 63, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_02_R = __value, _model.SL_02_R)));
                __builder2.AddMarkupContent(64, "\r\n                                                ");
                // The "D" unit sits inside the input box; the sign the user types does not matter,
                // since submit turns positive values negative.
                __builder2.AddMarkupContent(65, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(66, "\r\n                                            ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_3(__builder2, 67, 68, 
#nullable restore
             () => _model.SL_02_R

#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(69, "\r\n                                        ");
                __builder2.OpenElement(70, "div");
                __builder2.AddAttribute(71, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(72);
                __builder2.AddComponentParameter(73, "Text", "左眼");
                __builder2.AddComponentParameter(74, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_02_L ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(75, "\r\n                                            ");
                __builder2.OpenElement(76, "div");
                __builder2.AddAttribute(77, "class", "position-relative input_unit");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_4(__builder2, 78, 79, 
#nullable restore
                                               1

#nullable disable
                , 80, 
#nullable restore
                _model.SL_02_L

#nullable disable
                , 81, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_02_L = __value, _model.SL_02_L)));
                __builder2.AddMarkupContent(82, "\r\n                                                ");
                __builder2.AddMarkupContent(83, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">D</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(84, "\r\n                                            ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_5(__builder2, 85, 86, 
#nullable restore
             () => _model.SL_02_L

#nullable disable
                );
                __builder2.CloseElement();
                    }
                    
                // The 裸眼视力 section header and its SL_03 pair render for every SL_01 value.
                __builder2.AddMarkupContent(87, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                        <span class=\"badge rounded-pill\">裸眼视力</span></div>\r\n                                    ");
                __builder2.OpenElement(88, "div");
                __builder2.AddAttribute(89, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(90);
                __builder2.AddComponentParameter(91, "Text", "右眼");
                __builder2.AddComponentParameter(92, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_03_R ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(93, "\r\n                                        ");
                // The box is read-only and its click opens the vision keyboard for "SL_03_R". The
                // value arrives through OnClick_VisionKey, and the bound ValueChanged callback
                // still writes it back when the input raises it.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_6(__builder2, 94, 95, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_VisionInput("SL_03_R")), 96, true, 97, 
#nullable restore
                                                                             1

#nullable disable
                , 98, 
#nullable restore
                _model.SL_03_R

#nullable disable
                , 99, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_03_R = __value, _model.SL_03_R)));
                __builder2.AddMarkupContent(100, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_7(__builder2, 101, 102, 
#nullable restore
             () => _model.SL_03_R

#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(103, "\r\n                                    ");
                __builder2.OpenElement(104, "div");
                __builder2.AddAttribute(105, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(106);
                __builder2.AddComponentParameter(107, "Text", "左眼");
                __builder2.AddComponentParameter(108, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_03_L ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(109, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_8(__builder2, 110, 111, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_VisionInput("SL_03_L")), 112, true, 113, 
#nullable restore
                                                                             1

#nullable disable
                , 114, 
#nullable restore
                _model.SL_03_L

#nullable disable
                , 115, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_03_L = __value, _model.SL_03_L)));
                __builder2.AddMarkupContent(116, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_9(__builder2, 117, 118, 
#nullable restore
             () => _model.SL_03_L

#nullable disable
                );
                __builder2.CloseElement();

                    // The 戴镜视力 section with the SL_04 pair appears for SL_01 values 1, 2 or 3. The
                    // value 4, set on load when SL_01 is null, hides it.
                    if (_model.SL_01 == 1 || _model.SL_01 == 2 || _model.SL_01 == 3)
                    {
                        
                __builder2.AddMarkupContent(119, "<div class=\"pe_item_badge w-100 pt-1\"><hr>\r\n                                            <span class=\"badge rounded-pill\">戴镜视力</span></div>\r\n                                        ");
                __builder2.OpenElement(120, "div");
                __builder2.AddAttribute(121, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(122);
                __builder2.AddComponentParameter(123, "Text", "右眼");
                __builder2.AddComponentParameter(124, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_04_R ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(125, "\r\n                                            ");
                // Same keyboard-driven pattern as the SL_03 boxes, keyed "SL_04_R" so the keyboard
                // labels the right eye and the key lands in SL_04_R.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_10(__builder2, 126, 127, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_VisionInput("SL_04_R")), 128, true, 129, 
#nullable restore
                                                                             1

#nullable disable
                , 130, 
#nullable restore
                _model.SL_04_R

#nullable disable
                , 131, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_04_R = __value, _model.SL_04_R)));
                __builder2.AddMarkupContent(132, "\r\n                                            ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_11(__builder2, 133, 134, 
#nullable restore
             () => _model.SL_04_R

#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(135, "\r\n                                        ");
                __builder2.OpenElement(136, "div");
                __builder2.AddAttribute(137, "class", "col-6");
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.LabelExPE>(138);
                __builder2.AddComponentParameter(139, "Text", "左眼");
                __builder2.AddComponentParameter(140, "Value", 
#nullable restore
                                                                            _model.Ex_PE_Last?.SL_04_L ?? null

#nullable disable
                );
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(141, "\r\n                                            ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateInputExNumber_12(__builder2, 142, 143, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_VisionInput("SL_04_L")), 144, true, 145, 
#nullable restore
                                                                             1

#nullable disable
                , 146, 
#nullable restore
                _model.SL_04_L

#nullable disable
                , 147, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_04_L = __value, _model.SL_04_L)));
                __builder2.AddMarkupContent(148, "\r\n                                            ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_13(__builder2, 149, 150, 
#nullable restore
             () => _model.SL_04_L

#nullable disable
                );
                __builder2.CloseElement();
                    }
                    
                __builder2.AddMarkupContent(151, "<hr class=\"line\">\r\n                                    ");
                __builder2.OpenElement(152, "div");
                __builder2.AddAttribute(153, "class", "col-12");
                __builder2.AddMarkupContent(154, "<label class=\"form-label\">检查情况</label>\r\n                                        ");
                __builder2.OpenElement(155, "div");
                __builder2.AddAttribute(156, "class", "position-relative input_unit");
                // SL_Situation is a plain int bound to the GEN / 检查情况 dictionary; its value also
                // decides at submit whether the FluentValidation rules run at all.
                __builder2.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExRadio<int>>(157);
                __builder2.AddComponentParameter(158, "Title", "检查情况");
                __builder2.AddComponentParameter(159, "SelectItems", sysaRen.Mobile.Class.Helper.DictHelper.GetSymptoms("GEN", "检查情况", false));
                __builder2.AddComponentParameter(160, "Value", _model.SL_Situation);
                __builder2.AddComponentParameter(161, "ValueChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_Situation = __value, _model.SL_Situation)));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(162, "\r\n                                            ");
                __builder2.AddMarkupContent(163, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(164, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_14(__builder2, 165, 166, 
#nullable restore
             () => _model.SL_Situation

#nullable disable
                );
                __builder2.CloseElement();
                __builder2.AddMarkupContent(167, "\r\n\r\n                                    ");
                __builder2.OpenElement(168, "div");
                __builder2.AddAttribute(169, "class", "col-12");
                __builder2.AddMarkupContent(170, "<label class=\"form-label\">其他说明</label>\r\n                                        ");
                // Free-text remark bound two-way to SL_Description.
                __builder2.OpenComponent<global::Blazorise.MemoEdit>(171);
                __builder2.AddComponentParameter(172, "Placeholder", "请输入其他说明");
                __builder2.AddComponentParameter(173, "Text", _model.SL_Description);
                __builder2.AddComponentParameter(174, "TextChanged", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.SL_Description = __value, _model.SL_Description)));
                // The expression identifies SL_Description for the edit component, as the For
                // expression below does for its validation message.
                __builder2.AddComponentParameter(175, "TextExpression", (global::System.Linq.Expressions.Expression<System.Func<string>>)(() => _model.SL_Description));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(176, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力.TypeInference.CreateValidationMessage_15(__builder2, 177, 178, 
#nullable restore
             () => _model.SL_Description

#nullable disable
                );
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
            __builder.CloseElement();
            __builder.AddMarkupContent(179, "\r\n\r\n");
            // The footer drives the page. Its scan button passes an empty code, which opens the
            // scanner popup, while the student button passes a code string straight to
            // OnClick_ScanCode, skipping the popup.
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Pages.体检中心._Footer_PE>(180);
            __builder.AddComponentParameter(181, "ScanCodeOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_ScanCode("")));
            __builder.AddComponentParameter(182, "StudentOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            __builder.AddComponentParameter(183, "Specialty", _specialty);
            // A normal submit always starts unverified; only the VerifiedModal path below
            // resubmits with isVerified true.
            __builder.AddComponentParameter(184, "SubmitOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_Submit(isVerified: false)));
            __builder.AddComponentParameter(185, "IsDisplayDevice", true);
            __builder.AddComponentParameter(186, "DeviceOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Device));
            // Passing the connection state lets the footer show it, and the device button routes
            // to OnClick_Device.
            __builder.AddComponentParameter(187, "DeviceConnStatus", _deviceConnectState);
            __builder.AddComponentParameter(188, "TipMessage", _tipMessage);
            __builder.CloseComponent();
            __builder.AddMarkupContent(189, "\r\n");
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.VerifiedModal>(190);
            // The modal's bool argument is ignored; Verified_OnSubmit always resubmits with
            // isVerified true.
            __builder.AddComponentParameter(191, "VerifiedSubmit", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, Verified_OnSubmit));
            __builder.AddComponentReferenceCapture(192, (__value) => {
_verifiedModal = (global::sysaRen.Mobile.Components.Module.VerifiedModal)__value;
            }
            );
            __builder.CloseComponent();
            __builder.AddMarkupContent(193, "\r\n\r\n");
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.Keyboard_Vision>(194);
            __builder.AddComponentParameter(195, "KeyOnClick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<decimal?>(this, OnClick_VisionKey));
            // While the chart is connected the keyboard stays open between keys, so a series of
            // readings can be entered; in any other state it closes after each key.
            __builder.AddComponentParameter(196, "AutoClose", !(_deviceConnectState == global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.已连接));
            // The direction comes from device Vision events and is cleared to null each time a
            // vision box is tapped.
            __builder.AddComponentParameter(197, "Direction", _eDirection);
            __builder.AddComponentReferenceCapture(198, (__value) => {
_keyboard_Vision = (global::sysaRen.Mobile.Components.Module.Keyboard_Vision)__value;
            }
            );
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

        /// <summary>
        /// Captured at render from the VerifiedModal below; OnClick_Submit shows it when the server
        /// answers with code 20000.
        /// </summary>
        private global::sysaRen.Mobile.Components.Module.VerifiedModal _verifiedModal;
        /// <summary>
        /// Wraps the current _model. It is rebuilt whenever _model is replaced so that validation
        /// and messages follow the new instance.
        /// </summary>
        private global::Microsoft.AspNetCore.Components.Forms.EditContext _editContext;
        private global::Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator;
        /// <summary>
        /// Captured keyboard panel that OnClick_VisionInput opens; its key presses come back
        /// through OnClick_VisionKey.
        /// </summary>
        private global::sysaRen.Mobile.Components.Module.Keyboard_Vision _keyboard_Vision;
        /// <summary>
        /// Chart direction from the last device Vision event, or null after a vision box is tapped.
        /// </summary>
        private int? _eDirection;
        /// <summary>
        /// Moves to 连接中 while connecting, then to whatever Connect returns, and back to 未连接 on
        /// device loss or a failed send. It feeds the footer and the keyboard's AutoClose.
        /// </summary>
        private global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState _deviceConnectState;
        /// <summary>
        /// Null until the first device button press, then one instance reused for every later
        /// connect and close.
        /// </summary>
        private global::sysaRen.Mobile.Class.Expansion.DeviceService _deviceService;

        /// <summary>
        /// One code used for the API specialty, the validation rule set, the header title, the
        /// footer and CheckPE; changing it changes all of them together.
        /// </summary>
        private string _specialty = "SL";
        private string _tipMessage = "";
        private global::sysaRen.Mobile.Class.Model.Spe_PE _model = new global::sysaRen.Mobile.Class.Model.Spe_PE();
        /// <summary>
        /// Id of the vision field the keyboard fills next. It is empty until a box is tapped; with
        /// an empty or unknown id a key writes no field but can still be sent to a connected
        /// device.
        /// </summary>
        private string _selectinputID = "";

        /// <summary>
        /// Starts with an empty form, then loads the student named by a "code" query parameter if
        /// the URL has one.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            InitModel();

            // The code is read from the current URL, so a link or redirect carrying ?code= opens
            // the page already filled.
            var code = global::sysaRen.Mobile.Class.Helper.CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            if (!string.IsNullOrEmpty(code))
            {
                await OnClick_ScanCode(code);
            }
        }

        /// <summary>
        /// Resets the page to a blank Spe_PE with a fresh EditContext and clears the tip.
        /// OnInitializedAsync and OnClick_Refresh rely on it, and a successful submit reaches it
        /// through OnClick_Refresh.
        /// </summary>
        private void InitModel()
        {
            _tipMessage = "";
            _model = new global::sysaRen.Mobile.Class.Model.Spe_PE();
            _editContext = new global::Microsoft.AspNetCore.Components.Forms.EditContext(_model);
        }

        /// <summary>
        /// Loads one student's vision record by code and makes it the form's model. An empty code
        /// first opens the scanner popup, and a cancelled or empty scan returns with the current
        /// model untouched.
        /// </summary>
        private async Task OnClick_ScanCode(string code = "")
        {
            if (string.IsNullOrEmpty(code))
            {
                code = await global::sysaRen.Mobile.Maui.ScanCodePopup.PopupScan();
            }
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            // Fetches the record for this specialty and code; any result code other than 200 shows
            // the server message as a toast and keeps the current form.
            var result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            // The server's Data replaces the model outright; nothing typed before the scan carries
            // over.
            _model = result.Data;
            // A null glasses type becomes 4, which hides both the SL_02 and the SL_04 sections
            // until another type is picked.
            _model.SL_01 = _model.SL_01 ?? 4;
            // A record still at 未检 is shown as 正常, so by default submit runs the validation rules;
            // any other stored situation is kept as it is.
            _model.SL_Situation = _model.SL_Situation == (int)global::sysaRen.Mobile.Class.Expansion.CheckSituation.未检 ? (int)global::sysaRen.Mobile.Class.Expansion.CheckSituation.正常 : _model.SL_Situation;
            // A new EditContext is required because the old one still points at the replaced
            // model; keeping it would validate and report on the wrong object.
            _editContext = new global::Microsoft.AspNetCore.Components.Forms.EditContext(_model);
            // The footer's tip is computed from the specialty, the record's Status and its
            // Ex_PESpecialtys list.
            _tipMessage = global::sysaRen.Mobile.Class.Helper.CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
            // Re-renders through InvokeAsync, because this also runs during initialization and
            // after the awaited scan popup.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Normalizes the SL_02 values, validates when the situation is 正常, and posts the model as
        /// 已检. Code 20000 opens the verification modal for a confirmed resubmit; code 200 resets
        /// the form and may reopen the scanner.
        /// </summary>
        private async Task OnClick_Submit(bool isVerified = false)
        {
            // A model with an empty Guid has not been loaded by a scan, so the submit stops with a
            // toast asking the user to scan first.
            if (_model.Guid == Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
                return;
            }

            // Positive SL_02 values are stored negative: 2.5 becomes -2.5, while -1.0 and null
            // stay as they are. Running this twice, as the verified resubmit does, leaves -2.5
            // unchanged. The change stays on the model even if validation then fails.
            _model.SL_02_R = _model.SL_02_R > 0 ? -_model.SL_02_R : _model.SL_02_R;
            _model.SL_02_L = _model.SL_02_L > 0 ? -_model.SL_02_L : _model.SL_02_L;
            // SL_02 values are posted only when SL_01 is 3; for any other type both are cleared
            // before validation and posting.
            if (_model.SL_01 != 3)
            {
                _model.SL_02_R = null;
                _model.SL_02_L = null;
            }

            // The || short-circuits: any situation other than 正常 skips ValidateAsync and posts the
            // model as it is. Only 正常 runs the SL rule set, and a failure returns with the
            // messages shown on the form.
            var isValid = _model.SL_Situation != (int)global::sysaRen.Mobile.Class.Expansion.CheckSituation.正常
                || await _fluentValidationValidator.ValidateAsync(options => { options.IncludeRuleSets(new string[] { _specialty }); });
            if (!isValid)
            {
                return;
            }

            // Posts the model with status 已检, the specialty and the verified flag, which is false
            // from the footer and true from the modal.
            var result = await _httpClientExtension.API_SPE_Post((int)global::sysaRen.Mobile.Class.Expansion.EnumSubmitStatus.已检, _specialty, _model, isVerified);
            // Code 20000 does not finish the submit. The phone vibrates for 300 ms and the modal
            // shows the server message; confirming there calls Verified_OnSubmit, which reruns
            // this method with isVerified true on the same model.
            if (result.Code == 20000)
            {
                Vibration.Default.Vibrate(300);
                await _verifiedModal.ShowModal(result.Message);
                return;
            }
            // Any other code besides 200 only shows the server message, and the form keeps its
            // values for another try.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            // On success the form is reset, so the posted model is dropped from the page.
            _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);
            await OnClick_Refresh();
            // When the quick setup option is set, the scanner opens at once for the next student,
            // following the same path as the footer's scan button.
            if (global::sysaRen.Mobile.Class.Helper.ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                await OnClick_ScanCode("");
            }
        }

        /// <summary>
        /// Called by the VerifiedModal once the user confirms; it repeats the whole submit,
        /// including the guid check and validation, with verification marked.
        /// </summary>
        private async Task Verified_OnSubmit()
        {
            await OnClick_Submit(true);
        }

        /// <summary>
        /// Clears the form to a blank model and re-renders. The device connection and
        /// _selectinputID are left as they were.
        /// </summary>
        private async Task OnClick_Refresh()
        {
            InitModel();
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Records which vision field the keyboard should fill, picks the eye label for it, and
        /// opens the keyboard with the student's name and that label.
        /// </summary>
        private async Task OnClick_VisionInput(string inputID)
        {
            _selectinputID = inputID;

            // Ids ending in _R map to 右眼 and ids ending in _L to 左眼; any other id leaves the label
            // empty.
            var eye = "";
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

            // Clears the last device direction so the newly opened keyboard does not show one left
            // from an earlier reading.
            _eDirection = null;
            await _keyboard_Vision.ShowOffcanvas(_model.Name, eye);
        }

        /// <summary>
        /// Handles a keyboard key: it writes the value into the field chosen by the last
        /// OnClick_VisionInput, then forwards it to the connected chart when allowed.
        /// </summary>
        private async Task OnClick_VisionKey(decimal? value)
        {
            // Only the four SL_03 and SL_04 ids write a field. For example, after tapping
            // "SL_04_L", a key of 5.0 sets SL_04_L to 5.0.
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

            // A null key clears the chosen field and stops here, so nothing is sent to the device.
            if (!value.HasValue)
            {
                return;
            }

            // The value is sent only when a device service exists, the state is 已连接, and the value
            // is not listed in PE_SkipVisions; listed values are still written to the field.
            if (_deviceService != null
                && _deviceConnectState == global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.已连接
                && !global::sysaRen.Mobile.Class.Entity.Const.PE_SkipVisions.Contains(value.Value))
            {
                // A failed send marks the chart as not connected and, as on a loss, detaches the
                // handlers and closes the link. That switches the keyboard back to closing after
                // each key and lets the device button connect again without doubled handlers.
                if (await _deviceService.VisionSend(_deviceService.tPEDevice?.ConnectionMode, value.Value))
                {
                    // A short 10 ms vibration confirms the chart accepted the value.
                    Vibration.Default.Vibrate(10);
                }
                else
                {
                    _deviceConnectState = global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.未连接;
                    UnsubscribeEvents();
                    await _deviceService.Close();
                }
            }
        }

        /// <summary>
        /// Connects the vision chart on a footer tap and attaches its event handlers once the link
        /// is up.
        /// </summary>
        private async Task OnClick_Device()
        {
            // The service is created once with "视力表" and reused, so reconnects and handler removal
            // act on the same instance.
            _deviceService ??= new global::sysaRen.Mobile.Class.Expansion.DeviceService("视力表");
            // With no device configured on the service the tap only shows a toast, and the state
            // stays as it was.
            if (_deviceService.tPEDevice == null)
            {
                _toastService.ShowToast("请连接相应设备！", "bottom", "warning", 3000, true);
                return;
            }
            // Any state other than 未连接, meaning connecting or connected, refuses the tap so a
            // second connect cannot start.
            if (_deviceConnectState != global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.未连接)
            {
                _toastService.ShowToast("设备已在连接！", "bottom", "warning", 3000, true);
                return;
            }

            // Setting 连接中 before awaiting lets the footer show it during the connect, and it makes
            // a second tap in that time hit the check above.
            _deviceConnectState = global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.连接中;
            // The state becomes whatever Connect returns; a result other than 未连接 and 已连接 keeps
            // later taps refused by the check above.
            _deviceConnectState = await _deviceService.Connect();
            if (_deviceConnectState == global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.已连接)
            {
                // Handlers are attached only on 已连接; they are removed again on loss, on a failed
                // send and on disposal.
                SubscribeEvents();
            }
        }

        /// <summary>
        /// Attaches both device handlers. Each call adds them again, so it runs only after a
        /// successful connect.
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
        /// Removes both handlers. Removing one that is not attached does nothing, so loss, a failed
        /// send and disposal can each call this.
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
        /// This handler is async void because it is an event handler. The device may raise it
        /// outside the renderer, so the write and the re-render go through InvokeAsync.
        /// </summary>
        private async void OnDeviceValue(object sender, object data)
        {
            // Any event payload that is not a Vision is ignored.
            if (data is not global::sysaRen.Mobile.Class.Expansion.DeviceService.Vision vision)
            {
                return;
            }

            await InvokeAsync(() =>
            {
                // The direction reaches the keyboard through its Direction parameter on the
                // re-render that follows.
                _eDirection = vision.Direction;
                StateHasChanged();
            });
        }

        /// <summary>
        /// Runs when the device reports a lost link. It marks the state as 未连接, detaches the
        /// handlers, closes the service, and re-renders so the footer and the keyboard's AutoClose
        /// reflect the loss.
        /// </summary>
        private async void OnDeviceLost(object sender, string e)
        {
            _deviceConnectState = global::sysaRen.Mobile.Class.Expansion.DeviceService.ConnectState.未连接;
            UnsubscribeEvents();
            if (_deviceService != null)
            {
                await _deviceService.Close();
            }
            // Re-rendering goes through InvokeAsync because the device raises this event itself
            // rather than the page.
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Runs when the component is disposed. It detaches the handlers before closing the link so
        /// no device event reaches the page afterward; with no device service created there is
        /// nothing to close.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            UnsubscribeEvents();
            if (_deviceService != null)
            {
                await _deviceService.Close();
            }
        }

        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.BackNavigationService _backNavigationService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.LoadingService _loadingService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.ToastService _toastService { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider _authenticationStateProvider { get; set; }
        /// <summary>
        /// Provides API_SPE_Get and API_SPE_Post, which load and save the record for _specialty.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.HttpClientExtension _httpClientExtension { get; set; }
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; }
        /// <summary>
        /// Supplies the current URI from which OnInitializedAsync reads the "code" query value.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.NavigationManager _navigationManager { get; set; }
    }
}
namespace __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._视力
{
    /// <summary>
    /// Generic helpers that let C# infer TValue for the generic components from the argument types.
    /// For example, passing _model.SL_01 with an EventCallback&lt;int?&gt; makes
    /// CreateInputExRadio_0 build an InputExRadio&lt;int?&gt;.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens InputExRadio&lt;TValue&gt; with its title, its items, the current value and the
        /// ValueChanged callback that writes the pick back.
        /// </summary>
        public static void CreateInputExRadio_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.Collections.Generic.List<global::sysaRen.Mobile.Class.Entity.Struct.SelectItem> __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExRadio<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg0);
        __builder.AddComponentParameter(__seq1, "SelectItems", __arg1);
        __builder.AddComponentParameter(__seq2, "Value", __arg2);
        __builder.AddComponentParameter(__seq3, "ValueChanged", __arg3);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Opens ValidationMessage&lt;TValue&gt; whose For expression names the model field it
        /// reports on; the helpers numbered 3 through 15 below do the same for other fields.
        /// </summary>
        public static void CreateValidationMessage_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Opens an editable InputExNumber&lt;TValue&gt; with a decimal count, a value and a change
        /// callback; it is used for the two SL_02 fields.
        /// </summary>
        public static void CreateInputExNumber_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Decimals", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateInputExNumber_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Decimals", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Opens a read-only InputExNumber&lt;TValue&gt; whose OnClick opens the vision keyboard;
        /// the helpers numbered 8, 10 and 12 repeat this for the other SL_03 and SL_04 fields.
        /// </summary>
        public static void CreateInputExNumber_6<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Int32 __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "OnClick", __arg0);
        __builder.AddComponentParameter(__seq1, "ReadOnly", __arg1);
        __builder.AddComponentParameter(__seq2, "Decimals", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_7<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateInputExNumber_8<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Int32 __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "OnClick", __arg0);
        __builder.AddComponentParameter(__seq1, "ReadOnly", __arg1);
        __builder.AddComponentParameter(__seq2, "Decimals", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_9<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateInputExNumber_10<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Int32 __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "OnClick", __arg0);
        __builder.AddComponentParameter(__seq1, "ReadOnly", __arg1);
        __builder.AddComponentParameter(__seq2, "Decimals", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_11<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateInputExNumber_12<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs> __arg0, int __seq1, global::System.Boolean __arg1, int __seq2, global::System.Int32 __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "OnClick", __arg0);
        __builder.AddComponentParameter(__seq1, "ReadOnly", __arg1);
        __builder.AddComponentParameter(__seq2, "Decimals", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_13<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_14<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        public static void CreateValidationMessage_15<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
