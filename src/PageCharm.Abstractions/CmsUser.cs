/*
 * Entity for a CMS user: email and its normalised form, name, password hash, password and
 * failed-access state, and links to roles and permissions.
 */
namespace PageCharm;

/// <summary>
/// Stores a user of the CMS.
/// </summary>
public sealed class CmsUser
{
    public long Id { get; set; }

    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Kept beside Email as a separate column for the normalised form.
    /// </summary>
    public string NormalizedEmail { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string PasswordHash { get; set; } = string.Empty;

    public bool PasswordChangeRequired { get; set; }

    /// <summary>
    /// Counts failed access attempts.
    /// </summary>
    public int AccessFailedCount { get; set; }

    public ICollection<CmsUserRole> Roles { get; set; } = [];

    public ICollection<CmsUserBlockPermission> BlockPermissions { get; set; } = [];

    public ICollection<CmsUserSettingGroupPermission> SettingGroupPermissions { get; set; } = [];

    public ICollection<CmsUserTagDictionaryPermission> TagDictionaryPermissions { get; set; } = [];
}
