/*
 * Entity for a named group of settings, with its settings and the users allowed to access it.
 */
namespace PageCharm;

/// <summary>
/// Stores a group of settings.
/// </summary>
public sealed class CmsSettingGroup
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public ICollection<CmsSetting> Settings { get; set; } = [];

    public ICollection<CmsUserSettingGroupPermission> UserPermissions { get; set; } = [];
}
