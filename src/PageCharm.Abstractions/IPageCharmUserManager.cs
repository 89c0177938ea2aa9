/*
 * Creates users, finds them by email, checks passwords and changes passwords.
 */
namespace PageCharm;

public interface IPageCharmUserManager
{
    Task<CmsUser> CreateAsync(string email, string name, string password, CancellationToken cancellationToken = default);

    Task<CmsUser?> FindByEmailAsync(string email, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns null instead of a user when the check does not find a match.
    /// </summary>
    Task<CmsUser?> CheckPasswordAsync(string email, string password, CancellationToken cancellationToken = default);

    Task ChangePasswordAsync(long userId, string newPassword, CancellationToken cancellationToken = default);
}
