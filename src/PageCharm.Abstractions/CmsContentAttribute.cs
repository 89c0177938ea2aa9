/*
 * Entity for one field value of a content, with a typed column for each field kind, linked by
 * alias and optionally to its template field.
 */
namespace PageCharm;

/// <summary>
/// Stores a typed field value of a content.
/// </summary>
public sealed class CmsContentAttribute
{
    public long Id { get; set; }

    public long ContentId { get; set; }

    public long? TemplateFieldId { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string? StringValue { get; set; }

    public string? JsonValue { get; set; }

    public long? IntegerValue { get; set; }

    public decimal? DecimalValue { get; set; }

    public bool? BooleanValue { get; set; }

    public DateOnly? DateValue { get; set; }

    public TimeOnly? TimeValue { get; set; }

    public DateTimeOffset? DateTimeValue { get; set; }

    /// <summary>
    /// Holds CreateStringValueIndex of the value; equality filters match this index and then the
    /// full value.
    /// </summary>
    public string? StringValueIndex { get; set; }

    public string? JsonValueIndex { get; set; }

    public CmsContent? Content { get; set; }

    public CmsTemplateField? TemplateField { get; set; }

    /// <summary>
    /// Used by tags fields: the seed adds CmsContentTag rows here.
    /// </summary>
    public ICollection<CmsContentTag> Tags { get; set; } = [];

    public ICollection<CmsMediaAsset> MediaAssets { get; set; } = [];
}
