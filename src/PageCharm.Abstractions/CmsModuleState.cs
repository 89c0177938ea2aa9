namespace PageCharm;

/// <summary>
/// Stores the installed version of a PageCharm module.
/// </summary>
public sealed class CmsModuleState
{
    public long Id { get; set; }

    public string ModuleId { get; set; } = string.Empty;

    public string Version { get; set; } = string.Empty;

    public DateTimeOffset InstalledAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}
