/*
 * A content query built by chaining: each filter, order and paging call returns an
 * IPageCharmContentQuery, and the Task-returning members run it to find one content by id or URL,
 * get breadcrumbs, take the first match, count or list. The example chains Active, FromBlocks and
 * Search and then calls ToListAsync.
 */
namespace PageCharm;

/// <summary>
/// An immutable content query: each filter, order or page returns a new query.
/// </summary>
public interface IPageCharmContentQuery
{
    /// <summary>
    /// The parameter defaults to true, so Active() is the form the example calls.
    /// </summary>
    IPageCharmContentQuery Active(bool active = true);

    IPageCharmContentQuery FromBlocks(params string[] blockAliases);

    IPageCharmContentQuery WithTemplates(params string[] templateAliases);

    IPageCharmContentQuery ChildrenOf(long parentId);

    /// <summary>
    /// The sort type chooses which typed attribute value to compare; the default None sorts by
    /// text, as does any value without its own branch.
    /// </summary>
    IPageCharmContentQuery OrderByField(string fieldAlias, CmsContentFieldSortType sortType = CmsContentFieldSortType.None, bool descending = false);

    /// <summary>
    /// Unlike OrderByField, the sort type here has no default value.
    /// </summary>
    IPageCharmContentQuery OrderByFieldOrCreatedAt(string fieldAlias, CmsContentFieldSortType sortType, bool descending = false);

    IPageCharmContentQuery OrderByPublishAt(bool descending = false);

    /// <summary>
    /// Search takes only the text; SearchFields also takes the field aliases to search in.
    /// </summary>
    IPageCharmContentQuery Search(string text);

    IPageCharmContentQuery SearchFields(string text, params string[] fieldAliases);

    IPageCharmContentQuery WhereFieldContains(string fieldAlias, string value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, string value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, int value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, long value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, decimal value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, bool value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, DateOnly value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, TimeOnly value);

    IPageCharmContentQuery WhereFieldEquals(string fieldAlias, DateTimeOffset value);

    /// <summary>
    /// Both bounds are optional and default to null; the other Between methods take their bounds
    /// the same way.
    /// </summary>
    IPageCharmContentQuery WhereIntegerFieldBetween(string fieldAlias, long? min = null, long? max = null);

    IPageCharmContentQuery WhereDecimalFieldBetween(string fieldAlias, decimal? min = null, decimal? max = null);

    IPageCharmContentQuery WhereDateFieldBetween(string fieldAlias, DateOnly? start = null, DateOnly? finish = null);

    IPageCharmContentQuery WhereDateTimeFieldBetween(string fieldAlias, DateTimeOffset? start = null, DateTimeOffset? finish = null);

    IPageCharmContentQuery WithAnyTags(params string[] tagAliases);

    IPageCharmContentQuery WithAllTags(params string[] tagAliases);

    /// <summary>
    /// Takes the field alias as well as the tag aliases, unlike WithAnyTags and WithAllTags.
    /// </summary>
    IPageCharmContentQuery WhereTagsContain(string fieldAlias, params string[] tagAliases);

    /// <summary>
    /// Skip and Take take counts of contents, for paging.
    /// </summary>
    IPageCharmContentQuery Skip(int count);

    IPageCharmContentQuery Take(int count);

    Task<CmsContent?> FindByIdAsync(long id, CancellationToken cancellationToken = default);

    Task<CmsContent?> FindByUrlAsync(string url, CancellationToken cancellationToken = default);

    /// <summary>
    /// The current content is excluded unless includeCurrent is true.
    /// </summary>
    Task<IReadOnlyList<CmsContent>> GetBreadcrumbsAsync(CmsContent content, bool includeCurrent = false, CancellationToken cancellationToken = default);

    Task<CmsContent?> FirstOrDefaultAsync(CancellationToken cancellationToken = default);

    Task<long> CountAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<CmsContent>> ToListAsync(CancellationToken cancellationToken = default);
}
