// Stands in for Blazorise's NumericEdit<TValue> component: a Bootstrap number <input> bound through
// Value/ValueChanged (invariant culture, nullable TValue allowed); Display.None hides it.
using Blazorise.Bases;
using Microsoft.AspNetCore.Components;

namespace Blazorise;

public class NumericEdit<TValue> : BaseNumericInput<TValue>
{
    /// <summary>Display.None hides the input (d-none).</summary>
    [Parameter] public Display? Display { get; set; }

    protected override string? ExtraClass => Display?.CssClass;
}
