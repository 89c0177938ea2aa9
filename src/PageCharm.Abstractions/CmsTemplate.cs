namespace PageCharm;

/// <summary>
/// Stores a content template: the fields and sections a content has and the view it renders with.
/// </summary>
public sealed class CmsTemplate
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool SeoEnabled { get; set; }

    public bool PublicationSchedulingEnabled { get; set; }

    public long? ViewId { get; set; }

    public CmsView? View { get; set; }

    public ICollection<CmsTemplateSection> Sections { get; set; } = [];

    public ICollection<CmsTemplateField> Fields { get; set; } = [];

    public ICollection<CmsContentTemplateRule> TemplateRules { get; set; } = [];

    public ICollection<CmsContent> Contents { get; set; } = [];
}
