// Stands in for Blazorise's Modal component: a Bootstrap modal shown and hidden from Blazor state (no Bootstrap
// JS), rendered only while shown. Close(reason) and a backdrop click (reason FocusLostClosing) first ask
// Closing, which may cancel by setting Cancel.
using Blazorise.Bases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Blazorise;

public class Modal : BaseComponent
{
    private bool _visible;

    [Parameter] public Func<ModalClosingEventArgs, Task>? Closing { get; set; }

    /// <summary>Stored only.</summary>
    [Parameter] public bool ScrollToTop { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    public Task Show()
    {
        _visible = true;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Closes the modal unless Closing sets Cancel.</summary>
    public async Task Close(CloseReason closeReason)
    {
        if (!_visible)
            return;
        var args = new ModalClosingEventArgs(false, closeReason);
        if (Closing is not null)
            await Closing(args);
        if (args.Cancel)
            return;
        _visible = false;
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_visible)
            return;
        builder.OpenElement(0, "div");
        AddUnmatchedAttributes(builder, 1);
        builder.AddAttribute(2, "class", ClassNames("modal fade show d-block"));
        builder.AddAttribute(3, "tabindex", "-1");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        // ModalContent stops click propagation, so only clicks beside the dialog arrive here.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Close(CloseReason.FocusLostClosing)));
        builder.AddContent(7, ChildContent);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "modal-backdrop fade show");
        builder.CloseElement();
    }
}
