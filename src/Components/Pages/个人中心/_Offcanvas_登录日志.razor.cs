/*
 * Loads the current user's login log from the API and shows it in an offcanvas panel.
 * ShowOffcanvas fetches first and opens the panel only when the response code is 200. Otherwise it
 * shows the server message as a warning toast, leaves the panel closed and keeps any previously
 * loaded list.
 */
using Blazorise;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Model;

namespace sysaRen.Mobile.Components.Pages.个人中心
{
    public partial class _Offcanvas_登录日志
    {
        #region 服务注入

        [Inject] private BackNavigationService _backNavigationService { get; set; } = default!;
        [Inject] private LoadingService _loadingService { get; set; } = default!;
        [Inject] private ToastService _toastService { get; set; } = default!;
        [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; } = default!;
        [Inject] private HttpClientExtension _httpClientExtension { get; set; } = default!;
        [Inject] private IJSRuntime _jsRuntime { get; set; } = default!;
        [Inject] private NavigationManager _navigationManager { get; set; } = default!;
        #endregion
        #region 组件
        Offcanvas? _offcanvas;
        #endregion
        #region 变量
        List<Sys_Log_Login> _model = new List<Sys_Log_Login>();
        #endregion
        #region 方法

        public async Task ShowOffcanvas()
        {
            // Every call refetches, so each opening shows the entries as they are at that moment.
            var result = await _httpClientExtension.API_Get<List<Sys_Log_Login>>("api/personal/loginlog");
            //如果接口报错时弹出提示信息
            if (result.Code != 200)
            {
                _toastService.ShowToast(result.Message, "bottom", "warning");
                return;
            }
            // On success the data is taken as non-null and replaces the previous list entirely.
            _model = result.Data!;
            _offcanvas?.Show();
        }
        #endregion
    }
}
