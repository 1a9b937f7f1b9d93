/*
 * Loads the signed-in user's profile and opens it in a side panel. ShowOffcanvas fetches the
 * profile from "api/personal/profile" and stores the result in _model for the markup. It opens the
 * panel only when the call returns code 200; any other code shows a warning toast instead.
 */
using Blazorise;
using sysaRen.Mobile.Class.Entity;
using static sysaRen.Mobile.Class.Entity.Struct;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using sysaRen.Mobile.Class.Model;

namespace sysaRen.Mobile.Components.Pages.个人中心
{
    public partial class _Offcanvas_个人信息 : Microsoft.AspNetCore.Components.ComponentBase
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
        /// The panel instance to open; it is null until set, and the null-conditional call in
        /// ShowOffcanvas then opens nothing.
        /// </summary>
        private Blazorise.Offcanvas _offcanvas = default!;

        /// <summary>
        /// Starts as an empty Org_User so the markup has an object before any load; a successful
        /// fetch replaces it whole.
        /// </summary>
        private Org_User _model = new Org_User();

        public async Task ShowOffcanvas()
        {
            var apiResult = await _httpClientExtension.API_Get<Org_User>("api/personal/profile");
            // On any code but 200, the toast shows the returned message at the bottom for 3000 ms,
            // and the method returns before the panel opens, so _model keeps its earlier value.
            if (apiResult.Code != 200)
            {
                _toastService.ShowToast(apiResult.Message, "bottom", "warning", 3000, true);
                return;
            }
            _model = apiResult.Data;

            _offcanvas?.Show();
        }
    }
}
