/*
 * Maps the CMS entity classes onto relational tables for EF Core by setting table names, keys,
 * indexes, column lengths, database defaults, enum-to-string conversions and relationships with
 * their delete rules. ApplyPageCharmConfiguration is the single entry point and hands each entity
 * type's builder to one private Configure method. Those methods share only the length constants,
 * and each relationship is declared once, from the side that holds the foreign key. Content
 * attributes get two shadow columns holding bounded copies of text values, and
 * CreateStringValueIndex produces such copies using the same 256-character limit that those
 * columns declare.
 */
namespace PageCharm;

using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;

/// <summary>
/// Configures PageCharm entities through an existing <see cref="ModelBuilder"/>.
/// </summary>
internal static class PageCharmModelBuilderExtensions
{
    /// <summary>
    /// These name shadow properties that have no CLR member on CmsContentAttribute. They are
    /// internal constants so that the mapping in ConfigureContentAttributes and any code reading or
    /// writing the columns by name use the same string.
    /// </summary>
    internal const string StringValueIndexPropertyName = "StringValueIndex";
    internal const string JsonValueIndexPropertyName = "JsonValueIndex";

    /// <summary>
    /// This is the maximum length of both shadow index columns and also the cut-off used by
    /// CreateStringValueIndex. The two uses must stay equal, or a value cut to this length could
    /// still exceed the column.
    /// </summary>
    const int TextValueIndexLength = 256;
    const int AliasLength = 128;
    const int NameLength = 256;
    const int ContentUrlLength = 512;
    /// <summary>
    /// This bound is reused for the password hash column, so changing it widens or narrows that
    /// column too.
    /// </summary>
    const int ExternalUrlLength = 1024;
    const int StorageKeyLength = 512;

    /// <summary>
    /// Registers 25 entity types, one Configure call each. Entity&lt;T&gt;() adds the type to the
    /// model if it is not already there, and every Configure method only adds settings to the
    /// builder it receives.
    /// </summary>
    public static void ApplyPageCharmConfiguration(this ModelBuilder modelBuilder)
    {
        ConfigureBlocks(modelBuilder.Entity<CmsBlock>());
        ConfigureTemplates(modelBuilder.Entity<CmsTemplate>());
        ConfigureTemplateSections(modelBuilder.Entity<CmsTemplateSection>());
        ConfigureTemplateFields(modelBuilder.Entity<CmsTemplateField>());
        ConfigureContentContextSettings(modelBuilder.Entity<CmsContentContextSettings>());
        ConfigureContentTemplateRules(modelBuilder.Entity<CmsContentTemplateRule>());
        ConfigureViews(modelBuilder.Entity<CmsView>());
        ConfigureContents(modelBuilder.Entity<CmsContent>());
        ConfigureContentAttributes(modelBuilder.Entity<CmsContentAttribute>());
        ConfigureContentSearchEntries(modelBuilder.Entity<CmsContentSearchEntry>());
        ConfigureTagDictionaries(modelBuilder.Entity<CmsTagDictionary>());
        ConfigureTags(modelBuilder.Entity<CmsTag>());
        ConfigureContentTags(modelBuilder.Entity<CmsContentTag>());
        ConfigureSettingGroups(modelBuilder.Entity<CmsSettingGroup>());
        ConfigureSettings(modelBuilder.Entity<CmsSetting>());
        ConfigureUsers(modelBuilder.Entity<CmsUser>());
        ConfigureRoles(modelBuilder.Entity<CmsRole>());
        ConfigureUserRoles(modelBuilder.Entity<CmsUserRole>());
        ConfigureUserBlockPermissions(modelBuilder.Entity<CmsUserBlockPermission>());
        ConfigureUserSettingGroupPermissions(modelBuilder.Entity<CmsUserSettingGroupPermission>());
        ConfigureUserTagDictionaryPermissions(modelBuilder.Entity<CmsUserTagDictionaryPermission>());
        ConfigureMediaAssets(modelBuilder.Entity<CmsMediaAsset>());
        ConfigureImagePresets(modelBuilder.Entity<CmsImagePreset>());
        ConfigureBackups(modelBuilder.Entity<CmsBackup>());
        ConfigureModuleStates(modelBuilder.Entity<CmsModuleState>());
    }

