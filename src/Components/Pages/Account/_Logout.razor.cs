using sysaRen.Mobile.Class.Entity;
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Class.Helper;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Pages.Account;

[Route("/Account/_Logout")]
public class _Logout : ComponentBase
{
    [Inject] private BackNavigationService _backNavigationService { get; set; }
    [Inject] private LoadingService _loadingService { get; set; }
    [Inject] private ToastService _toastService { get; set; }
    [Inject] private AuthenticationStateProvider _authenticationStateProvider { get; set; }
    [Inject] private HttpClientExtension _httpClientExtension { get; set; }
    [Inject] private IJSRuntime _jsRuntime { get; set; }
    [Inject] private NavigationManager _navigationManager { get; set; }

    /// <summary>
    /// This route renders nothing: it clears local state, signs the user out and then leaves for
    /// the login page.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        Const.CacheIndexData = null;
        // Clean runs before Reset, so settings are restored only after the stored ones are
        // cleared.
        ConfigFileHelper.Clean();
        ConfigFileHelper.Reset();
        ((JwtAuthenticationStateProvider)_authenticationStateProvider).NotifyUserLogOut();

        // Navigation comes last so the login page opens after the cache, settings and sign-in
        // state are already cleared. The login page replaces this route in history, so going back
        // does not sign out again.
        _navigationManager.NavigateTo("/Account/_Login", false, replace: true);
        await base.OnInitializedAsync();
    }
}
