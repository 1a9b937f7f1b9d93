// Stands in for CommunityToolkit.Maui's AppBuilderExtensions.UseMauiCommunityToolkit.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    /// <summary>Nothing to register: the toast below needs no services.</summary>
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
}
