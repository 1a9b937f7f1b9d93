/*
 * A Blazor page for recording one student's oral exam. OnInitializedAsync starts with an empty
 * model and, when the URL carries a code query parameter, loads that student through
 * OnClick_ScanCode. Three pieces of state move together: _model (the exam record), _editContext
 * (built on that exact instance) and _tooths (the tooth-position grid). The user edits radio
 * selectors, count inputs and a tooth grid. Tapping a tooth opens Keyboard_Tooth, and its
 * KeyOnClick callback writes into _tooths and recomputes the six counts. OnClick_Submit validates,
 * serializes _tooths into the model and posts it, then resets the page and can reopen the scanner.
 */
namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    [Microsoft.AspNetCore.Components.Route("/学生健康体检/_口腔")]
    public class _口腔 : Microsoft.AspNetCore.Components.ComponentBase
    {
        #region —— Component ——
        [Microsoft.AspNetCore.Components.Inject]
        private Class.Expansion.BackNavigationService _backNavigationService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Class.Expansion.LoadingService _loadingService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Class.Expansion.ToastService _toastService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Class.Expansion.HttpClientExtension _httpClientExtension { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.NavigationManager _navigationManager { get; set; } = null!;

        // 组件全局字段
        private string _specialty = "KQ";
        /// <summary>
        /// Footer hint text. It is cleared by InitModel and set from CheckPE after a student record
        /// loads.
        /// </summary>
        private string _tipMessage = "";
        /// <summary>
        /// Exam record bound to the form. It is replaced wholesale on each load, and an empty Guid
        /// means no student has been loaded yet.
        /// </summary>
        private Class.Model.Spe_PE _model = new();
        /// <summary>
        /// Must be rebuilt every time _model is replaced, because an EditContext tracks a single
        /// model instance. A stale one would validate and bind the old object.
        /// </summary>
        private Microsoft.AspNetCore.Components.Forms.EditContext _editContext = null!;
        #endregion

        #region —— 页面 ——
        // 口腔
        private Blazored.FluentValidation.FluentValidationValidator _fluentValidationValidator = null!;
        /// <summary>
        /// Tooth records grouped by Type (乳牙 and 恒牙 are looked up), each with per-SN State and
        /// Description. They are rendered as the tooth grid and serialized into KQ_QC_Details on
        /// submit.
        /// </summary>
        private List<Class.Entity.Struct.PETooth> _tooths = Class.Entity.Const.PE_Tooths;
        /// <summary>
        /// Filled by reference capture during rendering, so it is null until the keyboard component
        /// has rendered once; OnClick_Tooth therefore uses a null-conditional call.
        /// </summary>
        private Components.Module.Keyboard_Tooth _keyboard_Tooth = null!;
        #endregion

        #region —— 页面渲染 ——
        /// <summary>
        /// The render tree is built by hand, so each sequence number must stay a fixed literal for
        /// its position; the diff relies on them matching between renders.
        /// </summary>
        protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-pe-item");

            builder.OpenComponent<Components.Layout._Header>(3);
            // The page title is looked up from _specialty, which also names the validation rule
            // set and the API specialty.
            builder.AddComponentParameter(4, "Title", Class.Helper.DictHelper.ToSpecialtysName(_specialty));
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            // The header refresh button discards the loaded student and returns the page to its
            // empty state.
            builder.AddComponentParameter(6, "RefreshOnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(7, "main");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");

            builder.OpenComponent<Components.Module.Card_Spe_Student>(10);
            builder.AddComponentParameter(11, "Model", _model);
            builder.CloseComponent();

            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.EditForm>(12);
            // The form gets an EditContext rather than a Model, so swapping _editContext after a
            // load rebinds the whole form.
            builder.AddComponentParameter(13, "EditContext", _editContext);
            // The supplied context argument is ignored; RenderForm reads the component's fields
            // directly.
            builder.AddAttribute(14, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment<Microsoft.AspNetCore.Components.Forms.EditContext>)(context => RenderForm));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer_PE>(15);
            // The scan button passes an empty code so that OnClick_ScanCode opens the scanner
            // popup, while StudentOnClick supplies a code directly.
            builder.AddComponentParameter(16, "ScanCodeOnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_ScanCode("")));
            builder.AddComponentParameter(17, "StudentOnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
            builder.AddComponentParameter(18, "Specialty", _specialty);
            builder.AddComponentParameter(19, "SubmitOnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick_Submit));
            builder.AddComponentParameter(20, "TipMessage", _tipMessage);
            builder.CloseComponent();

            builder.OpenComponent<Components.Module.Keyboard_Tooth>(21);
            builder.AddComponentParameter(22, "KeyOnClick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<ValueTuple<string, int, string, string>>(this, OnClick_ToothKey));
            // The captured instance is what OnClick_Tooth opens.
            builder.AddComponentReferenceCapture(23, value => _keyboard_Tooth = (Components.Module.Keyboard_Tooth)value);
            builder.CloseComponent();
        }
        /// <summary>
        /// 体检表单
        /// </summary>
        /// <param name="builder"></param>
        private void RenderForm(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
        {
            // The validator runs only the rule set named by _specialty ("KQ"), both here and in
            // the explicit check during submit.
            builder.OpenComponent<Blazored.FluentValidation.FluentValidationValidator>(0);
            builder.AddComponentParameter(1, "Options", new System.Action<FluentValidation.Internal.ValidationStrategy<object>>(options => options.IncludeRuleSets(_specialty)));
            // OnClick_Submit calls ValidateAsync on this captured reference.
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

            // Each field passes an expression (for its ValidationMessage), the current value and a
            // setter that writes back into _model. The outer sequence keeps every call distinct.
            RenderRadio(builder, 13, "牙齿", "SPE", "SYMPTOM_KQ_牙齿", () => _model.KQ_01, _model.KQ_01, value => _model.KQ_01 = value);
            RenderRadio(builder, 14, "牙周", "SPE", "SYMPTOM_KQ_牙周", () => _model.KQ_02, _model.KQ_02, value => _model.KQ_02 = value);
            RenderRadio(builder, 15, "齿列", "SPE", "SYMPTOM_KQ_齿列", () => _model.KQ_51, _model.KQ_51, value => _model.KQ_51 = value);
            RenderRadio(builder, 16, "氟斑牙", "SPE", "SYMPTOM_KQ_氟斑牙", () => _model.KQ_52, _model.KQ_52, value => _model.KQ_52 = value);

            // 龋失补选择
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "pe_tooth");
            builder.AddMarkupContent(19, "<div class=\"pe_item_badge w-100 pt-1 pb-3\"><hr><span class=\"badge rounded-pill\">龋失补选择</span></div>");
            // The four quadrant rows take PE_ToothPositions entries 0 to 3. The last argument is
            // the tooth number after which a spacer is drawn; for example, in the upper-right row
            // the gap follows tooth 15.
            RenderToothRow(builder, 20, "pe_tooth_item pb-2", "右上", Class.Entity.Const.PE_ToothPositions[0], 15);
            RenderToothRow(builder, 21, "pe_tooth_item pb-2", "左上", Class.Entity.Const.PE_ToothPositions[1], 24);
            RenderToothRow(builder, 22, "pe_tooth_item pb-2", "左下", Class.Entity.Const.PE_ToothPositions[2], 34);
            // The last row omits the pb-2 bottom padding.
            RenderToothRow(builder, 23, "pe_tooth_item", "右下", Class.Entity.Const.PE_ToothPositions[3], 45);
            builder.CloseElement();

            // 乳牙
            builder.AddMarkupContent(24, "<div class=\"pe_item_badge w-100 pt-1\"><hr><span class=\"badge rounded-pill\">乳牙</span></div>");
            // The label shows the previous exam's value. It is null when Ex_PE_Last is absent,
            // because of the null-conditional access.
            RenderNumber(builder, 25, "龋", _model.Ex_PE_Last?.KQ_11_D, () => _model.KQ_11_D, _model.KQ_11_D, value => _model.KQ_11_D = value);
            RenderNumber(builder, 26, "失", _model.Ex_PE_Last?.KQ_11_M, () => _model.KQ_11_M, _model.KQ_11_M, value => _model.KQ_11_M = value);
            RenderNumber(builder, 27, "补", _model.Ex_PE_Last?.KQ_11_F, () => _model.KQ_11_F, _model.KQ_11_F, value => _model.KQ_11_F = value);

            // 恒牙
            builder.AddMarkupContent(28, "<div class=\"pe_item_badge w-100 pt-1\"><hr><span class=\"badge rounded-pill\">恒牙</span></div>");
            RenderNumber(builder, 29, "龋", _model.Ex_PE_Last?.KQ_12_D, () => _model.KQ_12_D, _model.KQ_12_D, value => _model.KQ_12_D = value);
            RenderNumber(builder, 30, "失", _model.Ex_PE_Last?.KQ_12_M, () => _model.KQ_12_M, _model.KQ_12_M, value => _model.KQ_12_M = value);
            RenderNumber(builder, 31, "补", _model.Ex_PE_Last?.KQ_12_F, () => _model.KQ_12_F, _model.KQ_12_F, value => _model.KQ_12_F = value);

            builder.AddMarkupContent(32, "<hr class=\"line\">");
            // Unlike the symptom radios, this one draws its options from the GEN category.
            RenderRadio(builder, 33, "检查情况", "GEN", "检查情况", () => _model.KQ_Situation, _model.KQ_Situation, value => _model.KQ_Situation = value);

            // 其他说明
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "col-12");
            builder.AddMarkupContent(36, "<label class=\"form-label\">其他说明</label>");
            // Two-way binding is done by hand: Text carries the value, TextChanged writes it back,
            // and TextExpression ties the field to validation.
            builder.OpenComponent<Blazorise.MemoEdit>(37);
            builder.AddComponentParameter(38, "Placeholder", "请输入其他说明");
            builder.AddComponentParameter(39, "Text", _model.KQ_Description);
            builder.AddComponentParameter(40, "TextChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, value => _model.KQ_Description = value));
            builder.AddComponentParameter(41, "TextExpression", (System.Linq.Expressions.Expression<System.Func<string>>)(() => _model.KQ_Description));
            builder.CloseComponent();
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<string>>(42);
            builder.AddComponentParameter(43, "For", (System.Linq.Expressions.Expression<System.Func<string>>)(() => _model.KQ_Description));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        /// <summary>
        /// 下拉选择项
        /// </summary>
        private void RenderRadio<TValue>(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, int sequence, string title, string category, string symptomKey, System.Linq.Expressions.Expression<System.Func<TValue>> field, TValue value, System.Action<TValue> valueChanged)
        {
            // The region gives this helper its own sequence space, so the inner numbers 0 to 12
            // can repeat across calls without clashing.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.AddMarkupContent(2, $"<label class=\"form-label\">{title}</label>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "position-relative input_unit");
            builder.OpenComponent<Components.Module.InputExRadio<TValue>>(5);
            builder.AddComponentParameter(6, "Title", title);
            builder.AddComponentParameter(7, "SelectItems", Class.Helper.DictHelper.GetSymptoms(category, symptomKey, false));
            // ValueChanged is an EventCallback on this component, so each change runs the setter
            // and then re-renders the page.
            builder.AddComponentParameter(8, "Value", value);
            builder.AddComponentParameter(9, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<TValue>(this, valueChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(10, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
            builder.CloseElement();
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<TValue>>(11);
            // This shows the validation message for the bound model field.
            builder.AddComponentParameter(12, "For", field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
        /// <summary>
        /// 龋失补数量输入项
        /// </summary>
        private void RenderNumber(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, int sequence, string text, object? lastValue, System.Linq.Expressions.Expression<System.Func<int?>> field, int? value, System.Action<int?> valueChanged)
        {
            // The region scheme is the same as in RenderRadio, so several count inputs can share
            // the inner sequence numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-4");
            builder.OpenComponent<Components.Module.LabelExPE>(2);
            builder.AddComponentParameter(3, "Text", text);
            // This is the previous exam's count, shown beside the label for comparison.
            builder.AddComponentParameter(4, "Value", lastValue);
            builder.CloseComponent();
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "position-relative input_unit");
            builder.OpenComponent<Components.Module.InputExNumber<int?>>(7);
            // Negative tooth counts are disallowed at the input.
            builder.AddComponentParameter(8, "IsAllowNegative", false);
            builder.AddComponentParameter(9, "Value", value);
            builder.AddComponentParameter(10, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int?>(this, valueChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2 small\">颗</small>");
            builder.CloseElement();
            builder.OpenComponent<Microsoft.AspNetCore.Components.Forms.ValidationMessage<int?>>(12);
            builder.AddComponentParameter(13, "For", field);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }
        /// <summary>
        /// 牙位行
        /// </summary>
        private void RenderToothRow(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder, int sequence, string cssClass, string position, int[] positions, int gapAfter)
        {
            // The same region scheme lets all four quadrant rows reuse the inner sequence numbers.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", cssClass);
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "row d-flex");
            builder.AddMarkupContent(4, $"<span class=\"badge\">{position}</span>");
            // For each tooth number, the stored record is looked up and its description sets both
            // the button text and its CSS class.
            foreach (int sn in positions)
            {
                var item = Class.Helper.CommandHelper.GetPETooth(_tooths, sn);
                string text = Class.Helper.CommandHelper.GetPETooth_Des(item);
                string css = "rounded-s " + Class.Helper.CommandHelper.GetPETooth_Css(text);
                builder.OpenComponent<Blazorise.Button>(5);
                builder.AddComponentParameter(6, "Class", css);
                // Each foreach iteration captures its own sn, so every button opens the keyboard
                // for its own tooth.
                builder.AddComponentParameter(7, "Clicked", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => OnClick_Tooth(sn)));
                // The button shows the recorded description when there is one; otherwise it shows
                // the tooth number.
                builder.AddAttribute(8, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(content => content.AddContent(0, !string.IsNullOrEmpty(text) ? text : (object)sn)));
                builder.CloseComponent();
                // The spacer markup follows only the tooth equal to gapAfter.
                if (sn == gapAfter)
                {
                    builder.AddMarkupContent(9, "<i></i>");
                }
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
        #endregion

        #region —— 重写方法 ——
        /// <summary>
        /// No await yields before InitModel runs, so _editContext exists before the first render
        /// gives EditForm its context.
        /// </summary>
        protected override async System.Threading.Tasks.Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // The page starts from an empty model, and the query code below may then replace it.
            InitModel();

            // 扫码体检 跳转携带url参数
            string code = Class.Helper.CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
            // When a code arrives in the URL, the record loads without showing the scanner.
            if (!string.IsNullOrEmpty(code))
            {
                await OnClick_ScanCode(code);//附带自动获取登记申请信息
            }
        }
        #endregion

        #region —— 自定义方法 ——  
        /// <summary>
        /// This resets all shared state together: hint, model, tooth grid (back to the default
        /// constant list) and a fresh EditContext for the new model.
        /// </summary>
        private void InitModel()
        {
            _tipMessage = "";
            _model = new Class.Model.Spe_PE();
            _tooths = Class.Entity.Const.PE_Tooths;
            _editContext = new Microsoft.AspNetCore.Components.Forms.EditContext(_model);
        }
        /// <summary>
        /// 扫码处理
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        private async System.Threading.Tasks.Task OnClick_ScanCode(string? code = "")
        {
            // With no code supplied, the scanner popup is opened and its result used.
            if (string.IsNullOrEmpty(code))
            {
                code = await Maui.ScanCodePopup.PopupScan();//弹出扫码页面   
            }
            // 如果code为空或者null，则返回
            if (string.IsNullOrEmpty(code))
            {
                // A cancelled or empty scan leaves the current page state untouched.
                return;
            }

            var result = await _httpClientExtension.API_SPE_Get(_specialty, code);
            // On any non-200 response, the server message is shown as a toast and the previous
            // model stays loaded.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning");
                return;
            }
            // A 200 response is expected to carry Data.
            _model = result.Data!;
            // The saved tooth grid is restored from KQ_QC_Details JSON, or the default grid is
            // used when none was stored.
            _tooths = string.IsNullOrEmpty(_model.KQ_QC_Details) ? Class.Entity.Const.PE_Tooths : Class.Helper.JsonHelper.Deserialize<List<Class.Entity.Struct.PETooth>>(_model.KQ_QC_Details)!;
            // Null fields default to 0, so each selector and count input starts with a concrete
            // value; for example, a missing KQ_11_D shows 0.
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
            // A not-yet-examined situation (未检) is preset to normal (正常), which also makes submit
            // run validation; any other recorded situation is kept.
            _model.KQ_Situation = _model.KQ_Situation == (int)Class.Expansion.CheckSituation.未检 ? (int)Class.Expansion.CheckSituation.正常 : _model.KQ_Situation;
            // A new EditContext is needed because _model is a new instance.
            _editContext = new Microsoft.AspNetCore.Components.Forms.EditContext(_model);
            _tipMessage = Class.Helper.CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
            // This forces a re-render through the renderer's dispatcher, whether the call came
            // from initialization or from an event.
            await this.InvokeAsync(StateHasChanged);
        }
        /// <summary>
        /// 体检提交处理
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task OnClick_Submit()
        {
            // An empty Guid means no student record is loaded, so there is nothing to post.
            if (_model.Guid == System.Guid.Empty)
            {
                _toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning");
                return;
            }
            // Validation runs only when the situation is 正常; any other situation is posted without
            // running the KQ rules.
            if (_model.KQ_Situation == (int)Class.Expansion.CheckSituation.正常)
            {
                if (!await _fluentValidationValidator!.ValidateAsync(options =>
                {
                    options.IncludeRuleSets(_specialty);
                })) return;
            }

            // The tooth grid is stored in the model just before posting, so edits made through the
            // keyboard are included.
            _model.KQ_QC_Details = Class.Helper.JsonHelper.Serialize(_tooths); //更新牙齿记录
            var result = await _httpClientExtension.API_SPE_Post((int)Class.Enum.PostTypeEum.更新登记, _specialty, _model);
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning");
                return;
            }
            _toastService.ShowToast("体检信息提交成功！", "bottom", "success");
            // After a successful post the page is cleared, and the scanner reopens when the
            // quick-setup option asks for it.
            await OnClick_Refresh();
            if (Class.Helper.ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
            {
                await OnClick_ScanCode();
            }
        }
        /// <summary>
        /// 刷新页面处理
        /// </summary>
        /// <returns></returns>
        private async System.Threading.Tasks.Task OnClick_Refresh()
        {
            // The EventCallback would re-render anyway, but this path is also called from submit,
            // so the refresh is requested explicitly.
            InitModel();
            await this.InvokeAsync(StateHasChanged);
        }
        private void OnClick_Tooth(int sn)
        {
            // Nothing happens if the keyboard has not rendered yet.
            _keyboard_Tooth?.ShowOffcanvas(sn);
        }
        /// <summary>
        /// The tuple holds (type, tooth number, state, description). The tooth number is first
        /// cleared in both the 乳牙 and 恒牙 groups, so one position carries a state in at most one
        /// group. For example, choosing 恒牙 for a tooth marked in 乳牙 empties the 乳牙 entry.
        /// </summary>
        private void OnClick_ToothKey(ValueTuple<string, int, string, string> value)
        {
            string[] types = { "乳牙", "恒牙" };
            foreach (var type in types)
            {
                var item = _tooths.Find(w => w.Type == type)?.Items.Find(w => w.SN == value.Item2);
                if (item != null)
                {
                    item.State = "";
                    item.Description = "";
                }
            }
            // If the chosen type has no group, or the group has no such tooth, the tooth is only
            // cleared.
            var tooth = _tooths.Find(w => w.Type == value.Item1)?.Items.Find(w => w.SN == value.Item2);
            if (tooth != null)
            {
                tooth.State = value.Item3;
                tooth.Description = value.Item4;
            }
            // All six counts are recomputed from the grid and overwrite any typed values:
            // lowercase d, m and f count 乳牙 states, and uppercase D, M and F count 恒牙 states.
            _model.KQ_11_D = Class.Helper.CommandHelper.CountPETooth(_tooths, "乳牙", "d");
            _model.KQ_11_M = Class.Helper.CommandHelper.CountPETooth(_tooths, "乳牙", "m");
            _model.KQ_11_F = Class.Helper.CommandHelper.CountPETooth(_tooths, "乳牙", "f");

            _model.KQ_12_D = Class.Helper.CommandHelper.CountPETooth(_tooths, "恒牙", "D");
            _model.KQ_12_M = Class.Helper.CommandHelper.CountPETooth(_tooths, "恒牙", "M");
            _model.KQ_12_F = Class.Helper.CommandHelper.CountPETooth(_tooths, "恒牙", "F");
        }
        #endregion
    }
}
