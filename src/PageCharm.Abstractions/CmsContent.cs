/*
 * Entity for one page: the ids of its block, template and optional parent, its URL and normalised
 * URL, home, sitemap and delete flags, redirect settings, and its children, template rules, field
 * values and media.
 */
namespace PageCharm;

/// <summary>
/// Stores a content: a page of the site with its field values, media and place in the tree.
/// </summary>
public sealed class CmsContent
{
    public long Id { get; set; }

    public long BlockId { get; set; }

    public long TemplateId { get; set; }

    public long? ParentId { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Url { get; set; } = string.Empty;

    /// <summary>
    /// The example seeds it with the same value as Url.
    /// </summary>
    public string NormalizedUrl { get; set; } = string.Empty;

    public bool IsHome { get; set; }

    public bool AllowDelete { get; set; } = true;

    public bool IncludeInSitemap { get; set; } = true;

    public bool RedirectEnabled { get; set; }

    public string? RedirectUrl { get; set; }

    /// <summary>
    /// Starts at 302 unless set.
    /// </summary>
    public int RedirectStatusCode { get; set; } = 302;

    public long? RedirectContentId { get; set; }

    /// <summary>
    /// WherePubliclyVisible keeps a content only if this is true and PublishAt is null or not after
    /// the given time.
    /// </summary>
    public bool Active { get; set; }

    public int Order { get; set; }

    public DateTimeOffset? PublishAt { get; set; }

    public DateTimeOffset CreatedAt { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }

    public CmsBlock? Block { get; set; }

    public CmsTemplate? Template { get; set; }

    public CmsContent? Parent { get; set; }

    public ICollection<CmsContent> Children { get; set; } = [];

    public CmsContent? RedirectContent { get; set; }

    public ICollection<CmsContentTemplateRule> ChildTemplateRules { get; set; } = [];

    public ICollection<CmsContentAttribute> Attributes { get; set; } = [];

    public ICollection<CmsMediaAsset> MediaAssets { get; set; } = [];
}
