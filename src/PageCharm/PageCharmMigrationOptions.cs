namespace PageCharm;

/// <summary>
/// What PageCharm does with its database migrations at start-up.
/// </summary>
public sealed class PageCharmMigrationOptions
{
    public PageCharmMigrationMode Mode { get; set; } = PageCharmMigrationMode.Validate;
}
