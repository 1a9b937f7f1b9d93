// Stands in for Blazorise's BlazoriseOptions and its AddBlazorise registration. No licence check is made:
// ProductToken is only stored.
using Microsoft.Extensions.DependencyInjection;

namespace Blazorise;

public class BlazoriseOptions
{
    /// <summary>Text inputs raise TextChanged on every keystroke (oninput) instead of on change.</summary>
    public bool Immediate { get; set; }

    /// <summary>Stored only: the stand-in does not debounce.</summary>
    public bool Debounce { get; set; }

    /// <summary>Stored only (milliseconds).</summary>
    public int DebounceInterval { get; set; } = 300;

    /// <summary>Stored only; never checked.</summary>
    public string? ProductToken { get; set; }
}

public static class BlazoriseServiceCollectionExtensions
{
    /// <summary>Registers the options as a singleton the components read.</summary>
    public static IServiceCollection AddBlazorise(this IServiceCollection services, Action<BlazoriseOptions>? configureOptions = null)
    {
        var options = new BlazoriseOptions();
        configureOptions?.Invoke(options);
        services.AddSingleton(options);
        return services;
    }
}
