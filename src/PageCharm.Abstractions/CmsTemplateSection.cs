namespace PageCharm;

/// <summary>
/// Stores a section that groups the fields of a template.
/// </summary>
public sealed class CmsTemplateSection
{
    public long Id { get; set; }

    public long TemplateId { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public CmsTemplate? Template { get; set; }

    public ICollection<CmsTemplateField> Fields { get; set; } = [];
}
