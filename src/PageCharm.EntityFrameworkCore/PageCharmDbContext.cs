using Microsoft.EntityFrameworkCore;

namespace PageCharm;

/// <summary>
/// Entity Framework Core database context for PageCharm.
/// </summary>
public sealed partial class PageCharmDbContext : DbContext
{
    /// <summary>
    /// Initializes a new <see cref="PageCharmDbContext"/> instance.
    /// </summary>
    /// <param name="options">EF Core database context options.</param>
    public PageCharmDbContext(DbContextOptions<PageCharmDbContext> options)
        : base(options) { }

    /// <summary>
    /// Gets the content block collection.
    /// </summary>
    public DbSet<CmsBlock> Blocks => Set<CmsBlock>();
    /// <summary>
    /// Gets templates.
    /// </summary>
    public DbSet<CmsTemplate> Templates => Set<CmsTemplate>();
    /// <summary>
    /// Gets template sections.
    /// </summary>
    public DbSet<CmsTemplateSection> TemplateSections => Set<CmsTemplateSection>();
    /// <summary>
    /// Gets template fields.
    /// </summary>
    public DbSet<CmsTemplateField> TemplateFields => Set<CmsTemplateField>();
    /// <summary>
    /// Gets content context settings.
    /// </summary>
    public DbSet<CmsContentContextSettings> ContentContextSettings => Set<CmsContentContextSettings>();
    /// <summary>
    /// Gets content template rules.
    /// </summary>
    public DbSet<CmsContentTemplateRule> ContentTemplateRules => Set<CmsContentTemplateRule>();
    /// <summary>
    /// Gets the view collection.
    /// </summary>
    public DbSet<CmsView> Views => Set<CmsView>();
    /// <summary>
    /// Gets the content collection.
    /// </summary>
    public DbSet<CmsContent> Contents => Set<CmsContent>();
    /// <summary>
    /// Gets the content attribute collection.
    /// </summary>
    public DbSet<CmsContentAttribute> ContentAttributes => Set<CmsContentAttribute>();
    /// <summary>
    /// Gets the content search entry collection.
    /// </summary>
    public DbSet<CmsContentSearchEntry> ContentSearchEntries => Set<CmsContentSearchEntry>();
    /// <summary>
    /// Gets the tag dictionary collection.
    /// </summary>
    public DbSet<CmsTagDictionary> TagDictionaries => Set<CmsTagDictionary>();
    /// <summary>
    /// Gets the tag collection.
    /// </summary>
    public DbSet<CmsTag> Tags => Set<CmsTag>();
    /// <summary>
    /// Gets content tag assignments.
    /// </summary>
    public DbSet<CmsContentTag> ContentTags => Set<CmsContentTag>();
    /// <summary>
    /// Gets the setting group collection.
    /// </summary>
    public DbSet<CmsSettingGroup> SettingGroups => Set<CmsSettingGroup>();
    /// <summary>
    /// Gets the setting collection.
    /// </summary>
    public DbSet<CmsSetting> Settings => Set<CmsSetting>();
    /// <summary>
    /// Gets the user collection.
    /// </summary>
    public DbSet<CmsUser> Users => Set<CmsUser>();
    /// <summary>
    /// Gets the role collection.
    /// </summary>
    public DbSet<CmsRole> Roles => Set<CmsRole>();
    /// <summary>
    /// Gets user role assignments.
    /// </summary>
    public DbSet<CmsUserRole> UserRoles => Set<CmsUserRole>();
    /// <summary>
    /// Gets user block permissions.
    /// </summary>
    public DbSet<CmsUserBlockPermission> UserBlockPermissions => Set<CmsUserBlockPermission>();
    /// <summary>
    /// Gets user setting group permissions.
    /// </summary>
    public DbSet<CmsUserSettingGroupPermission> UserSettingGroupPermissions => Set<CmsUserSettingGroupPermission>();
    /// <summary>
    /// Gets user tag dictionary permissions.
    /// </summary>
    public DbSet<CmsUserTagDictionaryPermission> UserTagDictionaryPermissions => Set<CmsUserTagDictionaryPermission>();
    /// <summary>
    /// Gets media assets.
    /// </summary>
    public DbSet<CmsMediaAsset> MediaAssets => Set<CmsMediaAsset>();
    /// <summary>
    /// Gets image presets.
    /// </summary>
    public DbSet<CmsImagePreset> ImagePresets => Set<CmsImagePreset>();
    /// <summary>
    /// Gets backup records.
    /// </summary>
    public DbSet<CmsBackup> Backups => Set<CmsBackup>();
    /// <summary>
    /// Gets module state records.
    /// </summary>
    public DbSet<CmsModuleState> ModuleStates => Set<CmsModuleState>();

