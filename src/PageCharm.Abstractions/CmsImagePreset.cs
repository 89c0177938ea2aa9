namespace PageCharm;

/// <summary>
/// Stores an image preset: how images are resized and encoded.
/// </summary>
public sealed class CmsImagePreset
{
    public long Id { get; set; }

    public string Alias { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public int Order { get; set; }

    public CmsImageResizeMode ResizeMode { get; set; }

    public CmsImageFormat Format { get; set; }

    public string? BackgroundColor { get; set; }

    public string? SrcSetWidths { get; set; }

    public bool Active { get; set; } = true;

    public bool SrcSetEnabled { get; set; }
}
