// Stands in for Blazorise's Span component: a <span> with Class and content.
using Blazorise.Bases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Span : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        AddUnmatchedAttributes(builder, 1);
        var css = ClassNames();
        builder.AddAttribute(2, "class", css.Length == 0 ? null : css);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
