// Stands in for Blazorise's fluent Display utility (only Display.None is used, to hide an input).
namespace Blazorise;

/// <summary>A display utility; an input given one gets its CSS class (Display.None → d-none).</summary>
public sealed class Display
{
    private Display(string cssClass) => CssClass = cssClass;

    public string CssClass { get; }

    public static Display None { get; } = new("d-none");

    public override string ToString() => CssClass;
}
