using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace PageCharm;

public static class PageCharmServiceCollectionExtensions
{
    /// <summary>
    /// Registers PageCharm: its options, the default URL normaliser and slug generator, and the services of its database provider.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="configure">Sets the options, the database provider among them.</param>
    public static IServiceCollection AddPageCharm(this IServiceCollection services, Action<PageCharmOptions> configure)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configure);

        var options = new PageCharmOptions();
        configure(options);
        services.Configure(configure);
        services.TryAddSingleton<IPageCharmUrlNormalizer, PageCharmUrlNormalizer>();
        services.TryAddSingleton<IPageCharmSlugGenerator, PageCharmSlugGenerator>();
        options.Database.RegisterServices?.Invoke(services);
        return services;
    }
}
