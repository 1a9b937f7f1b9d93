/*
 * Renders the sticky page header: an optional back arrow, the page title, and up to three optional
 * icon buttons whose clicks go straight to callbacks supplied by the parent page. The back arrow
 * uses the history kept by BackNavigationService, which MainLayout fills on each tracked
 * navigation, and falls back to the root page when Back returns nothing. Each button appears only
 * when its IsDisplay flag is true; back and refresh are shown by default, and the location and
 * filter buttons are hidden by default.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Layout;
public class _Header : ComponentBase
{
    [Inject]
    private BackNavigationService? _backNavigationService {get;set;}
    [Inject]
    private LoadingService? _loadingService {get;set;}
    [Inject]
    private ToastService? _toastService {get;set;}
    [Inject]
    private AuthenticationStateProvider? _authenticationStateProvider {get;set;}
    [Inject]
    private HttpClientExtension? _httpClientExtension {get;set;}
    [Inject]
    private IJSRuntime? _jsRuntime {get;set;}
    [Inject]
    private NavigationManager? _navigationManager{get;set;}

    [Parameter]
    public string Title {get;set;} = "";
    [Parameter]
    public bool IsDisplayBack {get;set;} = true;
    [Parameter]
    public bool IsDisplayPESchool {get;set;}
    [Parameter]
    public bool IsDisplayPageFunction {get;set;}
    [Parameter]
    public bool IsDisplayRefresh {get;set;} = true;
    [Parameter]
    public EventCallback<MouseEventArgs> PESchoolOnClick { get; set; }
    [Parameter]
    public EventCallback<MouseEventArgs> PageFunctionOnClick { get; set; }
    [Parameter]
    public EventCallback<MouseEventArgs> RefreshOnClick { get; set; }

    private void OnClick_Back()
    {
        // Navigating here fires LocationChanged, so MainLayout pushes the target path onto the
        // history again unless the token has expired.
        string url = _backNavigationService.Back();
        if (!string.IsNullOrEmpty(url))
        {
            _navigationManager.NavigateTo(url, false, false);
            return;
        }
        _navigationManager.NavigateTo("/", false, false);
    }

    /// <summary>
    /// Invokes PESchoolOnClick only when the parent bound a handler, so an unbound parameter makes
    /// the call a no-op.
    /// </summary>
    private async Task Handle_PESchoolOnClick(MouseEventArgs e)
    {
        if(PESchoolOnClick.HasDelegate)
        {
            await PESchoolOnClick.InvokeAsync(e);
        }
    }

    private async Task Handle_PageFunctionOnClick(MouseEventArgs e)
    {
        if(PageFunctionOnClick.HasDelegate)
        {
            await PageFunctionOnClick.InvokeAsync(e);
        }
    }

    private async Task Handle_RefreshOnClick(MouseEventArgs e)
    {
        if(RefreshOnClick.HasDelegate)
        {
            await RefreshOnClick.InvokeAsync(e);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "header");
        __builder.AddAttribute(1, "class", "navbar sticky-top text-white mb-3 d-flex");
        __builder.OpenElement(2, "nav");
        __builder.AddAttribute(3, "class", "container d-flex align-items-center");
        // Sequence numbers stay fixed per element even when a block is skipped, so hiding the back
        // arrow leaves the title at 8 and the diff still matches elements across renders.
        if (IsDisplayBack)
        {
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "back d-flex align-items-center");
        __builder.AddAttribute<MouseEventArgs>(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick_Back));
        __builder.AddMarkupContent(7, "<i class=\"bi bi-chevron-left\"></i>");
        __builder.CloseElement();
        }
        __builder.OpenElement(8, "div");
        __builder.AddAttribute(9, "class", "title me-auto d-flex align-items-center");
        // Title is added as text, so any markup in it is shown literally rather than parsed.
        __builder.AddContent(10, Title);
        __builder.CloseElement();
        __builder.AddMarkupContent(11, "\r\n        ");
        __builder.OpenElement(12, "div");
        __builder.AddAttribute(13, "class", "btns");
        __builder.OpenElement(14, "ul");
        __builder.AddAttribute(15, "class", "d-flex align-items-center my-0");
        // The three button flags are independent; with all of them false the ul still renders, but
        // empty.
        if(IsDisplayPESchool)
        {
        __builder.OpenElement(16, "li");
        // The parent's callback is attached directly; an unbound callback leaves the icon
        // clickable with no effect.
        __builder.AddAttribute<MouseEventArgs>(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PESchoolOnClick));
        __builder.AddMarkupContent(18, "<i class=\"bi bi-geo-alt\"></i>");
        __builder.CloseElement();
        }
        if(IsDisplayPageFunction)
        {
        __builder.OpenElement(19, "li");
        __builder.AddAttribute<MouseEventArgs>(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PageFunctionOnClick));
        __builder.AddMarkupContent(21, "<i class=\"bi bi-funnel\"></i>");
        __builder.CloseElement();
        }
        if(IsDisplayRefresh)
        {
        __builder.OpenElement(22, "li");
        __builder.AddAttribute<MouseEventArgs>(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshOnClick));
        __builder.AddMarkupContent(24, "<i class=\"bi bi-arrow-repeat\"></i>");
        __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
