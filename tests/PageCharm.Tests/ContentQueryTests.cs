using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PageCharm;

namespace PageCharm.Tests;

/// <summary>
/// The content query's checks, run on each database by a subclass with its fixture.
/// </summary>
public abstract class ContentQueryTests : IDisposable
{
    private readonly IServiceScope _scope;

    protected ContentQueryTests(DatabaseFixture fixture)
    {
        Fixture = fixture;
        _scope = fixture.Host.Services.CreateScope();
    }

    protected DatabaseFixture Fixture { get; }

    protected IPageCharmContentQuery Query => _scope.ServiceProvider.GetRequiredService<IPageCharmContentQuery>();

    protected IPageCharmContentQuery News => Query.Active().FromBlocks("news");

    public void Dispose() => _scope.Dispose();

    protected static async Task<string[]> Names(IPageCharmContentQuery query) =>
        (await query.ToListAsync()).Select(content => content.Name).ToArray();

    [Fact]
    public async Task FiltersByVisibilityBlockTemplateAndParent()
    {
        var home = await Query.FindByUrlAsync("/");

        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News));
        Assert.Equal(["Delta"], await Names(Query.Active(false)));
        Assert.Equal(["Home"], await Names(Query.WithTemplates("page")));
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(Query.Active().ChildrenOf(home!.Id)));
        Assert.Equal(6, await Query.CountAsync());
    }

    [Fact]
    public async Task FiltersByEachFieldKind()
    {
        Assert.Equal(["Alpha"], await Names(News.WhereFieldContains("title", "release")));
        Assert.Equal(["Beta"], await Names(News.WhereFieldEquals("title", "Beta EF Core tips")));
        Assert.Empty(await Names(News.WhereFieldEquals("title", "Beta EF Core")));
        Assert.Equal(["Alpha"], await Names(News.WhereFieldEquals("tags", "[\"c-sharp\",\"ef-core\"]")));
        Assert.Equal(["Alpha"], await Names(News.WhereFieldEquals("views", 10)));
        Assert.Equal(["Beta"], await Names(News.WhereFieldEquals("price", 2.5m)));
        Assert.Equal(["Alpha"], await Names(News.WhereFieldEquals("featured", true)));
        Assert.Equal(["Beta"], await Names(News.WhereFieldEquals("day", new DateOnly(2026, 2, 1))));
        Assert.Equal(["Alpha"], await Names(News.WhereFieldEquals("time", new TimeOnly(9, 0))));
        Assert.Equal(["Beta"], await Names(News.WhereFieldEquals("at", new DateTimeOffset(2026, 2, 1, 10, 0, 0, TimeSpan.Zero))));
        Assert.Equal(["Beta"], await Names(News.WhereIntegerFieldBetween("views", min: 15)));
        Assert.Equal(["Alpha"], await Names(News.WhereDecimalFieldBetween("price", max: 2m)));
        Assert.Equal(["Alpha"], await Names(News.WhereDateFieldBetween("day", new DateOnly(2026, 2, 15), new DateOnly(2026, 3, 15))));
    }

    [Fact]
    public async Task FiltersByTags()
    {
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News.WithAnyTags("c-sharp", "#EF-Core")));
        Assert.Equal(["Alpha"], await Names(News.WithAllTags("c-sharp", "ef-core")));
        Assert.Equal(["Epsilon"], await Names(News.WhereTagsContain("topics", "ef-core")));
        Assert.Equal(["Alpha"], await Names(News.WhereTagsContain("tags", "ef-core")));
    }

    [Fact]
    public async Task AllTagsNeedsEachAliasNotTwoTagsOfOneAlias()
    {
        using var host = await TestHost.StartAsync(Fixture.Database, modules: new SampleContentModule());
        await using var scope = host.Services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<PageCharmDbContext>();
        var tags = await db.ContentAttributes.SingleAsync(a => a.Alias == "tags" && a.Content!.Name == "Beta");
        var languages = new CmsTagDictionary { Alias = "languages", NormalizedAlias = "LANGUAGES", Name = "Languages" };
        var csharp = new CmsTag { Dictionary = languages, Alias = "c-sharp", NormalizedAlias = "C-SHARP", Name = "C#" };
        tags.Tags.Add(new CmsContentTag { Tag = csharp, ContentId = tags.ContentId, FieldAlias = "tags" });
        await db.SaveChangesAsync();

        Assert.Equal(["Alpha"], await Names(scope.ServiceProvider.GetRequiredService<IPageCharmContentQuery>().WithAllTags("c-sharp", "ef-core")));
    }

    [Fact]
    public async Task SortsByFieldTypeCreatedAtFallbackAndPublishDate()
    {
        Assert.Equal(["Beta", "Alpha", "Epsilon"], await Names(News.OrderByField("views", CmsContentFieldSortType.IntegerValue, descending: true)));
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News.OrderByField("price", CmsContentFieldSortType.DecimalValue)));
        Assert.Equal(["Beta", "Alpha", "Epsilon"], await Names(News.OrderByField("day", CmsContentFieldSortType.DateValue)));
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News.OrderByField("at", CmsContentFieldSortType.DateTimeValue, descending: true)));
        Assert.Equal("Alpha", (await News.OrderByField("at", CmsContentFieldSortType.DateTimeValue, descending: true).FirstOrDefaultAsync())!.Name);
        Assert.Equal(["Epsilon", "Beta", "Alpha"], await Names(News.OrderByField("title", descending: true)));
        Assert.Equal(["Epsilon", "Beta", "Alpha"], await Names(News.OrderByFieldOrCreatedAt("day", CmsContentFieldSortType.DateValue)));
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News.OrderByFieldOrCreatedAt("at", CmsContentFieldSortType.DateTimeValue, descending: true)));
        Assert.Equal(["Alpha", "Beta", "Epsilon"], await Names(News.OrderByPublishAt()));
        Assert.Equal("Epsilon", (await News.OrderByPublishAt(descending: true).FirstOrDefaultAsync())!.Name);
        Assert.Throws<ArgumentOutOfRangeException>(() => News.OrderByFieldOrCreatedAt("views", CmsContentFieldSortType.IntegerValue));
    }

    [Fact]
    public async Task PagesTheOrderedResults()
    {
        Assert.Equal(["Beta"], await Names(News.Skip(1).Take(1)));
        Assert.Equal(["Beta", "Epsilon"], await Names(News.OrderByPublishAt().Skip(1)));
        Assert.Equal(["Alpha"], await Names(News.OrderByFieldOrCreatedAt("day", CmsContentFieldSortType.DateValue).Skip(2).Take(5)));
        Assert.Equal("Alpha", (await News.FirstOrDefaultAsync())!.Name);
        Assert.Null(await News.OrderByPublishAt().Take(0).FirstOrDefaultAsync());
        Assert.Equal(2, await News.OrderByField("at", CmsContentFieldSortType.DateTimeValue).Skip(1).CountAsync());
        Assert.Equal(2, await News.OrderByFieldOrCreatedAt("at", CmsContentFieldSortType.DateTimeValue).Skip(1).CountAsync());
    }

    [Fact]
    public async Task FindsByUrlAndIdAndBuildsBreadcrumbs()
    {
        var alpha = await Query.FindByUrlAsync(" /NEWS/Alpha/ ");
        var home = await Query.FindByUrlAsync("/");

        Assert.Equal("Alpha", alpha!.Name);
        Assert.Equal(["title", "views", "price", "featured", "day", "time", "at", "tags"], alpha.Attributes.OrderBy(a => a.Id).Select(a => a.Alias));
        Assert.Equal(["C#", "EF Core"], alpha.Attributes.Single(a => a.Alias == "tags").Tags.Select(t => t.Tag!.Name).Order());
        Assert.Equal(("Home", "/"), (home!.Name, home.Url));
        Assert.Equal("Alpha", (await Query.FindByIdAsync(alpha.Id))!.Name);
        Assert.Null(await Query.Active().FindByUrlAsync("/news/delta"));
        Assert.Equal(["/", "/news/alpha"], (await Query.GetBreadcrumbsAsync(alpha, includeCurrent: true)).Select(c => c.Url));
    }

    [Fact]
    public async Task SearchesWordsPrefixesAndFields()
    {
        Assert.Equal(["Alpha"], await Names(News.Search("release")));
        Assert.Equal(["Alpha"], await Names(News.Search("relea")));
        Assert.Equal(["Alpha"], await Names(News.Search("release notes")));
        Assert.Equal(["Beta"], await Names(News.SearchFields("EF", "title")));
        Assert.Empty(await Names(News.Search("zebra")));
        Assert.Equal(["Beta"], await Names(News.SearchFields("tips", "title")));
        Assert.Empty(await Names(News.SearchFields("tips", "views")));
    }

    [Fact]
    public async Task SearchEntriesFollowChangedAttributesOnBothSaves()
    {
        using var host = await TestHost.StartAsync(Fixture.Database, modules: new SampleContentModule());
        await using var scope = host.Services.CreateAsyncScope();
        var db = scope.ServiceProvider.GetRequiredService<PageCharmDbContext>();
        var query = scope.ServiceProvider.GetRequiredService<IPageCharmContentQuery>();
        var title = await db.ContentAttributes.SingleAsync(a => a.Alias == "title" && a.Content!.Name == "Alpha");

        var filler = string.Concat(Enumerable.Repeat("lorem ipsum ", 25));
        title.StringValue = "Alpha " + filler + "kiwi";
        db.SaveChanges();
        Assert.Equal(["Alpha"], await Names(query.Search("kiwi")));
        Assert.Empty(await Names(query.Search("release")));

        title.StringValue = "Alpha " + filler + "mango";
        await db.SaveChangesAsync();
        Assert.Equal(["Alpha"], await Names(query.Search("mango")));
        Assert.Empty(await Names(query.Search("kiwi")));
        Assert.Equal([title.StringValue], await db.ContentSearchEntries.Where(e => e.ContentId == title.ContentId && e.Alias == "title").Select(e => e.Value).ToListAsync());
    }
}

public sealed class SqliteContentQueryTests(SqliteFixture fixture) : ContentQueryTests(fixture), IClassFixture<SqliteFixture>;
