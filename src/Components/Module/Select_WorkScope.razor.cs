/*
 * Shows a bottom slide-in panel with a form of four dictionary-backed pickers (PEType, Year,
 * Round, School) that edit the shared search settings held in ConfigFileHelper.gSearch. A parent
 * opens it through ShowOffcanvas and learns of a confirmed choice through ValueChanged. On submit
 * the form checks the model itself; only when no messages remain is the model written back to
 * gSearch, the panel hidden and the callback raised. While the panel is open, a script listener
 * holds a .NET reference to this component so a backdrop click can call OnBackdropClick; closing
 * the panel removes the listener.
 */
using Blazorise;
using FluentValidation;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Module
{
    public class Select_WorkScope : ComponentBase
    {
        /// <summary>
        /// Set by the reference capture during the first render, so it stays null until the
        /// component has rendered once.
        /// </summary>
        private Offcanvas? _offcanvas;

        private EditContext? _editContext;

        private ValidationMessageStore? _messageStore;

        /// <summary>
        /// Replaced in OnInitializedAsync by the object from ConfigFileHelper.gSearch; the edit
        /// context and message store are built around whatever object is here at that moment.
        /// </summary>
        private sysaRen.Mobile.Class.Entity.Struct.Search _searchModel = new sysaRen.Mobile.Class.Entity.Struct.Search();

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
        /// Raised with no argument after a submit passes the check, by which point
        /// ConfigFileHelper.gSearch already holds the chosen values.
        /// </summary>
        [Parameter]
        public EventCallback ValueChanged { get; set; }


        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Offcanvas>(0);
            builder.AddComponentParameter(1, "ShowBackdrop", true);
            builder.AddComponentParameter(2, "Placement", Blazorise.Placement.Bottom);
            builder.AddComponentParameter(3, "Class", "rounded-4");
            // Closed and Opened add and remove the script backdrop listener, so the listener
            // exists only while the panel is open.
            builder.AddComponentParameter(4, "Closed", EventCallback.Factory.Create(this, OnClosed));
            builder.AddComponentParameter(5, "Opened", EventCallback.Factory.Create(this, OnOpened));
            builder.AddAttribute(6, "ChildContent", (RenderFragment)(offcanvasBuilder =>
            {
                offcanvasBuilder.OpenComponent<OffcanvasHeader>(7);
                offcanvasBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(headerBuilder =>
                    headerBuilder.AddMarkupContent(9, "<div class=\"offcanvas_title text-center\"><span>类型/年度/轮次/学校</span></div>")));
                offcanvasBuilder.CloseComponent();
                offcanvasBuilder.OpenComponent<OffcanvasBody>(10);
                offcanvasBuilder.AddAttribute(11, "ChildContent", (RenderFragment)BuildSearchForm);
                offcanvasBuilder.CloseComponent();
            }));
            // The captured instance is what ShowOffcanvas, OnSubmit_EditForm and OnBackdropClick
            // use to show and hide the panel.
            builder.AddComponentReferenceCapture(12, component => _offcanvas = (Offcanvas)component);
            builder.CloseComponent();
        }

        private void BuildSearchForm(RenderTreeBuilder builder)
        {
            builder.OpenComponent<EditForm>(0);
            // The form is given the component's own EditContext rather than a model, so messages
            // added through _messageStore are the ones the ValidationMessage components display.
            builder.AddComponentParameter(1, "EditContext", _editContext);
            // OnSubmit fires whether or not the model is valid, so the form does not validate on
            // its own; the handler does the check and decides whether to close.
            builder.AddComponentParameter(2, "OnSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmit_EditForm));
            builder.AddAttribute(3, "ChildContent", (RenderFragment<EditContext>)(context => formBuilder =>
            {
                // Adds attribute-based checks to the same edit context as fields change; the
                // submit check goes through the separate message store.
                formBuilder.OpenComponent<DataAnnotationsValidator>(4);
                formBuilder.CloseComponent();

                formBuilder.OpenElement(5, "div");
                formBuilder.AddAttribute(6, "class", "row gx-2 gy-2 mb-2");

                // Each BuildDictField call reuses sequence numbers 0 to 12, so every call gets its
                // own region to keep the numbers of the four fields from clashing when the
                // renderer compares trees.
                formBuilder.OpenRegion(7);
                // The callback writes the picked value straight into _searchModel, and the lambda
                // tells ValidationMessage which model field its messages belong to.
                BuildDictField(formBuilder, "col-12", "体检类型", DictHelper.GetDicts("GEN", "体检类型"), _searchModel.PEType,
                    EventCallback.Factory.Create<int?>(this, value => _searchModel.PEType = value), () => _searchModel.PEType);
                formBuilder.CloseRegion();

                formBuilder.OpenRegion(8);
                BuildDictField(formBuilder, "col-6", "体检年度", DictHelper.GetDicts("GEN", "体检年度"), _searchModel.Year,
                    EventCallback.Factory.Create<int?>(this, value => _searchModel.Year = value), () => _searchModel.Year);
                formBuilder.CloseRegion();

                formBuilder.OpenRegion(9);
                BuildDictField(formBuilder, "col-6", "体检轮次", DictHelper.GetDicts("GEN", "体检轮次"), _searchModel.Round,
                    EventCallback.Factory.Create<int?>(this, value => _searchModel.Round = value), () => _searchModel.Round);
                formBuilder.CloseRegion();

                formBuilder.OpenRegion(10);
                // School is the only string field, so this call instantiates the generic helper
                // with T as string while the other three use int?.
                BuildDictField(formBuilder, "col-12", "体检学校", DictHelper.GetDicts("ORG", "学校"), _searchModel.School,
                    EventCallback.Factory.Create<string>(this, value => _searchModel.School = value), () => _searchModel.School);
                formBuilder.CloseRegion();

                formBuilder.CloseElement();

                formBuilder.OpenElement(11, "div");
                formBuilder.AddAttribute(12, "class", "d-grid py-2");
                formBuilder.OpenComponent<Blazorise.Button>(13);
                formBuilder.AddComponentParameter(14, "Class", "btn_submit rounded rounded-3");
                formBuilder.AddComponentParameter(15, "Type", ButtonType.Submit);
                formBuilder.AddAttribute(16, "ChildContent", (RenderFragment)(buttonBuilder =>
                    buttonBuilder.AddMarkupContent(17, "确&nbsp;&nbsp;定")));
                formBuilder.CloseComponent();
                formBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Generic over the field type so one helper renders an int? picker or a string picker; the
        /// caller supplies the current value, the setter callback and the expression naming the
        /// field.
        /// </summary>
        private static void BuildDictField<T>(RenderTreeBuilder builder, string columnClass, string title, List<SelectItem> selectItems,
            T value, EventCallback<T> valueChanged, Expression<Func<T>> valueExpression)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", columnClass);
            // The title is inserted into raw markup as given, and the same text is also passed as
            // the picker's Title.
            builder.AddMarkupContent(2, "<label class=\"form-label\">" + title + "</label>");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "position-relative input_unit");
            builder.OpenComponent<InputExDict<T>>(5);
            builder.AddComponentParameter(6, "Title", title);
            builder.AddComponentParameter(7, "SelectItems", selectItems);
            builder.AddComponentParameter(8, "Value", value);
            builder.AddComponentParameter(9, "ValueChanged", valueChanged);
            builder.CloseComponent();
            builder.AddMarkupContent(10, "<small class=\"position-absolute top-50 end-0 translate-middle-y me-2\"><i class=\"bi bi-chevron-down\"></i></small>");
            builder.CloseElement();
            // Shows any message in the edit context whose field matches the expression; for
            // example () => _searchModel.Year matches the Year field of the search model.
            builder.OpenComponent<ValidationMessage<T>>(11);
            builder.AddComponentParameter(12, "For", valueExpression);
            builder.CloseComponent();
            builder.CloseElement();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            // Initial values come from the shared search settings, so the form opens showing the
            // last confirmed choice.
            _searchModel = ConfigFileHelper.gSearch;
            // Order matters: the context must wrap the final model object, and the store must be
            // created on that same context for its messages to reach the form.
            _editContext = new EditContext(_searchModel);
            _messageStore = new ValidationMessageStore(_editContext);

        }

        public async Task ShowOffcanvas()
        {
            await _offcanvas?.Show();
        }

        private async Task OnSubmit_EditForm()
        {
            // Messages are cleared first so that only those added by this submit's check decide
            // whether the count below is zero.
            _messageStore?.Clear();
            _messageStore?.ValidationSearch("工作范围", _searchModel);
            // Makes the ValidationMessage components re-read the store so the new messages appear
            // at once.
            _editContext?.NotifyValidationStateChanged();

            // When the store is null, the comparison is false and nothing is saved.
            if (_messageStore?.GetMessageCount() == 0)
            {
                // Written back only after a clean check, so gSearch never receives values that
                // produced messages.
                ConfigFileHelper.gSearch = _searchModel;
                await _offcanvas.Hide();
                await ValueChanged.InvokeAsync();
            }

        }

        /// <summary>
        /// Called from script by the listener registered in OnOpened; the null check covers a call
        /// that arrives before the reference is captured.
        /// </summary>
        [JSInvokable]
        public async Task OnBackdropClick()
        {
            if (_offcanvas == null)
                return;

            await _offcanvas.Hide();
        }

        public async Task OnOpened()
        {
             // The DotNetObjectReference lets the script call OnBackdropClick on this instance.
             await _jsRuntime.InvokeVoidAsync("addBackdropClickListener", DotNetObjectReference.Create(this));
        }

        public async Task OnClosed()
        {
            // Pairs with OnOpened so a closed panel leaves no listener behind.
            await _jsRuntime.InvokeVoidAsync("removeBackdropClickListener");
        }
    }
}
