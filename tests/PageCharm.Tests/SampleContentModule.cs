using Microsoft.Extensions.DependencyInjection;
using PageCharm;

namespace PageCharm.Tests;

/// <summary>
/// Seeds the contents the query tests read: a home page and news articles with a value of each field type.
/// Visible news: Alpha, Beta, Epsilon; Gamma is published in the future, Delta is inactive.
/// </summary>
public sealed class SampleContentModule : IPageCharmModule
{
    public string Id => "sample";

    public Version Version => new(1, 0);

    public async Task SeedAsync(IPageCharmModuleSeedContext context, CancellationToken cancellationToken = default)
    {
        var db = context.Services.GetRequiredService<PageCharmDbContext>();
        var view = new CmsView { Alias = "page", Name = "Page", Path = "Views/Page.cshtml" };
        var page = new CmsTemplate { Alias = "page", Name = "Page", View = view };
        var article = new CmsTemplate { Alias = "article", Name = "Article", View = view };
        var pages = new CmsBlock { Alias = "pages", Name = "Pages" };
        var news = new CmsBlock { Alias = "news", Name = "News" };
        var home = Content("Home", "/home", pages, page, null, 0, Date(2025, 12, 1));
        home.IsHome = true;

        var alpha = Content("Alpha", "/news/alpha", news, article, home, 1, Date(2026, 1, 1));
        alpha.Attributes =
        [
            new() { Alias = "title", StringValue = "Alpha release notes" },
            new() { Alias = "views", IntegerValue = 10 },
            new() { Alias = "price", DecimalValue = 1.5m },
            new() { Alias = "featured", BooleanValue = true },
            new() { Alias = "day", DateValue = new DateOnly(2026, 3, 1) },
            new() { Alias = "time", TimeValue = new TimeOnly(9, 0) },
            new() { Alias = "at", DateTimeValue = Date(2026, 3, 1) },
            new() { Alias = "tags", JsonValue = "[\"c-sharp\",\"ef-core\"]" },
        ];
        var beta = Content("Beta", "/news/beta", news, article, home, 2, Date(2026, 2, 10), Date(2026, 1, 15));
        beta.Attributes =
        [
            new() { Alias = "title", StringValue = "Beta EF Core tips" },
            new() { Alias = "views", IntegerValue = 20 },
            new() { Alias = "price", DecimalValue = 2.5m },
            new() { Alias = "featured", BooleanValue = false },
            new() { Alias = "day", DateValue = new DateOnly(2026, 2, 1) },
            new() { Alias = "time", TimeValue = new TimeOnly(8, 0) },
            new() { Alias = "at", DateTimeValue = Date(2026, 2, 1) },
            new() { Alias = "tags", JsonValue = "[\"c-sharp\"]" },
        ];
        var epsilon = Content("Epsilon", "/news/epsilon", news, article, home, 3, Date(2026, 1, 20));
        epsilon.IncludeInSitemap = false;
        epsilon.Attributes = [new() { Alias = "title", StringValue = "Epsilon roadmap" }, new() { Alias = "topics", JsonValue = "[\"ef-core\"]" }];
        var gamma = Content("Gamma", "/news/gamma", news, article, home, 4, Date(2026, 1, 2), Date(2100, 1, 1));
        gamma.Attributes = [new() { Alias = "title", StringValue = "Gamma future" }];
        var delta = Content("Delta", "/news/delta", news, article, home, 5, Date(2026, 1, 3));
        delta.Active = false;
        delta.Attributes = [new() { Alias = "title", StringValue = "Delta hidden" }];
        db.Contents.AddRange(home, alpha, beta, epsilon, gamma, delta);

        var dictionary = new CmsTagDictionary { Alias = "topics", NormalizedAlias = "TOPICS", Name = "Topics" };
        var csharp = new CmsTag { Dictionary = dictionary, Alias = "c-sharp", NormalizedAlias = "C-SHARP", Name = "C#" };
        var efcore = new CmsTag { Dictionary = dictionary, Alias = "ef-core", NormalizedAlias = "EF-CORE", Name = "EF Core" };
        db.Tags.AddRange(csharp, efcore);

        var site = new CmsSettingGroup { Alias = "site", Name = "Site" };
        db.Settings.AddRange(
            new CmsSetting { Group = site, Alias = "title", Name = "Title", Type = CmsFieldType.Text, ValueJson = "\"PageCharm\"" },
            new CmsSetting { Group = site, Alias = "pageSize", Name = "Page size", Type = CmsFieldType.Integer, ValueJson = "12" },
            new CmsSetting { Group = site, Alias = "footer", Name = "Footer", Type = CmsFieldType.Text, ValueJson = "plain text" });
        await db.SaveChangesAsync(cancellationToken);

        Tag(alpha, "tags", csharp, efcore);
        Tag(beta, "tags", csharp);
        Tag(epsilon, "topics", efcore);
        await db.SaveChangesAsync(cancellationToken);
    }

    private static DateTimeOffset Date(int year, int month, int day) => new(year, month, day, 10, 0, 0, TimeSpan.Zero);

    private static CmsContent Content(string name, string url, CmsBlock block, CmsTemplate template, CmsContent? parent, int order, DateTimeOffset createdAt, DateTimeOffset? publishAt = null) => new()
    {
        Name = name,
        Url = url,
        NormalizedUrl = url,
        Block = block,
        Template = template,
        Parent = parent,
        Active = true,
        Order = order,
        CreatedAt = createdAt,
        UpdatedAt = createdAt,
        PublishAt = publishAt,
    };

    private static void Tag(CmsContent content, string fieldAlias, params CmsTag[] tags)
    {
        var attribute = content.Attributes.Single(attribute => attribute.Alias == fieldAlias);
        foreach (var tag in tags)
        {
            attribute.Tags.Add(new CmsContentTag { Tag = tag, ContentId = content.Id, FieldAlias = fieldAlias });
        }
    }
}
