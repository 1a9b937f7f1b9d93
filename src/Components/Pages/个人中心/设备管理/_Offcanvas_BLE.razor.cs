/*
 * Shows a bottom sheet listing scanned Bluetooth LE devices and lets the user pick one. A parent
 * calls ScanDevice, which runs a scan through BluetoothLEService, stores the returned list and
 * opens the sheet only when the list is non-empty. BuildRenderTree draws a header with the device
 * count and one row per device. Pressing a row's button hands that device to the parent's
 * ConnOnClick callback and then closes the sheet. The sheet instance is captured during rendering,
 * so it exists only after the first render.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.个人中心.设备管理
{
    public class _Offcanvas_BLE : ComponentBase
    {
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

        [Parameter]
        public EventCallback<BluetoothLEService.ConnDevice> ConnOnClick { get; set; }

        /// <summary>
        /// Awaits the parent's handler before hiding the sheet, so the sheet stays open while the
        /// parent works. With no handler bound, the click does nothing and the sheet stays open.
        /// </summary>
        private async Task Handle_ConnOnClick(MouseEventArgs e, BluetoothLEService.ConnDevice bleDevice)
        {
            if (ConnOnClick.HasDelegate)
            {
                await ConnOnClick.InvokeAsync(bleDevice);
                _offcanvas?.Hide();
            }
        }

        /// <summary>
        /// Set by the reference capture at the end of BuildRenderTree, so it is null until the
        /// first render; every use goes through ?., and a Show or Hide before then is skipped.
        /// </summary>
        private Blazorise.Offcanvas _offcanvas;

        /// <summary>
        /// Backs both the rows and the header count. Each successful scan replaces it, and it
        /// starts empty, so the first render shows zero devices.
        /// </summary>
        private List<BluetoothLEService.ConnDevice> _scanDevices = new List<BluetoothLEService.ConnDevice>();
        public async Task ScanDevice()
        {
            // The loading overlay is hidden as soon as the scan returns, before the result is
            // checked, so a failed or empty scan also clears it.
            _loadingService.ShowLoading();
            #region 创建蓝牙连接服务
            var connService = await BluetoothLEService.Create(null);
            var result = await connService.Scan();
            _loadingService.HideLoading();
            // Any result code other than 200 returns before the assignment below, so the previous
            // scan's list is kept and the sheet is not opened.
            if (result.Code != 200) return;
            _scanDevices = result.Data;
            // An empty result still replaces the list, but returns without requesting a render or
            // showing the sheet.
            if (!_scanDevices.Any()) return;
            #endregion

            #region 显示页面
            // The render is requested through InvokeAsync so it runs on the renderer's dispatcher
            // after the awaited scan, and before Show so the rows reflect the new list.
            await InvokeAsync(StateHasChanged);
            _offcanvas?.Show();
            #endregion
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
                    header.OpenElement(7, "div");
                    header.AddAttribute(8, "class", "offcanvas_title text-center");
                    header.OpenElement(9, "span");
                    // Reads the count at render time; for example, three scanned devices show 3 in
                    // front of the fixed label.
                    header.AddContent(10, _scanDevices.Count);
                    header.AddMarkupContent(11, "个蓝牙设备");
                    header.CloseElement();
                    header.CloseElement();
                }));
                content.CloseComponent();

                content.OpenComponent<Blazorise.OffcanvasBody>(12);
                content.AddAttribute(13, "ChildContent", (RenderFragment)(body =>
                {
                    foreach (var scanDevice in _scanDevices)
                    {
                        body.OpenElement(14, "div");
                        body.AddAttribute(15, "class", "row align-items-center");
                        body.OpenElement(16, "div");
                        body.AddAttribute(17, "class", "col d-flex align-items-center justify-content-between border-bottom py-3");

                        body.OpenElement(18, "div");
                        body.OpenElement(19, "div");
                        body.AddContent(20, scanDevice.Name);
                        body.CloseElement();
                        body.OpenElement(21, "div");
                        body.OpenElement(22, "small");
                        body.AddContent(23, scanDevice.UUID);
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();

                        body.OpenElement(24, "div");
                        body.OpenComponent<Blazorise.Button>(25);
                        body.AddComponentParameter(26, "Class", "btn_custom btn-sm rounded-pill");
                        // The lambda captures the foreach variable, which is fresh on each
                        // iteration, so each button passes its own device to Handle_ConnOnClick.
                        body.AddComponentParameter(27, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, e => Handle_ConnOnClick(e, scanDevice)));
                        body.AddAttribute(28, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(29, "连&nbsp;接");
                        }));
                        body.CloseComponent();
                        body.CloseElement();

                        body.CloseElement();
                        body.CloseElement();
                    }
                }));
                content.CloseComponent();
            }));
            // Must come after all Offcanvas parameters and before CloseComponent. It stores the
            // rendered instance that ScanDevice and Handle_ConnOnClick use to show and hide the
            // sheet.
            builder.AddComponentReferenceCapture(30, value => _offcanvas = (Blazorise.Offcanvas)value);
            builder.CloseComponent();
        }
    }
}
