/*
 * Gives a module's SeedAsync the services to seed through.
 */
namespace PageCharm;

public interface IPageCharmModuleSeedContext
{
    IServiceProvider Services { get; }
}
