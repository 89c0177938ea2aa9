/*
 * Registers scoped Entity Framework Core implementations of the PageCharm contracts, plus a
 * singleton hosted service that prepares the database when the host starts. At startup the hosted
 * service opens one scope, runs the migration runner and then the module installer, in that order.
 * The runner either applies migrations, which is allowed only in Development when the mode is
 * ApplyInDevelopment, or checks for pending migrations and throws if any exist, so startup stops
 * before the installer runs.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PageCharm;

/// <summary>
/// DI registration for EntityFrameworkCore implementations of PageCharm contracts.
/// </summary>
public static class PageCharmEntityFrameworkCoreServiceCollectionExtensions
{
    /// <summary>
    /// Registers EntityFrameworkCore implementations of <see cref="IPageCharmContentResolver"/>,
    /// <see cref="IPageCharmContentQuery"/>, <see cref="IPageCharmUserManager"/>, and <see cref="IPageCharmPermissionService"/>.
    /// </summary>
    /// <param name="services">The service collection.</param>
    public static IServiceCollection AddPageCharmEntityFrameworkCore(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddScoped<IPageCharmContentResolver, EntityFrameworkCmsContentResolver>();
        services.AddScoped<IPageCharmContentQuery, EntityFrameworkCmsContentQuery>();
        services.AddScoped<IPageCharmSitemapContentProvider, EntityFrameworkCmsSitemapContentProvider>();
        services.AddScoped<IPageCharmDictionaryQuery, EntityFrameworkCmsDictionaryQuery>();
        services.AddScoped<IPageCharmSettings, EntityFrameworkCmsSettings>();

        // TryAdd keeps a password hasher the host registered earlier, while the plain Add calls
        // append, and a single resolve returns the last registration.
        services.TryAddScoped<IPasswordHasher<CmsUser>, PasswordHasher<CmsUser>>();
        services.AddScoped<IPageCharmUserManager, EntityFrameworkCmsUserManager>();
        services.AddScoped<IPageCharmPermissionService, EntityFrameworkCmsPermissionService>();
        services.TryAddScoped<IPageCharmMigrationRunner, PageCharmMigrationRunner>();
        services.TryAddScoped<IPageCharmModuleInstaller, EntityFrameworkCmsModuleInstaller>();
        // TryAddEnumerable adds the hosted service only once, even if this method is called again.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IHostedService, PageCharmMigrationHostedService>());
        return services;
    }
}

/// <summary>
/// It is registered as a singleton, so it cannot take the scoped DbContext directly and resolves
/// its scoped dependencies through the scope factory.
/// </summary>
internal sealed class PageCharmMigrationHostedService : IHostedService
{
    private readonly IServiceScopeFactory _scopeFactory;

    public PageCharmMigrationHostedService(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    public async Task StartAsync(CancellationToken cancellationToken)
    {
        // Both steps share this scope and its single DbContext. The scope is disposed
        // asynchronously once both have finished or one has thrown.
        await using var scope = _scopeFactory.CreateAsyncScope();
        var migrationRunner = scope.ServiceProvider.GetRequiredService<IPageCharmMigrationRunner>();
        await migrationRunner.RunAsync(cancellationToken);

        // This step is reached only if the migration runner returned without throwing. An
        // exception from StartAsync stops the host from starting.
        var installer = scope.ServiceProvider.GetRequiredService<IPageCharmModuleInstaller>();
        await installer.InstallAsync(cancellationToken);
    }

    /// <summary>
    /// Nothing is held between start and stop, so stopping has no work to do.
    /// </summary>
    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}

internal sealed class PageCharmMigrationRunner : IPageCharmMigrationRunner
{
    private readonly PageCharmDbContext _dbContext;
    private readonly IHostEnvironment _environment;
    private readonly IOptions<PageCharmOptions> _options;
    private readonly ILogger<PageCharmMigrationRunner> _logger;

    public PageCharmMigrationRunner(
        PageCharmDbContext dbContext,
        IHostEnvironment environment,
        IOptions<PageCharmOptions> options,
        ILogger<PageCharmMigrationRunner> logger)
    {
        _dbContext = dbContext;
        _environment = environment;
        _options = options;
        _logger = logger;
    }

    public async Task RunAsync(CancellationToken cancellationToken = default)
    {
        if (_options.Value.Migrations.Mode == PageCharmMigrationMode.ApplyInDevelopment)
        {
            // Outside Development this mode throws instead of migrating, so the schema is never
            // changed on startup in other environments.
            if (!_environment.IsDevelopment())
            {
                throw new InvalidOperationException(
                    "PageCharm migrations can be applied on startup only in Development. " +
                    "Use Validate mode in production and apply migrations explicitly.");
            }

            _logger.LogInformation("Applying PageCharm database migrations.");
            await _dbContext.Database.MigrateAsync(cancellationToken);
            return;
        }

        // Every other mode only validates the schema. For example, pending migrations "A" and "B"
        // produce a message listing "A, B".
        var pending = (await _dbContext.Database.GetPendingMigrationsAsync(cancellationToken)).ToArray();
        if (pending.Length == 0)
        {
            return;
        }

        throw new InvalidOperationException(
            $"PageCharm database has pending migrations: {string.Join(", ", pending)}. " +
            "Apply them before starting the application.");
    }
}
