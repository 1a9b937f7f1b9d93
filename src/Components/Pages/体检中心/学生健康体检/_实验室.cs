/*
 * Runs a lab-test station page for student health exams. Staff load a student's record by a code
 * taken from the address, a camera scan or a footer pick, fill in the sample number, four lab
 * results, an exam status and a note, and post the record back. InitModel and OnClick_ScanCode
 * replace the model, its EditContext and the tip message together, and BuildRenderTree binds every
 * input to that one shared model. OnClick_Submit checks the captured validator and scan button
 * before posting, then clears the page and may reopen the scanner.
 */
#pragma warning disable 1591

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Forms;
    /// <summary>
    /// Only authenticated users reach this route. A code query parameter on the route makes the
    /// page look up that student as soon as it starts.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/学生健康体检/_实验室")]
    public class _实验室 : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Lays out the header, the student card, the edit form and the footer on every render,
        /// reading the current _model, _editContext and _tipMessage. The integer passed with each
        /// call is a fixed sequence number that the renderer uses to match frames between renders.
        /// Each number must stay unique and unchanged for its position; reusing or shifting one
        /// makes the diff pair up the wrong elements.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The outer wrapper holds everything except the footer, which is added only after this
            // element closes.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "wrap");
            __builder.AddAttribute(2, "id", "m-pe-item");
            __builder.OpenComponent<sysaRen.Mobile.Components.Layout._Header>(3);
            // The page title is derived from the specialty code, so changing that field also
            // changes the header.
            __builder.AddComponentParameter(4, "Title", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(sysaRen.Mobile.Class.Helper.DictHelper.ToSpecialtysName(_specialty)));
            __builder.AddComponentParameter(5, "IsDisplayBack", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(true));
            // The header's refresh icon calls OnClick_Refresh, which drops the loaded student and
            // its Guid, so the form goes back to its empty state.
            __builder.AddComponentParameter(6, "RefreshOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Refresh)));
            __builder.CloseComponent();
            __builder.AddMarkupContent(7, "\r\n\r\n    ");
            __builder.OpenElement(8, "main");
            __builder.OpenElement(9, "div");
            __builder.AddAttribute(10, "class", "container");
            // The summary card reads the same _model instance as the inputs. It switches to the
            // new student as soon as a lookup assigns a fetched record and the page re-renders.
            __builder.OpenComponent<sysaRen.Mobile.Components.Module.Card_Spe_Student>(11);
            __builder.AddComponentParameter(12, "Model", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<sysaRen.Mobile.Class.Model.Spe_PE>(_model));
            __builder.CloseComponent();
            __builder.AddMarkupContent(13, "\r\n\r\n            ");
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.EditForm>(14);
            // The form is bound through an EditContext rather than a model, so field state and
            // messages live in _editContext. InitModel and OnClick_ScanCode create a new context
            // whenever they replace _model, and the next render hands that new one to the form.
            __builder.AddComponentParameter(15, "EditContext", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.Forms.EditContext>(_editContext));
            // The supplied context argument is not read here; the inputs write straight to _model
            // fields, which works because _editContext wraps that same object.
            __builder.AddAttribute(16, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment<global::Microsoft.AspNetCore.Components.Forms.EditContext>)((context) => (__builder2) => {
                // The validator sits inside the form, so it attaches to the form's current edit
                // context rather than being given one explicitly.
                __builder2.OpenComponent<global::Blazored.FluentValidation.FluentValidationValidator>(17);
                // Only the rules in the rule set named by the specialty ("JY") are applied while
                // editing. This is the same rule set that submit validates against.
                __builder2.AddComponentParameter(18, "Options", new Action<global::FluentValidation.Internal.ValidationStrategy<object>>(options => options.IncludeRuleSets(new string[]{
                    _specialty
                })));
                // The captured instance is what OnClick_Submit calls to validate, so a submit
                // relies on the form having rendered at least once.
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
                __builder2.OpenElement(29, "div");
                // Gutter row for the fields. Each cell below is either col-12 (full width) or
                // col-6 (half width), so the four lab values sit two to a row.
                __builder2.AddAttribute(30, "class", "row gx-2 gy-2");
                __builder2.OpenElement(31, "div");
                __builder2.AddAttribute(32, "class", "col-12");
                // Sample number input, with a scan button laid over its right edge inside the same
                // relative container.
                __builder2.AddMarkupContent(33, "<label class=\"form-label\">采样编号</label>\r\n                                        ");
                __builder2.OpenElement(34, "div");
                __builder2.AddAttribute(35, "class", "position-relative input_unit");
                __builder2.OpenComponent<global::Blazorise.TextEdit>(36);
                __builder2.AddComponentParameter(37, "Placeholder", "请录入采样编号");
                __builder2.AddComponentParameter(38, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_model.JY_SampleCode));
                // Two-way binding: the changed text is written into _model.JY_SampleCode, and the
                // component re-renders through the event callback.
                __builder2.AddComponentParameter(39, "TextChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_SampleCode = __value, _model.JY_SampleCode))));
                // The expression identifies the bound field to the edit context, so the validation
                // message below attaches to the same field.
                __builder2.AddComponentParameter(40, "TextExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => _model.JY_SampleCode));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(41, "\r\n                                            ");
                __builder2.OpenElement(42, "button");
                // A plain button type keeps the click from submitting the enclosing form, which a
                // button inside a form does by default.
                __builder2.AddAttribute(43, "type", "button");
                __builder2.AddAttribute(44, "class", "position-absolute top-50 end-0 translate-middle-y input_scancode");
                // The type argument is not used by the handler; the scanned text always goes to
                // the sample code field.
                __builder2.AddAttribute(45, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_ScanSampleCode(null)));
                __builder2.AddMarkupContent(46, "<i class=\"bi bi-qr-code-scan\"></i>");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(47, "\r\n                                        ");
                // Shows whatever messages the edit context holds for JY_SampleCode. The helper
                // infers string from the expression's type.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_0<System.String>(__builder2, 48, 49, () => _model.JY_SampleCode);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(50, "\r\n\r\n                                    ");
                __builder2.OpenElement(51, "div");
                __builder2.AddAttribute(52, "class", "col-6");
                __builder2.OpenComponent<sysaRen.Mobile.Components.Module.LabelExPE>(53);
                __builder2.AddComponentParameter(54, "Text", "丙氨酸氨基转移酶");
                // Shows the value from the previous exam next to the input. When there is no
                // previous exam the label gets null.
                __builder2.AddComponentParameter(55, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.JY_02));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(56, "\r\n                                        ");
                __builder2.OpenElement(57, "div");
                __builder2.AddAttribute(58, "class", "position-relative input_unit");
                // The alanine aminotransferase input passes 1 as Decimals and binds a nullable
                // decimal, whereas the haemoglobin input further down passes 0 and binds a
                // nullable int.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateInputExNumber_1<System.Nullable<decimal>>(__builder2, 59, 60, 1, 61, _model.JY_02, 62, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<decimal>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_02 = __value, _model.JY_02)));
                __builder2.AddMarkupContent(63, "\r\n                                            ");
                // The unit text is static markup placed over the input; it is not part of the
                // bound value.
                __builder2.AddMarkupContent(64, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">U/L</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(65, "\r\n                                        ");
                // Message helper for JY_02; the decimal? type comes from the lambda, matching the
                // input above.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_2<System.Nullable<decimal>>(__builder2, 66, 67, () => _model.JY_02);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(68, "\r\n                                    ");
                __builder2.OpenElement(69, "div");
                __builder2.AddAttribute(70, "class", "col-6");
                __builder2.OpenComponent<sysaRen.Mobile.Components.Module.LabelExPE>(71);
                __builder2.AddComponentParameter(72, "Text", "胆红素");
                __builder2.AddComponentParameter(73, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.JY_03));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(74, "\r\n                                        ");
                __builder2.OpenElement(75, "div");
                __builder2.AddAttribute(76, "class", "position-relative input_unit");
                // The bilirubin value JY_03 follows the same pattern as JY_02: one decimal place,
                // and the previous exam's value on the label.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateInputExNumber_3<System.Nullable<decimal>>(__builder2, 77, 78, 1, 79, _model.JY_03, 80, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<decimal>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_03 = __value, _model.JY_03)));
                __builder2.AddMarkupContent(81, "\r\n                                            ");
                __builder2.AddMarkupContent(82, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">μmol/L</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(83, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_4<System.Nullable<decimal>>(__builder2, 84, 85, () => _model.JY_03);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(86, "\r\n\r\n                                    ");
                __builder2.OpenElement(87, "div");
                __builder2.AddAttribute(88, "class", "col-6");
                __builder2.OpenComponent<sysaRen.Mobile.Components.Module.LabelExPE>(89);
                __builder2.AddComponentParameter(90, "Text", "血红蛋白");
                __builder2.AddComponentParameter(91, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.JY_51));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(92, "\r\n                                        ");
                __builder2.OpenElement(93, "div");
                __builder2.AddAttribute(94, "class", "position-relative input_unit");
                // Haemoglobin JY_51 is an int?, which matches passing 0 as Decimals.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateInputExNumber_5<System.Nullable<int>>(__builder2, 95, 96, 0, 97, _model.JY_51, 98, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<int>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_51 = __value, _model.JY_51)));
                __builder2.AddMarkupContent(99, "\r\n                                            ");
                __builder2.AddMarkupContent(100, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">g/L</small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(101, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_6<System.Nullable<int>>(__builder2, 102, 103, () => _model.JY_51);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(104, "\r\n\r\n                                    ");
                __builder2.OpenElement(105, "div");
                __builder2.AddAttribute(106, "class", "col-6");
                __builder2.OpenComponent<sysaRen.Mobile.Components.Module.LabelExPE>(107);
                __builder2.AddComponentParameter(108, "Text", "乙肝表面抗原");
                __builder2.AddComponentParameter(109, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Object>(_model.Ex_PE_Last?.JY_52));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(110, "\r\n                                        ");
                __builder2.OpenElement(111, "div");
                __builder2.AddAttribute(112, "class", "position-relative input_unit");
                // The hepatitis B surface antigen choice comes from the SPE symptom dictionary.
                // Its "无需检查" text is passed as a separate option label.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateInputExRadio_7<System.Nullable<int>>(__builder2, 113, 114, "乙肝表面抗原", 115, "无需检查", 116, sysaRen.Mobile.Class.Helper.DictHelper.GetSymptoms("SPE", "SYMPTOM_JY_乙肝表面抗原", false), 117, _model.JY_52, 118, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Nullable<int>>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_52 = __value, _model.JY_52)));
                __builder2.AddMarkupContent(119, "\r\n                                            ");
                __builder2.AddMarkupContent(120, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(121, "\r\n                                        ");
                // The message type is int? because JY_52 is bound as int? by the radio input
                // above.
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_8<System.Nullable<int>>(__builder2, 122, 123, () => _model.JY_52);
                __builder2.CloseElement();
                // The report scan block needs both the quick-setup flag and a loaded record. Its
                // Guid is what ties an uploaded file to this exam, so with an empty Guid there is
                // nothing to attach to.
                if (sysaRen.Mobile.Class.Helper.ConfigFileHelper.gQuickSetup.IsReportScanUpload && _model.Guid != Guid.Empty)
                {
                    // This block exists only while the condition above holds, so _docScanButton is
                    // assigned only in that case.
                    __builder2.OpenElement(124, "div");
                    __builder2.AddAttribute(125, "class", "col-12");
                    __builder2.AddMarkupContent(126, "<label class=\"form-label\">血常规报告</label>\r\n                                            ");
                    __builder2.OpenComponent<sysaRen.Mobile.Components.Module.DocScanButton>(127);
                    __builder2.AddComponentParameter(128, "Type", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(2));
                    __builder2.AddComponentParameter(129, "PEGuid", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Guid>(_model.Guid));
                    // Scanning a report is blocked whenever the loaded record has a tip message,
                    // matching the footer's view of the record.
                    __builder2.AddComponentParameter(130, "Disabled", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(!string.IsNullOrEmpty(_tipMessage)));
                    // The capture lets OnClick_Submit read the button's FilePath and ask it to
                    // show its own message.
                    __builder2.AddComponentReferenceCapture(131, (__value) => {
                        _docScanButton = (sysaRen.Mobile.Components.Module.DocScanButton)__value;
                    }
                    );
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                // The separator is static markup and renders whether or not the report block above
                // did.
                __builder2.AddMarkupContent(132, "<hr class=\"line\">\r\n                                    ");
                __builder2.OpenElement(133, "div");
                __builder2.AddAttribute(134, "class", "col-12");
                __builder2.AddMarkupContent(135, "<label class=\"form-label\">检查情况</label>\r\n                                        ");
                __builder2.OpenElement(136, "div");
                __builder2.AddAttribute(137, "class", "position-relative input_unit");
                // Opened directly with int because JY_Situation is a plain int. Unlike the
                // hepatitis B radio, no inference helper is needed and no placeholder text is
                // passed.
                __builder2.OpenComponent<sysaRen.Mobile.Components.Module.InputExRadio<System.Int32>>(138);
                __builder2.AddComponentParameter(139, "Title", "检查情况");
                // Exam status choices come from the general dictionary. The value 10 used above
                // must exist among them for a loaded record to show a selection.
                __builder2.AddComponentParameter(140, "SelectItems", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.List<sysaRen.Mobile.Class.Entity.Struct.SelectItem>>(sysaRen.Mobile.Class.Helper.DictHelper.GetSymptoms("GEN", "检查情况", false)));
                __builder2.AddComponentParameter(141, "Value", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(_model.JY_Situation));
                // Choosing a status writes JY_Situation, and that value decides at submit whether
                // the field rules run.
                __builder2.AddComponentParameter(142, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.Int32>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Int32>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_Situation = __value, _model.JY_Situation))));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(143, "\r\n                                            ");
                __builder2.AddMarkupContent(144, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(145, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_9<System.Int32>(__builder2, 146, 147, () => _model.JY_Situation);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(148, "\r\n\r\n                                    ");
                __builder2.OpenElement(149, "div");
                __builder2.AddAttribute(150, "class", "col-12");
                __builder2.AddMarkupContent(151, "<label class=\"form-label\">其他说明</label>\r\n                                        ");
                // The free-text note is bound the same way as the sample number, with its own
                // expression and validation message.
                __builder2.OpenComponent<global::Blazorise.MemoEdit>(152);
                __builder2.AddComponentParameter(153, "Placeholder", "请输入其他说明");
                __builder2.AddComponentParameter(154, "Text", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_model.JY_Description));
                __builder2.AddComponentParameter(155, "TextChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => _model.JY_Description = __value, _model.JY_Description))));
                __builder2.AddComponentParameter(156, "TextExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Linq.Expressions.Expression<System.Func<System.String>>>(() => _model.JY_Description));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(157, "\r\n                                        ");
                __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室.TypeInference.CreateValidationMessage_10<System.String>(__builder2, 158, 159, () => _model.JY_Description);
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
            __builder.AddMarkupContent(160, "\r\n\r\n");
            // The footer sits outside the wrapper and the form. It receives the scan, student-pick
            // and submit callbacks, plus the specialty and the tip message.
            __builder.OpenComponent<global::sysaRen.Mobile.Components.Pages.体检中心._Footer_PE>(161);
            // The footer's scan button passes an empty code so the camera popup opens.
            // StudentOnClick instead supplies the chosen code directly.
            __builder.AddComponentParameter(162, "ScanCodeOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_ScanCode(""))));
            // A picked student's code goes through the same lookup as a scanned one. A null or
            // empty string falls through to the camera popup.
            __builder.AddComponentParameter(163, "StudentOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<System.String>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, OnClick_ScanCode)));
            __builder.AddComponentParameter(164, "Specialty", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_specialty));
            // Submit is wrapped in a lambda, so the footer's mouse event argument is dropped and
            // OnClick_Submit takes no parameters.
            __builder.AddComponentParameter(165, "SubmitOnClick", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::Microsoft.AspNetCore.Components.EventCallback<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_Submit())));
            // The footer gets the same tip text that disables the report scan button, so both
            // reflect the result of the last CheckPE call.
            __builder.AddComponentParameter(166, "TipMessage", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(_tipMessage));
            __builder.CloseComponent();
        }
        #pragma warning restore 1998

    /// <summary>
    /// Runs once when the page is created. The awaited base call in ComponentBase finishes at once,
    /// so InitModel sets _model and _editContext before the first render. The code parameter is
    /// read from the full current URI. For example, a code parameter of ABC is passed to
    /// OnClick_ScanCode as "ABC" and loaded just as a scan would be.
    /// </summary>
    protected async override Task OnInitializedAsync()
    {
        await base.OnInitializedAsync();
        // The model is reset before reading the query string, so a code in the address loads over
        // a blank form. Without a code the page starts empty.
        InitModel();
        //尝试从地址栏获取code参数
        var code = sysaRen.Mobile.Class.Helper.CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
        // When no code parameter is present, the page waits for a scan or a student pick from the
        // footer.
        if (!string.IsNullOrEmpty(code))
            await OnClick_ScanCode(code);
    }

    /// <summary>
    /// Resets the page to having no student loaded by replacing the tip, the model and its edit
    /// context together. Both OnInitializedAsync and OnClick_Refresh depend on all three changing
    /// at once.
    /// </summary>
    private void InitModel()
    {
        // Clearing the tip message re-enables the report scan button for the next record.
        _tipMessage = "";
        // A fresh model has an empty Guid, which both submit and the report block read as nothing
        // loaded.
        _model = new sysaRen.Mobile.Class.Model.Spe_PE();
        // Any new model needs its own edit context. A context built on the previous model would
        // keep its field states and messages.
        _editContext = new EditContext(_model);
    }

    /// <summary>
    /// Loads a student's record for this specialty. A null or empty code opens the camera popup
    /// first. A cancelled scan or a failed lookup leaves the current state alone. A success
    /// replaces the model, edit context and tip message, then re-renders. It is called from
    /// OnInitializedAsync with the query code, from the footer's two callbacks, and from
    /// OnClick_Submit after a successful post.
    /// </summary>
    private async Task OnClick_ScanCode(string code = "")
    {
        //扫码
        if (code is null || string.IsNullOrEmpty(code))
            code = await sysaRen.Mobile.Maui.ScanCodePopup.PopupScan();

        //扫码取消或者其他情况
        if (string.IsNullOrEmpty(code))
            return;

        // The lookup sends the specialty code and the student code. The result carries a status
        // code, a message and the record.
        sysaRen.Mobile.Class.Entity.Struct.BasicResult<sysaRen.Mobile.Class.Model.Spe_PE> result = await _httpClientExtension.API_SPE_Get(_specialty, code);
        // On any non-200 result the previously loaded record stays on screen, and only a toast
        // reports the server message.
        if (result.Code != 200)
        {
            // The toast shows the server's message text as it comes, with the same placement and
            // style as the other warnings on this page.
            _toastService.ShowToast(result.Message!, "bottom", "warning", 3000, true);
            return;
        }

        // On a 200 result the returned record becomes the single model that every input, the
        // summary card and the report block read from.
        _model = result.Data!;
        // A loaded record with status 0 is shown as 10, so a fresh record starts in the state that
        // turns on validation at submit. Any other value is kept as it came from the server.
        _model.JY_Situation = _model.JY_Situation == (int)sysaRen.Mobile.Class.Expansion.CheckSituation.未检 ? (int)sysaRen.Mobile.Class.Expansion.CheckSituation.正常 : _model.JY_Situation;
        // The model instance has been replaced, so the edit context must be rebuilt. Otherwise the
        // form and its validation messages would stay tied to the old object, and the validator
        // would check stale data.
        _editContext = new EditContext(_model);
        // A non-empty tip message marks this record as not open for this station. It disables the
        // report scan button and is handed to the footer.
        _tipMessage = sysaRen.Mobile.Class.Helper.CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
        // Called through InvokeAsync because this can resume after the native scan popup, outside
        // the component's render context.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Posts the current record as finished. The steps run in order: a record must be loaded, the
    /// lab rules must pass when the status is 正常, and any pending report file must be handled
    /// before the post. Each failing step returns early and leaves the form untouched. Only a 200
    /// reply clears the page and, if configured, reopens the scanner.
    /// </summary>
    private async Task OnClick_Submit()
    {
        // An empty Guid means no student record has been loaded yet, for example after a refresh
        // or a failed lookup. Posting would have nothing to update.
        if (_model.Guid == System.Guid.Empty)
        {
            // Warns and stops before any validation or network call.
            _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning", 3000, true);
            return;
        }

        // Field rules run only when the exam status is 10. Any other status is submitted without
        // checking the lab values. The rule set is limited to the current specialty, the same one
        // the validator component uses.
        bool isValid = _model.JY_Situation != (int)sysaRen.Mobile.Class.Expansion.CheckSituation.正常 ? true : await _fluentValidationValidator.ValidateAsync(options => options.IncludeRuleSets(_specialty));
        // A failed check stops without a toast; the form's validation messages show what needs
        // fixing.
        if (!isValid)
            return;

        // The scan button exists only when the report block below is rendered, so the reference
        // can be null. If it holds a file path, submission stops here and the button shows its own
        // message instead of posting.
        if (!string.IsNullOrEmpty(_docScanButton?.FilePath))
        {
            // This is reached only with a non-null reference: a null button gives a null FilePath,
            // and the check above then fails.
            await _docScanButton.ShowValidMessage();
            return;
        }

        // Posts with the 已检 submit status, the specialty code, the current model and true as the
        // last argument.
        var result = await _httpClientExtension.API_SPE_Post((int)sysaRen.Mobile.Class.Expansion.EnumSubmitStatus.已检, _specialty, _model, true);
        // A failed post keeps the loaded record and the entered values on screen, so the same data
        // can be sent again.
        if (result.Code != 200)
        {
            _toastService.ShowToast(result.Message!, "bottom", "warning", 3000, true);
            return;
        }

        // The success toast is raised before the reset, so it is already showing while the form
        // clears.
        _toastService.ShowToast("体检信息提交成功！", "bottom", "success", 3000, true);
        // The form is cleared before the scanner may reopen. This way a cancelled scan leaves an
        // empty form rather than the record that was just submitted.
        await OnClick_Refresh();
        // With auto-open on, staff go straight to the next student after each successful submit.
        // An empty code forces the scan popup.
        if (sysaRen.Mobile.Class.Helper.ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            await OnClick_ScanCode("");
        return;
    }

    /// <summary>
    /// Clears the page and re-renders. It is used by the header refresh icon and after a successful
    /// submit. Afterwards _tipMessage is empty and the form shows no record.
    /// </summary>
    private async Task OnClick_Refresh()
    {
        // Refresh drops the loaded record entirely, including its Guid. Submit will then refuse
        // until a new student is scanned.
        InitModel();
        // InvokeAsync keeps the render on the component's context whether this runs from a UI
        // click or after a submit.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Fills only the sample number from a camera scan; the student record, Guid and edit context
    /// stay unchanged. It makes no render call itself, because the button's event callback
    /// re-renders the component once the returned task finishes.
    /// </summary>
    private async Task OnClick_ScanSampleCode(int? type)
    {
        //扫码
        var code = await sysaRen.Mobile.Maui.ScanCodePopup.PopupScan();

        //扫码取消或者其他情况
        if (string.IsNullOrEmpty(code))
            return;

        // Only a non-empty scan result overwrites the sample number. A cancelled scan keeps
        // whatever was typed.
        _model.JY_SampleCode = code;
        return;
    }

        /// <summary>
        /// The framework sets injected properties before OnInitializedAsync runs; the
        /// null-forgiving default only satisfies nullable checks until then.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.BackNavigationService _backNavigationService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.LoadingService _loadingService { get; set; } = null!;
        /// <summary>
        /// Shows the warning and success messages for lookups and submits.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.ToastService _toastService { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
        /// <summary>
        /// Supplies API_SPE_Get and API_SPE_Post, both called with _specialty.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private sysaRen.Mobile.Class.Expansion.HttpClientExtension _httpClientExtension { get; set; } = null!;
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; } = null!;
        /// <summary>
        /// Only its Uri is read, to pull the code parameter at start.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.AspNetCore.Components.NavigationManager _navigationManager { get; set; } = null!;

        /// <summary>
        /// Null until the report block first renders, and that block renders only with the
        /// quick-setup flag on and a record loaded. Submit therefore reads it through a
        /// null-conditional.
        /// </summary>
        private sysaRen.Mobile.Components.Module.DocScanButton _docScanButton;
        /// <summary>
        /// Set in InitModel and after each successful lookup. The form rebinds to whichever
        /// instance is current at the next render.
        /// </summary>
        private EditContext _editContext;
        /// <summary>
        /// Null until the form first renders. OnClick_Submit calls it whenever the status is 正常.
        /// </summary>
        private global::Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator;
        /// <summary>
        /// The specialty code drives the title, the validation rule set, the API calls, the record
        /// check and the footer. All of them must agree on this one value.
        /// </summary>
        private string _specialty = "JY";
        /// <summary>
        /// Empty means the record is open: the report scan button is enabled and the footer gets no
        /// tip. It is set by CheckPE after a lookup and cleared by InitModel.
        /// </summary>
        private string _tipMessage = "";
        /// <summary>
        /// Starts as an empty record so the form can render before any scan. Its Guid is treated as
        /// "nothing loaded" by submit and by the report block.
        /// </summary>
        private sysaRen.Mobile.Class.Model.Spe_PE _model = new sysaRen.Mobile.Class.Model.Spe_PE();
    }
}
namespace __Blazor.sysaRen.Mobile.Components.Pages.体检中心.学生健康体检._实验室
{
    /// <summary>
    /// Static helpers that open each generic input or message component with TValue taken from the
    /// argument types, so BuildRenderTree need not spell out the type. Each takes the builder, the
    /// component's sequence number and one sequence number per parameter, in the order the
    /// parameters are added.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a ValidationMessage whose For expression picks the model field. The sample number
        /// uses it with TValue string.
        /// </summary>
        public static void CreateValidationMessage_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Opens InputExNumber with Decimals, Value and ValueChanged. With TValue decimal? it
        /// serves the JY_02 input, which passes 1 for Decimals.
        /// </summary>
        public static void CreateInputExNumber_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Decimals", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for JY_02, inferred as decimal?.
        /// </summary>
        public static void CreateValidationMessage_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Same shape as CreateInputExNumber_1, used for JY_03 with decimal? and one decimal place.
        /// </summary>
        public static void CreateInputExNumber_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Decimals", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for JY_03.
        /// </summary>
        public static void CreateValidationMessage_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Number helper used for JY_51, where TValue is int? and Decimals is 0.
        /// </summary>
        public static void CreateInputExNumber_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Int32 __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExNumber<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Decimals", __arg0);
        __builder.AddComponentParameter(__seq1, "Value", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for JY_51, inferred as int?.
        /// </summary>
        public static void CreateValidationMessage_6<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Opens InputExRadio with a title, placeholder text, dictionary items, a value and a
        /// change callback. JY_52 uses it with int?, and the PlaceHolder parameter receives the
        /// option label passed in from BuildRenderTree.
        /// </summary>
        public static void CreateInputExRadio_7<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.Collections.Generic.List<global::sysaRen.Mobile.Class.Entity.Struct.SelectItem> __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4)
        {
        __builder.OpenComponent<global::sysaRen.Mobile.Components.Module.InputExRadio<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Title", __arg0);
        __builder.AddComponentParameter(__seq1, "PlaceHolder", __arg1);
        __builder.AddComponentParameter(__seq2, "SelectItems", __arg2);
        __builder.AddComponentParameter(__seq3, "Value", __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for JY_52.
        /// </summary>
        public static void CreateValidationMessage_8<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for the exam status, with TValue int.
        /// </summary>
        public static void CreateValidationMessage_9<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Message helper for the note field, with TValue string.
        /// </summary>
        public static void CreateValidationMessage_10<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg0)
        {
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "For", __arg0);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
