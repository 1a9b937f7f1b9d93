/*
 * Side panel for editing the quick-setup switches held in ConfigFileHelper.gQuickSetup.
 * ShowOffcanvas loads the current gQuickSetup into _model and opens the panel. Each toggle goes
 * through OnChange_QuickSetup, which sets one flag by its field name and writes _model back to
 * gQuickSetup at once. Handle_OnClosed passes the panel's close on to the parent through OnClosed.
 */
using Blazorise;
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;

namespace sysaRen.Mobile.Components.Pages.个人中心
{
    public partial class _Offcanvas_便捷配置 : Microsoft.AspNetCore.Components.ComponentBase
    {
        #region 依赖注入
        [Microsoft.AspNetCore.Components.Inject]
        private BackNavigationService _backNavigationService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private LoadingService _loadingService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private ToastService _toastService { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.Authorization.AuthenticationStateProvider _authenticationStateProvider { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private HttpClientExtension _httpClientExtension { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.JSInterop.IJSRuntime _jsRuntime { get; set; } = null!;
        [Microsoft.AspNetCore.Components.Inject]
        private Microsoft.AspNetCore.Components.NavigationManager _navigationManager { get; set; } = null!;
        #endregion

        /// <summary>
        /// Raised by Handle_OnClosed when the panel closes, so a parent can react, for example by
        /// rereading the settings.
        /// </summary>
        [Microsoft.AspNetCore.Components.Parameter] public Microsoft.AspNetCore.Components.EventCallback OnClosed { get; set; }

        private Blazorise.Offcanvas _offcanvas = default!;

        private QuickSetup _model = new QuickSetup();

        public void ShowOffcanvas()
        {
            // The model is reloaded on every open, so the panel shows the latest gQuickSetup
            // rather than whatever it held when it was last shown.
            _model = ConfigFileHelper.gQuickSetup;

            _offcanvas?.Show();
        }

        public async Task Handle_OnClosed()
        {
            // A parent that binds no handler leaves HasDelegate false, and closing then does
            // nothing more.
            if (OnClosed.HasDelegate)
            {
                await OnClosed.InvokeAsync();
            }
        }


        /// <summary>
        /// The field name must match one of the case labels exactly; for example, ("IsVibration",
        /// true) sets only IsVibration to true. An unmatched name changes no flag, but the model is
        /// still written back.
        /// </summary>
        private void OnChange_QuickSetup(string field, bool value)
        {
            switch (field)
            {
                case "IsAutoOpenScan":    // 主动式扫码
                    _model.IsAutoOpenScan = value;
                    break;
                case "IsCameraFront":    // 前置摄像头扫码
                    _model.IsCameraFront = value;
                    break;
                case "IsAutoOpenTorch":    // 开启手电筒
                    _model.IsAutoOpenTorch = value;
                    break;
                case "IsVibration":    // 震动提示
                    _model.IsVibration = value;
                    break;
                case "IsSpeechPETip":    // 体检语音提示
                    _model.IsSpeechPETip = value;
                    break;
                case "IsReportScanUpload":    // 报告扫描上传
                    _model.IsReportScanUpload = value;
                    break;
                case "IsOpenDevice":    // 设备管理功能
                    _model.IsOpenDevice = value;
                    break;
            }

            // Writing back after each toggle means gQuickSetup holds every change as soon as it is
            // made, not only when the panel closes.
            ConfigFileHelper.gQuickSetup = _model;
        }

    }
}
