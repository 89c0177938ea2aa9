/*
 * Runs the content query's date-time range checks against PostgreSQL and MariaDB. The abstract
 * class holds the test, and each sealed subclass binds it to its own class fixture, so each server
 * gets its own started host on a new database.
 */
using PageCharm;

namespace PageCharm.Tests;

/// <summary>
/// The content query's checks on the database servers, with what EF Core's SQLite provider cannot translate.
/// </summary>
public abstract class ServerContentQueryTests(DatabaseFixture fixture) : ContentQueryTests(fixture)
{
    [Fact]
    public async Task FiltersByDateTimeRange()
    {
        // Splitting the sample at one instant tests each bound alone: with only a start or only a
        // finish, just the item on that side remains, and a window of a month either way keeps
        // both.
        var middle = new DateTimeOffset(2026, 2, 15, 0, 0, 0, TimeSpan.Zero);

        Assert.Equal(["Alpha"], await Names(News.WhereDateTimeFieldBetween("at", start: middle)));
        Assert.Equal(["Beta"], await Names(News.WhereDateTimeFieldBetween("at", finish: middle)));
        Assert.Equal(["Alpha", "Beta"], await Names(News.WhereDateTimeFieldBetween("at", middle.AddMonths(-1), middle.AddMonths(1))));
    }
}

public sealed class PostgreSqlContentQueryTests(PostgreSqlFixture fixture) : ServerContentQueryTests(fixture), IClassFixture<PostgreSqlFixture>;

public sealed class MariaDbContentQueryTests(MariaDbFixture fixture) : ServerContentQueryTests(fixture), IClassFixture<MariaDbFixture>;
