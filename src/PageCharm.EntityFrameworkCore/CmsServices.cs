/*
 * Reads CMS data from PageCharmDbContext with no-tracking queries for three uses: resolving a
 * request path to a page with its block, template, view, redirect target, attributes and media;
 * looking up tag dictionaries and tags by normalized alias, including a text search; and streaming
 * sitemap entries. Page resolution and the sitemap both filter through WherePubliclyVisible at the
 * current UTC time. Both report a home page at "/" whatever URL it is stored under.
 */
using Microsoft.EntityFrameworkCore;

namespace PageCharm;

internal sealed class EntityFrameworkCmsContentResolver(PageCharmDbContext dbContext) : IPageCharmContentResolver
{
    public async Task<PageCharmResolvedContent?> ResolveByPathAsync(
        string normalizedPath,
        CancellationToken cancellationToken = default)
    {
        // Split query keeps the collection includes (attributes with their media, and content
        // media) from multiplying rows in one join. Entities are untracked, so the URL rewrite in
        // ApplyPublicUrl changes only the returned object.
        var query = dbContext.Contents
            .AsNoTracking()
            .WherePubliclyVisible(DateTimeOffset.UtcNow)
            .AsSplitQuery()
            .Include(candidate => candidate.Block)
            .Include(candidate => candidate.Template)
            .ThenInclude(template => template!.View)
            .Include(candidate => candidate.RedirectContent)
            .Include(candidate => candidate.Attributes)
            .ThenInclude(attribute => attribute.MediaAssets)
            .Include(candidate => candidate.MediaAssets);

        // For the root path, a page flagged IsHome wins over a page whose URL is literally "/",
        // and Id breaks ties. Example: a home page with Id 9 and a "/" page with Id 3 both match;
        // Id 9 is returned because true sorts first in descending order.
        var content = string.Equals(normalizedPath, "/", StringComparison.Ordinal)
            ? await query
                .Where(candidate => candidate.IsHome || candidate.NormalizedUrl == "/")
                .OrderByDescending(candidate => candidate.IsHome)
                .ThenBy(candidate => candidate.Id)
                .FirstOrDefaultAsync(cancellationToken)
            : await query.FirstOrDefaultAsync(candidate => candidate.NormalizedUrl == normalizedPath, cancellationToken);

        // A missing page, or one lacking a block or template, is reported the same way, as null.
        if (content?.Block is null || content.Template is null)
        {
            return null;
        }

        ApplyPublicUrl(content);

        return new PageCharmResolvedContent
        {
            Content = content,
            Block = content.Block,
            Template = content.Template,
            View = content.Template.View
        };
    }

    /// <summary>
    /// Only home pages change: their Url and NormalizedUrl become "/", matching what the sitemap
    /// emits.
    /// </summary>
    private static void ApplyPublicUrl(CmsContent content)
    {
        if (!content.IsHome)
        {
            return;
        }

        content.Url = "/";
        content.NormalizedUrl = "/";
    }
}

