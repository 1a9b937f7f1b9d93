/*
 * Displays a check dialog with a fixed title, a caller-supplied message and one confirm button. A
 * parent holds a reference to it and calls ShowModal, which stores the message and opens the Modal
 * captured during rendering. Clicking the button closes the dialog and then raises VerifiedSubmit
 * with true, so the parent proceeds only after the user confirms.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Blazorise.Bootstrap5;
using Blazorise;
using Button = Blazorise.Button;

namespace sysaRen.Mobile.Components.Module
{
    /// <summary>
    /// 体检数据核查
    /// </summary>
    public class VerifiedModal : ComponentBase
    {
        //构造
        private Modal _modal;
        /// <summary>
        /// Set before the modal opens so the body shows the new text; it is rendered as encoded
        /// text, not markup.
        /// </summary>
        private string _message;
        /// <summary>
        /// Raised only with true and only from the confirm button; closing the dialog any other way
        /// raises nothing.
        /// </summary>
        [Parameter]
        public EventCallback<bool> VerifiedSubmit { get; set; }

        //注册服务
        [Inject]
        BackNavigationService _backNavigationService { get; set; }
        [Inject]
        LoadingService _loadingService { get; set; }
        [Inject]
        ToastService _toastService { get; set; }
        [Inject]
        AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject]
        HttpClientExtension _httpClientExtension { get; set; }
        [Inject]
        IJSRuntime _jsRuntime { get; set; }
        [Inject]
        NavigationManager _navigationManager { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The Modal holds ModalContent, which contains the title Div, the ModalBody with the
            // message and the ModalFooter with the button.
            builder.OpenComponent<Modal>(0);
            builder.AddComponentParameter(1, "ScrollToTop", false);
            builder.AddComponentParameter(2, "Class", "VerifiedModal");
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(modal =>
            {
                modal.OpenComponent<ModalContent>(4);
                modal.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenComponent<Div>(6);
                    content.AddComponentParameter(7, "Class", "title");
                    content.AddAttribute(8, "ChildContent", (RenderFragment)(title =>
                    {
                        title.AddMarkupContent(9, "请核查体检数据");
                    }));
                    content.CloseComponent();

                    content.OpenComponent<ModalBody>(10);
                    content.AddAttribute(11, "ChildContent", (RenderFragment)(body =>
                    {
                        body.AddContent(12, _message);
                    }));
                    content.CloseComponent();

                    content.OpenComponent<ModalFooter>(13);
                    content.AddComponentParameter(14, "Class", "");
                    content.AddAttribute(15, "ChildContent", (RenderFragment)(footer =>
                    {
                        footer.OpenComponent<Button>(16);
                        footer.AddComponentParameter(17, "Class", "btn_modal_submit w-100");
                        footer.AddComponentParameter(18, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Submit_Clicked));
                        footer.AddAttribute(19, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(20, "已核查，确定提交！");
                        }));
                        footer.CloseComponent();
                    }));
                    content.CloseComponent();
                }));
                modal.CloseComponent();
            }));
            // The capture follows the attributes, as the builder requires; until the first render
            // _modal is unassigned, so ShowModal must be called after rendering.
            builder.AddComponentReferenceCapture(21, value => _modal = (Modal)value);
            builder.CloseComponent();
        }

        #region 触发方法
        public async Task ShowModal(string message)
        {
            _message = message;
            await _modal.Show();
        }
        public async Task Submit_Clicked()
        {
            // Closing with a user-closing reason comes first, so the parent's handler runs once
            // the dialog is already closing.
            await _modal.Close(CloseReason.UserClosing);
            // If no parent handler is bound, the click only closes the dialog.
            if (VerifiedSubmit.HasDelegate)
                await VerifiedSubmit.InvokeAsync(true);
        }
        #endregion
    }
}
