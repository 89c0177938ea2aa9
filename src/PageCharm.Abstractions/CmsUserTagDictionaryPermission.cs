namespace PageCharm;

/// <summary>
/// Stores a user's permission to a tag dictionary.
/// </summary>
public sealed class CmsUserTagDictionaryPermission
{
    public long UserId { get; set; }

    public long TagDictionaryId { get; set; }

    public CmsUser? User { get; set; }

    public CmsTagDictionary? TagDictionary { get; set; }
}
