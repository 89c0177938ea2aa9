namespace PageCharm;

/// <summary>
/// A content resolved from a URL path, with its block, template and view.
/// </summary>
public sealed class PageCharmResolvedContent
{
    public required CmsContent Content { get; init; }

    public required CmsBlock Block { get; init; }

    public required CmsTemplate Template { get; init; }

    public CmsView? View { get; init; }
}
