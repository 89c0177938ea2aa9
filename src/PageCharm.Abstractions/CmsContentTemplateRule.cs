namespace PageCharm;

/// <summary>
/// Stores a template allowed for contents of a block, optionally under a parent content.
/// </summary>
public sealed class CmsContentTemplateRule
{
    public long Id { get; set; }

    public long BlockId { get; set; }

    public long? ParentContentId { get; set; }

    public long TemplateId { get; set; }

    public bool IsDefault { get; set; }

    public CmsBlock? Block { get; set; }

    public CmsContent? ParentContent { get; set; }

    public CmsTemplate? Template { get; set; }
}
