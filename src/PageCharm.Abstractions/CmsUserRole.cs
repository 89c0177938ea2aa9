namespace PageCharm;

/// <summary>
/// Stores a role held by a user.
/// </summary>
public sealed class CmsUserRole
{
    public long UserId { get; set; }

    public long RoleId { get; set; }

    public CmsUser? User { get; set; }

    public CmsRole? Role { get; set; }
}
