namespace PageCharm;

/// <summary>
/// Stores a content block: a named area of the site that holds contents.
/// </summary>
public sealed class CmsBlock
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string? Description { get; set; }

    public long? DefaultParentContentId { get; set; }

    public CmsContent? DefaultParentContent { get; set; }

    public ICollection<CmsContentTemplateRule> TemplateRules { get; set; } = [];

    public ICollection<CmsContent> Contents { get; set; } = [];

    public ICollection<CmsUserBlockPermission> UserPermissions { get; set; } = [];
}
