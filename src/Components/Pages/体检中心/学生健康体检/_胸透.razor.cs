/*
 * Runs a single-specialty exam page for students, fixed to the specialty code in _specialty. A
 * record arrives either from a "code" query parameter at startup or from a scan. It is fetched
 * through API_SPE_Get, normalised, and bound to a hand-built form. On submit, the record is
 * validated against the rule set named by _specialty and posted as 已检. Every load and reset
 * replaces _model and rebuilds _editContext together, so the form, the validator and the footer
 * tip always follow the current record.
 */
using FluentValidation;
using FluentValidation.Internal;
using FluentValidation.Results;
using Blazored.FluentValidation;
using Blazorise;
using System.Linq.Expressions;
using System.Threading.Tasks;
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
using Microsoft.Maui.Graphics.Text;

namespace sysaRen.Mobile.Components.Pages.体检中心.学生健康体检
{
	/// <summary>
	/// Only authorized users reach this route; a "code" query parameter on it makes the page load
	/// that student's record straight away.
	/// </summary>
	[Authorize]
	[Route("/学生健康体检/_胸透")]
	public class _胸透 : ComponentBase
	{
		[Inject] private BackNavigationService _backNavigationService { get; set; } = null!;
		[Inject] private LoadingService _loadingService { get; set; } = null!;
		[Inject] private ToastService _toastService { get; set; } = null!;
		[Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
		[Inject] private HttpClientExtension _httpClientExtension { get; set; } = null!;
		[Inject] private IJSRuntime _jsRuntime { get; set; } = null!;
		[Inject] private NavigationManager _navigationManager { get; set; } = null!;

		// 变量区
		private readonly string _specialty = "XG";

		/// <summary>
		/// Footer hint text. CommandHelper.CheckPE sets it after each successful load, and
		/// InitModel clears it.
		/// </summary>
		private string _tipMessage = "";
		/// <summary>
		/// The current record. It is replaced as a whole on load and reset, and a Guid of
		/// Guid.Empty is what OnClick_Submit treats as "no student loaded".
		/// </summary>
		private Spe_PE _model = new();
		/// <summary>
		/// Must be rebuilt each time _model is replaced; otherwise the form and its validation
		/// messages would keep tracking the old object.
		/// </summary>
		private EditContext _editContext = null!;
		/// <summary>
		/// Set by the reference capture in BuildFormContent, so it stays null until the form has
		/// rendered at least once.
		/// </summary>
		private FluentValidationValidator _fluentValidationValidator = null!;

		// 页面布局
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "wrap");
			builder.AddAttribute(2, "id", "m-pe-item");

