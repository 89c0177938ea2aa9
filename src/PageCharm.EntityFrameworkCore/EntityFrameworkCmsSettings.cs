/*
 * Reads settings whose values are stored as JSON text, querying through Entity Framework without
 * change tracking. FindAsync locates a setting by group alias and setting alias, and GetAsync
 * deserializes its ValueJson into the requested type.
 */
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace PageCharm;

internal sealed class EntityFrameworkCmsSettings : IPageCharmSettings
{
    private PageCharmDbContext _dbContext;

    public EntityFrameworkCmsSettings(PageCharmDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<CmsSetting?> FindAsync(string groupAlias, string settingAlias, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(groupAlias);
        ArgumentException.ThrowIfNullOrWhiteSpace(settingAlias);

        // Include loads the Group along with the result; a setting with no group never matches.
        return await _dbContext.Settings
            .AsNoTracking()
            .Include(setting => setting.Group)
            .FirstOrDefaultAsync(setting =>
                setting.Group != null &&
                setting.Group.Alias == groupAlias &&
                setting.Alias == settingAlias,
            cancellationToken);
    }

    public async Task<T?> GetAsync<T>(string groupAlias, string settingAlias, CancellationToken cancellationToken = default)
    {
        var setting = await FindAsync(groupAlias, settingAlias, cancellationToken);
        // A missing setting or a null ValueJson returns default(T), such as null for reference
        // types or 0 for int.
        if (setting?.ValueJson is null)
            return default;

        if (typeof(T) == typeof(string))
        {
            try
            {
                // A JSON string such as "abc" in quotes yields abc; a JSON null yields an empty
                // string.
                return (T?)(object?)(JsonSerializer.Deserialize<string>(setting.ValueJson) ?? string.Empty);
            }
            catch (JsonException)
            {
                // Text that fails to parse as a JSON string, such as the number 5, is returned
                // exactly as stored.
                return (T)(object)setting.ValueJson;
            }
        }

        return JsonSerializer.Deserialize<T>(setting.ValueJson);
    }
}
