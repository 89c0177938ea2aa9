namespace PageCharm;

/// <summary>
/// Stores a tag assigned to a tags field of a content.
/// </summary>
public sealed class CmsContentTag
{
    public long ContentAttributeId { get; set; }

    public long TagId { get; set; }

    public long ContentId { get; set; }

    public string FieldAlias { get; set; } = string.Empty;

    public CmsContentAttribute? ContentAttribute { get; set; }

    public CmsTag? Tag { get; set; }
}