    /// <summary>
    /// Saves changes to the database.
    /// </summary>
    /// <param name="acceptAllChangesOnSuccess">Whether to accept all changes after a successful save.</param>
    /// <returns>The saved item count.</returns>
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        // Changed attributes must be captured before saving. An accepting save turns added and
        // modified entries into unchanged ones and detaches deleted ones, so they could not be
        // found afterwards.
        var changedAttributes = CaptureSearchIndexChanges();
        // Index values are written before the save so they persist in the same statement as the
        // attribute values.
        UpdateContentAttributeIndexes();
        var result = base.SaveChanges(acceptAllChangesOnSuccess);
        // Search sync runs after the save, when store-generated content ids are known.
        SyncContentSearchEntries(changedAttributes);
        return result;
    }

    /// <summary>
    /// Asynchronously saves changes to the database.
    /// </summary>
    /// <param name="acceptAllChangesOnSuccess">Whether to accept all changes after a successful save.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    /// <returns>The saved item count.</returns>
    public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
    {
        // Capture and index update happen synchronously here. Only the database work is awaited.
        var changedAttributes = CaptureSearchIndexChanges();
        UpdateContentAttributeIndexes();
        return SaveChangesAsyncCore(acceptAllChangesOnSuccess, changedAttributes, cancellationToken);
    }

    /// <summary>
    /// Applies the PageCharm model configuration.
    /// </summary>
    /// <param name="modelBuilder">The model builder.</param>
    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);

        modelBuilder.ApplyPageCharmConfiguration();
    }

    /// <summary>
    /// Index values are derived from the current values on every add or modify, so they cannot
    /// drift from the values they mirror.
    /// </summary>
    private void UpdateContentAttributeIndexes()
    {
        foreach (var entry in ChangeTracker.Entries<CmsContentAttribute>())
        {
            if (entry.State is EntityState.Added or EntityState.Modified)
            {
                entry.Property(PageCharmModelBuilderExtensions.StringValueIndexPropertyName).CurrentValue = PageCharmModelBuilderExtensions.CreateStringValueIndex(entry.Entity.StringValue);
                // JsonValue gets its index through the same string-index helper as StringValue.
                entry.Property(PageCharmModelBuilderExtensions.JsonValueIndexPropertyName).CurrentValue = PageCharmModelBuilderExtensions.CreateStringValueIndex(entry.Entity.JsonValue);
            }
        }
    }

    private async Task<int> SaveChangesAsyncCore(
        bool acceptAllChangesOnSuccess,
        IReadOnlyList<CmsContentAttribute> searchIndexChanges,
        CancellationToken cancellationToken)
    {
        // The main save must complete before search entries are rebuilt from the database.
        var result = await base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        await SyncContentSearchEntriesAsync(searchIndexChanges, cancellationToken);
        return result;
    }

    /// <summary>
    /// Deleted attributes are included so the content they belonged to has its search entries
    /// rebuilt without them.
    /// </summary>
    private CmsContentAttribute[] CaptureSearchIndexChanges()
    {
        var entries = ChangeTracker.Entries<CmsContentAttribute>();
        return entries
            .Where(entry => entry.State is EntityState.Added or EntityState.Modified or EntityState.Deleted)
            .Select(entry => entry.Entity)
            .ToArray();
    }

    private async Task SyncContentSearchEntriesAsync(
        IReadOnlyList<CmsContentAttribute> changedAttributes,
        CancellationToken cancellationToken)
    {
        // Ids are read after the save, so newly inserted attributes already carry their content
        // id.
        var contentIds = GetChangedContentIds(changedAttributes);

        // Empty when no attribute changed. This also ends the nested save triggered below.
        if (contentIds.Length == 0)
            return;

        // All entries for affected content are replaced rather than patched. This covers removed
        // aliases and deleted content, whose rebuild yields no rows.
        var existingEntries = await ContentSearchEntries
            .Where(entry => contentIds.Contains(entry.ContentId))
            .ToArrayAsync(cancellationToken);
        if (existingEntries.Length > 0)
        {
            ContentSearchEntries.RemoveRange(existingEntries);
        }

        var searchEntries = await CreateContentSearchEntriesAsync(contentIds, cancellationToken);
        if (searchEntries.Length > 0)
        {
            ContentSearchEntries.AddRange(searchEntries);
        }

        // This save runs the override again. After an accepting save only search entries are
        // pending, so the capture is empty and the sync stops there.
        await base.SaveChangesAsync(cancellationToken);
    }

    private static long[] GetChangedContentIds(IReadOnlyList<CmsContentAttribute> changedAttributes)
    {
        // Zero or negative ids mean no content id has been assigned, so they are skipped.
        return changedAttributes
            .Select(attribute => attribute.ContentId)
            .Where(contentId => contentId > 0)
            .Distinct()
            .ToArray();
    }

    private async Task<CmsContentSearchEntry[]> CreateContentSearchEntriesAsync(long[] contentIds, CancellationToken cancellationToken)
    {
        // Reads the saved database state without tracking. Attributes with neither value set
        // produce no entries.
        var attributes = await Contents
            .AsNoTracking()
            .Where(item => contentIds.Contains(item.Id))
            .SelectMany(item => item.Attributes
                .Where(attribute => attribute.StringValue != null || attribute.JsonValue != null)
                .Select(attribute => new
                {
                    attribute.ContentId,
                    attribute.Alias,
                    attribute.StringValue,
                    attribute.JsonValue,
                }))
            .ToArrayAsync(cancellationToken);

        return attributes
            .SelectMany(attribute => CreateContentSearchEntries(
                attribute.ContentId,
                attribute.Alias,
                attribute.StringValue,
                attribute.JsonValue))
            .ToArray();
    }

    /// <summary>
    /// Yields zero, one or two entries per attribute. An attribute with StringValue "red" and
    /// JsonValue "[1]" yields two rows under the same alias.
    /// </summary>
    private static IEnumerable<CmsContentSearchEntry> CreateContentSearchEntries(
        long contentId,
        string alias,
        string? stringValue,
        string? jsonValue)
    {
        if (stringValue is not null)
        {
            yield return new CmsContentSearchEntry
            {
                ContentId = contentId,
                Alias = alias,
                Value = stringValue,
            };
        }

        if (jsonValue is not null)
        {
            yield return new CmsContentSearchEntry
            {
                ContentId = contentId,
                Alias = alias,
                Value = jsonValue,
            };
        }
    }
}
