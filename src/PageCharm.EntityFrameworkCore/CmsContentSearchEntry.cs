namespace PageCharm;

/// <summary>
/// Stores an indexed content value for efficient CMS content queries.
/// </summary>
public sealed class CmsContentSearchEntry
{
    public long Id { get; set; }

    public long ContentId { get; set; }

    /// <summary>
    /// Alias and Value start as empty strings, so neither is null on construction.
    /// </summary>
    public string Alias { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;

    public CmsContent? Content { get; set; }
}
