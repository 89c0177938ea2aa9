/*
 * Carries the service provider passed to module seed steps so they can resolve services.
 */
namespace PageCharm;

internal sealed class EntityFrameworkCmsModuleSeedContext : IPageCharmModuleSeedContext
{
    public EntityFrameworkCmsModuleSeedContext(IServiceProvider services)
    {
        Services = services;
    }

    public IServiceProvider Services { get; }
}
