/*
 * Lists field filter kinds: text containment, typed equality checks, and ranges over numbers and
 * dates.
 */
namespace PageCharm;

internal enum CmsContentFieldFilterKind
{
    Contains,
    StringEquals,
    IntegerEquals,
    DecimalEquals,
    BooleanEquals,
    DateEquals,
    TimeEquals,
    DateTimeEquals,
    IntegerBetween,
    DecimalBetween,
    DateBetween,
    DateTimeBetween,
}
