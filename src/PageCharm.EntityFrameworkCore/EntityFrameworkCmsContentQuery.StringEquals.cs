/*
 * Keeps contents that have an attribute with the given alias whose string value or JSON value
 * equals the given text.
 */
using Microsoft.EntityFrameworkCore;

namespace PageCharm;

internal sealed partial class EntityFrameworkCmsContentQuery
{
    private IQueryable<CmsContent> ApplyStringEqualsFilter(IQueryable<CmsContent> query, string alias, string value)
    {
        // Each branch compares the index column and then the full value, so a match needs both to
        // agree.
        var valueIndex = PageCharmModelBuilderExtensions.CreateStringValueIndex(value);
        return ApplyAttributeFilter(
            query,
            dbContext.ContentAttributes.AsNoTracking()
                .Where(attribute => attribute.Alias == alias
                    && (attribute.StringValueIndex == valueIndex && attribute.StringValue == value
                        || attribute.JsonValueIndex == valueIndex && attribute.JsonValue == value)));
    }
}
