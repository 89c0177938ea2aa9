/*
 * Rebuilds the search entries of each content whose attributes changed: it deletes that content's
 * entries, reads all its attributes without tracking, makes new entries from each attribute's
 * alias and its string and JSON values, and saves.
 */
using Microsoft.EntityFrameworkCore;

namespace PageCharm;

public sealed partial class PageCharmDbContext
{
    private void SyncContentSearchEntries(IReadOnlyList<CmsContentAttribute> changedAttributes)
    {
        var contentIds = GetChangedContentIds(changedAttributes);

        // With no changed contents it runs no query and no save.
        if (contentIds.Length == 0)
            return;

        ContentSearchEntries.RemoveRange(ContentSearchEntries.Where(entry => contentIds.Contains(entry.ContentId)));
        // All attributes of the changed contents are read, not only the changed ones, so the
        // rebuilt entries cover whole contents.
        var attributes = ContentAttributes
            .AsNoTracking()
            .Where(attribute => contentIds.Contains(attribute.ContentId))
            .Select(attribute => new { attribute.ContentId, attribute.Alias, attribute.StringValue, attribute.JsonValue })
            .ToArray();
        ContentSearchEntries.AddRange(attributes.SelectMany(attribute => CreateContentSearchEntries(
            attribute.ContentId,
            attribute.Alias,
            attribute.StringValue,
            attribute.JsonValue)));

        // Calls DbContext's own SaveChanges, not any override in this class.
        base.SaveChanges();
    }
}
