namespace PageCharm;

/// <summary>
/// Stores a user's permission to a setting group.
/// </summary>
public sealed class CmsUserSettingGroupPermission
{
    public long UserId { get; set; }

    public long SettingGroupId { get; set; }

    public CmsUser? User { get; set; }

    public CmsSettingGroup? SettingGroup { get; set; }
}
