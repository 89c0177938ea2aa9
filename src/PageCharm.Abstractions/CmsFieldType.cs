namespace PageCharm;

/// <summary>
/// The type of a template field or a setting: which kind of attribute value it holds.
/// </summary>
public enum CmsFieldType
{
    Text,
    Json,
    Integer,
    Decimal,
    Boolean,
    Date,
    Time,
    DateTime,
    Tags,
    Media,
}