/// <summary>
/// Every alias lookup compares NormalizeAlias output with stored NormalizedAlias values, so it
/// matches only when those values are in the same upper-cased form.
/// </summary>
internal sealed class EntityFrameworkCmsDictionaryQuery(
    PageCharmDbContext dbContext,
    IPageCharmSlugGenerator slugGenerator) : IPageCharmDictionaryQuery
{
    public async Task<IReadOnlyList<CmsTagDictionary>> GetDictionariesAsync(
        CancellationToken cancellationToken = default)
    {
        return await dbContext.TagDictionaries
            .AsNoTracking()
            .OrderBy(dictionary => dictionary.Name)
            .ThenBy(dictionary => dictionary.Id)
            .ToArrayAsync(cancellationToken);
    }

    public async Task<CmsTagDictionary?> FindDictionaryAsync(
        string dictionaryAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dictionaryAlias);

        var normalizedAlias = NormalizeAlias(dictionaryAlias);
        return await dbContext.TagDictionaries
            .AsNoTracking()
            .FirstOrDefaultAsync(dictionary => dictionary.NormalizedAlias == normalizedAlias, cancellationToken);
    }

    public async Task<IReadOnlyList<CmsTag>> GetValuesAsync(
        string dictionaryAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dictionaryAlias);

        var normalizedDictionaryAlias = NormalizeAlias(dictionaryAlias);
        return await dbContext.Tags
            .AsNoTracking()
            .Where(tag => tag.Dictionary != null && tag.Dictionary.NormalizedAlias == normalizedDictionaryAlias)
            .OrderBy(tag => tag.Name)
            .ThenBy(tag => tag.Id)
            .ToArrayAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<CmsTag>> SearchValuesAsync(
        string dictionaryAlias,
        string search,
        int take = 20,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dictionaryAlias);
        ArgumentException.ThrowIfNullOrWhiteSpace(search);

        // A take of 0 yields at most one tag, and a take of 500 yields at most 100.
        var limit = Math.Clamp(take, 1, 100);
        var normalizedDictionaryAlias = NormalizeAlias(dictionaryAlias);
        IQueryable<CmsTag> query = dbContext.Tags
            .AsNoTracking()
            .Where(tag => tag.Dictionary != null && tag.Dictionary.NormalizedAlias == normalizedDictionaryAlias);

        var terms = BuildSearchTerms(search);
        // The whole dictionary is loaded in name order, then filtered in memory by MatchesSearch.
        // Take applies after filtering, so up to limit matches come back in name order.
        return (await query
            .OrderBy(tag => tag.Name)
            .ThenBy(tag => tag.Id)
            .ToArrayAsync(cancellationToken))
            .Where(tag => MatchesSearch(tag, terms))
            .Take(limit)
            .ToArray();
    }

    public async Task<CmsTag?> FindValueAsync(
        string dictionaryAlias,
        string valueAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dictionaryAlias);
        ArgumentException.ThrowIfNullOrWhiteSpace(valueAlias);

        var normalizedDictionaryAlias = NormalizeAlias(dictionaryAlias);
        var normalizedValueAlias = NormalizeAlias(valueAlias);

        return await dbContext.Tags
            .AsNoTracking()
            .FirstOrDefaultAsync(
                tag => tag.Dictionary != null
                    && tag.Dictionary.NormalizedAlias == normalizedDictionaryAlias
                    && tag.NormalizedAlias == normalizedValueAlias,
                cancellationToken);
    }

    private string NormalizeAlias(string alias)
    {
        var candidate = slugGenerator.GenerateSlug(alias);
        // When the slug generator gives null or blank, the trimmed raw alias is used instead.
        // Upper-casing then makes comparisons ignore case.
        return (string.IsNullOrWhiteSpace(candidate) ? alias.Trim() : candidate).ToUpperInvariant();
    }

    private string[] BuildSearchTerms(string search)
    {
        var normalized = search.Trim();
        // The trimmed input is always a term. Its slug is added only when it is non-blank and
        // differs from the input ignoring case, so there are one or two terms.
        var terms = new List<string> { normalized };

        var slug = slugGenerator.GenerateSlug(normalized);
        if (!string.IsNullOrWhiteSpace(slug) && !terms.Contains(slug, StringComparer.OrdinalIgnoreCase))
        {
            terms.Add(slug);
        }

        return terms.ToArray();
    }

    private static bool MatchesSearch(CmsTag tag, IReadOnlyList<string> terms)
    {
        // A tag matches when any term occurs in its name, alias or normalized alias, ignoring
        // case.
        return terms.Any(term =>
            tag.Name.Contains(term, StringComparison.OrdinalIgnoreCase)
            || tag.Alias.Contains(term, StringComparison.OrdinalIgnoreCase)
            || tag.NormalizedAlias.Contains(term, StringComparison.OrdinalIgnoreCase));
    }
}

internal sealed class EntityFrameworkCmsSitemapContentProvider(PageCharmDbContext dbContext) : IPageCharmSitemapContentProvider
{
    public async IAsyncEnumerable<CmsSitemapEntry> GetEntriesAsync(
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Lists only pages marked for the sitemap whose template has a view. The home page comes
        // first, then pages sorted by stored URL, and only the URL and UpdatedAt are fetched.
        var entries = dbContext.Contents
            .AsNoTracking()
            .WherePubliclyVisible(DateTimeOffset.UtcNow)
            .Where(content => content.IncludeInSitemap
                && content.Template != null
                && content.Template.ViewId != null)
            .OrderByDescending(content => content.IsHome)
            .ThenBy(content => content.Url)
            .Select(content => new
            {
                Url = content.IsHome ? "/" : content.Url,
                content.UpdatedAt
            })
            .AsAsyncEnumerable()
            .WithCancellation(cancellationToken);

        // Rows stream as the database returns them, and the enumerator's token can stop the read.
        await foreach (var entry in entries)
        {
            yield return new CmsSitemapEntry(entry.Url, entry.UpdatedAt);
        }
    }
}
