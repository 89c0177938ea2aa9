/*
 * Brings each registered module's stored state up to its current version through Entity Framework.
 * InstallAsync visits modules in case-insensitive Id order and looks up each module's ModuleStates
 * row. It skips a module whose stored Version string already equals module.Version.ToString().
 * Otherwise it runs the module's seed step with one shared seed context, then inserts or updates
 * the state row and saves before moving on.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace PageCharm;

internal sealed class EntityFrameworkCmsModuleInstaller : IPageCharmModuleInstaller
{
    private PageCharmDbContext _dbContext;
    private IServiceProvider _services;
    private IEnumerable<IPageCharmModule> _modules;
    private ILogger<EntityFrameworkCmsModuleInstaller> _logger;

    public EntityFrameworkCmsModuleInstaller(
        PageCharmDbContext dbContext,
        IServiceProvider services,
        IEnumerable<IPageCharmModule> modules,
        ILogger<EntityFrameworkCmsModuleInstaller> logger)
    {
        _dbContext = dbContext;
        _services = services;
        _modules = modules;
        _logger = logger;
    }

    public async Task InstallAsync(CancellationToken cancellationToken = default)
    {
        var context = new EntityFrameworkCmsModuleSeedContext(_services);
        // Ordinal case-insensitive sorting fixes the run order; for example, ids "b" and "A" run
        // as "A" then "b".
        foreach (var module in _modules.OrderBy(module => module.Id, StringComparer.OrdinalIgnoreCase))
        {
            var installedState = await _dbContext.ModuleStates
                .FirstOrDefaultAsync(state => state.ModuleId == module.Id, cancellationToken);
            var targetVersion = module.Version.ToString();
            // A missing row gives null, which never equals the target string, so a first-time
            // module always installs; any mismatch, upgrade or downgrade, seeds again.
            if (installedState?.Version == targetVersion)
                continue;

            _logger.LogInformation("Installing PageCharm module {ModuleId} version {ModuleVersion}.", module.Id, targetVersion);
            // Seeding runs before the state row changes, so if it throws, the stored version stays
            // old and the module is tried again on the next run.
            await module.SeedAsync(context, cancellationToken);
            if (installedState is null)
            {
                _dbContext.ModuleStates.Add(new CmsModuleState
                {
                    ModuleId = module.Id,
                    Version = targetVersion,
                    InstalledAt = DateTimeOffset.UtcNow,
                    UpdatedAt = DateTimeOffset.UtcNow,
                });
            }
            else
            {
                installedState.Version = targetVersion;
                installedState.UpdatedAt = DateTimeOffset.UtcNow;
            }

            // Saving inside the loop keeps each finished module recorded even if a later module
            // fails.
            await _dbContext.SaveChangesAsync(cancellationToken);
        }
    }
}
