/*
 * Reads one setting by group and setting alias, as the entity or as a typed value.
 */
namespace PageCharm;

public interface IPageCharmSettings
{
    Task<CmsSetting?> FindAsync(string groupAlias, string settingAlias, CancellationToken cancellationToken = default);

    Task<T?> GetAsync<T>(string groupAlias, string settingAlias, CancellationToken cancellationToken = default);
}
