/*
 * Shows a comma-separated list of selected codes in a read-only text box and edits it through an
 * offcanvas panel with one checkbox per SelectItem. Opening the panel copies Value into a working
 * string and list. Each checkbox toggle updates the list and rebuilds the string that decides
 * which boxes are checked. Only the confirm button writes the list back to Value, raises
 * ValueChanged for two-way binding and hides the panel. Closing the panel any other way leaves
 * Value unchanged, because the working state is reloaded from Value on the next opening.
 */
using Blazorise;
using Button = Blazorise.Button;
using Blazorise.Bootstrap5;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.JSInterop;
using System;
using System.Linq.Expressions;

namespace sysaRen.Mobile.Components.Module
{
    /// <summary>
    /// 可编辑复选框
    /// </summary>
    public class InputExCheckBox : ComponentBase
    {
        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        [Parameter]
        public string Title { get; set; } = "";

        [Parameter]
        public string PlaceHolder { get; set; } = "";

        [Parameter]
        public List<SelectItem> SelectItems { get; set; } = new List<SelectItem>();

        [Parameter]
        public string Value { get; set; }

        [Parameter]
        public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        /// Captured when the component renders. It is null before the first render, which is why
        /// both Show and Hide are guarded.
        /// </summary>
        private Offcanvas _offcanvas;
        /// <summary>
        /// Gates the panel's header, body and footer, so their content is built only while the
        /// panel has been opened through ShowOffcanvas.
        /// </summary>
        private bool _showOffcanvas;
        /// <summary>
        /// Working list of codes in the order they were checked. It is rebuilt from Value each time
        /// the panel opens.
        /// </summary>
        private List<string> _selects = new List<string>();
        /// <summary>
        /// Comma-joined form of _selects that drives the checked states. It is kept apart from
        /// Value, so unconfirmed toggles never reach the bound value.
        /// </summary>
        private string _tempValue;//临时值

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TextEdit>(0);
            builder.AddComponentParameter(1, "ReadOnly", true);
            builder.AddComponentParameter(2, "Placeholder", PlaceHolder);
            // Clicking the read-only box is the only way to open the selection panel.
            builder.AddComponentParameter(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowOffcanvas()));
            builder.AddComponentParameter(4, "Text", Value);
            // Only assigns Value locally and does not raise ValueChanged.
            builder.AddComponentParameter(5, "TextChanged", EventCallback.Factory.Create<string>(this, (string value) => Value = value));
            builder.AddComponentParameter(6, "TextExpression", (Expression<Func<string>>)(() => Value));
            builder.CloseComponent();
            builder.AddMarkupContent(7, "\r\n\r\n");

            builder.OpenComponent<Offcanvas>(8);
            builder.AddComponentParameter(9, "ShowBackdrop", true);
            builder.AddComponentParameter(10, "Placement", Placement.Default);
            builder.AddComponentParameter(11, "Class", "offcanvas_select_checkbox rounded-4");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(offcanvasContent =>
            {
                if (_showOffcanvas)
                {
                    offcanvasContent.OpenComponent<OffcanvasHeader>(13);
                    offcanvasContent.AddAttribute(14, "ChildContent", (RenderFragment)(headerContent =>
                    {
                        headerContent.OpenElement(15, "div");
                        headerContent.AddAttribute(16, "class", "offcanvas_title secondary text-center");
                        headerContent.OpenElement(17, "span");
                        headerContent.AddContent(18, Title);
                        headerContent.CloseElement();
                        headerContent.CloseElement();
                    }));
                    offcanvasContent.CloseComponent();

                    offcanvasContent.OpenComponent<OffcanvasBody>(19);
                    offcanvasContent.AddAttribute(20, "ChildContent", (RenderFragment)(bodyContent =>
                    {
                        foreach (var item in SelectItems)
                        {
                            bodyContent.OpenElement(21, "div");
                            bodyContent.AddAttribute(22, "class", "py-2 text-center border-bottom");
                            bodyContent.OpenComponent<Blazorise.Bootstrap5.Components.Check<bool>>(23);
                            // Both sides are wrapped in commas so a code matches only as a whole
                            // entry. With _tempValue "1,12", the string ",1,12," contains ",12,"
                            // but not ",2,", so code 2 stays unchecked. A null _tempValue gives
                            // ",,".
                            bodyContent.AddComponentParameter(24, "Checked", ("," + _tempValue + ",").Contains("," + item.Code + ","));
                            bodyContent.AddComponentParameter(25, "Class", "d-flex justify-content-between align-items-center");
                            // The foreach variable is fresh on each iteration, so each handler
                            // toggles its own item.
                            bodyContent.AddComponentParameter(26, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool e) => OnCheckboxChange(e, item)));
                            bodyContent.AddAttribute(27, "ChildContent", (RenderFragment)(checkContent =>
                            {
                                checkContent.AddContent(28, item.Name);
                            }));
                            bodyContent.CloseComponent();
                            bodyContent.CloseElement();
                        }
                    }));
                    offcanvasContent.CloseComponent();

                    offcanvasContent.OpenComponent<OffcanvasFooter>(29);
                    offcanvasContent.AddAttribute(30, "ChildContent", (RenderFragment)(footerContent =>
                    {
                        footerContent.OpenElement(31, "div");
                        footerContent.AddAttribute(32, "class", "offcanvas_search text-center pt-2");
                        footerContent.OpenElement(33, "div");
                        footerContent.OpenComponent<Button>(34);
                        footerContent.AddComponentParameter(35, "Class", "btn-sm btn_custom w-75 rounded-pill");
                        footerContent.AddComponentParameter(36, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Success));
                        footerContent.AddAttribute(37, "ChildContent", (RenderFragment)(buttonContent =>
                        {
                            buttonContent.AddMarkupContent(38, "确&nbsp;&nbsp;定");
                        }));
                        footerContent.CloseComponent();
                        footerContent.CloseElement();
                        footerContent.CloseElement();
                    }));
                    offcanvasContent.CloseComponent();
                }
            }));
            // Stores the rendered Offcanvas instance so the methods below can call Show and Hide
            // on it.
            builder.AddComponentReferenceCapture(39, value => _offcanvas = (Offcanvas)value);
            builder.CloseComponent();
        }

        private async Task ShowOffcanvas()
        {
            // Value is snapshotted here, so toggles made during an earlier unconfirmed opening are
            // discarded.
            _tempValue = Value;
            // A null Value gives an empty list.
            _selects = (_tempValue == null ? null : CommandHelper.StringSplit(_tempValue, ",").ToList()) ?? new List<string>();
            // Before the first render there is no panel to show, so the call does nothing.
            if (_offcanvas != null)
            {
                _showOffcanvas = true;
                await _offcanvas.Show();
            }
        }

        private async Task OnClick_Success()
        {
            // Codes are joined in _selects order, not SelectItems order. An empty list gives an
            // empty string.
            Value = string.Join(",", _selects);
            // Notifies the parent binding after the local Value is updated.
            await ValueChanged.InvokeAsync(Value);
            if (_offcanvas != null)
            {
                _showOffcanvas = false;
                await _offcanvas.Hide();
            }
        }

        private void OnCheckboxChange(bool isChecked, SelectItem option)
        {
            if (isChecked)
            {
                // Appends without a duplicate check. With Value "3", checking code 1 gives "3,1".
                _selects.Add(option.Code);
            }
            else
            {
                // List.Remove drops only the first matching occurrence.
                _selects.Remove(option.Code);
            }
            // Rebuilding the string keeps the checked states in step with the list on the next
            // render.
            _tempValue = string.Join(",", _selects);
        }
    }
}
