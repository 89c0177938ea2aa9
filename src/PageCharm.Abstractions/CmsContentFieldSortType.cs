namespace PageCharm;

/// <summary>
/// Selects the attribute value a content query sorts a field by; any value without its own branch sorts by text.
/// </summary>
public enum CmsContentFieldSortType
{
    None,
    IntegerValue,
    DecimalValue,
    BooleanValue,
    DateValue,
    TimeValue,
    DateTimeValue,
}
