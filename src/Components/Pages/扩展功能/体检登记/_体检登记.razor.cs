/*
 * A Blazor page that collects one PE_Reg record through a form built by hand with
 * RenderTreeBuilder and posts it to "api/pe/reg/post". Every field reads from and writes to the
 * shared _model, and one _editContext wraps _model for validation; InitModel replaces both
 * together. Choosing the PE type rebuilds the category options, and the ID-card icon fills gender
 * and birth date from the entered ID number. Submit validates first, then posts, shows a toast,
 * and on success navigates using the returned code. Refresh resets the model so the form renders
 * empty again.
 */
using Blazorise;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;


#nullable disable
namespace sysaRen.Mobile.Components.Pages.扩展功能.体检登记
{
    /// <summary>
    /// Only authenticated users can reach this page; the route below is the address used to
    /// navigate to it.
    /// </summary>
    [Authorize]
    [Route("/扩展功能/_体检登记")]
    public class _体检登记 : ComponentBase
    {
        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        /// <summary>
        /// Used only by OnClick_Submit; its API_Post result exposes Code, Message and Data, which
        /// that method reads.
        /// </summary>
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        /// <summary>
        /// Shared by the EditForm, the validation messages and OnClick_Submit's Validate call, so
        /// it must always wrap the current _model.
        /// </summary>
        private EditContext _editContext;

        /// <summary>
        /// Options for the category dropdown. ValueChanged_PEType fills it from the chosen PE type,
        /// and InitModel empties it again.
        /// </summary>
        private List<SelectItem> _dictPECategorys = [];
        /// <summary>
        /// The field lambdas capture the field _model, not a fixed instance, so after InitModel
        /// swaps the object they write to the new one.
        /// </summary>
        private PE_Reg _model = new PE_Reg();


        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            // The field initializer creates only the model; _editContext stays null until this
            // call, and BuildRenderTree passes it straight to EditForm.
            InitModel();
        }

        /// <summary>
        /// The EditContext is tied to one model instance. Every new PE_Reg needs a new EditContext,
        /// or validation would keep checking the old object. The category list follows the exam
        /// type, so it is emptied with the type.
        /// </summary>
        private void InitModel()
        {
            _model = new PE_Reg();
            _editContext = new EditContext(_model);
            _dictPECategorys = [];
        }

        #region "页面布局"

