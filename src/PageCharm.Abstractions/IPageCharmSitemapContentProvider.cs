/*
 * Streams the sitemap entries; the example prints each entry's Url.
 */
namespace PageCharm;

public interface IPageCharmSitemapContentProvider
{
    IAsyncEnumerable<CmsSitemapEntry> GetEntriesAsync(CancellationToken cancellationToken = default);
}
