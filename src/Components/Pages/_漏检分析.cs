/*
 * Builds an authorized Blazor page by hand in BuildRenderTree: a header whose refresh button
 * resets the search model, and an EditForm whose dictionary dropdowns and subject checkbox list
 * are each bound to a property of _searchModel. OnInitializedAsync loads the model from
 * ConfigFileHelper.gSearch and creates the EditContext and ValidationMessageStore that the form
 * and submit handler depend on. On submit the model is validated through the message store. If no
 * messages remain, the model is written back to ConfigFileHelper.gSearch and the app navigates to
 * the student list route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Module;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Button = Blazorise.Button;
using ButtonType = Blazorise.ButtonType;

namespace sysaRen.Mobile.Components.Pages
{
    [Authorize]
    [Route("/_漏检分析")]
    public class _漏检分析 : ComponentBase
    {
        /// <summary>
        /// Bootstrap-positioned chevron icon placed at the right edge of every field's input
        /// wrapper and centred vertically, so each input shows the same arrow.
        /// </summary>
        private const string ChevronMarkup =
            "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>";

        [Inject] private BackNavigationService? _backNavigationService { get; set; }                 // 返回键-导航服务注入
        [Inject] private LoadingService? _loadingService { get; set; }                               // 等待组件-服务注入
        [Inject] private ToastService? _toastService { get; set; }                                   // 提示框-服务注入
        [Inject] private AuthenticationStateProvider? _authenticationStateProvider { get; set; }     // 用户状态管理注入
        [Inject] private HttpClientExtension? _httpClientExtension { get; set; }                     // http请求扩展服务注入
        [Inject] private IJSRuntime? _jsRuntime { get; set; }                                        // js方法扩展服务注入
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;              // 导航服务注入

        /// <summary>
        /// OnInitializedAsync replaces this with ConfigFileHelper.gSearch, so the initial new
        /// Search() is only the value before that runs.
        /// </summary>
        private Search _searchModel { get; set; } = new Search();
        EditContext _editContext;
        /// <summary>
        /// Attached to _editContext, so messages added here on submit are shown by the
        /// ValidationMessage under each field once NotifyValidationStateChanged is called.
        /// </summary>
        ValidationMessageStore? _messageStore;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers here are fixed literals so Blazor's diff can match the same frames
            // across renders; they must stay unique and increasing within this method.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-student");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "漏检分析");
            builder.AddComponentParameter(5, "IsDisplayBack", false);
            // The callback is created with this as receiver, so the component re-renders after
            // OnClick_Refresh and the fields read the new model.
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "container");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "top_anal card rounded-4 border-0 mb-3");

            builder.OpenComponent<EditForm>(11);
            builder.AddComponentParameter(12, "EditContext", _editContext);
            builder.AddComponentParameter(13, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmit_SearchForm));
            // The form context argument is ignored: the method group BuildSearchForm becomes the
            // RenderFragment and reads _searchModel directly.
            builder.AddAttribute(14, "ChildContent", (RenderFragment<EditContext>)(context => BuildSearchForm));
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer>(15);
            builder.CloseComponent();
        }

        /// <summary>
        /// 搜索表单内容
        /// </summary>
        private void BuildSearchForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<DataAnnotationsValidator>(0);
            builder.CloseComponent();

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "card-body");
            builder.AddMarkupContent(3, "<div class=\"top_badge text-center\"><span>请选择分析条件</span></div>");

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "row gx-2 gy-2 mb-2 mt-2");

            // Each field gets its own outer sequence number (6 to 11), which BuildField uses to
            // open a region, so the inner numbers restarting at 0 do not clash between fields.
            BuildField(builder, 6, "col-12", "体检类型",
                DictInput("体检类型", null, DictHelper.GetDicts("GEN", "体检类型"), _searchModel.PEType, v => _searchModel.PEType = v),
                () => _searchModel.PEType);
            BuildField(builder, 7, "col-6", "体检年度",
                DictInput("体检年度", null, DictHelper.GetDicts("GEN", "体检年度"), _searchModel.Year, v => _searchModel.Year = v),
                () => _searchModel.Year);
            BuildField(builder, 8, "col-6", "体检轮次",
                DictInput("体检轮次", null, DictHelper.GetDicts("GEN", "体检轮次"), _searchModel.Round, v => _searchModel.Round = v),
                () => _searchModel.Round);
            BuildField(builder, 9, "col-12", "学校",
                DictInput("学校", null, DictHelper.GetDicts("ORG", "学校"), _searchModel.School, v => _searchModel.School = v),
                () => _searchModel.School);
            // Grade is the only dictionary field given a placeholder; the others pass null, so
            // DictInput leaves the parameter unset.
            BuildField(builder, 10, "col-12", "年级",
                DictInput("年级", "全部年级", DictHelper.GetDicts("GEN", "年级"), _searchModel.Grade, v => _searchModel.Grade = v),
                () => _searchModel.Grade);

            // Subjects use a checkbox list instead of DictInput, with Code and Name both set to
            // the subject name, and the selection is bound as a single string in PESpecialtys.
            RenderFragment specialtyInput = input =>
            {
                input.OpenComponent<InputExCheckBox>(0);
                input.AddComponentParameter(1, "Title", "漏检科目");
                input.AddComponentParameter(2, "PlaceHolder", "全部科目");
                input.AddComponentParameter(3, "SelectItems",
                    DictHelper.GetPESpecialtys().Select(s => new SelectItem { Code = s.Name, Name = s.Name }).ToList());
                input.AddComponentParameter(4, "Value", _searchModel.PESpecialtys);
                input.AddComponentParameter(5, "ValueChanged",
                    EventCallback.Factory.Create<string>(this, (string v) => _searchModel.PESpecialtys = v));
                input.CloseComponent();
            };
            BuildField(builder, 11, "col-12", "漏检科目", specialtyInput, () => _searchModel.PESpecialtys);

            builder.CloseElement();

            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "d-grid py-2");
            builder.OpenComponent<Button>(14);
            builder.AddComponentParameter(15, "Class", "btn_submit rounded rounded-3");
            // With the submit type, clicking goes through EditForm's OnSubmit, that is
            // OnSubmit_SearchForm.
            builder.AddComponentParameter(16, "Type", ButtonType.Submit);
            builder.AddComponentParameter(17, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0, "确&nbsp;&nbsp;定")));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// 表单项:标签、输入组件与验证信息
        /// </summary>
        private static void BuildField<TValue>(RenderTreeBuilder builder, int sequence, string columnClass, string label,
            RenderFragment input, Expression<Func<TValue>> valueFor)
        {
            // The region scopes the sequence numbers 0 to 10 below to this call, so the helper can
            // be emitted several times under one parent.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);

            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "form-label");
            builder.AddContent(4, label);
            builder.CloseElement();

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "position-relative input_unit");
            builder.AddContent(7, input);
            builder.AddMarkupContent(8, ChevronMarkup);
            builder.CloseElement();

            builder.OpenComponent<ValidationMessage<TValue>>(9);
            // The For expression names the model property whose messages this component shows; for
            // example () => _searchModel.Year targets Year.
            builder.AddComponentParameter(10, "For", valueFor);
            builder.CloseComponent();

            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// 字典下拉输入组件
        /// </summary>
        private RenderFragment DictInput<TValue>(string title, string? placeHolder, List<SelectItem> selectItems,
            TValue value, Action<TValue> setValue) => builder =>
        {
            // The fragment captures value as it was when BuildSearchForm ran; changes come back
            // only through setValue, wrapped as an EventCallback so the page re-renders.
            builder.OpenComponent<InputExDict<TValue>>(0);
            builder.AddComponentParameter(1, "Title", title);
            if (placeHolder != null)
            {
                builder.AddComponentParameter(2, "PlaceHolder", placeHolder);
            }
            builder.AddComponentParameter(3, "SelectItems", selectItems);
            builder.AddComponentParameter(4, "Value", value);
            builder.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<TValue>(this, setValue));
            builder.CloseComponent();
        };

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Reads whatever search was last stored in ConfigFileHelper.gSearch, such as the one
            // saved by a previous submit from this page.
            this._searchModel = ConfigFileHelper.gSearch;
            // The EditContext and message store must be built after the assignment above so that
            // validation is bound to the loaded model.
            this._editContext = new EditContext(this._searchModel);
            this._messageStore = new ValidationMessageStore(this._editContext);
        }

        /// <summary>
        /// 点击-刷新
        /// </summary>
        private void OnClick_Refresh()
        {
            // The fields re-render with the values of a new Search; ConfigFileHelper.gSearch keeps
            // the old criteria until the next successful submit.
            this._searchModel = new Search();
        }

        /// <summary>
        /// 搜索表单提交
        /// </summary>
        private void OnSubmit_SearchForm()
        {
            // Clearing first removes the messages from the previous submit so that only this run's
            // results are counted.
            this._messageStore?.Clear();
            this._messageStore?.ValidationSearch("漏检分析", this._searchModel);

            // Makes the ValidationMessage components re-read the store so the new messages appear.
            this._editContext?.NotifyValidationStateChanged();
            // If _messageStore were null, null > 0 evaluates to false and the method would go on
            // to save and navigate.
            if (this._messageStore?.GetMessageCount() > 0)
            {
                // 表单验证:若有报错则返回
                return;
            }

            // Saving before navigating lets the student list page, and this page's next
            // OnInitializedAsync, read the submitted criteria.
            ConfigFileHelper.gSearch = this._searchModel;
            // With forceLoad false this stays a client-side navigation, and with replace false a
            // history entry is added, so going back returns here.
            this._navigationManager.NavigateTo("/漏检分析/_学生列表", false, false);
        }
    }
}
