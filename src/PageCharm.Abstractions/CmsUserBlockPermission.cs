namespace PageCharm;

/// <summary>
/// Stores a user's permission to a block.
/// </summary>
public sealed class CmsUserBlockPermission
{
    public long UserId { get; set; }

    public long BlockId { get; set; }

    public CmsUser? User { get; set; }

    public CmsBlock? Block { get; set; }
}
