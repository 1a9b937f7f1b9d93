// Stand-in helper (no real counterpart): reads the SYSAREN_* settings that stand in for the phone.
namespace Microsoft.Maui;

internal static class StandInSettings
{
    /// <summary>The trimmed value of an environment variable, or null when unset or blank.</summary>
    public static string? Get(string name)
    {
        var value = Environment.GetEnvironmentVariable(name);
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
