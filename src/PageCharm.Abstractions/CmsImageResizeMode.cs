namespace PageCharm;

/// <summary>
/// How an image preset resizes an image.
/// </summary>
public enum CmsImageResizeMode
{
    Fit,
    Crop,
    Pad,
}
