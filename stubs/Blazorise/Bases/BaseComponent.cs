// Stand-in helper (no Blazorise type of this name is used by the app): the Class parameter and the captured
// unmatched attributes shared by every Blazorise stand-in component.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Blazorise.Bases;

public abstract class BaseComponent : ComponentBase
{
    /// <summary>Extra CSS classes, added after the component's own Bootstrap classes.</summary>
    [Parameter] public string? Class { get; set; }

    /// <summary>Any other attribute (onclick, id, style, class ...), put on the component's main element.</summary>
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? Attributes { get; set; }

    /// <summary>The component's own classes, then Class, then a captured "class" attribute.</summary>
    protected string ClassNames(params string?[] own)
    {
        var captured = Attributes is null ? null
            : Attributes.FirstOrDefault(a => string.Equals(a.Key, "class", StringComparison.OrdinalIgnoreCase)).Value as string;
        return string.Join(" ", own.Append(Class).Append(captured).Where(s => !string.IsNullOrWhiteSpace(s)));
    }

    /// <summary>Adds the captured attributes (all but "class", which ClassNames merges).</summary>
    protected void AddUnmatchedAttributes(RenderTreeBuilder builder, int sequence)
    {
        if (Attributes is null)
            return;
        builder.AddMultipleAttributes(sequence,
            Attributes.Where(a => !string.Equals(a.Key, "class", StringComparison.OrdinalIgnoreCase)));
    }
}