			builder.OpenComponent<_Header>(3);
			builder.AddComponentParameter(4, "Title", DictHelper.ToSpecialtysName(_specialty));
			builder.AddComponentParameter(5, "IsDisplayBack", true);
			// The header's refresh button discards the current record through OnClick_Refresh.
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
			// The EditContext argument is ignored. BuildFormContent binds straight to _model
			// fields, which works because _editContext wraps that same object.
			builder.AddComponentParameter(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();

			builder.OpenComponent<_Footer_PE>(15);
			// Passing an empty code makes OnClick_ScanCode open the scan popup. StudentOnClick
			// below instead supplies a code directly and skips the popup.
			builder.AddComponentParameter(16, "ScanCodeOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanCode("")));
			builder.AddComponentParameter(17, "StudentOnClick", EventCallback.Factory.Create<string>(this, OnClick_ScanCode));
			builder.AddComponentParameter(18, "Specialty", _specialty);
			builder.AddComponentParameter(19, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
			builder.AddComponentParameter(20, "TipMessage", _tipMessage);
			builder.CloseComponent();
		}

		// 表单内容
		private void BuildFormContent(RenderTreeBuilder builder)
		{
			builder.OpenComponent<FluentValidationValidator>(0);
			// Limits validation on this form to the rule set named by _specialty, matching the
			// rule set used on submit.
			builder.AddComponentParameter(1, "Options", (Action<ValidationStrategy<object>>)(options => { options.IncludeRuleSets(_specialty); }));
			// Stores the validator instance so OnClick_Submit can call ValidateAsync on it.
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

			// 诊断结果
			builder.OpenElement(13, "div");
			builder.AddAttribute(14, "class", "col-12");
			builder.AddMarkupContent(15, "<label class=\"form-label\">诊断结果</label>");
			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "position-relative input_unit");
			// This is the nullable int field, unlike the 检查情况 selector further down, which is a
			// plain int.
			builder.OpenComponent<InputExRadio<int?>>(18);
			builder.AddComponentParameter(19, "Title", "诊断结果");
			builder.AddComponentParameter(20, "SelectItems", DictHelper.GetSymptoms("SPE", "SYMPTOM_XG_诊断结果", false));
			builder.AddComponentParameter(21, "Value", _model.XG_01);
			// The callback writes into _model itself. Since the EditContext holds the same object,
			// the validator sees the new value without any copying.
			builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<int?>(this, value => _model.XG_01 = value));
			builder.CloseComponent();
			builder.AddMarkupContent(23, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
			builder.CloseElement();
			builder.OpenComponent<ValidationMessage<int?>>(24);
			// Links the message to XG_01 on the current model; this only resolves because
			// _editContext was built from that same instance.
			builder.AddComponentParameter(25, "For", (Expression<Func<int?>>)(() => _model.XG_01));
			builder.CloseComponent();
			builder.CloseElement();

			// 检查描述
			builder.OpenElement(26, "div");
			builder.AddAttribute(27, "class", "col-12");
			builder.AddMarkupContent(28, "<label class=\"form-label\">检查描述</label>");
			builder.OpenComponent<MemoEdit>(29);
			builder.AddComponentParameter(30, "Placeholder", "请输入检查描述");
			builder.AddComponentParameter(31, "Text", _model.XG_02);
			builder.AddComponentParameter(32, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.XG_02 = value));
			builder.AddComponentParameter(33, "TextExpression", (Expression<Func<string>>)(() => _model.XG_02));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(34);
			builder.AddComponentParameter(35, "For", (Expression<Func<string>>)(() => _model.XG_02));
			builder.CloseComponent();
			builder.CloseElement();

			builder.AddMarkupContent(36, "<hr class=\"line\">");

			// 检查情况
			builder.OpenElement(37, "div");
			builder.AddAttribute(38, "class", "col-12");
			builder.AddMarkupContent(39, "<label class=\"form-label\">检查情况</label>");
			builder.OpenElement(40, "div");
			builder.AddAttribute(41, "class", "position-relative input_unit");
			// Bound to XG_Situation, the value OnClick_Submit checks to decide whether validation
			// runs at all.
			builder.OpenComponent<InputExRadio<int>>(42);
			builder.AddComponentParameter(43, "Title", "检查情况");
			// Options come from a general dictionary group here, while the diagnosis radio above
			// uses the specialty-specific one.
			builder.AddComponentParameter(44, "SelectItems", DictHelper.GetSymptoms("GEN", "检查情况", false));
			builder.AddComponentParameter(45, "Value", _model.XG_Situation);
			builder.AddComponentParameter(46, "ValueChanged", EventCallback.Factory.Create<int>(this, value => _model.XG_Situation = value));
			builder.CloseComponent();
			builder.AddMarkupContent(47, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
			builder.CloseElement();
			builder.OpenComponent<ValidationMessage<int>>(48);
			builder.AddComponentParameter(49, "For", (Expression<Func<int>>)(() => _model.XG_Situation));
			builder.CloseComponent();
			builder.CloseElement();

			// 其他说明
			builder.OpenElement(50, "div");
			builder.AddAttribute(51, "class", "col-12");
			builder.AddMarkupContent(52, "<label class=\"form-label\">其他说明</label>");
			builder.OpenComponent<MemoEdit>(53);
			builder.AddComponentParameter(54, "Placeholder", "请输入其他说明");
			builder.AddComponentParameter(55, "Text", _model.XG_Description);
			builder.AddComponentParameter(56, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.XG_Description = value));
			builder.AddComponentParameter(57, "TextExpression", (Expression<Func<string>>)(() => _model.XG_Description));
			builder.CloseComponent();
			builder.OpenComponent<ValidationMessage<string>>(58);
			builder.AddComponentParameter(59, "For", (Expression<Func<string>>)(() => _model.XG_Description));
			builder.CloseComponent();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		// 页面初始化事件
		protected override async Task OnInitializedAsync()
		{
			// The model is reset before any scan code is looked at, so the first render always has
			// a valid EditContext.
			await base.OnInitializedAsync();
			// 初始化属性和字段
			InitModel();

			// 扫码枪进入
			string code = CommandHelper.GetQueryParam(_navigationManager.Uri, "code");
			// With no code in the URL, the page just waits for a scan or a student pick from the
			// footer.
			if (!string.IsNullOrEmpty(code))
			{
				// Loads the record straight away, skipping the scan popup.
				await OnClick_ScanCode(code);
			}
		}

		// 初始化属性和字段
		private void InitModel()
		{
			// Clears the tip, model and context together so they cannot point at different
			// records.
			_tipMessage = "";
			_model = new Spe_PE();
			// A fresh EditContext drops every validation message that belonged to the previous
			// model.
			_editContext = new(_model);
		}

		// 扫码
		private async Task OnClick_ScanCode(string code = "")
		{
			// An empty argument means the request came from the scan button, so the code is read
			// from the popup instead.
			if (string.IsNullOrEmpty(code))
			{
				code = await ScanCodePopup.PopupScan();
			}

			// The popup may still yield nothing; in that case the page and the current record stay
			// as they are.
			if (string.IsNullOrEmpty(code))
			{
				return;
			}

			// On a non-200 result only a toast is shown, and the previously loaded record remains
			// on screen.
			BasicResult<Spe_PE> result = await _httpClientExtension.API_SPE_Get(_specialty, code);
			if (result.Code != 200)
			{
				_toastService.ShowToast(result.Message, "bottom", "warning");
				return;
			}

			_model = result.Data;
			// A null diagnosis becomes 0, so the radio always starts from a concrete value.
			_model.XG_01 ??= 0;
			// A record still marked CheckSituation.未检 is shown as 正常; any other stored situation
			// is kept. For example, a first-time load displays 正常, while a re-opened record keeps
			// its saved value.
			_model.XG_Situation = _model.XG_Situation == (int)CheckSituation.未检 ? (int)CheckSituation.正常 : _model.XG_Situation;
			// The context is rebuilt after the normalisation, so validation starts clean on the
			// adjusted values.
			_editContext = new(_model);
			_tipMessage = CommandHelper.CheckPE(_specialty, _model.Status, _model.Ex_PESpecialtys);
			// Marshals the re-render onto the renderer's dispatcher; this matters because the
			// method is also awaited from OnInitializedAsync and from submit.
			await InvokeAsync(StateHasChanged);
		}


		// 递交按钮事件
		private async Task OnClick_Submit()
		{
			// Guid.Empty is what InitModel leaves behind, so this blocks posting until a scan has
			// loaded a record.
			if (_model.Guid == Guid.Empty)
			{
				_toastService.ShowToast("请扫码获取学生信息！", "bottom", "warning");
				return;
			}

			// Validation runs only when the situation is 正常; any other situation posts the form as
			// entered, without checking it.
			if (_model.XG_Situation == (int)CheckSituation.正常)
			{
				// If validation fails, nothing is posted and the validator's messages show under
				// the affected fields.
				if (!await _fluentValidationValidator.ValidateAsync(options => { options.IncludeRuleSets(_specialty); }))
				{
					return;
				}
			}

			// The record is posted with status 已检 under this page's specialty code. A non-200
			// reply keeps the form filled so it can be submitted again.
			BasicResult<string> result = await _httpClientExtension.API_SPE_Post((int)EnumSubmitStatus.已检, _specialty, _model);
			if (result.Code != 200)
			{
				_toastService.ShowToast(result.Message, "bottom", "warning");
				return;
			}

			_toastService.ShowToast("体检信息提交成功！", "bottom", "success");

			// 重置
			await OnClick_Refresh();

			// 检查是否开启连续体检，开启连续体检则开启扫描
			if (ConfigFileHelper.gQuickSetup.IsAutoOpenScan)
			{
				// With continuous mode on, the scan popup opens again right after the reset,
				// chaining one student to the next.
				await OnClick_ScanCode();
			}
		}

		// 重置、刷新按钮事件
		private async Task OnClick_Refresh()
		{
			// Replaces the model and context, which also clears the student card and the footer
			// tip.
			InitModel();
			// Re-renders so the emptied form and the cleared tip show at once.
			await InvokeAsync(StateHasChanged);
		}
	}
}
