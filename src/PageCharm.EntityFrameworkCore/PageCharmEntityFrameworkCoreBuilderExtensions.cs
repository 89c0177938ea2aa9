/*
 * Lets PageCharm database options use an Entity Framework Core provider. The name and connection
 * string go to UseProvider, and its callback registers PageCharm's EF Core services before the
 * caller's own.
 */
namespace PageCharm;

public static class PageCharmEntityFrameworkCoreBuilderExtensions
{
    public static PageCharmDatabaseOptions UseEntityFrameworkCore(
        this PageCharmDatabaseOptions database,
        string providerName,
        string connectionString,
        Action<Microsoft.Extensions.DependencyInjection.IServiceCollection> registerServices)
    {
        ArgumentNullException.ThrowIfNull(database);
        ArgumentNullException.ThrowIfNull(registerServices);

        return database.UseProvider(
            providerName,
            connectionString,
            services =>
            {
                services.AddPageCharmEntityFrameworkCore();
                registerServices(services);
            });
    }
}
