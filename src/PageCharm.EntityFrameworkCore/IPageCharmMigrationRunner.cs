/*
 * Declares a single cancellable asynchronous RunAsync operation with no result value.
 */
namespace PageCharm;

public interface IPageCharmMigrationRunner
{
    Task RunAsync(CancellationToken cancellationToken = default);
}
