/*
 * Bottom panel that scans for classic Bluetooth devices and lists each with a connect button. The
 * parent calls ScanDevice, which shows the loading indicator, runs the scan, stores the result in
 * _scanDevices, and opens the panel only on code 200 with at least one device. Pressing connect
 * passes that device to the ConnOnClick callback and hides the panel once the callback has
 * finished.
 */
using Blazorise;
using Button = Blazorise.Button;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace sysaRen.Mobile.Components.Pages.个人中心.设备管理
{
    public class _Offcanvas_BLC : ComponentBase
    {

        #region ==依赖注入==

        [Inject] private BackNavigationService _backNavigationService { get; set; }
        [Inject] private LoadingService _loadingService { get; set; }
        [Inject] private ToastService _toastService { get; set; }
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
        [Inject] private HttpClientExtension _httpClientExtension { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }

        #endregion


        #region ==变量声明==

        /// <summary>
        /// Set by the reference capture at 414; it stays null until the first render, hence the
        /// null-conditional Show and Hide calls.
        /// </summary>
        private Offcanvas _offcanvas;

        /// <summary>
        /// Replaced as a whole on each successful scan; the header shows its count.
        /// </summary>
        private List<BluetoothLCService.ConnDevice> _scanDevices = new();

        /// <summary>
        /// ConnOnClick 连接事件
        /// </summary>
        [Parameter] public EventCallback<BluetoothLCService.ConnDevice> ConnOnClick { get; set; }


        #endregion


        #region ==页面布局==

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<Offcanvas>(0);
            builder.AddComponentParameter(1, "ShowBackdrop", true);
            builder.AddComponentParameter(2, "Placement", Placement.Bottom);
            builder.AddComponentParameter(3, "Class", "rounded-4");
            // The Offcanvas content is supplied as nested RenderFragments, each with its own
            // builder (offcanvas, header, body, button).
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(offcanvas =>
            {
                offcanvas.OpenComponent<OffcanvasHeader>(5);
                offcanvas.AddAttribute(6, "ChildContent", (RenderFragment)(header =>
                {
                    header.OpenElement(7, "div");
                    header.AddAttribute(8, "class", "offcanvas_title text-center");
                    header.OpenElement(9, "span");
                    // The count comes first, followed by the fixed label text.
                    header.AddContent(10, _scanDevices.Count);
                    header.AddMarkupContent(11, "个蓝牙设备");
                    header.CloseElement();
                    header.CloseElement();
                }));
                offcanvas.CloseComponent();

                offcanvas.OpenComponent<OffcanvasBody>(13);
                offcanvas.AddAttribute(14, "ChildContent", (RenderFragment)(body =>
                {
                    // Each row shows the device's Name and MAC, with a connect button on the
                    // right.
                    foreach (var scanDevice in _scanDevices)
                    {
                        body.OpenElement(15, "div");
                        body.AddAttribute(16, "class", "row align-items-center");
                        body.OpenElement(17, "div");
                        body.AddAttribute(18, "class", "col d-flex align-items-center justify-content-between border-bottom py-3");

                        body.OpenElement(19, "div");
                        body.OpenElement(20, "div");
                        body.AddContent(21, scanDevice.Name);
                        body.CloseElement();
                        body.OpenElement(23, "div");
                        body.OpenElement(24, "small");
                        body.AddContent(25, scanDevice.MAC);
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();

                        body.OpenElement(27, "div");
                        body.OpenComponent<Button>(28);
                        body.AddComponentParameter(29, "Class", "btn_custom btn-sm rounded-pill");
                        // The lambda captures this iteration's scanDevice, so each button connects
                        // its own row's device.
                        body.AddComponentParameter(30, "Clicked", EventCallback.Factory.Create<MouseEventArgs>(this, e => Handle_ConnOnClick(e, scanDevice)));
                        body.AddAttribute(31, "ChildContent", (RenderFragment)(button =>
                        {
                            button.AddMarkupContent(32, "连&nbsp;接");
                        }));
                        body.CloseComponent();
                        body.CloseElement();

                        body.CloseElement();
                        body.CloseElement();
                    }
                }));
                offcanvas.CloseComponent();
            }));
            builder.AddComponentReferenceCapture(33, value => _offcanvas = (Offcanvas)value);
            builder.CloseComponent();
        }

        #endregion


        #region ==UI Event事件==

        /// <summary>
        /// 点击-连接设备
        /// </summary>
        private async Task Handle_ConnOnClick(MouseEventArgs e, BluetoothLCService.ConnDevice blcDevice)
        {
            // With no callback bound, the click does nothing and the panel stays open.
            if (ConnOnClick.HasDelegate)
            {
                await ConnOnClick.InvokeAsync(blcDevice);
                // Runs only after the awaited callback completes, so the parent has saved the
                // choice before the panel closes.
                _offcanvas?.Hide();
            }
        }

        #endregion


        #region ==设备==

        /// <summary>
        /// 扫描设备
        /// </summary>
        public async Task ScanDevice()
        {
            // The loading indicator covers both creating the service and the scan.
            _loadingService.ShowLoading();
            var bluetoothLCService = await BluetoothLCService.Create();
            var response = await bluetoothLCService.Scan();
            _loadingService.HideLoading();
            // A non-200 response returns quietly and leaves the previous list unchanged.
            if (response.Code != 200)
            {
                return;
            }
            // An empty result still replaces the old list, but the panel is not opened.
            _scanDevices = response.Data;

            //没有可连接设备
            if (!_scanDevices.Any())
            {
                return;
            }
            // The re-render goes through the component's dispatcher so the count and rows match
            // the new list before the panel is shown.
            await InvokeAsync(StateHasChanged);
            _offcanvas?.Show();
        }

        #endregion


    }
}
