/*
 * Reads tag dictionaries and their tags by alias: all dictionaries, one dictionary, a dictionary's
 * tags, a tag search, or one tag.
 */
namespace PageCharm;

public interface IPageCharmDictionaryQuery
{
    Task<IReadOnlyList<CmsTagDictionary>> GetDictionariesAsync(CancellationToken cancellationToken = default);

    Task<CmsTagDictionary?> FindDictionaryAsync(string dictionaryAlias, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CmsTag>> GetValuesAsync(string dictionaryAlias, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns at most take tags, 20 unless set.
    /// </summary>
    Task<IReadOnlyList<CmsTag>> SearchValuesAsync(string dictionaryAlias, string search, int take = 20, CancellationToken cancellationToken = default);

    Task<CmsTag?> FindValueAsync(string dictionaryAlias, string valueAlias, CancellationToken cancellationToken = default);
}
