/*
 * Creates the schema with one migration: it picks the embedded SQL script for the active EF Core
 * provider and runs it whole.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace PageCharm;

/// <summary>
/// Creates the PageCharm schema with the embedded script of the active provider, made from the model.
/// </summary>
[DbContext(typeof(PageCharmDbContext))]
[Migration("20261210000000_InitialCreate")]
internal sealed class InitialCreate : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // A null provider name becomes empty, matches no branch and ends in the exception.
        var provider = migrationBuilder.ActiveProvider ?? string.Empty;
        // Checked in order, by substring: a provider name such as
        // Microsoft.EntityFrameworkCore.Sqlite selects the Sqlite script.
        var script = provider.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) ? "Sqlite"
            : provider.Contains("Npgsql", StringComparison.OrdinalIgnoreCase) ? "PostgreSql"
            : provider.Contains("MySql", StringComparison.OrdinalIgnoreCase) ? "MySql"
            : throw new NotSupportedException($"PageCharm has no schema script for the database provider '{provider}'.");

        // The resource name is built from the script name; if no such resource exists, the null
        // stream makes the StreamReader constructor throw.
        using var stream = typeof(InitialCreate).Assembly.GetManifestResourceStream($"PageCharm.Migrations.{script}.sql")!;
        using var reader = new StreamReader(stream);
        migrationBuilder.Sql(reader.ReadToEnd());
    }
}
