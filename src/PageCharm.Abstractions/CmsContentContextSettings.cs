namespace PageCharm;

/// <summary>
/// Stores the settings of contents created in a block, optionally under a parent content.
/// </summary>
public sealed class CmsContentContextSettings
{
    public long Id { get; set; }

    public long BlockId { get; set; }

    public long? ParentContentId { get; set; }

    public bool UseIdSlug { get; set; }

    public CmsBlock? Block { get; set; }

    public CmsContent? ParentContent { get; set; }
}
