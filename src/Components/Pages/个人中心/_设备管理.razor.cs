/*
 * Lists device entries for the current platform, grouped by Type, and lets the user bind one
 * connection to each entry. OnInitializedAsync runs Init, which filters and groups _model and
 * copies stored Config values onto matching entries by Sign. Tapping a row records it in
 * _scanPEDevice and opens the panel for its ConnectionMode. When that panel reports a chosen
 * connection, the matching ConnOnClick_* handler turns it into a string and calls SaveDevices.
 * SaveDevices updates _model and hands the whole list to ConfigFileHelper.gPEDevices, so
 * _scanPEDevice must be set by a row tap before any panel callback arrives.
 */
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Components.Layout;
using sysaRen.Mobile.Components.Pages.个人中心.设备管理;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static sysaRen.Mobile.Class.Entity.Const;

namespace sysaRen.Mobile.Components.Pages.个人中心
{
    /// <summary>
    /// Only authenticated users can reach this route; others are handled by the app's authorization
    /// setup.
    /// </summary>
    [Authorize]
    [Route("/个人中心/_设备管理")]
    public class _设备管理 : ComponentBase
    {

        #region ==依赖注入==

        /// <summary>
        /// Filled in by the Blazor service container before OnInitializedAsync runs.
        /// </summary>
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
        /// A list of its own: PE_Devices builds a new one on every read. Init copies the stored Config
        /// values onto it, and SaveDevices writes it back to ConfigFileHelper.gPEDevices.
        /// </summary>
        private List<PEDevice> _model = PE_Devices;

        /// <summary>
        /// 设备类型组
        /// </summary>
        private IEnumerable<IGrouping<string, PEDevice>> _deviceGroups = new List<IGrouping<string, PEDevice>>();

        /// <summary>
        /// 当前扫描的设备
        /// </summary>
        private PEDevice? _scanPEDevice;

        /// <summary>
        /// Offcanvas组件-蓝牙
        /// </summary>
        private _Offcanvas_BLE _offcanvas_BLE;

        /// <summary>
        /// Offcanvas组件-经典蓝牙
        /// </summary>
        private _Offcanvas_BLC _offcanvas_BLC;

        /// <summary>
        /// Offcanvas组件-HTTP
        /// </summary>
        private _Offcanvas_HTTP _offcanvas_HTTP;

        /// <summary>
        /// Offcanvas组件-UDP
        /// </summary>
        private _Offcanvas_UDP _offcanvas_UDP;


        #endregion


        #region ==页面布局==

        /// <summary>
        /// Sequence numbers are fixed per call site, so rows built inside the loops reuse the same
        /// numbers on every pass, which Blazor's diffing expects; keep each call site's number
        /// unique when editing.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "wrap");
            builder.AddAttribute(2, "id", "m-device");

