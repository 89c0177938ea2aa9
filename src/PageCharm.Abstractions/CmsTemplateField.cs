/*
 * Entity for one typed field of a template, optionally placed in a section.
 */
namespace PageCharm;

/// <summary>
/// Stores a typed field of a template.
/// </summary>
public sealed class CmsTemplateField
{
    public long Id { get; set; }

    public long TemplateId { get; set; }

    /// <summary>
    /// Null when the field belongs to no section.
    /// </summary>
    public long? SectionId { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public CmsFieldType Type { get; set; }

    public CmsTemplate? Template { get; set; }

    public CmsTemplateSection? Section { get; set; }

    /// <summary>
    /// The values that contents store for this field.
    /// </summary>
    public ICollection<CmsContentAttribute> Attributes { get; set; } = [];
}
