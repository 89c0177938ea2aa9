/*
 * Builds a generic host that runs PageCharm on a SQLite file, or on the connection string given as
 * the first argument, and registers one module whose seed data the rest of the program reads back.
 * After start-up it opens a scope and prints the results of several services: resolving "/", a
 * chained content query, the sitemap entries, a tag dictionary, a setting, and a password check
 * with a block permission. The printed values come from what ExampleModule.SeedAsync writes:
 * pages, tags, the site/title setting and the editor user.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PageCharm;

// Starts PageCharm on SQLite as a caller would, seeds it once with a module, and prints what it gives back.
var cs = args.Length > 0 ? args[0] : $"Data Source={Path.Combine(Environment.CurrentDirectory, "pagecharm-example.db")}";
// The environment name is fixed to Development here, not read from the machine, so the migration
// mode set below is named for the environment the host actually runs in.
var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { EnvironmentName = Environments.Development });
// Log categories that start with Microsoft, EF Core's among them, print only at Warning and above,
// so the console shows mainly the program's own lines.
builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
builder.Services.AddPageCharm(options =>
{
    options.Migrations.Mode = PageCharmMigrationMode.ApplyInDevelopment;
    // The same connection string goes to PageCharm's options and to UseSqlite, and the lambda
    // registers PageCharmDbContext, which SeedAsync resolves from its services.
    options.Database.UseEntityFrameworkCore("Sqlite", cs, s => s.AddDbContext<PageCharmDbContext>(o => o.UseSqlite(cs)));
});
// Registered under the IPageCharmModule service type; Id and Version identify the module.
builder.Services.AddSingleton<IPageCharmModule, ExampleModule>();

using var host = builder.Build();
await host.StartAsync();
// AddDbContext registers the context as scoped, and in Development the host validates scopes, so
// scoped services must come from a scope, not the root provider.
await using (var scope = host.Services.CreateAsyncScope())
{
    var services = scope.ServiceProvider;
    // No seeded page has the URL "/"; the seeded home page has "/home" and IsHome set.
    var home = await services.GetRequiredService<IPageCharmContentResolver>().ResolveByPathAsync("/");
    // The resolver may return null and View is nullable, so each part prints empty when missing.
    Console.WriteLine($"Resolved \"/\": {home?.Content.Name} (template {home?.Template.Alias}, view {home?.View?.Path})");

    // Each call returns a new query, so the filters stack; the seeded "Tags and search" page in
    // the articles block has the word in its name and title.
    var found = await services.GetRequiredService<IPageCharmContentQuery>().Active().FromBlocks("articles").Search("tags").ToListAsync();
    Console.WriteLine($"Search \"tags\": {string.Join(", ", found.Select(content => content.Url))}");

    await foreach (var entry in services.GetRequiredService<IPageCharmSitemapContentProvider>().GetEntriesAsync())
    {
        Console.WriteLine($"Sitemap: {entry.Url}");
    }

    // The seed puts the News and Guides tags in this dictionary.
    var topics = await services.GetRequiredService<IPageCharmDictionaryQuery>().GetValuesAsync("topics");
    Console.WriteLine($"Topics: {string.Join(", ", topics.Select(tag => tag.Name))}");
    // The seed stores this value as a quoted JSON string in ValueJson.
    Console.WriteLine($"Setting site/title: {await services.GetRequiredService<IPageCharmSettings>().GetAsync<string>("site", "title")}");

    var editor = await services.GetRequiredService<IPageCharmUserManager>().CheckPasswordAsync("editor@example.org", "example-password");
    // The seed gives the editor a permission row for the articles block.
    Console.WriteLine($"Editor signs in: {editor?.Name}, may edit articles: {await services.GetRequiredService<IPageCharmPermissionService>().CanAccessBlockAsync(editor!.Id, "articles")}");
}

await host.StopAsync();

internal sealed class ExampleModule : IPageCharmModule
{
    public string Id => "example";

    /// <summary>
    /// Together with Id, this is what CmsModuleState records for an installed module, both kept as
    /// strings.
    /// </summary>
    public Version Version => new(1, 0);

    /// <summary>
    /// Saves in two rounds: the first SaveChangesAsync gives the contents their generated ids,
    /// which Tag then copies into CmsContentTag.ContentId.
    /// </summary>
    public async Task SeedAsync(IPageCharmModuleSeedContext context, CancellationToken cancellationToken = default)
    {
        var db = context.Services.GetRequiredService<PageCharmDbContext>();
        var view = new CmsView { Alias = "page", Name = "Page", Path = "Views/Page.cshtml" };
        var template = new CmsTemplate { Alias = "page", Name = "Page", View = view };
        // A collection expression for an ICollection builds a List, so the order holds: Page takes
        // First() as the title field and Last() as the tags field.
        template.Fields = [new() { Alias = "title", Name = "Title", Type = CmsFieldType.Text }, new() { Alias = "tags", Name = "Tags", Type = CmsFieldType.Tags }];
        var pages = new CmsBlock { Alias = "pages", Name = "Pages" };
        var articles = new CmsBlock { Alias = "articles", Name = "Articles" };
        var topics = new CmsTagDictionary { Alias = "topics", NormalizedAlias = "TOPICS", Name = "Topics" };
        var news = new CmsTag { Dictionary = topics, Alias = "news", NormalizedAlias = "NEWS", Name = "News" };
        var guides = new CmsTag { Dictionary = topics, Alias = "guides", NormalizedAlias = "GUIDES", Name = "Guides" };
        var home = Page("Home", "/home", pages, template, "Welcome to PageCharm");
        home.IsHome = true;
        var hello = Page("Hello PageCharm", "/articles/hello", articles, template, "PageCharm is out");
        var tagging = Page("Tags and search", "/articles/tags", articles, template, "Finding pages by tags and words");
        // Adding the contents also adds the blocks, template, view, fields, attributes and tags
        // they reach.
        db.Contents.AddRange(home, hello, tagging);
        db.Settings.Add(new CmsSetting { Group = new CmsSettingGroup { Alias = "site", Name = "Site" }, Alias = "title", Name = "Title", Type = CmsFieldType.Text, ValueJson = "\"PageCharm example\"" });
        await db.SaveChangesAsync(cancellationToken);

        // Must follow the first save; before it, content.Id is still 0.
        Tag(hello, news);
        Tag(tagging, guides);
        var editor = await context.Services.GetRequiredService<IPageCharmUserManager>()
            .CreateAsync("editor@example.org", "Editor", "example-password", cancellationToken);
        // The Block reference is the tracked articles entity, so the permission's BlockId is set
        // from it when saved.
        db.UserBlockPermissions.Add(new CmsUserBlockPermission { UserId = editor.Id, Block = articles });
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// NormalizedUrl is set to the URL as given, since each seeded URL is already lowercase with a
    /// leading slash; the tags attribute starts with no tags.
    /// </summary>
    private static CmsContent Page(string name, string url, CmsBlock block, CmsTemplate template, string title) => new()
    {
        Name = name,
        Url = url,
        NormalizedUrl = url,
        Block = block,
        Template = template,
        Active = true,
        CreatedAt = DateTimeOffset.UtcNow,
        UpdatedAt = DateTimeOffset.UtcNow,
        Attributes = [new() { Alias = "title", TemplateField = template.Fields.First(), StringValue = title }, new() { Alias = "tags", TemplateField = template.Fields.Last() }],
    };

    /// <summary>
    /// Single throws unless exactly one attribute has the alias "tags"; Page creates exactly one.
    /// </summary>
    private static void Tag(CmsContent content, CmsTag tag) =>
        content.Attributes.Single(attribute => attribute.Alias == "tags").Tags.Add(new CmsContentTag { Tag = tag, ContentId = content.Id, FieldAlias = "tags" });
}
