namespace PageCharm;

/// <summary>
/// Stores a media file of a content, optionally of one of its fields.
/// </summary>
public sealed class CmsMediaAsset
{
    public long Id { get; set; }

    public long ContentId { get; set; }

    public long? ContentAttributeId { get; set; }

    public string FileName { get; set; } = string.Empty;

    public string ContentType { get; set; } = string.Empty;

    public string StorageKey { get; set; } = string.Empty;

    public string? Url { get; set; }

    public string? Alt { get; set; }

    public CmsContent? Content { get; set; }

    public CmsContentAttribute? ContentAttribute { get; set; }
}
