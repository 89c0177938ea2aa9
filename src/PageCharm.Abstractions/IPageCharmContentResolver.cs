/*
 * Resolves a URL path to its content, returning null when nothing matches.
 */
namespace PageCharm;

public interface IPageCharmContentResolver
{
    Task<PageCharmResolvedContent?> ResolveByPathAsync(string normalizedPath, CancellationToken cancellationToken = default);
}
