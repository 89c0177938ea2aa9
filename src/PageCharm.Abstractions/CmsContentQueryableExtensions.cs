namespace PageCharm;

public static class CmsContentQueryableExtensions
{
    /// <summary>
    /// Keeps the active contents whose publication time is not set or not after <paramref name="now"/>.
    /// </summary>
    public static IQueryable<CmsContent> WherePubliclyVisible(this IQueryable<CmsContent> query, DateTimeOffset now) =>
        query.Where(content => content.Active && (content.PublishAt == null || content.PublishAt <= now));
}
