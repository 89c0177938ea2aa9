/*
 * Checks the user manager and the permission service, each test on a new SQLite database. The
 * class uses no fixture, so xUnit's per-test InitializeAsync starts a separate host every time.
 * Users are created through the manager. Permission rows are written straight to the DbContext
 * from the same scope, and once they are saved the permission service reads them back.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PageCharm;

namespace PageCharm.Tests;

public sealed class UserTests : IAsyncLifetime
{
    private IHost _host = null!;
    private IServiceScope _scope = null!;

    private T Get<T>() where T : notnull => _scope.ServiceProvider.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        // No connection string is passed, so the host gets a new database file.
        _host = await TestHost.StartAsync(TestDatabase.Sqlite);
        _scope = _host.Services.CreateScope();
    }

    /// <summary>
    /// The scope is disposed before the host whose service provider created it.
    /// </summary>
    public Task DisposeAsync()
    {
        _scope.Dispose();
        _host.Dispose();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task CreatesFindsChecksAndChangesPasswords()
    {
        var users = Get<IPageCharmUserManager>();
        var created = await users.CreateAsync(" Ada@Example.org ", "Ada", "first-Secret1");

        Assert.Equal(created.Id, (await users.FindByEmailAsync("ADA@example.ORG"))!.Id);
        Assert.Equal("ADA@EXAMPLE.ORG", created.NormalizedEmail);
        // A wrong password returns null and raises AccessFailedCount to 1; the right one returns
        // the user with the count reset to 0.
        Assert.Null(await users.CheckPasswordAsync("ada@example.org", "wrong"));
        Assert.Equal(1, (await users.FindByEmailAsync("ada@example.org"))!.AccessFailedCount);
        Assert.Equal(0, (await users.CheckPasswordAsync("ada@example.org", "first-Secret1"))!.AccessFailedCount);
        // An unknown email also returns null, the same result as a wrong password.
        Assert.Null(await users.CheckPasswordAsync("nobody@example.org", "first-Secret1"));

        await users.ChangePasswordAsync(created.Id, "second-Secret2");
        Assert.Null(await users.CheckPasswordAsync("ada@example.org", "first-Secret1"));
        Assert.NotNull(await users.CheckPasswordAsync("ada@example.org", "second-Secret2"));
        // An id with no user makes ChangePasswordAsync throw, and a blank email is rejected with
        // ArgumentException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => users.ChangePasswordAsync(created.Id + 100, "x"));
        await Assert.ThrowsAsync<ArgumentException>(() => users.CreateAsync(" ", "Blank", "secret"));
    }

    [Fact]
    public async Task GrantsEachPermissionOnlyToItsHolder()
    {
        var users = Get<IPageCharmUserManager>();
        var granted = await users.CreateAsync("granted@example.org", "Granted", "secret");
        var other = await users.CreateAsync("other@example.org", "Other", "secret");
        var db = Get<PageCharmDbContext>();
        // The role, block, setting group and dictionary are created inline through navigation
        // properties, so one SaveChangesAsync inserts them together with their link rows.
        db.AddRange(
            new CmsUserRole { UserId = granted.Id, Role = new CmsRole { Alias = "editor", Name = "Editor" } },
            new CmsUserBlockPermission { UserId = granted.Id, Block = new CmsBlock { Alias = "news", Name = "News" } },
            new CmsUserSettingGroupPermission { UserId = granted.Id, SettingGroup = new CmsSettingGroup { Alias = "site", Name = "Site" } },
            new CmsUserTagDictionaryPermission { UserId = granted.Id, TagDictionary = new CmsTagDictionary { Alias = "topics", NormalizedAlias = "TOPICS", Name = "Topics" } });
        await db.SaveChangesAsync();
        var permissions = Get<IPageCharmPermissionService>();

        // Each check runs for the holder, expecting true, and for a second user with no grants,
        // expecting false.
        foreach (var (userId, expected) in new[] { (granted.Id, true), (other.Id, false) })
        {
            Assert.Equal(expected, await permissions.IsInRoleAsync(userId, "editor"));
            Assert.Equal(expected, await permissions.CanAccessBlockAsync(userId, "news"));
            Assert.Equal(expected, await permissions.CanAccessSettingGroupAsync(userId, "site"));
            Assert.Equal(expected, await permissions.CanAccessTagDictionaryAsync(userId, "topics"));
        }

        // A grant on the news block does not extend to any other block alias.
        Assert.False(await permissions.CanAccessBlockAsync(granted.Id, "pages"));
    }
}
