// Stands in for Blazorise's Color (only Color.Warning is used, by Progress).
namespace Blazorise;

/// <summary>A Bootstrap colour name; Progress renders it as bg-{Name}.</summary>
public sealed class Color
{
    private Color(string name) => Name = name;

    public string Name { get; }

    public static Color Warning { get; } = new("warning");

    public override string ToString() => Name;
}
