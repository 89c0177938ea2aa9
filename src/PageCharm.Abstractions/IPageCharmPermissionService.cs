/*
 * Answers, for a user id, whether the user holds a role or may access a block, setting group or
 * tag dictionary, each named by alias.
 */
namespace PageCharm;

public interface IPageCharmPermissionService
{
    Task<bool> IsInRoleAsync(long userId, string roleAlias, CancellationToken cancellationToken = default);

    Task<bool> CanAccessBlockAsync(long userId, string blockAlias, CancellationToken cancellationToken = default);

    Task<bool> CanAccessSettingGroupAsync(long userId, string settingGroupAlias, CancellationToken cancellationToken = default);

    Task<bool> CanAccessTagDictionaryAsync(long userId, string dictionaryAlias, CancellationToken cancellationToken = default);
}
