// Stands in for Blazorise.Bootstrap5's AddBootstrap5Providers. The stand-in components render Bootstrap 5
// markup themselves, so there is nothing to register.
using Microsoft.Extensions.DependencyInjection;

namespace Blazorise.Bootstrap5;

public static class Bootstrap5ServiceCollectionExtensions
{
    public static IServiceCollection AddBootstrap5Providers(this IServiceCollection services) => services;
}
