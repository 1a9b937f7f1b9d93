/*
 * Shows a bottom sheet that presents this machine's own IPv4 addresses as the UDP communication
 * address and confirms them to a parent. ShowOffcanvas collects the addresses of every interface
 * that is up, skipping loopback and non-IPv4 ones. It writes them one per line into the shared
 * _model and opens the sheet. The editor is read-only, and the save button passes the same _model
 * instance to the parent's ConnOnClick callback before closing the sheet. The sheet reference
 * exists only after the first render.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Linq.Expressions;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace sysaRen.Mobile.Components.Pages.个人中心.设备管理
{
    public class _Offcanvas_UDP : ComponentBase
    {
        /// <summary>
        /// ShowOffcanvas fills this one instance, and the callback receives the instance itself
        /// rather than a copy, so the parent holds the same object the sheet displays.
        /// </summary>
        public UDPService.ConnDevice _model { get; set; } = new UDPService.ConnDevice();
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
        public EventCallback<UDPService.ConnDevice> ConnOnClick { get; set; }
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
        /// Null until the reference capture in BuildRenderTree runs; before the first render,
        /// ShowOffcanvas fills the address but cannot open the sheet.
        /// </summary>
        private Blazorise.Offcanvas _offcanvas;

        /// <summary>
        /// 展示侧边栏
        /// </summary>
        public void ShowOffcanvas(string config) 
        {
            // The addresses are queried fresh on every call and replace whatever _model.Address
            // held before.
            var ips = GetLocalIps();
            _model.Address = string.Join(Environment.NewLine, ips);

            _offcanvas?.Show();
        }

        // 1. 获取本机所有 IPv4 地址（用于填充通讯地址）
        private List<string> GetLocalIps()
        {
            var ips = new List<string>();
            // Interfaces that are not up are skipped entirely, even if they still list addresses.
            foreach (var netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (netInterface.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var addrInfo in netInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (addrInfo.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(addrInfo.Address))
                        {
                            ips.Add(addrInfo.Address.ToString());
                        }
                    }
                }
            }
            return ips;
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
                    body.AddMarkupContent(12, "<label class=\"form-label\">通讯地址</label>");
                    body.OpenComponent<Blazorise.MemoEdit>(13);
                    body.AddComponentParameter(14, "Rows", 6);
                    body.AddComponentParameter(15, "Class", "form-control-readonly");
                    // The user cannot type here, so the address always comes from GetLocalIps.
                    // Text, TextChanged and TextExpression still bind the editor to
                    // _model.Address.
                    body.AddComponentParameter(16, "ReadOnly", true);
                    body.AddComponentParameter(17, "Text", _model.Address);
                    body.AddComponentParameter(18, "TextChanged", EventCallback.Factory.Create<string>(this, value => _model.Address = value));
                    body.AddComponentParameter(19, "TextExpression", (Expression<Func<string>>)(() => _model.Address));
                    body.CloseComponent();
                    body.CloseElement();

                    body.OpenElement(20, "div");
                    body.AddAttribute(21, "class", "d-grid");
                    body.OpenComponent<Blazorise.Button>(22);
                    body.AddComponentParameter(23, "Class", "btn_submit rounded rounded-3");
                    // Handle_ConnOnClick takes no arguments, so the parameterless factory overload
                    // is used and the mouse event is dropped.
                    body.AddComponentParameter(24, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, Handle_ConnOnClick));
                    body.AddAttribute(25, "ChildContent", (RenderFragment)(button =>
                    {
                        button.AddMarkupContent(26, "保&nbsp;&nbsp;存");
                    }));
                    body.CloseComponent();
                    body.CloseElement();
                }));
                content.CloseComponent();
            }));
            // Must follow all Offcanvas parameters. It stores the instance that ShowOffcanvas and
            // Handle_ConnOnClick show and hide.
            builder.AddComponentReferenceCapture(27, value => _offcanvas = (Blazorise.Offcanvas)value);
            builder.CloseComponent();
        }
    }
}
