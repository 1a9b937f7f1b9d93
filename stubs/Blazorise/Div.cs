// Stands in for Blazorise's Div component: a <div> with Class and content.
using Blazorise.Bases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Div : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        AddUnmatchedAttributes(builder, 1);
        var css = ClassNames();
        builder.AddAttribute(2, "class", css.Length == 0 ? null : css);
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}
