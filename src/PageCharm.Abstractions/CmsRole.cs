namespace PageCharm;

/// <summary>
/// Stores a role of CMS users.
/// </summary>
public sealed class CmsRole
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public ICollection<CmsUserRole> Users { get; set; } = [];
}
