using Microsoft.Extensions.DependencyInjection;

namespace PageCharm;

/// <summary>
/// The database provider of PageCharm and the registration of its services.
/// </summary>
public sealed class PageCharmDatabaseOptions
{
    public string? ProviderName { get; private set; }

    public string? ConnectionString { get; private set; }

    public Action<IServiceCollection>? RegisterServices { get; private set; }

    public PageCharmDatabaseOptions UseProvider(string providerName, string connectionString, Action<IServiceCollection> registerServices)
    {
        ProviderName = providerName;
        ConnectionString = connectionString;
        RegisterServices = registerServices;
        return this;
    }
}
