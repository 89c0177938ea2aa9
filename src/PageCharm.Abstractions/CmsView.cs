namespace PageCharm;

/// <summary>
/// Stores a view that renders contents of its templates.
/// </summary>
public sealed class CmsView
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public ICollection<CmsTemplate> Templates { get; set; } = [];
}
