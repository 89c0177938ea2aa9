/*
 * Builds and runs filtered, ordered and paged queries over CMS content through Entity Framework
 * Core, as an immutable builder: each fluent method copies the current CmsContentQueryState with
 * one change and returns a new instance, so a query object can be reused without side effects.
 * Terminal methods call ApplyState to turn that state into filters, ordering and paging. They
 * first select only content ids, then load full entities with block, template, attributes, tags
 * and media through BaseQuery in a second round trip. Ordering by PublishAt, by a date field with
 * CreatedAt fallback, or by an instant field on SQLite takes separate id-loading paths that
 * compute sort keys in raw SQL or in memory. Search uses provider full-text SQL on MySQL and
 * Npgsql and falls back to escaped LIKE patterns otherwise.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;

namespace PageCharm;

internal sealed partial class EntityFrameworkCmsContentQuery(PageCharmDbContext dbContext, IPageCharmUrlNormalizer urlNormalizer) : IPageCharmContentQuery
{
    /// <summary>
    /// Explicit fields hold the primary constructor parameters so WithState can hand the same
    /// context and normalizer to the private constructor that builds each derived query.
    /// </summary>
    private readonly PageCharmDbContext dbContext = dbContext;
    private readonly IPageCharmUrlNormalizer urlNormalizer = urlNormalizer;
    /// <summary>
    /// Escape character passed to every LIKE call built here; EscapeLike doubles it and puts it
    /// before % and _, so user text is matched literally rather than as wildcards.
    /// </summary>
    private const string LikeEscape = "!";
    /// <summary>
    /// State this instance stands for. The public constructor starts from default state and the
    /// private constructor replaces it, so an instance's state does not change after construction.
    /// </summary>
    private readonly CmsContentQueryState _state = new();
    /// <summary>
    /// Matches runs of Unicode letters, digits and underscores; everything else splits tokens and
    /// is dropped, e.g. "C# &amp; .NET" yields "C" and "NET". This keeps characters such as +, *, :
    /// and &amp; out of the full-text query strings that tokens are later embedded in.
    /// </summary>
    private static readonly Regex SearchTokenRegex = new(
        "[\\p{L}\\p{N}_]+",
        RegexOptions.CultureInvariant | RegexOptions.Compiled);
    /// <summary>
    /// Reflection lookup of the DbFunctionsExtensions.Like overload that takes an escape character,
    /// used by CreateLikeExpression to build LIKE calls inside hand-built expression trees. Single
    /// throws during type initialization unless exactly one Like overload has four parameters with
    /// strings in positions 1 to 3.
    /// </summary>
    private static readonly MethodInfo LikeWithEscapeMethod = typeof(DbFunctionsExtensions)
        .GetMethods()
        .Single(method =>
        {
            if (method.Name != "Like")
            {
                return false;
            }

            // Parameter 0 is the DbFunctions receiver of the extension method, so only positions 1
            // to 3 (match expression, pattern, escape character) are checked.
            var parameters = method.GetParameters();
            return parameters is { Length: 4 }
                && parameters[1].ParameterType == typeof(string)
                && parameters[2].ParameterType == typeof(string)
                && parameters[3].ParameterType == typeof(string);
        });

    /// <summary>
    /// Called only from WithState. It chains to the primary constructor so the dependency fields
    /// are set, then replaces the default state with the one given.
    /// </summary>
    private EntityFrameworkCmsContentQuery(PageCharmDbContext dbContext, IPageCharmUrlNormalizer urlNormalizer, CmsContentQueryState state)
        : this(dbContext, urlNormalizer) => _state = state;

    /// <summary>
    /// true restricts results to content that WherePubliclyVisible accepts at the current UTC time,
    /// false to inactive content, and the default null state applies no activity filter. The same
    /// three-way rule also governs parent lookups in GetBreadcrumbsAsync.
    /// </summary>
    public IPageCharmContentQuery Active(bool active = true) => WithState(_state with { Active = active });

    /// <summary>
    /// A later call replaces, rather than extends, any earlier block alias list. NormalizeAliases
    /// trims and de-duplicates the aliases and throws on a null array, an empty array or a blank
    /// alias.
    /// </summary>
    public IPageCharmContentQuery FromBlocks(params string[] blockAliases)
    {
        var aliases = NormalizeAliases(blockAliases);
        return WithState(_state with { BlockAliases = aliases });
    }

    /// <summary>
    /// Same replacement and validation rules as FromBlocks, applied to the template alias list.
    /// </summary>
    public IPageCharmContentQuery WithTemplates(params string[] templateAliases)
    {
        var aliases = NormalizeAliases(templateAliases);
        return WithState(_state with { TemplateAliases = aliases });
    }

    /// <summary>
    /// Restricts results to direct children of the given parent; a later call replaces the parent
    /// id rather than adding a second condition.
    /// </summary>
    public IPageCharmContentQuery ChildrenOf(long parentId) => WithState(_state with { ParentId = parentId });
    /// <summary>
    /// Clears the PublishAt ordering and the CreatedAt fallback, so whichever ordering method is
    /// called last decides the sort. Content without a value for the field sorts after content with
    /// one in both directions, and ties fall back to content id.
    /// </summary>
    public IPageCharmContentQuery OrderByField(string fieldAlias, CmsContentFieldSortType sortType = CmsContentFieldSortType.None, bool descending = false) => WithState(_state with { FieldOrder = new CmsContentFieldOrder(NormalizeAlias(fieldAlias), sortType, descending), FieldOrderUsesCreatedAtFallback = false, PublishAtOrderDescending = null });

    public IPageCharmContentQuery OrderByFieldOrCreatedAt(string fieldAlias, CmsContentFieldSortType sortType, bool descending = false)
    {
        // Only date and instant fields can fall back, because the fallback compares field values
        // with CreatedAt on one timeline; any other sort type throws before state is touched.
        if (sortType is not (CmsContentFieldSortType.DateValue or CmsContentFieldSortType.DateTimeValue))
        {
            throw new ArgumentOutOfRangeException(nameof(sortType), sortType, "CreatedAt fallback is supported only for calendar date and instant fields.");
        }

        return WithState(_state with { FieldOrder = new CmsContentFieldOrder(NormalizeAlias(fieldAlias), sortType, descending), FieldOrderUsesCreatedAtFallback = true, PublishAtOrderDescending = null });
    }
    /// <summary>
    /// Sorts by PublishAt, or by CreatedAt where PublishAt is null, with content id as tiebreaker.
    /// FieldOrder is cleared, so an earlier OrderByField no longer applies.
    /// </summary>
    public IPageCharmContentQuery OrderByPublishAt(bool descending = false) => WithState(_state with { FieldOrder = null, FieldOrderUsesCreatedAtFallback = false, PublishAtOrderDescending = descending });
    public IPageCharmContentQuery Search(string text)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        // Stores the trimmed text and clears SearchFieldAliases, so a Search after SearchFields
        // searches every field again instead of the earlier field list.
        return WithState(_state with { SearchText = text.Trim(), SearchFieldAliases = null });
    }

    public IPageCharmContentQuery SearchFields(string text, params string[] fieldAliases)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(text);
        // Like Search, but only attributes or search entries whose alias is in the list can match.
        // An empty alias array throws from NormalizeAliases.
        return WithState(_state with { SearchText = text.Trim(), SearchFieldAliases = NormalizeAliases(fieldAliases) });
    }

    public IPageCharmContentQuery WhereFieldContains(string fieldAlias, string value)
    {
        // The trimmed value is later escaped into a %value% LIKE pattern and matched against the
        // field's StringValue or JsonValue.
        ArgumentException.ThrowIfNullOrWhiteSpace(value);
        return AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.Contains, value.Trim()));
    }

    /// <summary>
    /// The string overload stores the value without trimming or a blank check, unlike
    /// WhereFieldContains.
    /// </summary>
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, string value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.StringEquals, value));
    /// <summary>
    /// Widening to long lets int and long values share the IntegerEquals filter, whose branch in
    /// ApplyFieldFilter unboxes the value as long.
    /// </summary>
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, int value) => WhereFieldEquals(fieldAlias, (long)value);
    /// <summary>
    /// Each WhereField call appends a filter rather than replacing one. ApplyState joins the query
    /// once per filter, so several filters must all hold.
    /// </summary>
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, long value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.IntegerEquals, value));
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, decimal value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DecimalEquals, value));
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, bool value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.BooleanEquals, value));
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, DateOnly value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DateEquals, value));
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, TimeOnly value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.TimeEquals, value));
    public IPageCharmContentQuery WhereFieldEquals(string fieldAlias, DateTimeOffset value) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DateTimeEquals, value));
    /// <summary>
    /// Either bound may be null to leave that side open, and both bounds are inclusive. Even with
    /// both bounds null, content must have an integer value stored under the alias to pass.
    /// </summary>
    public IPageCharmContentQuery WhereIntegerFieldBetween(string fieldAlias, long? min = null, long? max = null) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.IntegerBetween, min, max));
    public IPageCharmContentQuery WhereDecimalFieldBetween(string fieldAlias, decimal? min = null, decimal? max = null) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DecimalBetween, min, max));
    public IPageCharmContentQuery WhereDateFieldBetween(string fieldAlias, DateOnly? start = null, DateOnly? finish = null) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DateBetween, start, finish));
    public IPageCharmContentQuery WhereDateTimeFieldBetween(string fieldAlias, DateTimeOffset? start = null, DateTimeOffset? finish = null) => AddFieldFilter(new CmsContentFieldFilter(NormalizeAlias(fieldAlias), CmsContentFieldFilterKind.DateTimeBetween, start, finish));
    /// <summary>
    /// A null field alias lets tags from any field count. RequireAll is false, so content carrying
    /// at least one of the tags matches.
    /// </summary>
    public IPageCharmContentQuery WithAnyTags(params string[] tagAliases) => AddTagFilter(new CmsContentTagFilter(null, NormalizeTagAliases(tagAliases), false));
    /// <summary>
    /// Content must carry every listed tag, counted across all of its fields.
    /// </summary>
    public IPageCharmContentQuery WithAllTags(params string[] tagAliases) => AddTagFilter(new CmsContentTagFilter(null, NormalizeTagAliases(tagAliases), true));
    /// <summary>
    /// Every listed tag must be assigned within the one named field; tags in other fields do not
    /// count.
    /// </summary>
    public IPageCharmContentQuery WhereTagsContain(string fieldAlias, params string[] tagAliases) => AddTagFilter(new CmsContentTagFilter(NormalizeAlias(fieldAlias), NormalizeTagAliases(tagAliases), true));
    /// <summary>
    /// Negative counts throw; zero is accepted and skips nothing.
    /// </summary>
    public IPageCharmContentQuery Skip(int count) { ArgumentOutOfRangeException.ThrowIfNegative(count); return WithState(_state with { Skip = count }); }
    /// <summary>
    /// Take(0) is accepted and yields no rows. FirstOrDefaultAsync keeps a zero Take instead of
    /// raising it to one.
    /// </summary>
    public IPageCharmContentQuery Take(int count) { ArgumentOutOfRangeException.ThrowIfNegative(count); return WithState(_state with { Take = count }); }
    /// <summary>
    /// The id test is combined with the full state, so content outside the current filters returns
    /// null. Paging applies too: with Skip(1) the single matching row is skipped and the result is
    /// null.
    /// </summary>
    public async Task<CmsContent?> FindByIdAsync(long id, CancellationToken cancellationToken = default) => await FirstOrDefaultWithIncludesAsync(ApplyState(BaseContentQuery().Where(content => content.Id == id)), cancellationToken);

    public async Task<CmsContent?> FindByUrlAsync(string url, CancellationToken cancellationToken = default)
    {
        var normalizedUrl = urlNormalizer.NormalizePath(url);
        // For "/" the home page also matches, along with any record whose normalized URL is "/".
        // The IsHome-descending ordering, added after ApplyState, decides which row
        // FirstOrDefaultWithIncludesAsync picks: a home page comes first, then the lowest id.
        var query = string.Equals(normalizedUrl, "/", StringComparison.Ordinal)
            ? ApplyState(BaseContentQuery().Where(content => content.IsHome || content.NormalizedUrl == normalizedUrl)).OrderByDescending(content => content.IsHome).ThenBy(content => content.Id)
            : ApplyState(BaseContentQuery().Where(content => content.NormalizedUrl == normalizedUrl));
        return await FirstOrDefaultWithIncludesAsync(query, cancellationToken);
    }

    /// <summary>
    /// Walks up the ParentId chain from the given content and returns ancestors root first, loading
    /// each parent with full includes in its own round trip.
    /// </summary>
    public async Task<IReadOnlyList<CmsContent>> GetBreadcrumbsAsync(
        CmsContent content,
        bool includeCurrent = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(content);

        var breadcrumbs = new List<CmsContent>();
        // The current item is added first and stays last, because each ancestor is inserted at the
        // front.
        if (includeCurrent)
        {
            breadcrumbs.Add(content);
        }

        // Parents are filtered only by the Active state. Block, template, search, field and tag
        // filters and paging do not apply to ancestors.
        var query = BaseQuery();
        if (_state.Active == true)
        {
            query = query.WherePubliclyVisible(DateTimeOffset.UtcNow);
        }
        else if (_state.Active == false)
        {
            query = query.Where(candidate => !candidate.Active);
        }

        var parentId = content.ParentId;
        // visitedParentIds ends the walk on a cycle. If A's parent is B and B's parent is A, the
        // walk loads A and B, then stops when A cannot be added again.
        var visitedParentIds = new HashSet<long>();
        while (parentId is not null && visitedParentIds.Add(parentId.Value))
        {
            var parent = await query.FirstOrDefaultAsync(
                candidate => candidate.Id == parentId.Value,
                cancellationToken);
            // A missing or filtered-out parent ends the chain, so breadcrumbs stop at the first
            // hidden ancestor rather than skipping over it.
            if (parent is null)
            {
                break;
            }

            breadcrumbs.Insert(0, parent);
            parentId = parent.ParentId;
        }

        // Home pages in the chain report "/" as their URL, the same as single results.
        ApplyPublicUrls(breadcrumbs);
        return breadcrumbs;
    }

    public async Task<CmsContent?> FirstOrDefaultAsync(CancellationToken cancellationToken = default)
    {
        // These orderings are not done by ApplyState but by the id loaders in ToListAsync, so the
        // single-row case reuses that path.
        if (_state.FieldOrderUsesCreatedAtFallback || _state.PublishAtOrderDescending is not null || RequiresClientDateTimeOffsetOrdering())
        {
            // A Take of zero stays zero, so an explicitly empty page still returns null; any other
            // Take, including none, becomes 1. Skip is kept, so Skip(3) returns the fourth item.
            var contents = await WithState(_state with { Take = _state.Take == 0 ? 0 : 1 }).ToListAsync(cancellationToken);
            return contents.Count == 0 ? null : contents[0];
        }

        return await FirstOrDefaultWithIncludesAsync(ApplyState(BaseContentQuery()), cancellationToken);
    }

    /// <summary>
    /// ApplyState includes paging here, so Skip and Take limit the count: 10 matches with Skip(8)
    /// count as 2.
    /// </summary>
    public async Task<long> CountAsync(CancellationToken cancellationToken = default) => await ApplyState(BaseContentQuery()).LongCountAsync(cancellationToken);
    public async Task<IReadOnlyList<CmsContent>> ToListAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<long> ids;
        // At most one of the first two branches can apply, because each ordering method clears the
        // other's setting. Client-side instant ordering is checked last and never applies when the
        // CreatedAt fallback is set or FieldOrder is null.
        if (_state.PublishAtOrderDescending is not null)
        {
            ids = await LoadPublishAtOrderedIdsAsync(cancellationToken);
        }
        else if (_state.FieldOrderUsesCreatedAtFallback)
        {
            ids = await LoadCreatedAtFallbackOrderedIdsAsync(cancellationToken);
        }
        else
        {
            // Both ways yield ordered, paged ids. LoadContentsByIdAsync then loads the entities
            // and keeps this order.
            ids = RequiresClientDateTimeOffsetOrdering()
                ? await LoadClientOrderedDateTimeFieldIdsAsync(cancellationToken)
                : await ApplyState(BaseContentQuery()).Select(content => content.Id).ToArrayAsync(cancellationToken);
        }

        return await LoadContentsByIdAsync(ids, cancellationToken);
    }

    /// <summary>
    /// Every fluent method goes through here, so the receiver stays unchanged and earlier query
    /// objects remain usable.
    /// </summary>
    private EntityFrameworkCmsContentQuery WithState(CmsContentQueryState state) => new(dbContext, urlNormalizer, state);
    /// <summary>
    /// A fresh array holding the old filters plus the new one is built each time. Earlier query
    /// instances that share the previous state therefore keep their own filter list.
    /// </summary>
    private EntityFrameworkCmsContentQuery AddFieldFilter(CmsContentFieldFilter filter) => WithState(_state with { FieldFilters = [.. _state.FieldFilters ?? Array.Empty<CmsContentFieldFilter>(), filter] });
    private EntityFrameworkCmsContentQuery AddTagFilter(CmsContentTagFilter filter) => WithState(_state with { TagFilters = [.. _state.TagFilters ?? Array.Empty<CmsContentTagFilter>(), filter] });
    /// <summary>
    /// No-tracking root used to select ids and count. Related data is added only in BaseQuery.
    /// </summary>
    private IQueryable<CmsContent> BaseContentQuery() => dbContext.Contents.AsNoTracking();

    /// <summary>
    /// Full entity graph for returned content. AsSplitQuery loads each included collection in its
    /// own SQL statement instead of one wide join. Attributes is included twice so that both its
    /// MediaAssets and its Tags, with each Tag, are loaded.
    /// </summary>
    private IQueryable<CmsContent> BaseQuery() => BaseContentQuery()
        .AsSplitQuery()
        .Include(content => content.Block)
        .Include(content => content.Template).ThenInclude(template => template.View)
        .Include(content => content.Attributes)
        .ThenInclude(attribute => attribute.MediaAssets)
        .Include(content => content.Attributes)
        .ThenInclude(attribute => attribute.Tags)
        .ThenInclude(contentTag => contentTag.Tag)
        .Include(content => content.MediaAssets);

    /// <summary>
    /// Two round trips: the filtered, ordered query selects only the id, then BaseQuery loads that
    /// one record with its includes.
    /// </summary>
    private async Task<CmsContent?> FirstOrDefaultWithIncludesAsync(IQueryable<CmsContent> query, CancellationToken cancellationToken)
    {
        // Casting to long? makes "no row" come back as null instead of 0, so an id of 0 is never
        // mistaken for a miss.
        var id = await query.Select(content => (long?)content.Id).FirstOrDefaultAsync(cancellationToken);
        if (id is null)
        {
            return null;
        }

        // This second load applies no state filters. If the row is gone by now, content is null,
        // and ApplyPublicUrl accepts null.
        var content = await BaseQuery()
            .FirstOrDefaultAsync(candidate => candidate.Id == id.Value, cancellationToken);
        ApplyPublicUrl(content);
        return content;
    }

    /// <summary>
    /// The ids carry the order. The Contains query returns rows in no set order, so results are
    /// rebuilt by walking the ids and looking each one up.
    /// </summary>
    private async Task<IReadOnlyList<CmsContent>> LoadContentsByIdAsync(
        IReadOnlyList<long> ids,
        CancellationToken cancellationToken)
    {
        // Returns without touching the database when there is nothing to load, e.g. after Take(0).
        if (ids.Count == 0)
        {
            return [];
        }

        var contents = await BaseQuery()
            .Where(content => ids.Contains(content.Id))
            .ToListAsync(cancellationToken);
        var contentById = contents.ToDictionary(content => content.Id);
        // Ids whose rows were not loaded, for example rows deleted between the two queries, are
        // dropped instead of throwing.
        var orderedContents = ids
            .Where(contentById.ContainsKey)
            .Select(id => contentById[id])
            .ToArray();
        ApplyPublicUrls(orderedContents);
        return orderedContents;
    }

    private static void ApplyPublicUrls(IEnumerable<CmsContent> contents)
    {
        foreach (var content in contents)
        {
            ApplyPublicUrl(content);
        }
    }

    /// <summary>
    /// A home page always reports "/" as both Url and NormalizedUrl, whatever is stored; other
    /// content is left as loaded. The entities come from no-tracking queries, so the context does
    /// not record this change.
    /// </summary>
    private static void ApplyPublicUrl(CmsContent? content)
    {
        if (content?.IsHome != true)
        {
            return;
        }

        content.Url = "/";
        content.NormalizedUrl = "/";
    }

    /// <summary>
    /// Applies state in a fixed sequence: activity, block and template aliases, parent, search,
    /// field filters, tag filters, then ordering, then paging. With applyOrder false only filters
    /// are applied, for loaders that order by their own sort keys. With applyPaging false the
    /// ordering is kept but Skip and Take are left off.
    /// </summary>
    private IQueryable<CmsContent> ApplyState(
        IQueryable<CmsContent> query,
        bool applyOrder = true,
        bool applyPaging = true)
    {
        // The visibility cutoff is the UTC time at which the query is built, not when it runs.
        if (_state.Active == true)
        {
            query = query.WherePubliclyVisible(DateTimeOffset.UtcNow);
        }
        else if (_state.Active == false)
        {
            query = query.Where(content => !content.Active);
        }

        // Null or empty alias lists add no filter. The public methods cannot produce an empty
        // list, because NormalizeAliases throws on one.
        if (_state.BlockAliases is { Count: > 0 })
        {
            query = ApplyNavigationAliasFilter(query, _state.BlockAliases, nameof(CmsContent.Block), nameof(CmsBlock.Alias));
        }

        if (_state.TemplateAliases is { Count: > 0 })
        {
            query = ApplyNavigationAliasFilter(query, _state.TemplateAliases, nameof(CmsContent.Template), nameof(CmsTemplate.Alias));
        }

        if (_state.ParentId is { } parentId)
        {
            query = query.Where(content => content.ParentId == parentId);
        }
        // SearchText is stored only after a blank check and trimming, so this test mainly skips
        // the default state with no search.
        if (!string.IsNullOrWhiteSpace(_state.SearchText))
        {
            query = ApplySearch(query, _state.SearchText!, _state.SearchFieldAliases);
        }

        // Each filter adds an inner join to a set of distinct content ids, so all filters must
        // hold together.
        if (_state.FieldFilters is { Count: > 0 })
        {
            foreach (var filter in _state.FieldFilters)
            {
                query = ApplyFieldFilter(query, filter);
            }
        }

        if (_state.TagFilters is { Count: > 0 })
        {
            foreach (var filter in _state.TagFilters)
            {
                query = ApplyTagFilter(query, filter);
            }
        }
        // Returned before any ordering so the id loaders can join sort values to the filtered set
        // and order by those values.
        if (!applyOrder)
        {
            return query;
        }

        // Effective date is PublishAt, or CreatedAt when PublishAt is null. The id tiebreaker
        // keeps the order, and therefore the pages, stable when dates are equal.
        if (_state.PublishAtOrderDescending is { } publishAtDescending)
        {
            query = publishAtDescending
                ? query.OrderByDescending(content => content.PublishAt ?? content.CreatedAt).ThenByDescending(content => content.Id)
                : query.OrderBy(content => content.PublishAt ?? content.CreatedAt).ThenBy(content => content.Id);
        }
        else if (_state.FieldOrder is not null && !_state.FieldOrderUsesCreatedAtFallback && !RequiresClientDateTimeOffsetOrdering())
        {
            // Field order is applied in SQL only when neither the CreatedAt fallback nor
            // client-side instant ordering is active. In those cases ToListAsync orders through
            // its own loaders, and here, e.g. for CountAsync, the default order is used instead.
            query = ApplyFieldOrder(query, _state.FieldOrder);
        }
        else
        {
            // Default order is the Order column, with id as tiebreaker so equal Order values still
            // page in a fixed sequence.
            query = query.OrderBy(content => content.Order).ThenBy(content => content.Id);
        }

        if (!applyPaging)
        {
            return query;
        }

        // Skip is applied before Take, so Skip(20).Take(10) returns items 21 to 30.
        if (_state.Skip is not null)
        {
            query = query.Skip(_state.Skip.Value);
        }

        if (_state.Take is not null)
        {
            query = query.Take(_state.Take.Value);
        }

        return query;
    }
    /// <summary>
    /// True only for instant-field ordering without CreatedAt fallback on a provider whose name
    /// contains "Sqlite". That case is sorted in memory by LoadClientOrderedDateTimeFieldIdsAsync,
    /// since the SQLite provider cannot order DateTimeOffset values in SQL.
    /// </summary>
    private bool RequiresClientDateTimeOffsetOrdering()
    {
        return _state.FieldOrder is { SortType: CmsContentFieldSortType.DateTimeValue } && !_state.FieldOrderUsesCreatedAtFallback && (dbContext.Database.ProviderName?.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) ?? false);
    }

    /// <summary>
    /// Returns ids of the filtered content ordered by PublishAt, or CreatedAt when that is null,
    /// with paging applied in SQL.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadPublishAtOrderedIdsAsync(CancellationToken cancellationToken)
    {
        var descending = _state.PublishAtOrderDescending!.Value;
        IQueryable<long> query;
        // On SQLite the effective date is turned by julianday into a real number in raw SQL, so
        // ordering compares numbers the provider can sort.
        if ((dbContext.Database.ProviderName ?? string.Empty).Contains("Sqlite", StringComparison.OrdinalIgnoreCase))
        {
            // This SELECT covers every content row. Filtering comes from joining it to the
            // ApplyState query, which EF composes around the raw SQL as a subquery.
            var rawValues = dbContext.Database.SqlQueryRaw<CmsContentDateSortValue>("""
                SELECT c."Id" AS "ContentId",
                       julianday(COALESCE(c."PublishAt", c."CreatedAt")) AS "SortValue"
                FROM "ncms_contents" AS c
                """);
            // ApplyState runs without ordering or paging, because ordering and Skip/Take must use
            // the joined sort value after filtering.
            var rows = ApplyState(BaseContentQuery(), false, false)
                .Join(rawValues, content => content.Id, sortValue => sortValue.ContentId, (content, sortValue) => new { content.Id, sortValue.SortValue });
            query = descending
                ? rows.OrderByDescending(row => row.SortValue).ThenByDescending(row => row.Id).Select(row => row.Id)
                : rows.OrderBy(row => row.SortValue).ThenBy(row => row.Id).Select(row => row.Id);
        }
        else
        {
            // Other providers translate the PublishAt ?? CreatedAt ordering directly, the same
            // expression ApplyState uses.
            var contents = ApplyState(BaseContentQuery(), false, false);
            query = descending
                ? contents.OrderByDescending(content => content.PublishAt ?? content.CreatedAt).ThenByDescending(content => content.Id).Select(content => content.Id)
                : contents.OrderBy(content => content.PublishAt ?? content.CreatedAt).ThenBy(content => content.Id).Select(content => content.Id);
        }

        // Paging is applied to the ordered ids, so only the requested page is read from the
        // database.
        if (_state.Skip is not null)
        {
            query = query.Skip(_state.Skip.Value);
        }

        if (_state.Take is not null)
        {
            query = query.Take(_state.Take.Value);
        }

        return await query.ToArrayAsync(cancellationToken);
    }

    /// <summary>
    /// Reads every filtered content id with the field's instant value and sorts, skips and takes in
    /// memory. All matching rows are read before paging, however small the page is.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadClientOrderedDateTimeFieldIdsAsync(CancellationToken cancellationToken)
    {
        var order = _state.FieldOrder!;
        var attributes = dbContext.ContentAttributes
            .AsNoTracking()
            .Where(attribute => attribute.Alias == order.Alias && attribute.DateTimeValue != null);
        // GroupJoin with DefaultIfEmpty forms a left join: content without a value for the field
        // still yields one row, with a null Value.
        var rows = await ApplyState(BaseContentQuery(), false, false)
            .GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { ContentId = row.Content.Id, Value = attribute == null ? null : attribute.DateTimeValue })
            .ToListAsync(cancellationToken);

        // Rows with a value come first in both directions, then the value, then id ascending. For
        // "later" on id 5, no value on id 3 and "earlier" on id 7, ascending gives 7, 5, 3 and
        // descending 5, 7, 3. In memory, DateTimeOffset values compare by UTC instant regardless
        // of offset.
        var orderedRows = order.Descending
            ? rows.OrderBy(row => row.Value.HasValue ? 0 : 1).ThenByDescending(row => row.Value).ThenBy(row => row.ContentId)
            : rows.OrderBy(row => row.Value.HasValue ? 0 : 1).ThenBy(row => row.Value).ThenBy(row => row.ContentId);
        var sortedIds = orderedRows.Select(row => row.ContentId);

        if (_state.Skip is not null)
        {
            sortedIds = sortedIds.Skip(_state.Skip.Value);
        }

        if (_state.Take is not null)
        {
            sortedIds = sortedIds.Take(_state.Take.Value);
        }

        return sortedIds.ToArray();
    }
    /// <summary>
    /// Computes the effective dates in SQL on SQLite and in memory for every other provider.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadCreatedAtFallbackOrderedIdsAsync(CancellationToken cancellationToken)
    {
        return (dbContext.Database.ProviderName ?? string.Empty).Contains("Sqlite", StringComparison.OrdinalIgnoreCase)
            ? await LoadSqliteCreatedAtFallbackOrderedIdsAsync(cancellationToken)
            : await LoadClientCreatedAtFallbackOrderedIdsAsync(cancellationToken);
    }

    /// <summary>
    /// Returns ids ordered by the field's value, or by CreatedAt when content has no row for the
    /// field, with paging applied in SQL.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadSqliteCreatedAtFallbackOrderedIdsAsync(CancellationToken cancellationToken)
    {
        var order = _state.FieldOrder!;
        // The column name is one of two fixed literals chosen by sort type, while the field alias
        // is passed as parameter {0}.
        var valueColumn = order.SortType is CmsContentFieldSortType.DateValue ? "DateValue" : "DateTimeValue";
        // The $$ raw string interpolates only {{valueColumn}} and keeps {0} literal for
        // SqlQueryRaw. The LEFT JOIN keeps content without the field, and COALESCE then uses
        // CreatedAt; julianday puts dates and instants on one numeric scale.
        var sql = $$"""
            SELECT c."Id" AS "ContentId",
                   julianday(COALESCE(a."{{valueColumn}}", c."CreatedAt")) AS "SortValue"
            FROM "ncms_contents" AS c
            LEFT JOIN "ncms_content_attributes" AS a
              ON a."ContentId" = c."Id" AND a."Alias" = {0}
            """;
        // The alias is supplied as the value for the {0} placeholder, the only parameter in this
        // SQL.
        var rawValues = dbContext.Database.SqlQueryRaw<CmsContentDateSortValue>(sql, order.Alias);

        var rows = ApplyState(BaseContentQuery(), false, false)
            .Join(rawValues, content => content.Id, sortValue => sortValue.ContentId, (content, sortValue) => new { content.Id, sortValue.SortValue });
        // Here ties on the sort value break by id in the same direction as the sort.
        IQueryable<long> query = order.Descending
            ? rows.OrderByDescending(row => row.SortValue).ThenByDescending(row => row.Id).Select(row => row.Id)
            : rows.OrderBy(row => row.SortValue).ThenBy(row => row.Id).Select(row => row.Id);

        if (_state.Skip is not null)
        {
            query = query.Skip(_state.Skip.Value);
        }

        if (_state.Take is not null)
        {
            query = query.Take(_state.Take.Value);
        }

        return await query.ToArrayAsync(cancellationToken);
    }

    /// <summary>
    /// Loads the id and CreatedAt of all filtered content, then its date attributes for the field,
    /// then computes, sorts and pages the effective dates in memory.
    /// </summary>
    private async Task<IReadOnlyList<long>> LoadClientCreatedAtFallbackOrderedIdsAsync(CancellationToken cancellationToken)
    {
        var order = _state.FieldOrder!;
        var contents = await ApplyState(BaseContentQuery(), false, false)
            .Select(content => new { content.Id, content.CreatedAt })
            .ToArrayAsync(cancellationToken);
        // contentIds becomes an IN list in the attribute query, so its size grows with the number
        // of filtered contents.
        var contentIds = contents.Select(content => content.Id).ToArray();
        var attributes = await dbContext.ContentAttributes
            .AsNoTracking()
            .Where(attribute => contentIds.Contains(attribute.ContentId) && attribute.Alias == order.Alias && (attribute.DateValue != null || attribute.DateTimeValue != null))
            .Select(attribute => new { attribute.ContentId, attribute.DateValue, attribute.DateTimeValue })
            .ToArrayAsync(cancellationToken);
        // Keyed by content id; ToDictionary expects at most one such attribute per content and
        // throws ArgumentException on a second.
        var attributesByContentId = attributes.ToDictionary(
            attribute => attribute.ContentId,
            attribute => (attribute.DateValue, attribute.DateTimeValue));

        var rows = contents
            .Select(content => new { content.Id, EffectiveDateTime = GetEffectiveDateTime(content.Id, content.CreatedAt, order.SortType, attributesByContentId) });
        // Ties on the effective date break by id ascending in both directions.
        var sortedIds = (order.Descending
                ? rows.OrderByDescending(row => row.EffectiveDateTime).ThenBy(row => row.Id)
                : rows.OrderBy(row => row.EffectiveDateTime).ThenBy(row => row.Id))
            .Select(row => row.Id);

        if (_state.Skip is not null)
        {
            sortedIds = sortedIds.Skip(_state.Skip.Value);
        }

        if (_state.Take is not null)
        {
            sortedIds = sortedIds.Take(_state.Take.Value);
        }

        return sortedIds.ToArray();
    }

    /// <summary>
    /// Gives the instant that one content sorts by when the CreatedAt fallback is used in memory.
    /// </summary>
    private static DateTimeOffset GetEffectiveDateTime(
        long contentId,
        DateTimeOffset createdAt,
        CmsContentFieldSortType sortType,
        Dictionary<long, (DateOnly? DateValue, DateTimeOffset? DateTimeValue)> attributesByContentId)
    {
        if (!attributesByContentId.TryGetValue(contentId, out var value))
        {
            return createdAt;
        }

        // For DateValue sorting, a stored date becomes its midnight at offset zero. Otherwise, or
        // when only an instant is stored, the instant is used. When the needed value is null,
        // CreatedAt is used, so an attribute holding only a date still falls back under
        // DateTimeValue sorting.
        return sortType switch
        {
            CmsContentFieldSortType.DateValue when value.DateValue is { } dateValue => new DateTimeOffset(dateValue.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero),
            _ => value.DateTimeValue ?? createdAt
        };
    }

    /// <summary>
    /// Row shape for the SQLite raw queries. Property names match the column aliases ContentId and
    /// SortValue, and SortValue holds the julianday result.
    /// </summary>
    private sealed class CmsContentDateSortValue
    {
        public long ContentId { get; set; }
        public double SortValue { get; set; }
    }

    /// <summary>
    /// Tries provider full-text search on the tokens first. It falls back to a LIKE match on the
    /// whole text when no token remains, when the provider has no full-text branch, or when MySQL
    /// gets a token under three characters.
    /// </summary>
    private IQueryable<CmsContent> ApplySearch(IQueryable<CmsContent> query, string text, IReadOnlyList<string>? fieldAliases)
    {
        var tokens = GetSearchTokens(text);
        if (tokens.Length > 0 && TryApplyFullTextSearch(query, tokens, fieldAliases, out var fullTextQuery))
        {
            return fullTextQuery;
        }

        // The fallback pattern uses the whole trimmed text, not the tokens, so punctuation is part
        // of what must match: "a-b" becomes "%a-b%".
        var pattern = CreateContainsPattern(text);
        if (fieldAliases is { Count: > 0 })
        {
            return ApplySearchFields(query, pattern, fieldAliases);
        }

        // Without field aliases, a match in any attribute's StringValue or JsonValue counts. &&
        // binds tighter than ||, so each null check pairs with its own LIKE.
        return query.Where(content => content.Attributes.Any(attribute =>
            attribute.StringValue != null && EF.Functions.Like(attribute.StringValue, pattern, LikeEscape)
            || attribute.JsonValue != null && EF.Functions.Like(attribute.JsonValue, pattern, LikeEscape)));
    }

    /// <summary>
    /// Builds content =&gt; content.Nav != null &amp;&amp; (content.Nav.Alias == a1 || ...) from
    /// property names, so one method serves both Block and Template.
    /// </summary>
    private static IQueryable<CmsContent> ApplyNavigationAliasFilter(
        IQueryable<CmsContent> query,
        IReadOnlyList<string> aliases,
        string navigationPropertyName,
        string aliasPropertyName)
    {
        var contentParameter = Expression.Parameter(typeof(CmsContent), "content");
        var navigation = Expression.Property(contentParameter, navigationPropertyName);
        var aliasProperty = Expression.Property(navigation, aliasPropertyName);
        // The null test on the navigation comes first, so content without that navigation does not
        // match.
        var notNull = Expression.NotEqual(navigation, Expression.Constant(null, navigation.Type));
        var matchesAlias = CreateStringEqualsAny(aliasProperty, aliases);
        var predicate = Expression.Lambda<Func<CmsContent, bool>>(
            Expression.AndAlso(notNull, matchesAlias),
            contentParameter);
        return query.Where(predicate);
    }

    /// <summary>
    /// Chooses a branch by provider name substring. Both full-text branches read the
    /// ncms_content_search_entries table rather than the attributes, return DISTINCT content ids,
    /// and restrict the query by joining on those ids. Any other provider returns false and the
    /// unchanged query.
    /// </summary>
    private bool TryApplyFullTextSearch(
        IQueryable<CmsContent> query,
        string[] tokens,
        IReadOnlyList<string>? fieldAliases,
        out IQueryable<CmsContent> fullTextQuery)
    {
        var providerName = dbContext.Database.ProviderName ?? string.Empty;

        if (providerName.Contains("MySQL", StringComparison.OrdinalIgnoreCase))
        {
            // One token under three characters, e.g. "go" in "go lang", sends the whole search to
            // the LIKE fallback.
            if (tokens.Any(token => token.Length < 3))
            {
                fullTextQuery = query;
                return false;
            }

            // The search string is parameter {0}. CreateRawAliasFilter appends the alias
            // parameters after it, numbered from the list's current count.
            var parameters = new List<object> { CreateMySqlBooleanSearchQuery(tokens) };
            var fieldFilter = CreateRawAliasFilter("`Alias`", fieldAliases, parameters);
            // For tokens "red" and "car" with aliases title and body, this reads AGAINST ({0} IN
            // BOOLEAN MODE) AND (`Alias` = {1} OR `Alias` = {2}), where {0} is "+red* +car*".
            var sql = "SELECT DISTINCT `ContentId` AS `Value`\n"
                + "FROM `ncms_content_search_entries`\n"
                + "WHERE MATCH(`Value`) AGAINST ({0} IN BOOLEAN MODE)" + fieldFilter;
            var contentIds = dbContext.Database.SqlQueryRaw<long>(sql, parameters.ToArray());
            fullTextQuery = ApplyContentIdFilter(query, contentIds);
            return true;
        }

        if (providerName.Contains("Npgsql", StringComparison.OrdinalIgnoreCase))
        {
            // The same parameter layout as MySQL. The 'simple' configuration is used on both
            // sides, so words are compared without language stemming.
            var parameters = new List<object> { CreatePostgreSqlSearchQuery(tokens) };
            var fieldFilter = CreateRawAliasFilter("\"Alias\"", fieldAliases, parameters);
            var sql = "SELECT DISTINCT \"ContentId\" AS \"Value\"\n"
                + "FROM ncms_content_search_entries\n"
                + "WHERE to_tsvector('simple', \"Value\") @@ to_tsquery('simple', {0})" + fieldFilter;
            var contentIds = dbContext.Database.SqlQueryRaw<long>(sql, parameters.ToArray());
            fullTextQuery = ApplyContentIdFilter(query, contentIds);
            return true;
        }

        fullTextQuery = query;
        return false;
    }

    /// <summary>
    /// Expression-tree form of the LIKE search in ApplySearch with an added alias test. The alias
    /// test is an OR chain whose length depends on the list, which a fixed lambda cannot express.
    /// </summary>
    private static IQueryable<CmsContent> ApplySearchFields(IQueryable<CmsContent> query, string pattern, IReadOnlyList<string> fieldAliases)
    {
        var contentParameter = Expression.Parameter(typeof(CmsContent), "content");
        var attributeParameter = Expression.Parameter(typeof(CmsContentAttribute), "attribute");
        var stringValue = Expression.Property(attributeParameter, nameof(CmsContentAttribute.StringValue));
        var jsonValue = Expression.Property(attributeParameter, nameof(CmsContentAttribute.JsonValue));
        var hasStringMatch = Expression.AndAlso(
            Expression.NotEqual(stringValue, Expression.Constant(null, typeof(string))),
            CreateLikeExpression(stringValue, pattern));
        var hasJsonMatch = Expression.AndAlso(
            Expression.NotEqual(jsonValue, Expression.Constant(null, typeof(string))),
            CreateLikeExpression(jsonValue, pattern));
        var matches = Expression.OrElse(hasStringMatch, hasJsonMatch);
        var attributePredicate = Expression.AndAlso(
            CreateStringEqualsAny(Expression.Property(attributeParameter, nameof(CmsContentAttribute.Alias)), fieldAliases),
            matches);
        // Calls Enumerable.Any on the Attributes navigation, which EF translates into an EXISTS
        // subquery per content.
        var anyAttribute = Expression.Call(
            typeof(Enumerable),
            nameof(Enumerable.Any),
            [typeof(CmsContentAttribute)],
            Expression.Property(contentParameter, nameof(CmsContent.Attributes)),
            Expression.Lambda<Func<CmsContentAttribute, bool>>(attributePredicate, attributeParameter));
        var predicate = Expression.Lambda<Func<CmsContent, bool>>(anyAttribute, contentParameter);
        return query.Where(predicate);
    }

    /// <summary>
    /// OR chain of equality tests, e.g. ["a", "b"] gives value == "a" || value == "b". An empty
    /// list yields the constant false, which matches nothing.
    /// </summary>
    private static Expression CreateStringEqualsAny(Expression value, IReadOnlyList<string> candidates)
    {
        Expression? predicate = null;
        foreach (var candidate in candidates)
        {
            var equals = Expression.Equal(value, Expression.Constant(candidate));
            predicate = predicate is null ? equals : Expression.OrElse(predicate, equals);
        }

        return predicate ?? Expression.Constant(false);
    }

    /// <summary>
    /// Distinct ignores case and keeps the first spelling, so "Red red RED" gives the single token
    /// "Red".
    /// </summary>
    private static string[] GetSearchTokens(string text)
    {
        return SearchTokenRegex.Matches(text)
            .Select(match => match.Value)
            .Where(token => token.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Each token becomes a required prefix term: "red car" gives "+red* +car*".
    /// </summary>
    private static string CreateMySqlBooleanSearchQuery(IEnumerable<string> tokens)
    {
        return string.Join(' ', tokens.Select(token => $"+{token}*"));
    }

    /// <summary>
    /// Tokens are joined with AND and each is a prefix term: "red car" gives "red:* &amp; car:*".
    /// </summary>
    private static string CreatePostgreSqlSearchQuery(IEnumerable<string> tokens)
    {
        return string.Join(" & ", tokens.Select(token => $"{token}:*"));
    }

    /// <summary>
    /// Returns an empty string when no aliases are given. Otherwise each alias is added to
    /// parameters, and its placeholder takes the list's count at that moment, so numbering
    /// continues after earlier parameters. The triple braces emit a literal placeholder such as
    /// {1}.
    /// </summary>
    private static string CreateRawAliasFilter(
        string aliasColumn,
        IReadOnlyList<string>? fieldAliases,
        List<object> parameters)
    {
        if (fieldAliases is not { Count: > 0 })
        {
            return string.Empty;
        }

        // ToArray runs the lazy Select at once, so the aliases are added to parameters before the
        // caller passes the list to SqlQueryRaw.
        var predicates = fieldAliases.Select(alias =>
        {
            var parameterIndex = parameters.Count;
            parameters.Add(alias);
            return $"{aliasColumn} = {{{parameterIndex}}}";
        }).ToArray();
        return " AND (" + string.Join(" OR ", predicates) + ")";
    }

    /// <summary>
    /// Builds EF.Functions.Like(value, pattern, "!") as a static extension call whose first
    /// argument is the EF.Functions property, so EF translates it like the lambda form in
    /// ApplySearch.
    /// </summary>
    private static MethodCallExpression CreateLikeExpression(Expression value, string pattern)
    {
        return Expression.Call(
            LikeWithEscapeMethod,
            Expression.Property(null, typeof(EF), nameof(EF.Functions)),
            value,
            Expression.Constant(pattern),
            Expression.Constant(LikeEscape, typeof(string)));
    }

    /// <summary>
    /// Dispatches on Kind. Value is stored boxed, so each branch unboxes to the type its public
    /// overload stored; a mismatch would throw InvalidCastException. Unknown kinds leave the query
    /// unchanged.
    /// </summary>
    private IQueryable<CmsContent> ApplyFieldFilter(IQueryable<CmsContent> query, CmsContentFieldFilter filter)
    {
        return filter.Kind switch
        {
            CmsContentFieldFilterKind.Contains => ApplyContainsFilter(query, filter.Alias, (string)filter.Value!),
            CmsContentFieldFilterKind.StringEquals => ApplyStringEqualsFilter(query, filter.Alias, (string)filter.Value!),
            CmsContentFieldFilterKind.IntegerEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.IntegerValue == (long)filter.Value!)),
            CmsContentFieldFilterKind.DecimalEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.DecimalValue == (decimal)filter.Value!)),
            CmsContentFieldFilterKind.BooleanEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.BooleanValue == (bool)filter.Value!)),
            CmsContentFieldFilterKind.DateEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.DateValue == (DateOnly)filter.Value!)),
            CmsContentFieldFilterKind.TimeEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.TimeValue == (TimeOnly)filter.Value!)),
            CmsContentFieldFilterKind.DateTimeEquals => ApplyAttributeFilter(query, dbContext.ContentAttributes.AsNoTracking().Where(a => a.Alias == filter.Alias && a.DateTimeValue == (DateTimeOffset)filter.Value!)),
            CmsContentFieldFilterKind.IntegerBetween => ApplyIntegerRangeFilter(query, filter),
            CmsContentFieldFilterKind.DecimalBetween => ApplyDecimalRangeFilter(query, filter),
            CmsContentFieldFilterKind.DateBetween => ApplyDateRangeFilter(query, filter),
            CmsContentFieldFilterKind.DateTimeBetween => ApplyDateTimeRangeFilter(query, filter),
            _ => query
        };
    }

    /// <summary>
    /// Finds tag assignments whose tag's NormalizedAlias is in the list, limited to one field when
    /// FieldAlias is set. Any-mode keeps content with at least one assignment. All-mode groups by
    /// content and keeps content whose count of distinct matched aliases equals the number
    /// requested.
    /// </summary>
    private IQueryable<CmsContent> ApplyTagFilter(IQueryable<CmsContent> query, CmsContentTagFilter filter)
    {
        // The result's length is the target count in all-mode, so duplicates must be removed
        // before it is compared.
        var normalizedTagAliases = filter.TagAliases.Distinct(StringComparer.Ordinal).ToArray();
        var matchingTags = dbContext.Tags.AsNoTracking().Where(BuildTagAliasPredicate(normalizedTagAliases));
        var assignments = from contentTag in dbContext.ContentTags.AsNoTracking()
                          join tag in matchingTags on contentTag.TagId equals tag.Id
                          select contentTag;
        if (!string.IsNullOrWhiteSpace(filter.FieldAlias))
        {
            assignments = assignments.Where(contentTag => contentTag.FieldAlias == filter.FieldAlias);
        }

        if (!filter.RequireAll)
        {
            return ApplyContentIdFilter(query, assignments.Select(contentTag => contentTag.ContentId).Distinct());
        }

        // Requesting NEWS and SPORT: content tagged NEWS in two fields has one distinct alias and
        // is dropped, while content with both tags has two and is kept.
        return ApplyContentIdFilter(
            query,
            assignments.Join(matchingTags, contentTag => contentTag.TagId, tag => tag.Id, (contentTag, tag) => new { contentTag.ContentId, tag.NormalizedAlias })
                .GroupBy(row => row.ContentId)
                .Where(group => group.Select(row => row.NormalizedAlias).Distinct().Count() == normalizedTagAliases.Length)
                .Select(group => group.Key));
    }

    /// <summary>
    /// The predicate! assertion relies on a non-empty list, which NormalizeTagAliases ensures for
    /// every tag filter built here. An empty list would give Expression.Lambda a null body.
    /// </summary>
    private static Expression<Func<CmsTag, bool>> BuildTagAliasPredicate(IReadOnlyList<string> tagAliases)
    {
        var parameter = Expression.Parameter(typeof(CmsTag), "tag");
        var normalizedAliasProperty = Expression.Property(parameter, nameof(CmsTag.NormalizedAlias));
        Expression? predicate = null;

        foreach (var tagAlias in tagAliases)
        {
            var equals = Expression.Equal(normalizedAliasProperty, Expression.Constant(tagAlias));
            predicate = predicate is null
                ? equals
                : Expression.OrElse(predicate, equals);
        }

        return Expression.Lambda<Func<CmsTag, bool>>(predicate!, parameter);
    }

    /// <summary>
    /// The value is escaped and wrapped as %value%. Either StringValue or JsonValue of the named
    /// field can match.
    /// </summary>
    private IQueryable<CmsContent> ApplyContainsFilter(IQueryable<CmsContent> query, string alias, string value)
    {
        var pattern = CreateContainsPattern(value);
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == alias
                    && (attribute.StringValue != null && EF.Functions.Like(attribute.StringValue, pattern, LikeEscape)
                        || attribute.JsonValue != null && EF.Functions.Like(attribute.JsonValue, pattern, LikeEscape))));
    }

    /// <summary>
    /// A null bound passes its `== null ||` test, leaving that side open: min 5 with max null keeps
    /// values of 5 or more. Content whose field has no integer value never matches.
    /// </summary>
    private IQueryable<CmsContent> ApplyIntegerRangeFilter(IQueryable<CmsContent> query, CmsContentFieldFilter filter)
    {
        var min = (long?)filter.Value;
        var max = (long?)filter.To;
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == filter.Alias
                    && attribute.IntegerValue != null
                    && (min == null || attribute.IntegerValue >= min)
                    && (max == null || attribute.IntegerValue <= max)));
    }

    /// <summary>
    /// Same open-bound and inclusive rules as the integer range, applied to DecimalValue.
    /// </summary>
    private IQueryable<CmsContent> ApplyDecimalRangeFilter(IQueryable<CmsContent> query, CmsContentFieldFilter filter)
    {
        var min = (decimal?)filter.Value;
        var max = (decimal?)filter.To;
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == filter.Alias
                    && attribute.DecimalValue != null
                    && (min == null || attribute.DecimalValue >= min)
                    && (max == null || attribute.DecimalValue <= max)));
    }

    /// <summary>
    /// Inclusive date range on DateValue; a null start or finish leaves that side open.
    /// </summary>
    private IQueryable<CmsContent> ApplyDateRangeFilter(IQueryable<CmsContent> query, CmsContentFieldFilter filter)
    {
        var from = (DateOnly?)filter.Value;
        var to = (DateOnly?)filter.To;
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == filter.Alias
                    && attribute.DateValue != null
                    && (from == null || attribute.DateValue >= from)
                    && (to == null || attribute.DateValue <= to)));
    }

    /// <summary>
    /// Inclusive instant range on DateTimeValue; a null start or finish leaves that side open.
    /// </summary>
    private IQueryable<CmsContent> ApplyDateTimeRangeFilter(IQueryable<CmsContent> query, CmsContentFieldFilter filter)
    {
        var from = (DateTimeOffset?)filter.Value;
        var to = (DateTimeOffset?)filter.To;
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == filter.Alias
                    && attribute.DateTimeValue != null
                    && (from == null || attribute.DateTimeValue >= from)
                    && (to == null || attribute.DateTimeValue <= to)));
    }

    /// <summary>
    /// Reduces matching attributes to distinct content ids before joining, so content with several
    /// matching attributes appears once.
    /// </summary>
    private static IQueryable<CmsContent> ApplyAttributeFilter(IQueryable<CmsContent> query, IQueryable<CmsContentAttribute> attributes) =>
        ApplyContentIdFilter(query, attributes.Select(attribute => attribute.ContentId).Distinct());

    /// <summary>
    /// The inner join acts as a filter. Each id source passed in here is made distinct first, so
    /// content rows are not repeated.
    /// </summary>
    private static IQueryable<CmsContent> ApplyContentIdFilter(IQueryable<CmsContent> query, IQueryable<long> contentIds) =>
        query.Join(contentIds, content => content.Id, contentId => contentId, (content, _) => content);

    /// <summary>
    /// Any sort type not listed, including None, orders as text.
    /// </summary>
    private IQueryable<CmsContent> ApplyFieldOrder(IQueryable<CmsContent> query, CmsContentFieldOrder order) => order.SortType switch
    {
        CmsContentFieldSortType.IntegerValue => OrderByIntegerField(query, order),
        CmsContentFieldSortType.DecimalValue => OrderByDecimalField(query, order),
        CmsContentFieldSortType.BooleanValue => OrderByBooleanField(query, order),
        CmsContentFieldSortType.DateValue => OrderByDateField(query, order),
        CmsContentFieldSortType.TimeValue => OrderByTimeField(query, order),
        CmsContentFieldSortType.DateTimeValue => OrderByDateTimeField(query, order),
        _ => OrderByStringField(query, order)
    };

    /// <summary>
    /// Left-joins the field's attribute to each content. Content without it sorts last in both
    /// directions, then rows sort by value, then by content id. StringValue is used, or JsonValue
    /// when it is null.
    /// </summary>
    private IQueryable<CmsContent> OrderByStringField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && (attribute.StringValue != null || attribute.JsonValue != null));
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.StringValue ?? row.Attribute.JsonValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.StringValue ?? row.Attribute.JsonValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Same left-join pattern and missing-values-last rule, ordering on IntegerValue.
    /// </summary>
    private IQueryable<CmsContent> OrderByIntegerField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.IntegerValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.IntegerValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.IntegerValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Sorting uses the value cast to double, which providers can order even where decimal ordering
    /// is not translated. Values that tie after the cast fall back to content id order.
    /// </summary>
    private IQueryable<CmsContent> OrderByDecimalField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.DecimalValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => (double?)row.Attribute!.DecimalValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => (double?)row.Attribute!.DecimalValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Same pattern on BooleanValue; in ascending order false comes before true, and content
    /// without the field comes after both.
    /// </summary>
    private IQueryable<CmsContent> OrderByBooleanField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.BooleanValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.BooleanValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.BooleanValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Same pattern on DateValue, with content lacking the field last.
    /// </summary>
    private IQueryable<CmsContent> OrderByDateField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.DateValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.DateValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.DateValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Same pattern on TimeValue, with content lacking the field last.
    /// </summary>
    private IQueryable<CmsContent> OrderByTimeField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.TimeValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.TimeValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.TimeValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Reached only on providers other than SQLite, because RequiresClientDateTimeOffsetOrdering
    /// sends SQLite instant ordering to the in-memory loader.
    /// </summary>
    private IQueryable<CmsContent> OrderByDateTimeField(IQueryable<CmsContent> query, CmsContentFieldOrder order)
    {
        var attributes = dbContext.ContentAttributes.AsNoTracking().Where(attribute => attribute.Alias == order.Alias && attribute.DateTimeValue != null);
        var attributeRows = query.GroupJoin(attributes, content => content.Id, attribute => attribute.ContentId, (content, contentAttributes) => new { Content = content, Attributes = contentAttributes })
            .SelectMany(row => row.Attributes.DefaultIfEmpty(), (row, attribute) => new { row.Content, Attribute = attribute });

        return order.Descending
            ? attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenByDescending(row => row.Attribute!.DateTimeValue).ThenBy(row => row.Content.Id).Select(row => row.Content)
            : attributeRows.OrderBy(row => row.Attribute == null ? 1 : 0).ThenBy(row => row.Attribute!.DateTimeValue).ThenBy(row => row.Content.Id).Select(row => row.Content);
    }

    /// <summary>
    /// Throws for null, empty or whitespace, then trims. Case is kept, so aliases are compared
    /// exactly.
    /// </summary>
    private static string NormalizeAlias(string alias)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(alias);
        return alias.Trim();
    }

    /// <summary>
    /// Each alias is normalized and duplicates are removed with ordinal comparison: [" hero ",
    /// "hero", "Hero"] gives ["hero", "Hero"]. A null or empty array throws.
    /// </summary>
    private static string[] NormalizeAliases(IEnumerable<string> aliases)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        var normalized = aliases.Select(NormalizeAlias).Distinct(StringComparer.Ordinal).ToArray();
        if (normalized.Length == 0)
        {
            throw new ArgumentException("At least one alias is required.", nameof(aliases));
        }

        return normalized;
    }
    /// <summary>
    /// Trims, strips leading # characters and upper-cases invariantly to match
    /// CmsTag.NormalizedAlias. Blank results are dropped rather than rejected, so [" #news",
    /// "NEWS", "#"] gives ["NEWS"]; it throws only if nothing remains.
    /// </summary>
    private static string[] NormalizeTagAliases(IEnumerable<string> aliases)
    {
        ArgumentNullException.ThrowIfNull(aliases);
        var normalized = aliases
            .Select(alias => alias.Trim().TrimStart('#').ToUpperInvariant())
            .Where(alias => alias.Length > 0)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        if (normalized.Length == 0)
        {
            throw new ArgumentException("At least one tag alias is required.", nameof(aliases));
        }

        return normalized;
    }
    /// <summary>
    /// Wraps the escaped text so LIKE matches it anywhere: "50%" becomes "%50!%%".
    /// </summary>
    private static string CreateContainsPattern(string value)
    {
        return "%" + EscapeLike(value) + "%";
    }

    /// <summary>
    /// The escape character is doubled first so the escapes added afterwards are not doubled again.
    /// "50%_off!" becomes "50%_off!!", then "50!%_off!!", then "50!%!_off!!".
    /// </summary>
    private static string EscapeLike(string value)
    {
        return value
            .Replace(LikeEscape, LikeEscape + LikeEscape, StringComparison.Ordinal)
            .Replace("%", LikeEscape + "%", StringComparison.Ordinal)
            .Replace("_", LikeEscape + "_", StringComparison.Ordinal);
    }
}
