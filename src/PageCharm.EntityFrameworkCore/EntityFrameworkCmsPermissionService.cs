using Microsoft.EntityFrameworkCore;

namespace PageCharm;

internal sealed class EntityFrameworkCmsPermissionService(PageCharmDbContext dbContext) : IPageCharmPermissionService
{
    public async Task<bool> IsInRoleAsync(
        long userId,
        string roleAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(roleAlias);

        return await dbContext.UserRoles
            .AnyAsync(userRole => userRole.UserId == userId && userRole.Role!.Alias == roleAlias, cancellationToken);
    }

    public async Task<bool> CanAccessBlockAsync(
        long userId,
        string blockAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(blockAlias);

        return await dbContext.UserBlockPermissions
            .AnyAsync(permission => permission.UserId == userId && permission.Block!.Alias == blockAlias, cancellationToken);
    }

    public async Task<bool> CanAccessSettingGroupAsync(
        long userId,
        string settingGroupAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(settingGroupAlias);

        return await dbContext.UserSettingGroupPermissions
            .AnyAsync(permission => permission.UserId == userId && permission.SettingGroup!.Alias == settingGroupAlias, cancellationToken);
    }

    public async Task<bool> CanAccessTagDictionaryAsync(
        long userId,
        string dictionaryAlias,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(dictionaryAlias);

        return await dbContext.UserTagDictionaryPermissions
            .AnyAsync(permission => permission.UserId == userId && permission.TagDictionary!.Alias == dictionaryAlias, cancellationToken);
    }
}
