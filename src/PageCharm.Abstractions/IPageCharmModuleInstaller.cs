/*
 * Declares a single cancellable asynchronous install step with no result value.
 */
namespace PageCharm;

public interface IPageCharmModuleInstaller
{
    Task InstallAsync(CancellationToken cancellationToken = default);
}