            builder.OpenComponent<_Header>(3);
            builder.AddComponentParameter(4, "Title", "设备管理");
            builder.AddComponentParameter(5, "IsDisplayBack", true);
            // Refresh reruns Init; Blazor re-renders after the callback completes.
            builder.AddComponentParameter(6, "RefreshOnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Refresh));
            builder.CloseComponent();

            builder.OpenElement(8, "main");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "container");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "row mb-3");
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "col");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "card rounded-4 border-0");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "card-body py-1");

            // One block of rows per Type group, followed by a dotted divider at 151; the divider
            // is emitted after the last group too.
            foreach (var group in _deviceGroups)
            {
                foreach (var device in group)
                {
                    // ReferenceEquals compares instances, so only the group's final device drops
                    // the bottom border; in a group of three, the first two get "border-bottom".
                    string borderClass = ReferenceEquals(group.LastOrDefault(), device) ? "" : "border-bottom";
                    // A non-empty Config marks the badge active and, except for UDP, shows the
                    // Config text under the model name.
                    bool isConfigured = !string.IsNullOrEmpty(device.Config);

                    builder.OpenElement(19, "div");
                    builder.AddAttribute(20, "class", "row align-items-center");
                    // C# foreach gives each iteration its own device variable, so every row's
                    // handler receives its own entry.
                    builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnClick_ScanDevice(device)));

                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "col-auto left_text d-flex align-items-center");
                    builder.OpenElement(24, "span");
                    builder.AddAttribute(25, "class", "badge " + (isConfigured ? "active" : ""));
                    builder.AddContent(26, device.ConnectionMode);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(28, "div");
                    builder.AddAttribute(29, "class", "col d-flex align-items-center justify-content-between py-3 ps-0 " + borderClass);
                    builder.OpenElement(30, "div");
                    builder.OpenElement(31, "div");
                    builder.AddAttribute(32, "class", "title");
                    builder.AddContent(33, device.Brand);
                    builder.OpenElement(34, "span");
                    builder.AddAttribute(35, "class", "ms-2");
                    builder.AddContent(36, device.Model);
                    builder.CloseElement();
                    builder.CloseElement();
                    // UDP entries show only the active badge, never their stored address.
                    if (isConfigured && device.ConnectionMode != "UDP")
                    {
                        builder.OpenElement(37, "div");
                        builder.AddAttribute(38, "class", "devid");
                        builder.AddContent(39, device.Config);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(41, "<div class=\"right_icon\"><i class=\"bi bi-chevron-right\"></i></div>");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.AddMarkupContent(42, "<div class=\"line-dot\"></div>");
            }

            // Closes the seven elements opened from the wrap div through card-body, so the footer
            // and panels render outside the wrap div.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<_Footer>(44);
            builder.CloseComponent();

            // Each reference capture fills its _offcanvas_* field when the component renders;
            // OnClick_ScanDevice reaches the panels through these fields.
            builder.OpenComponent<_Offcanvas_BLE>(46);
            builder.AddComponentParameter(47, "ConnOnClick", EventCallback.Factory.Create<BluetoothLEService.ConnDevice>(this, ConnOnClick_BLE));
            builder.AddComponentReferenceCapture(48, value => _offcanvas_BLE = (_Offcanvas_BLE)value);
            builder.CloseComponent();

            builder.OpenComponent<_Offcanvas_BLC>(50);
            builder.AddComponentParameter(51, "ConnOnClick", EventCallback.Factory.Create<BluetoothLCService.ConnDevice>(this, ConnOnClick_BLC));
            builder.AddComponentReferenceCapture(52, value => _offcanvas_BLC = (_Offcanvas_BLC)value);
            builder.CloseComponent();

            builder.OpenComponent<_Offcanvas_HTTP>(54);
            builder.AddComponentParameter(55, "ConnOnClick", EventCallback.Factory.Create<HTTPService.ConnDevice>(this, ConnOnClick_HTTP));
            builder.AddComponentReferenceCapture(56, value => _offcanvas_HTTP = (_Offcanvas_HTTP)value);
            builder.CloseComponent();

            builder.OpenComponent<_Offcanvas_UDP>(58);
            builder.AddComponentParameter(59, "ConnOnClick", EventCallback.Factory.Create<UDPService.ConnDevice>(this, ConnOnClick_UDP));
            builder.AddComponentReferenceCapture(60, value => _offcanvas_UDP = (_Offcanvas_UDP)value);
            builder.CloseComponent();
        }

        #endregion


        #region ==初始化==

        /// <summary>
        /// Init is synchronous; the first render after initialization shows its groups.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
            Init();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Entries are kept only if Ex_Platforms contains the current platform name from
            // DeviceInfo. The query is deferred, so it is re-evaluated on each render and picks up
            // later Config changes made by SaveDevices.
            _deviceGroups = _model.Where(w => w.Ex_Platforms.Contains(DeviceInfo.Platform.ToString())).GroupBy(w => w.Type);

            //加载配置文件设置过的设备
            List<PEDevice> configDevice = ConfigFileHelper.gPEDevices;
            // Entries without a stored match keep their current Config; a refresh does not clear
            // them.
            foreach (var item in _model)
            {
                // Find takes the first stored entry with the same Sign, so if Sign repeats, the
                // first stored entry wins.
                PEDevice? gPEDevice = configDevice.Find(w => w.Sign == item.Sign);

                if (gPEDevice != null)
                {
                    item.Config = gPEDevice.Config;
                }
            }
        }


        #endregion


        #region ==UI Onclick事件==

        /// <summary>
        /// 点击-刷新
        /// </summary>
        private void OnClick_Refresh()
        {
            Init();
        }

        /// <summary>
        /// 点击-搜索设备
        /// </summary>
        /// <returns></returns>
        private async Task OnClick_ScanDevice(PEDevice peDevice)
        {
            // Remembered so SaveDevices knows which entry to update when a panel reports a
            // connection.
            _scanPEDevice = peDevice;

            // BLE and BLC scan first and open only if devices are found; HTTP and UDP open
            // directly with the current Config prefilled. Other modes do nothing.
            switch (peDevice.ConnectionMode)
            {
                case "BLE":
                    await _offcanvas_BLE.ScanDevice();
                    break;
                case "BLC":
                    await _offcanvas_BLC.ScanDevice();
                    break;
                case "HTTP":
                    _offcanvas_HTTP?.ShowOffcanvas(peDevice.Config);
                    break;
                case "UDP":
                    _offcanvas_UDP?.ShowOffcanvas(peDevice.Config);
                    break;
            }
        }


        #endregion


        #region ==Offcanvas组件Event==

        /// <summary>
        /// Each handler reduces its mode's connection result to one string: the UUID text for BLE,
        /// the MAC for BLC, the Address for HTTP and UDP.
        /// </summary>
        private void ConnOnClick_BLE(BluetoothLEService.ConnDevice connDevice)
        {
            SaveDevices(connDevice.UUID.ToString());
        }
        private void ConnOnClick_BLC(BluetoothLCService.ConnDevice connDevice)
        {
            SaveDevices(connDevice.MAC);
        }
        private void ConnOnClick_HTTP(HTTPService.ConnDevice connDevice)
        {
            SaveDevices(connDevice.Address);
        }
        private void ConnOnClick_UDP(UDPService.ConnDevice connDevice)
        {
            SaveDevices(connDevice.Address);
        }

        /// <summary>
        /// 保存设备
        /// </summary>
        private void SaveDevices(string config)
        {
            // Every entry sharing the tapped entry's Type is cleared, then the entry with its Sign
            // gets the new value, so each Type keeps at most one configured entry. Example: A has
            // "x" and B is empty, both of Type T; choosing "y" for B leaves A "" and B "y". The
            // clear check runs first, so the tapped entry itself is cleared and then set.
            foreach (var item in _model)
            {
                if (_scanPEDevice.Type == item.Type)
                {
                    item.Config = "";
                }
                if (_scanPEDevice.Sign == item.Sign)
                {
                    item.Config = config;
                }
            }
            // The whole list, including entries hidden on this platform, is assigned.
            ConfigFileHelper.gPEDevices = _model;
        }

        #endregion


    }
}
