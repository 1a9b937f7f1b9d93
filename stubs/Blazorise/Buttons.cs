// Stands in for Blazorise's Buttons component: a Bootstrap button group around its content.
using Blazorise.Bases;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise;

public class Buttons : BaseComponent
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        AddUnmatchedAttributes(builder, 1);
        builder.AddAttribute(2, "class", ClassNames("btn-group"));
        builder.AddAttribute(3, "role", "group");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