    static void ConfigureBlocks(EntityTypeBuilder<CmsBlock> entity)
    {
        // Every table in this model carries the same name prefix.
        entity.ToTable("ncms_blocks");
        entity.HasKey(block => block.Id);

        // Alias is unique across all blocks, so inserting a second block with an existing alias is
        // rejected by the database. Whether case counts depends on the column collation.
        entity.HasIndex(block => block.Alias).IsUnique();
        entity.Property(block => block.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(block => block.Name).HasMaxLength(NameLength).IsRequired();
        // No length is set for Description, so it keeps the provider's default size for strings.
        entity.Property(block => block.Description);

        // Blocks expose no collection of these contents, hence the empty WithMany(). SetNull means
        // deleting the referenced content clears DefaultParentContentId instead of deleting the
        // block, which requires that foreign key to be nullable.
        entity.HasOne(block => block.DefaultParentContent)
            .WithMany()
            .HasForeignKey(block => block.DefaultParentContentId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureTemplates(EntityTypeBuilder<CmsTemplate> entity)
    {
        entity.ToTable("ncms_templates");
        entity.HasKey(template => template.Id);

        entity.HasIndex(template => template.Alias).IsUnique();
        entity.Property(template => template.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(template => template.Name).HasMaxLength(NameLength).IsRequired();
        // A database default fills these columns whenever an insert leaves them out.
        entity.Property(template => template.SeoEnabled).HasDefaultValue(false);
        entity.Property(template => template.PublicationSchedulingEnabled).HasDefaultValue(false);

        // Deleting a view keeps its templates and clears their ViewId.
        entity.HasOne(template => template.View)
            .WithMany(view => view.Templates)
            .HasForeignKey(template => template.ViewId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureTemplateSections(EntityTypeBuilder<CmsTemplateSection> entity)
    {
        entity.ToTable("ncms_template_sections");
        entity.HasKey(section => section.Id);

        // Aliases are unique only within one template. For example, two sections aliased "main"
        // may exist in templates 1 and 2, but not both in template 1.
        entity.HasIndex(section => new { section.TemplateId, section.Alias }).IsUnique();
        entity.Property(section => section.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(section => section.Name).HasMaxLength(NameLength).IsRequired();

        // Deleting a template deletes its sections in the same operation.
        entity.HasOne(section => section.Template)
            .WithMany(template => template.Sections)
            .HasForeignKey(section => section.TemplateId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureTemplateFields(EntityTypeBuilder<CmsTemplateField> entity)
    {
        entity.ToTable("ncms_template_fields");
        entity.HasKey(field => field.Id);

        entity.HasIndex(field => new { field.TemplateId, field.Alias }).IsUnique();
        entity.Property(field => field.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(field => field.Name).HasMaxLength(NameLength).IsRequired();
        // Stores the enum member's name as text of up to 64 characters rather than its number.
        // Renaming an enum member therefore leaves existing rows holding a name that no longer
        // converts back.
        entity.Property(field => field.Type).HasConversion<string>().HasMaxLength(64).IsRequired();

        // Fields belong to a template directly, so deleting the template removes them whatever
        // their section is.
        entity.HasOne(field => field.Template)
            .WithMany(template => template.Fields)
            .HasForeignKey(field => field.TemplateId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a section keeps its fields and only clears their SectionId, so the fields stay
        // with the template without a section.
        entity.HasOne(field => field.Section)
            .WithMany(section => section.Fields)
            .HasForeignKey(field => field.SectionId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureContentContextSettings(EntityTypeBuilder<CmsContentContextSettings> entity)
    {
        entity.ToTable("ncms_content_context_settings");
        entity.HasKey(settings => settings.Id);

        // This index is not unique, so several settings rows may share one block and parent pair.
        // It serves lookups by block, or by block and parent together.
        entity.HasIndex(settings => new { settings.BlockId, settings.ParentContentId });
        entity.Property(settings => settings.UseIdSlug).HasDefaultValue(false);

        entity.HasOne(settings => settings.Block)
            .WithMany()
            .HasForeignKey(settings => settings.BlockId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting either the block or the parent content removes the settings rows that point at
        // it.
        entity.HasOne(settings => settings.ParentContent)
            .WithMany()
            .HasForeignKey(settings => settings.ParentContentId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureContentTemplateRules(EntityTypeBuilder<CmsContentTemplateRule> entity)
    {
        entity.ToTable("ncms_content_template_rules");
        entity.HasKey(rule => rule.Id);

        // A template can be linked at most once for a given block and parent pair. Adding the same
        // template again for that pair is rejected.
        entity.HasIndex(rule => new { rule.BlockId, rule.ParentContentId, rule.TemplateId })
            .IsUnique();
        // This index speeds finding the default rule for a block and parent, but because it is not
        // unique the database does not stop two rules for the same pair from both being marked
        // default.
        entity.HasIndex(rule => new { rule.BlockId, rule.ParentContentId, rule.IsDefault });
        entity.HasIndex(rule => rule.TemplateId);

        entity.HasOne(rule => rule.Block)
            .WithMany(block => block.TemplateRules)
            .HasForeignKey(rule => rule.BlockId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(rule => rule.ParentContent)
            .WithMany(content => content.ChildTemplateRules)
            .HasForeignKey(rule => rule.ParentContentId)
            .OnDelete(DeleteBehavior.Cascade);

        // All three parents cascade, so deleting a block, a parent content or a template removes
        // the rules that mention it.
        entity.HasOne(rule => rule.Template)
            .WithMany(template => template.TemplateRules)
            .HasForeignKey(rule => rule.TemplateId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureViews(EntityTypeBuilder<CmsView> entity)
    {
        entity.ToTable("ncms_views");
        entity.HasKey(view => view.Id);

        entity.HasIndex(view => view.Alias).IsUnique();
        entity.Property(view => view.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(view => view.Name).HasMaxLength(NameLength).IsRequired();
        // A view's Path shares the content URL length limit of 512.
        entity.Property(view => view.Path).HasMaxLength(ContentUrlLength).IsRequired();
    }

    static void ConfigureContents(EntityTypeBuilder<CmsContent> entity)
    {
        // Stores a DateTimeOffset as a UTC DateTime. For example, 10:00 at +02:00 is written as
        // 08:00 and read back as 08:00 at +00:00, so the original offset is not kept. SpecifyKind
        // on read is needed because the DateTimeOffset constructor treats an unspecified kind as
        // local time and would shift the value.
        var dateTimeOffsetUtcConverter = new ValueConverter<DateTimeOffset, DateTime>(
            value => value.UtcDateTime,
            value => new DateTimeOffset(DateTime.SpecifyKind(value, DateTimeKind.Utc)));

        entity.ToTable("ncms_contents");
        entity.HasKey(content => content.Id);

        // Uniqueness is enforced on NormalizedUrl, not on Url. Whatever produces the normalized
        // form therefore decides which URLs count as duplicates, and two contents whose normalized
        // URLs match cannot both be saved.
        entity.HasIndex(content => content.NormalizedUrl).IsUnique();
        // Supports listing one block's contents in Order sequence. The index is not unique, so
        // equal Order values within a block are allowed.
        entity.HasIndex(content => new { content.BlockId, content.Order });
        entity.HasIndex(content => content.ParentId);
        // Leads with Active and then PublishAt, suiting queries that filter on the active flag
        // together with a publication time range.
        entity.HasIndex(content => new { content.Active, content.PublishAt });

        entity.Property(content => content.Name).HasMaxLength(NameLength).IsRequired();
        entity.Property(content => content.Url).HasMaxLength(ContentUrlLength).IsRequired();
        entity.Property(content => content.NormalizedUrl).HasMaxLength(ContentUrlLength).IsRequired();
        entity.Property(content => content.IsHome).HasDefaultValue(false);
        entity.Property(content => content.AllowDelete).HasDefaultValue(true);
        entity.Property(content => content.IncludeInSitemap).HasDefaultValue(true);
        entity.Property(content => content.RedirectEnabled).HasDefaultValue(false);
        entity.Property(content => content.RedirectUrl).HasMaxLength(ExternalUrlLength);
        // When an insert omits the status code, the database supplies 302.
        entity.Property(content => content.RedirectStatusCode).HasDefaultValue(302);
        entity.Property(content => content.PublishAt).HasConversion(dateTimeOffsetUtcConverter);

        // Restrict stops a block, template or parent content from being deleted while contents
        // still reference it. Such a delete fails rather than removing the contents.
        entity.HasOne(content => content.Block)
            .WithMany(block => block.Contents)
            .HasForeignKey(content => content.BlockId)
            .OnDelete(DeleteBehavior.Restrict);

        entity.HasOne(content => content.Template)
            .WithMany(template => template.Contents)
            .HasForeignKey(content => content.TemplateId)
            .OnDelete(DeleteBehavior.Restrict);

        // The self-reference also restricts, so a content tree has to be removed from its leaves
        // upward, since deleting any content that still has children fails.
        entity.HasOne(content => content.Parent)
            .WithMany(parent => parent.Children)
            .HasForeignKey(content => content.ParentId)
            .OnDelete(DeleteBehavior.Restrict);

        // Deleting a redirect target keeps the redirecting content and only clears
        // RedirectContentId.
        entity.HasOne(content => content.RedirectContent)
            .WithMany()
            .HasForeignKey(content => content.RedirectContentId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureContentAttributes(EntityTypeBuilder<CmsContentAttribute> entity)
    {
        entity.ToTable("ncms_content_attributes");
        entity.HasKey(attribute => attribute.Id);

        // Each content holds at most one attribute per alias.
        entity.HasIndex(attribute => new { attribute.ContentId, attribute.Alias }).IsUnique();
        // Each typed index leads with Alias, then the value, then ContentId. A filter such as
        // "alias equals price and value above 10" can therefore seek by alias and value and read
        // matching content ids straight from the index.
        entity.HasIndex(attribute => new { attribute.Alias, attribute.IntegerValue, attribute.ContentId });
        entity.HasIndex(attribute => new { attribute.Alias, attribute.DecimalValue, attribute.ContentId });
        entity.HasIndex(attribute => new { attribute.Alias, attribute.BooleanValue, attribute.ContentId });
        entity.HasIndex(attribute => new { attribute.Alias, attribute.DateValue, attribute.ContentId });
        entity.HasIndex(attribute => new { attribute.Alias, attribute.TimeValue, attribute.ContentId });
        entity.HasIndex(attribute => new { attribute.Alias, attribute.DateTimeValue, attribute.ContentId });

        // These columns hold bounded copies of text values, such as those produced by
        // CreateStringValueIndex. With no CLR property behind them, their values are set and read
        // through the change tracker or EF.Property by name.
        entity.Property<string?>(StringValueIndexPropertyName).HasMaxLength(TextValueIndexLength);
        entity.Property<string?>(JsonValueIndexPropertyName).HasMaxLength(TextValueIndexLength);
        // The string overload of HasIndex is required because shadow properties have no lambda
        // accessor. "Alias" and "ContentId" must match the CLR property names exactly.
        entity.HasIndex("Alias", StringValueIndexPropertyName, "ContentId");
        entity.HasIndex("Alias", JsonValueIndexPropertyName, "ContentId");

        entity.Property(attribute => attribute.Alias).HasMaxLength(AliasLength).IsRequired();
        // Precision 18 with scale 6 leaves 12 digits before the decimal point and 6 after. A value
        // such as 1.2345678 cannot be stored exactly, and values of 10^12 or more do not fit.
        entity.Property(attribute => attribute.DecimalValue).HasPrecision(18, 6);

        entity.HasOne(attribute => attribute.Content)
            .WithMany(content => content.Attributes)
            .HasForeignKey(attribute => attribute.ContentId)
            .OnDelete(DeleteBehavior.Cascade);

        // Removing a template field keeps the stored attribute values and only clears their
        // TemplateFieldId.
        entity.HasOne(attribute => attribute.TemplateField)
            .WithMany(field => field.Attributes)
            .HasForeignKey(attribute => attribute.TemplateFieldId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureContentSearchEntries(EntityTypeBuilder<CmsContentSearchEntry> entity)
    {
        entity.ToTable("ncms_content_search_entries");
        entity.HasKey(entry => entry.Id);

        // The two indexes hold the same columns in opposite order, one serving lookups that start
        // from an alias and the other lookups that start from a content.
        entity.HasIndex(entry => new { entry.Alias, entry.ContentId });
        entity.HasIndex(entry => new { entry.ContentId, entry.Alias });
        entity.Property(entry => entry.Alias).HasMaxLength(AliasLength).IsRequired();
        // Value is required but has no length, so it keeps the provider's default string size.
        entity.Property(entry => entry.Value).IsRequired();

        entity.HasOne(entry => entry.Content)
            .WithMany()
            .HasForeignKey(entry => entry.ContentId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureTagDictionaries(EntityTypeBuilder<CmsTagDictionary> entity)
    {
        entity.ToTable("ncms_tag_dictionaries");
        entity.HasKey(dictionary => dictionary.Id);

        // Alias has only a plain index. Uniqueness is enforced on NormalizedAlias, so two
        // dictionaries whose aliases normalize to the same text are rejected.
        entity.HasIndex(dictionary => dictionary.Alias);
        entity.HasIndex(dictionary => dictionary.NormalizedAlias).IsUnique();
        entity.Property(dictionary => dictionary.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(dictionary => dictionary.NormalizedAlias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(dictionary => dictionary.Name).HasMaxLength(NameLength).IsRequired();
    }

    static void ConfigureTags(EntityTypeBuilder<CmsTag> entity)
    {
        entity.ToTable("ncms_tags");
        entity.HasKey(tag => tag.Id);

        entity.HasIndex(tag => new { tag.DictionaryId, tag.Alias });
        // As with dictionaries, only the normalized alias is unique, and only within a single
        // dictionary. The same tag alias may appear in different dictionaries.
        entity.HasIndex(tag => new { tag.DictionaryId, tag.NormalizedAlias }).IsUnique();
        entity.Property(tag => tag.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(tag => tag.NormalizedAlias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(tag => tag.Name).HasMaxLength(NameLength).IsRequired();

        entity.HasOne(tag => tag.Dictionary)
            .WithMany(dictionary => dictionary.Tags)
            .HasForeignKey(tag => tag.DictionaryId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureContentTags(EntityTypeBuilder<CmsContentTag> entity)
    {
        entity.ToTable("ncms_content_tags");
        // The composite key lets a tag be attached once per content attribute. One content can
        // still carry the same tag through two different attributes.
        entity.HasKey(contentTag => new
        {
            contentTag.ContentAttributeId,
            contentTag.TagId
        });

        // These indexes let tag queries by content, by field alias or by tag alone use ContentId
        // and FieldAlias directly, without joining through the attribute table.
        entity.HasIndex(contentTag => new { contentTag.ContentId, contentTag.TagId });
        entity.HasIndex(contentTag => new { contentTag.FieldAlias, contentTag.TagId, contentTag.ContentId });
        entity.HasIndex(contentTag => contentTag.TagId);
        entity.Property(contentTag => contentTag.FieldAlias).HasMaxLength(AliasLength).IsRequired();

        entity.HasOne(contentTag => contentTag.ContentAttribute)
            .WithMany(attribute => attribute.Tags)
            .HasForeignKey(contentTag => contentTag.ContentAttributeId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting either the attribute or the tag removes the link row.
        entity.HasOne(contentTag => contentTag.Tag)
            .WithMany(tag => tag.ContentTags)
            .HasForeignKey(contentTag => contentTag.TagId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    /// <summary>
    /// Returns null for null input. A string of 256 characters or fewer is returned unchanged, and
    /// a longer one is cut to its first 256 characters, so a 300-character value yields its first
    /// 256.
    /// </summary>
    internal static string? CreateStringValueIndex(string? value)
    {
        if (value is null)
            return null;

        return value.Length <= TextValueIndexLength
            ? value
            : value[..TextValueIndexLength];
    }

    static void ConfigureSettingGroups(EntityTypeBuilder<CmsSettingGroup> entity)
    {
        entity.ToTable("ncms_setting_groups");
        entity.HasKey(group => group.Id);

        entity.HasIndex(group => group.Alias).IsUnique();
        entity.Property(group => group.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(group => group.Name).HasMaxLength(NameLength).IsRequired();
    }

    static void ConfigureSettings(EntityTypeBuilder<CmsSetting> entity)
    {
        entity.ToTable("ncms_settings");
        entity.HasKey(setting => setting.Id);

        // Setting aliases are unique only within a group.
        entity.HasIndex(setting => new { setting.GroupId, setting.Alias }).IsUnique();
        entity.Property(setting => setting.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(setting => setting.Name).HasMaxLength(NameLength).IsRequired();
        // Type is stored by enum member name, like template field types.
        entity.Property(setting => setting.Type).HasConversion<string>().HasMaxLength(64).IsRequired();

        entity.HasOne(setting => setting.Group)
            .WithMany(group => group.Settings)
            .HasForeignKey(setting => setting.GroupId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureUsers(EntityTypeBuilder<CmsUser> entity)
    {
        entity.ToTable("ncms_users");
        entity.HasKey(user => user.Id);

        // Uniqueness is enforced on NormalizedEmail, not on Email. Two accounts whose emails
        // normalize to the same text therefore cannot both exist.
        entity.HasIndex(user => user.NormalizedEmail).IsUnique();
        entity.Property(user => user.Email).HasMaxLength(320).IsRequired();
        entity.Property(user => user.NormalizedEmail).HasMaxLength(320).IsRequired();
        entity.Property(user => user.Name).HasMaxLength(NameLength).IsRequired();
        // The column reuses the 1024-character URL bound for hash strings.
        entity.Property(user => user.PasswordHash).HasMaxLength(ExternalUrlLength).IsRequired();
        entity.Property(user => user.PasswordChangeRequired).HasDefaultValue(false);
        entity.Property(user => user.AccessFailedCount).HasDefaultValue(0);
    }

    static void ConfigureRoles(EntityTypeBuilder<CmsRole> entity)
    {
        entity.ToTable("ncms_roles");
        entity.HasKey(role => role.Id);

        entity.HasIndex(role => role.Alias).IsUnique();
        entity.Property(role => role.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(role => role.Name).HasMaxLength(NameLength).IsRequired();
    }

    static void ConfigureUserRoles(EntityTypeBuilder<CmsUserRole> entity)
    {
        entity.ToTable("ncms_user_roles");
        // The composite key allows each user and role pair only once.
        entity.HasKey(userRole => new { userRole.UserId, userRole.RoleId });

        entity.HasOne(userRole => userRole.User)
            .WithMany(user => user.Roles)
            .HasForeignKey(userRole => userRole.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        // Deleting a user removes that user's role links. A role that is still assigned to any
        // user cannot be deleted, because the delete is restricted.
        entity.HasOne(userRole => userRole.Role)
            .WithMany(role => role.Users)
            .HasForeignKey(userRole => userRole.RoleId)
            .OnDelete(DeleteBehavior.Restrict);
    }

    static void ConfigureUserBlockPermissions(EntityTypeBuilder<CmsUserBlockPermission> entity)
    {
        entity.ToTable("ncms_user_block_permissions");
        // Each permission table keys on the user and target pair and cascades from both sides, so
        // deleting either the user or the target drops the grant.
        entity.HasKey(permission => new { permission.UserId, permission.BlockId });

        entity.HasOne(permission => permission.User)
            .WithMany(user => user.BlockPermissions)
            .HasForeignKey(permission => permission.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(permission => permission.Block)
            .WithMany(block => block.UserPermissions)
            .HasForeignKey(permission => permission.BlockId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureUserSettingGroupPermissions(EntityTypeBuilder<CmsUserSettingGroupPermission> entity)
    {
        entity.ToTable("ncms_user_setting_group_permissions");
        entity.HasKey(permission => new { permission.UserId, permission.SettingGroupId });

        entity.HasOne(permission => permission.User)
            .WithMany(user => user.SettingGroupPermissions)
            .HasForeignKey(permission => permission.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(permission => permission.SettingGroup)
            .WithMany(group => group.UserPermissions)
            .HasForeignKey(permission => permission.SettingGroupId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureUserTagDictionaryPermissions(EntityTypeBuilder<CmsUserTagDictionaryPermission> entity)
    {
        entity.ToTable("ncms_user_tag_dictionary_permissions");
        entity.HasKey(permission => new { permission.UserId, permission.TagDictionaryId });

        entity.HasOne(permission => permission.User)
            .WithMany(user => user.TagDictionaryPermissions)
            .HasForeignKey(permission => permission.UserId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(permission => permission.TagDictionary)
            .WithMany(dictionary => dictionary.UserPermissions)
            .HasForeignKey(permission => permission.TagDictionaryId)
            .OnDelete(DeleteBehavior.Cascade);
    }

    static void ConfigureMediaAssets(EntityTypeBuilder<CmsMediaAsset> entity)
    {
        entity.ToTable("ncms_media_assets");
        entity.HasKey(media => media.Id);

        // StorageKey is unique, so two assets cannot point at the same stored object.
        entity.HasIndex(media => media.StorageKey).IsUnique();
        entity.HasIndex(media => media.ContentId);
        entity.Property(media => media.FileName).HasMaxLength(255).IsRequired();
        entity.Property(media => media.ContentType).HasMaxLength(255).IsRequired();
        entity.Property(media => media.StorageKey).HasMaxLength(StorageKeyLength).IsRequired();
        entity.Property(media => media.Url).HasMaxLength(ExternalUrlLength);
        entity.Property(media => media.Alt).HasMaxLength(512);

        // Deleting a content deletes its asset rows, while deleting the linked attribute only
        // clears ContentAttributeId. This rule affects database rows only.
        entity.HasOne(media => media.Content)
            .WithMany(content => content.MediaAssets)
            .HasForeignKey(media => media.ContentId)
            .OnDelete(DeleteBehavior.Cascade);

        entity.HasOne(media => media.ContentAttribute)
            .WithMany(attribute => attribute.MediaAssets)
            .HasForeignKey(media => media.ContentAttributeId)
            .OnDelete(DeleteBehavior.SetNull);
    }

    static void ConfigureImagePresets(EntityTypeBuilder<CmsImagePreset> entity)
    {
        entity.ToTable("ncms_image_presets");
        entity.HasKey(preset => preset.Id);

        entity.HasIndex(preset => preset.Alias).IsUnique();
        // Supports listing presets in their configured order. The index is not unique, so Order
        // values may repeat.
        entity.HasIndex(preset => preset.Order);
        entity.Property(preset => preset.Alias).HasMaxLength(AliasLength).IsRequired();
        entity.Property(preset => preset.Name).HasMaxLength(NameLength).IsRequired();
        // Both enums are stored by member name, limited to 64 characters.
        entity.Property(preset => preset.ResizeMode).HasConversion<string>().HasMaxLength(64).IsRequired();
        entity.Property(preset => preset.Format).HasConversion<string>().HasMaxLength(64).IsRequired();
        entity.Property(preset => preset.BackgroundColor).HasMaxLength(32);
        entity.Property(preset => preset.SrcSetWidths).HasMaxLength(512);
        entity.Property(preset => preset.Active).HasDefaultValue(true);
        entity.Property(preset => preset.SrcSetEnabled).HasDefaultValue(false);
    }

    static void ConfigureBackups(EntityTypeBuilder<CmsBackup> entity)
    {
        entity.ToTable("ncms_backups");
        entity.HasKey(backup => backup.Id);

        entity.HasIndex(backup => backup.StorageKey).IsUnique();
        // Indexes creation time to support listing or selecting backups by age.
        entity.HasIndex(backup => backup.CreatedAt);
        entity.Property(backup => backup.StorageKey).HasMaxLength(StorageKeyLength).IsRequired();
        entity.Property(backup => backup.FileName).HasMaxLength(255).IsRequired();
        entity.Property(backup => backup.ContentType).HasMaxLength(255).IsRequired();
        // Kind is a plain string limited to 64 characters and has no enum conversion.
        entity.Property(backup => backup.Kind).HasMaxLength(64).IsRequired();
        entity.Property(backup => backup.ProviderName).HasMaxLength(255);
    }

    static void ConfigureModuleStates(EntityTypeBuilder<CmsModuleState> entity)
    {
        entity.ToTable("ncms_module_states");
        entity.HasKey(module => module.Id);

        // Allows one state row per module id. Version is free text of up to 64 characters.
        entity.HasIndex(module => module.ModuleId).IsUnique();
        entity.Property(module => module.ModuleId).HasMaxLength(AliasLength).IsRequired();
        entity.Property(module => module.Version).HasMaxLength(64).IsRequired();
    }
}
