namespace PageCharm;

/// <summary>
/// A caller's module, seeded once a version when the host starts.
/// </summary>
public interface IPageCharmModule
{
    string Id { get; }

    Version Version { get; }

    Task SeedAsync(IPageCharmModuleSeedContext context, CancellationToken cancellationToken = default);
}
