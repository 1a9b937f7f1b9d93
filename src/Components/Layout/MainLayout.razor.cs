/*
 * Hosts each page body, followed by a shared Toast and Loading component, and watches navigation
 * to keep a back-history and enforce login expiry. OnInitialized hooks OnLocationChanged to
 * NavigationManager.LocationChanged. On each location change outside the login and logout pages,
 * it either redirects to logout when JwtParser reports an expired token or pushes the path onto
 * BackNavigationService. After the first render it passes the display height to JavaScript and
 * adds a scroll listener; disposal unhooks the handler and removes that listener.
 */
using sysaRen.Mobile.Class.Expansion;
using sysaRen.Mobile.Components.Module;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Devices;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;

namespace sysaRen.Mobile.Components.Layout;
public class MainLayout : LayoutComponentBase, IDisposable, IAsyncDisposable
{
    [Inject]
    private BackNavigationService? _backNavigationService { get; set; }
    [Inject]
    private LoadingService? _loadingService { get; set; }
    [Inject]
    private ToastService? _toastService { get; set; }
    [Inject]
    private AuthenticationStateProvider? _authenticationStateProvider { get; set; }
    [Inject]
    private HttpClientExtension? _httpClientExtension { get; set; }
    [Inject]
    private IJSRuntime? _jsRuntime { get; set; }
    [Inject]
    private NavigationManager? _navigationManager { get; set; }

    protected override void OnInitialized()
    {
        _navigationManager.LocationChanged += OnLocationChanged;
    }

    /// <summary>
    /// Paths are lower-cased before the compare, so /Account/_Login and /account/_login both skip
    /// tracking. Skipping the logout page also keeps the redirect below from re-triggering itself
    /// when it lands there.
    /// </summary>
    private void OnLocationChanged(object? sender, LocationChangedEventArgs e)
    {
        Uri uri = new Uri(e.Location);
        string relativePath = uri.AbsolutePath.ToLower();
        if (relativePath == "/account/_login" || relativePath == "/account/_logout")
        {
            return;
        }
        else if (JwtParser.IsTokenExpired())
        {
            _navigationManager.NavigateTo("/Account/_Logout", false, false);
            return;
        }
        // Only pages reached with an unexpired token are recorded; PathAndQuery keeps the query
        // string, e.g. /a?code=1, but drops scheme and host.
        _backNavigationService.Push(uri.PathAndQuery);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Converts physical pixels to device-independent units, e.g. 2400 px at density 3
            // gives 800.
            double appHeight = DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density;
            await _jsRuntime.InvokeVoidAsync("JsFunction.setAppHeight", appHeight);
            await _jsRuntime.InvokeVoidAsync("JsFunction.addScrollListener");
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.AddContent(0, Body);
        __builder.AddMarkupContent(1, "\r\n\r\n");
        __builder.OpenComponent<Toast>(2);
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n");
        __builder.OpenComponent<Loading>(4);
        __builder.CloseComponent();
    }

    public void Dispose()
    {
        _navigationManager.LocationChanged -= OnLocationChanged;
    }

    public async ValueTask DisposeAsync()
    {
        Dispose();
        await _jsRuntime.InvokeVoidAsync("JsFunction.removeScrollListener");
    }

}
