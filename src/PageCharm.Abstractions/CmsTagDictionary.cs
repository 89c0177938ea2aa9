/*
 * Entity for a named dictionary of tags, with its tags and the users allowed to access it.
 */
namespace PageCharm;

/// <summary>
/// Stores a dictionary of tags.
/// </summary>
public sealed class CmsTagDictionary
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    /// <summary>
    /// The seed sets it to the alias in upper case.
    /// </summary>
    public string NormalizedAlias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public ICollection<CmsTag> Tags { get; set; } = [];

    public ICollection<CmsUserTagDictionaryPermission> UserPermissions { get; set; } = [];
}
