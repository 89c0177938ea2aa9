namespace PageCharm;

/// <summary>
/// Stores a typed setting value as JSON.
/// </summary>
public sealed class CmsSetting
{
    public long Id { get; set; }

    public long GroupId { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public CmsFieldType Type { get; set; }

    public string? ValueJson { get; set; }

    public CmsSettingGroup? Group { get; set; }
}
