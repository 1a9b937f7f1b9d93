/*
 * Shows a bottom sheet form for editing an HTTP device address. A parent calls ShowOffcanvas with
 * the current address, which is copied into the shared _model before the sheet opens. The
 * multi-line editor is two-way bound to _model.Address. Pressing the save button passes that same
 * _model instance to the parent's ConnOnClick callback and then closes the sheet.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;

namespace sysaRen.Mobile.Components.Pages.个人中心.设备管理
{
    public class _Offcanvas_HTTP : ComponentBase
    {
        /// <summary>
        /// ShowOffcanvas and the editor both write into this one instance, and the callback
        /// receives the instance itself. Later edits in the sheet therefore change the object the
        /// parent already received.
        /// </summary>
        public HTTPService.ConnDevice _model { get; set; } = new HTTPService.ConnDevice();
        [Inject]
        private BackNavigationService _backNavigationService { get; set; } = default!;

        [Inject]
        private LoadingService _loadingService { get; set; } = default!;

        [Inject]
        private ToastService _toastService { get; set; } = default!;

        [Inject]
        private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;

        [Inject]
        private HttpClientExtension _httpClientExtension { get; set; } = default!;

        [Inject]
        private IJSRuntime _jsRuntime { get; set; } = default!;

        [Inject]
        private NavigationManager _navigationManager { get; set; } = default!;

        /// <summary>
        /// 一键连接回调
        /// </summary>
        [Parameter]
        public EventCallback<HTTPService.ConnDevice> ConnOnClick { get; set; }
        /// <summary>
        /// Hides the sheet only after the parent's handler completes. If no handler is bound, the
        /// save button does nothing and the sheet stays open.
        /// </summary>
        private async Task Handle_ConnOnClick() 
        {
            if (ConnOnClick.HasDelegate)
            {
                await ConnOnClick.InvokeAsync(_model);
                _offcanvas?.Hide();
            }
        }

        /// <summary>
        /// Null until BuildRenderTree's reference capture runs, so a ShowOffcanvas call before the
        /// first render sets the address but does not open the sheet.
        /// </summary>
        private Blazorise.Offcanvas _offcanvas;

        /// <summary>
        /// 展示侧边栏
        /// </summary>
        public void ShowOffcanvas(string config) 
        {
            // A null argument becomes an empty string, so this method never hands the editor or
            // the callback a null address.
            _model.Address = config ?? "";

            _offcanvas?.Show();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Blazorise.Offcanvas>(0);
            builder.AddComponentParameter(1, "ShowBackdrop", true);
            builder.AddComponentParameter(2, "Placement", Blazorise.Placement.Bottom);
            builder.AddComponentParameter(3, "Class", "rounded-4");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenComponent<Blazorise.OffcanvasHeader>(5);
                content.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
                {
                    header.AddMarkupContent(7, "<div class=\"offcanvas_title text-center\"><span>设备通讯设置</span></div>");
                }));
                content.CloseComponent();

                content.OpenComponent<Blazorise.OffcanvasBody>(8);
                content.AddAttribute(9, "ChildContent", (RenderFragment)(body =>
                {
                    body.OpenElement(10, "div");
                    body.AddAttribute(11, "class", "mb-3");
                    body.AddMarkupContent(12, "<label class=\"form-label\">HTTP访问地址</label>");
                    body.OpenComponent<Blazorise.MemoEdit>(13);
                    body.AddComponentParameter(14, "Placeholder", "示例：http://192.168.1.2");
                    body.AddComponentParameter(15, "Rows", 6);
                    body.AddComponentParameter(16, "Text", _model.Address);
                    // Writes each edit straight into _model.Address, forming a two-way binding
                    // together with Text. TextExpression names the same field for the editor.
                    body.AddComponentParameter(17, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.Address = value));
                    body.AddComponentParameter(18, "TextExpression", (Expression<Func<string>>)(() => _model.Address));
                    body.CloseComponent();
                    body.CloseElement();

                    body.OpenElement(19, "div");
                    body.AddAttribute(20, "class", "d-grid");
                    body.OpenComponent<Blazorise.Button>(21);
                    body.AddComponentParameter(22, "Class", "btn_submit rounded rounded-3");
                    // Handle_ConnOnClick takes no arguments, so the factory overload for a
                    // parameterless handler is used and the mouse event is dropped.
                    body.AddComponentParameter(23, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Handle_ConnOnClick));
                    body.AddAttribute(24, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(25, "保&nbsp;&nbsp;存");
                    }));
                    body.CloseComponent();
                    body.CloseElement();
                }));
                content.CloseComponent();
            }));
            // Must follow all Offcanvas parameters. It stores the instance that ShowOffcanvas and
            // Handle_ConnOnClick show and hide.
            builder.AddComponentReferenceCapture(26, value => _offcanvas = (Blazorise.Offcanvas)value);
            builder.CloseComponent();
        }
    }
}
