namespace PageCharm;

/// <summary>
/// The format an image preset encodes an image in.
/// </summary>
public enum CmsImageFormat
{
    Original,
    Jpeg,
    Png,
    Webp,
}