        /// <summary>
        /// Layout order is header, then main with the EditForm, then the submit footer. Sequence
        /// numbers are fixed constants for each call site, so the diff can match frames between
        /// renders.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-pe-item");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "体检登记");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            // The header's refresh button clears the form through OnClick_Refresh.
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(7, "main");
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "container");
            builder.OpenComponent<EditForm>(10);
            builder.AddComponentParameter(11, "EditContext", _editContext);
            // The context argument is ignored; BuildForm reads _model and _editContext from
            // fields, which refer to the same objects the EditForm was given.
            builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder => BuildForm(formBuilder)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The footer is outside the EditForm, so its button does not submit the form;
            // OnClick_Submit runs validation itself.
            builder.OpenComponent<_Footer_Submit>(13);
            builder.AddComponentParameter(14, "SubmitOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Submit));
            builder.CloseComponent();
        }

        private void BuildForm(RenderTreeBuilder builder)
        {
            // Attaches to the cascaded EditContext, so Validate checks the data-annotation rules
            // declared on PE_Reg.
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "row mb-3");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "col");
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "card rounded-4 border-0");
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "card-body");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "row gx-2 gy-2");

            // Each field gets its own outer sequence from 11 to 30. The helper opens a region, so
            // its inner sequences restart at 0 without clashing with the other fields.
            BuildDictField<int?>(builder, 11, "col-6", "体检年度", "体检年度", DictHelper.GetDicts("GEN", "体检年度"), _model.Year, v => _model.Year = v, () => _model.Year);
            BuildDictField<int?>(builder, 12, "col-6", "体检轮次", "体检轮次", DictHelper.GetDicts("GEN", "体检轮次"), _model.Round, v => _model.Round = v, () => _model.Round);
            // Only the PE-type field passes a key handler, which rebuilds the category list for
            // the chosen type.
            BuildDictField<int?>(builder, 13, "col-12", "体检类型", "体检类型", DictHelper.GetDicts("GEN", "体检类型"), _model.PEType, v => _model.PEType = v, () => _model.PEType, ValueChanged_PEType);
            // Uses the filtered _dictPECategorys instead of a fixed dictionary, and binds a Guid?
            // because those options carry Guid codes.
            BuildDictField<Guid?>(builder, 14, "col-12", "体检类别", "体检类别", _dictPECategorys, _model.PECategory, v => _model.PECategory = v, () => _model.PECategory);
            BuildTextField(builder, 15, "学生姓名", _model.Name, v => _model.Name = v, () => _model.Name);
            BuildDictField<string>(builder, 16, "col-12", "证件类型", "证件类型", DictHelper.GetDicts("GEN", "证件类型"), _model.IDType, v => _model.IDType = v, () => _model.IDType);
            BuildIDNumberField(builder, 17);
            BuildDateOfBirthField(builder, 18);
            BuildDictField<int?>(builder, 19, "col-6", "性别", "性别", DictHelper.GetDicts("GEN", "性别"), _model.Gender, v => _model.Gender = v, () => _model.Gender);
            BuildDictField<string>(builder, 20, "col-6", "民族", "民族", DictHelper.GetDicts("GEN", "民族"), _model.EthnicGroup, v => _model.EthnicGroup = v, () => _model.EthnicGroup);

            builder.AddMarkupContent(21, "<hr class=\"line\">");

            BuildDictField<string>(builder, 22, "col-12", "学校", "学校", DictHelper.GetDicts("ORG", "学校"), _model.School, v => _model.School = v, () => _model.School);
            BuildDictField<int?>(builder, 23, "col-12", "学段", "学段", DictHelper.GetDicts("GEN", "学段"), _model.Stage, v => _model.Stage = v, () => _model.Stage);
            BuildDictField<string>(builder, 24, "col-12", "年级", "年级", DictHelper.GetDicts("GEN", "年级"), _model.Grade, v => _model.Grade = v, () => _model.Grade);
            BuildDictField<string>(builder, 25, "col-12", "专业", "专业", DictHelper.GetDicts("GEN", "专业"), _model.Major, v => _model.Major = v, () => _model.Major);
            // Class options come from DictHelper.GetClass instead of a GetDicts category.
            BuildDictField<int?>(builder, 26, "col-12", "班级", "班级", DictHelper.GetClass(), _model.Class, v => _model.Class = v, () => _model.Class);
            // The visible label and the picker title differ here; the options are the shared "是否"
            // dictionary.
            BuildDictField<int?>(builder, 27, "col-12", "寄宿", "是否寄宿", DictHelper.GetDicts("GEN", "是否"), _model.Boarding, v => _model.Boarding = v, () => _model.Boarding);

            builder.AddMarkupContent(28, "<hr class=\"line\">");

            BuildTextField(builder, 29, "监护人姓名", _model.GuardianName, v => _model.GuardianName = v, () => _model.GuardianName);
            BuildTextField(builder, 30, "监护人手机号码", _model.GuardianPhone, v => _model.GuardianPhone = v, () => _model.GuardianPhone);

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one labelled InputExDict dropdown with a chevron icon and a ValidationMessage.
        /// The Action setter is wrapped in an EventCallback so the component re-renders after the
        /// model changes.
        /// </summary>
        private void BuildDictField<TValue>(RenderTreeBuilder builder, int sequence, string colClass, string label, string title, List<SelectItem> selectItems, TValue value, Action<TValue> valueChanged, Expression<Func<TValue>> valueExpression, Action keyOnClick = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", colClass);
            builder.AddMarkupContent(2, $"<label class=\"form-label\">{label}</label>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "position-relative input_unit");
            builder.OpenComponent<InputExDict<TValue>>(5);
            builder.AddComponentParameter(6, "Title", title);
            builder.AddComponentParameter(7, "SelectItems", selectItems);
            // The parameter at sequence 8 is left out when no handler is given. Skipping a
            // constant sequence is allowed, and InputExDict then never receives KeyOnClick.
            if (keyOnClick != null)
            {
                // The callback is typed TValue, but the wrapped Action takes no argument, so
                // ValueChanged_PEType reads the type from _model.PEType. It therefore depends on
                // ValueChanged having already stored the new type.
                builder.AddComponentParameter(8, "KeyOnClick", EventCallback.Factory.Create<TValue>(this, keyOnClick));
            }
            builder.AddComponentParameter(9, "Value", value);
            builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<TValue>(this, valueChanged));
            builder.CloseComponent();
            builder.AddMarkupContent(11, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<TValue>>(12);
            // The expression identifies the model field, so only messages for that field are shown
            // here.
            builder.AddComponentParameter(13, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// One expression feeds both TextEdit's TextExpression and ValidationMessage's For, so both
        /// point to the same model property.
        /// </summary>
        private void BuildTextField(RenderTreeBuilder builder, int sequence, string label, string text, Action<string> textChanged, Expression<Func<string>> textExpression)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.AddMarkupContent(2, $"<label class=\"form-label\">{label}</label>");
            builder.OpenComponent<TextEdit>(3);
            builder.AddComponentParameter(4, "Text", text);
            builder.AddComponentParameter(5, "TextChanged", EventCallback.Factory.Create<string>(this, textChanged));
            builder.AddComponentParameter(6, "TextExpression", textExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<string>>(7);
            builder.AddComponentParameter(8, "For", textExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The same layout as a text field, plus an ID-card icon inside the input that triggers
        /// OnClick_IDNumber.
        /// </summary>
        private void BuildIDNumberField(RenderTreeBuilder builder, int sequence)
        {
            // Built once and used for both TextExpression and For, so the input and its message
            // refer to the same field.
            Expression<Func<string>> idNumberExpression = () => _model.IDNumber;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.AddMarkupContent(2, "<label class=\"form-label\">证件号码</label>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "position-relative input_unit");
            builder.OpenComponent<TextEdit>(5);
            builder.AddComponentParameter(6, "Text", _model.IDNumber);
            builder.AddComponentParameter(7, "TextChanged", EventCallback.Factory.Create<string>(this, v => _model.IDNumber = v));
            builder.AddComponentParameter(8, "TextExpression", idNumberExpression);
            builder.CloseComponent();
            builder.OpenElement(9, "small");
            builder.AddAttribute(10, "class", "position-absolute top-50 end-0 translate-middle-y input_scancode");
            // Wrapped as an EventCallback, so the page re-renders after the handler and the filled
            // gender and birth-date fields appear.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_IDNumber));
            builder.AddMarkupContent(12, "<i class=\"bi bi-person-vcard\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<ValidationMessage<string>>(13);
            builder.AddComponentParameter(14, "For", idNumberExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Nullable DateEdit, so an empty date stays null in the model instead of a default date.
        /// </summary>
        private void BuildDateOfBirthField(RenderTreeBuilder builder, int sequence)
        {
            Expression<Func<DateTime?>> dateOfBirthExpression = () => _model.DateOfBirth;

            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "col-12");
            builder.AddMarkupContent(2, "<label class=\"form-label\">出生日期</label>");
            builder.OpenComponent<DateEdit<DateTime?>>(3);
            builder.AddComponentParameter(4, "Date", _model.DateOfBirth);
            builder.AddComponentParameter(5, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v => _model.DateOfBirth = v));
            builder.AddComponentParameter(6, "DateExpression", dateOfBirthExpression);
            builder.CloseComponent();
            builder.OpenComponent<ValidationMessage<DateTime?>>(7);
            builder.AddComponentParameter(8, "For", dateOfBirthExpression);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        #endregion

        #region "上下文事件"

        private async Task OnClick_Submit()
        {
            // Runs every validator on the current context and shows its messages; when anything
            // fails, nothing is posted.
            if (!_editContext.Validate()) return;

            var result = await _httpClientExtension.API_Post<PE_Reg>("api/pe/reg/post", _model);
            // Any code other than 200 counts as failure. The server's message is shown for 3000 ms
            // and the user stays on the form.
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning", 3000, true);
                return;
            }

            _toastService.ShowToast("体检登记信息提交成功！", "bottom", "success", 3000, true);
            // The returned Data becomes the Code query value; for example, Data "A1" leads to
            // "/体检登记/_体检情况?Code=A1".
            _navigationManager.NavigateTo($"/体检登记/_体检情况?Code={result.Data}");
        }

        #endregion

        #region "常规方法"

        private void OnClick_IDNumber()
        {
            // With no ID number entered, the click does nothing.
            if (string.IsNullOrEmpty(_model.IDNumber)) return;
            var idInfo = IDCardHelper.GetIDCardInfo(_model.IDNumber);
            // If the number does not verify, gender and birth date stay as they were; otherwise
            // both are overwritten, even if the user had set them.
            if (!idInfo.IsVerify) return;
            _model.Gender = idInfo.Gender;
            _model.DateOfBirth = idInfo.DateOfBirth;


        }

        private void ValueChanged_PEType()
        {
            // Cleared first so a Guid chosen under the previous type cannot stay selected when it
            // is missing from the new list.
            _model.PECategory = null;
            // Keeps only categories whose Type equals the selected PEType and uses each Guid's
            // string form as the option code.
            _dictPECategorys = DictHelper.GetPECategorys(true).Where(w => w.Type == _model.PEType).Select(s => new SelectItem
            {
                Code = s.Guid.ToString(),
                Name = s.Name
            }).ToList();
        }

        private async Task OnClick_Refresh()
        {
            // Replaces the model, the EditContext and the category list; the EditForm then gets a
            // new context, so old field values and validation state no longer apply.
            InitModel();
            // Queues a render so the emptied form is shown.
            await InvokeAsync(StateHasChanged);
        }


        #endregion
    }
}
