namespace PageCharm;

/// <summary>
/// Options of PageCharm, set by the caller's <c>AddPageCharm</c>.
/// </summary>
public sealed class PageCharmOptions
{
    public PageCharmMigrationOptions Migrations { get; } = new();

    public PageCharmDatabaseOptions Database { get; } = new();
}
