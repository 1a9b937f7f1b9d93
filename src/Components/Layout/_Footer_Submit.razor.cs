/*
 * Renders a fixed bottom bar holding one full-width Blazorise submit button whose click is passed
 * through to the parent's SubmitOnClick callback. TipMessage doubles as a lock: when it is
 * non-empty the button is disabled and shows that message instead of the default label.
 */
using sysaRen.Mobile.Class.Expansion;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace sysaRen.Mobile.Components.Layout;
public class _Footer_Submit : ComponentBase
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
    public EventCallback<MouseEventArgs> SubmitOnClick{get;set;}

    [Parameter]
    public string TipMessage {get;set;} = "";

    /// <summary>
    /// Forwards a click to SubmitOnClick only when the parent supplied a handler, so an unset
    /// parameter makes the click a no-op.
    /// </summary>
    private async Task Handle_SubmitOnClick(MouseEventArgs e)
    {
        if(SubmitOnClick.HasDelegate)
        {
            await SubmitOnClick.InvokeAsync(e);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "footer");
        __builder.AddAttribute(1, "class", "fixed-bottom footer-pe");
        __builder.OpenElement(2, "ul");
        __builder.AddAttribute(3, "class", "d-flex justify-content-between align-items-center gap-3 ps-0 mx-3");
        __builder.OpenElement(4, "li");
        __builder.AddAttribute(5, "class", "flex-grow-1");
        __builder.OpenComponent<Blazorise.Button>(6);
        __builder.AddComponentParameter(7, "Class", (object)"btn_submit w-100");
        // The parent's callback is passed through as it is; if the parent set none, a click has no
        // effect.
        __builder.AddComponentParameter(8, "Clicked", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<Microsoft.AspNetCore.Components.Web.MouseEventArgs>>(EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SubmitOnClick)));
        // Disabled follows TipMessage alone: any text in it gives true, while "" or null gives
        // false and shows the default label.
        __builder.AddComponentParameter(9, "Disabled", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!string.IsNullOrEmpty(TipMessage)));
        __builder.AddAttribute(10, "ChildContent", (RenderFragment) (__builder2 => {
    // The label is rendered as markup so the &nbsp; entities space out the default text.
    // TipMessage is rendered the same way, as markup.
    __builder2.AddContent(11, (MarkupString) (!string.IsNullOrEmpty(TipMessage) ? TipMessage : "保&nbsp;&nbsp;&nbsp;&nbsp;存"));
    return;
    }));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
