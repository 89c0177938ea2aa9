namespace PageCharm;

/// <summary>
/// A public URL of the sitemap with the time its content was last updated.
/// </summary>
public sealed record CmsSitemapEntry(string Url, DateTimeOffset UpdatedAt);
