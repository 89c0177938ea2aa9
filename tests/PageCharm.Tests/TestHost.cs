/*
 * Supplies the databases and the host start-up that the tests share. A TestDatabase bundles a
 * provider name, a factory that returns a connection string for a new database, and the EF Core
 * configuration call. TestHost.StartAsync builds and starts a Generic Host with AddPageCharm on
 * one of them, and the fixtures keep one such host per test class. Server databases take their
 * base connection string from environment variables.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MySqlConnector;
using Npgsql;
using PageCharm;

namespace PageCharm.Tests;

/// <summary>
/// A database the tests run on: its provider name, a new empty database each call, and how EF Core uses it.
/// </summary>
public sealed record TestDatabase(string ProviderName, Func<string> NewConnectionString, Action<DbContextOptionsBuilder, string> Use)
{
    /// <summary>
    /// Each call names a new file in the temp directory after a GUID, so every host that does not
    /// reuse a connection string gets its own empty SQLite database.
    /// </summary>
    public static readonly TestDatabase Sqlite = new(
        "Sqlite",
        () => $"Data Source={Path.Combine(Path.GetTempPath(), $"pagecharm-{Guid.NewGuid():N}.db")}",
        (options, connectionString) => options.UseSqlite(connectionString));

    /// <summary>
    /// Keeps the server, credentials and other settings from the environment variable and replaces
    /// only the database name.
    /// </summary>
    public static readonly TestDatabase PostgreSql = new(
        "PostgreSql",
        () => new NpgsqlConnectionStringBuilder(ServerConnectionString("PAGECHARM_POSTGRESQL")) { Database = NewDatabaseName() }.ConnectionString,
        (options, connectionString) => options.UseNpgsql(connectionString));

    /// <summary>
    /// MariaDB is reached through the MySQL provider, hence the provider name MySql.
    /// </summary>
    public static readonly TestDatabase MariaDb = new(
        "MySql",
        () => new MySqlConnectionStringBuilder(ServerConnectionString("PAGECHARM_MARIADB")) { Database = NewDatabaseName() }.ConnectionString,
        (options, connectionString) => options.UseMySql(connectionString, MariaDbVersion.Value));

    /// <summary>
    /// Lazy, so the server version is detected at most once per test run and only when a MariaDB
    /// database is configured.
    /// </summary>
    private static readonly Lazy<ServerVersion> MariaDbVersion = new(() => ServerVersion.AutoDetect(ServerConnectionString("PAGECHARM_MARIADB")));

    /// <summary>
    /// The N format gives 32 hex digits without hyphens, which keeps the name a plain identifier.
    /// </summary>
    private static string NewDatabaseName() => $"pagecharm_{Guid.NewGuid():N}";

    private static string ServerConnectionString(string variable) =>
        Environment.GetEnvironmentVariable(variable)
        ?? throw new InvalidOperationException($"{variable} is not set: run the tests with tests/run-tests.sh, which starts PostgreSQL and MariaDB and sets it.");
}

/// <summary>
/// Starts a Generic Host with PageCharm on a database, as a caller does.
/// </summary>
internal static class TestHost
{
    public static async Task<IHost> StartAsync(
        TestDatabase database,
        string? connectionString = null,
        PageCharmMigrationMode mode = PageCharmMigrationMode.ApplyInDevelopment,
        string environment = "Development",
        params IPageCharmModule[] modules)
    {
        // A caller-supplied string lets several hosts share one database; otherwise each host gets
        // a new one.
        var cs = connectionString ?? database.NewConnectionString();
        // The environment name decides what ApplyInDevelopment allows, as the startup tests check.
        var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { EnvironmentName = environment });
        builder.Services.AddPageCharm(options =>
        {
            options.Migrations.Mode = mode;
            options.Database.UseEntityFrameworkCore(database.ProviderName, cs, s => s.AddDbContext<PageCharmDbContext>(o => database.Use(o, cs)));
        });
        foreach (var module in modules)
        {
            // TService is inferred from the array's element type, so each module is added as one
            // more IPageCharmModule registration.
            builder.Services.AddSingleton(module);
        }

        var host = builder.Build();
        // Migration and seeding failures surface from this await, as the startup tests rely on.
        await host.StartAsync();
        return host;
    }
}

/// <summary>
/// One started host a test class shares, seeded by <see cref="SampleContentModule"/>.
/// </summary>
public abstract class DatabaseFixture(TestDatabase database) : IAsyncLifetime
{
    public TestDatabase Database { get; } = database;

    /// <summary>
    /// Set in InitializeAsync, which xUnit runs before any test in the class uses the fixture.
    /// </summary>
    public IHost Host { get; private set; } = null!;

    public async Task InitializeAsync() => Host = await TestHost.StartAsync(Database, modules: new SampleContentModule());

    public async Task DisposeAsync()
    {
        // The host is stopped before it is disposed, so its hosted work ends in order.
        await Host.StopAsync();
        Host.Dispose();
    }
}

public sealed class SqliteFixture() : DatabaseFixture(TestDatabase.Sqlite);

public sealed class PostgreSqlFixture() : DatabaseFixture(TestDatabase.PostgreSql);

public sealed class MariaDbFixture() : DatabaseFixture(TestDatabase.MariaDb);
