namespace PageCharm;

/// <summary>
/// Stores a tag of a tag dictionary.
/// </summary>
public sealed class CmsTag
{
    public long Id { get; set; }

    public long DictionaryId { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string NormalizedAlias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public CmsTagDictionary? Dictionary { get; set; }

    public ICollection<CmsContentTag> ContentTags { get; set; } = [];
}
