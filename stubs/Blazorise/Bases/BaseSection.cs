// Stand-in helper (no Blazorise type of this name is used by the app): a <div> with a fixed Bootstrap class
// around its content, shared by the offcanvas and modal section stand-ins.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise.Bases;

public abstract class BaseSection : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected abstract string SectionClass { get; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        AddUnmatchedAttributes(builder, 1);
        builder.AddAttribute(2, "class", ClassNames(SectionClass));
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
