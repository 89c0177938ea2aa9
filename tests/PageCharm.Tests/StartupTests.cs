/*
 * Checks what starting a host does to the database: it applies migrations and seeds registered
 * modules, and the migration modes refuse to run where they must. The seeding test starts three
 * hosts in turn on one SQLite file, so the module state stored by one start is what the next one
 * reads.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using PageCharm;

namespace PageCharm.Tests;

public sealed class StartupTests
{
    /// <summary>
    /// Counts its SeedAsync calls, so a test can see whether start-up chose to seed it.
    /// </summary>
    private sealed class CountingModule(Version version) : IPageCharmModule
    {
        public int Seeded { get; private set; }

        public string Id => "counting";

        public Version Version => version;

        public Task SeedAsync(IPageCharmModuleSeedContext context, CancellationToken cancellationToken = default)
        {
            Seeded++;
            return Task.CompletedTask;
        }
    }

    [Fact]
    public async Task CreatesTablesAndSeedsAModuleOnceAVersion()
    {
        // One connection string for all three hosts, so each start sees the migrations and module
        // state the previous one left behind.
        var connectionString = TestDatabase.Sqlite.NewConnectionString();
        var first = new CountingModule(new Version(1, 0));
        var again = new CountingModule(new Version(1, 0));
        var upgraded = new CountingModule(new Version(1, 1));

        foreach (var module in new[] { first, again, upgraded })
        {
            using var host = await TestHost.StartAsync(TestDatabase.Sqlite, connectionString, modules: module);
            await using var scope = host.Services.CreateAsyncScope();
            var db = scope.ServiceProvider.GetRequiredService<PageCharmDbContext>();
            Assert.Empty(await db.Database.GetPendingMigrationsAsync());
            Assert.Equal(module.Version.ToString(), (await db.ModuleStates.SingleAsync()).Version);
        }

        // Trace: the first 1.0 module seeds once, the second 1.0 is skipped because 1.0 is already
        // recorded, and 1.1 seeds again.
        Assert.Equal((1, 0, 1), (first.Seeded, again.Seeded, upgraded.Seeded));
    }

    [Fact]
    public async Task ValidateModeRefusesADatabaseWithPendingMigrations()
    {
        // No connection string is given, so a new empty database is used and the initial migration
        // is still pending when Validate checks.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            TestHost.StartAsync(TestDatabase.Sqlite, mode: PageCharmMigrationMode.Validate));

        Assert.Contains("pending migrations: 20261210000000_InitialCreate", error.Message);
    }

    [Fact]
    public async Task ApplyInDevelopmentIsRefusedOutsideDevelopment()
    {
        // The default mode, ApplyInDevelopment, is kept, but the host's environment is Production.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            TestHost.StartAsync(TestDatabase.Sqlite, environment: "Production"));

        Assert.Contains("only in Development", error.Message);
    }
}
