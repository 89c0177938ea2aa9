/*
 * Checks the site-facing services against the SQLite fixture's sample content: path resolution,
 * the sitemap, tag dictionaries and settings. The class shares one started host through its
 * fixture. xUnit makes a new instance for each test, so each test opens its own DI scope, gets
 * fresh scoped services such as the database context, and disposes the scope afterwards.
 */
using Microsoft.Extensions.DependencyInjection;
using PageCharm;

namespace PageCharm.Tests;

public sealed class SiteServicesTests(SqliteFixture fixture) : IClassFixture<SqliteFixture>, IDisposable
{
    private readonly IServiceScope _scope = fixture.Host.Services.CreateScope();

    private T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    public void Dispose() => _scope.Dispose();

    [Fact]
    public async Task ResolvesVisiblePagesByPath()
    {
        var resolver = Get<IPageCharmContentResolver>();

        var home = await resolver.ResolveByPathAsync("/");
        // View is nullable on the result, so the home page is also expected to have a view whose
        // alias matches its template.
        Assert.Equal(("Home", "/", "page", "page"), (home!.Content.Name, home.Content.Url, home.Template.Alias, home.View!.Alias));
        var alpha = await resolver.ResolveByPathAsync("/news/alpha");
        Assert.Equal(("Alpha", "news"), (alpha!.Content.Name, alpha.Block.Alias));
        // Neither the delta nor the gamma path resolves, which agrees with the sitemap below
        // listing only alpha and beta under news.
        Assert.Null(await resolver.ResolveByPathAsync("/news/delta"));
        Assert.Null(await resolver.ResolveByPathAsync("/news/gamma"));
    }

    [Fact]
    public async Task ListsTheSitemap()
    {
        var urls = new List<string>();
        await foreach (var entry in Get<IPageCharmSitemapContentProvider>().GetEntriesAsync())
        {
            urls.Add(entry.Url);
        }

        Assert.Equal(["/", "/news/alpha", "/news/beta"], urls);
    }

    [Fact]
    public async Task QueriesTagDictionaries()
    {
        var dictionaries = Get<IPageCharmDictionaryQuery>();

        Assert.Equal(["topics"], (await dictionaries.GetDictionariesAsync()).Select(d => d.Alias));
        // Dictionary lookup ignores case, so TOPICS finds the dictionary whose alias is topics.
        Assert.Equal("Topics", (await dictionaries.FindDictionaryAsync("TOPICS"))!.Name);
        Assert.Equal(["C#", "EF Core"], (await dictionaries.GetValuesAsync("topics")).Select(t => t.Name));
        // Searching for c sharp finds C#, so value search is not a plain substring match on the
        // displayed name; core matches EF Core.
        Assert.Equal(["C#"], (await dictionaries.SearchValuesAsync("topics", "c sharp")).Select(t => t.Name));
        Assert.Equal(["EF Core"], (await dictionaries.SearchValuesAsync("topics", "core")).Select(t => t.Name));
        // Both the dictionary alias and the value are matched regardless of case here.
        Assert.Equal("C#", (await dictionaries.FindValueAsync("Topics", "C Sharp"))!.Name);
        Assert.Null(await dictionaries.FindValueAsync("topics", "rust"));
    }

    [Fact]
    public async Task ReadsSettings()
    {
        var settings = Get<IPageCharmSettings>();

        Assert.Equal("PageCharm", await settings.GetAsync<string>("site", "title"));
        // The same getter converts a stored value to int as well as to string.
        Assert.Equal(12, await settings.GetAsync<int>("site", "pageSize"));
        Assert.Equal("plain text", await settings.GetAsync<string>("site", "footer"));
        // A key that is not in the group gives null rather than an exception.
        Assert.Null(await settings.GetAsync<string>("site", "missing"));
    }
}
