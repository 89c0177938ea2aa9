namespace PageCharm;

/// <summary>
/// What PageCharm does with its database migrations at start-up.
/// </summary>
public enum PageCharmMigrationMode
{
    /// <summary>Refuses to start while migrations are pending.</summary>
    Validate,

    /// <summary>Applies pending migrations, in the Development environment only.</summary>
    ApplyInDevelopment,
}
