/*
 * Immutable records that describe a CMS content query as data: activity, block and template
 * aliases, parent, search text, field and tag filters, ordering and paging.
 */
using System.Text.Json;

namespace PageCharm;

/// <summary>
/// Every parameter defaults to null or false, so a new instance carries no criteria, and a
/// with-expression yields a copy with one criterion changed.
/// </summary>
internal sealed record CmsContentQueryState(
    bool? Active = null,
    IReadOnlyList<string>? BlockAliases = null,
    IReadOnlyList<string>? TemplateAliases = null,
    long? ParentId = null,
    CmsContentFieldOrder? FieldOrder = null,
    bool FieldOrderUsesCreatedAtFallback = false,
    bool? PublishAtOrderDescending = null,
    string? SearchText = null,
    IReadOnlyList<string>? SearchFieldAliases = null,
    IReadOnlyList<CmsContentFieldFilter>? FieldFilters = null,
    IReadOnlyList<CmsContentTagFilter>? TagFilters = null,
    int? Skip = null,
    int? Take = null);

internal sealed record CmsContentFieldOrder(
    string Alias,
    CmsContentFieldSortType SortType,
    bool Descending);

/// <summary>
/// Value and To are typed object, so they hold any value, and value types are boxed.
/// </summary>
internal sealed record CmsContentFieldFilter(
    string Alias,
    CmsContentFieldFilterKind Kind,
    object? Value,
    object? To = null);

internal sealed record CmsContentTagFilter(
    string FieldAlias,
    IReadOnlyList<string> TagAliases,
    bool RequireAll);
