// Stands in for the real package's AddMauiBlazorWebView: the served package's Blazor web view
// services plus the BlazorWebView handler.
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Maui.Hosting;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BlazorWebViewServiceCollectionExtensions
    {
        public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            services.AddBlazorWebView();
            services.ConfigureMauiHandlers(handlers => handlers.AddHandler<BlazorWebView, BlazorWebViewHandler>());
            return services;
        }
    }
}
