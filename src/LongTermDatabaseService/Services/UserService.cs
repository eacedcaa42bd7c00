/*
 * Looks users up by name and replaces a user's password with the value from
 * StringHasher.GetSha256Hash, writing the changed user back through IUserRepository.
 */
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using Services.Common;

namespace LongTermDatabaseService.Services;

/// <summary>
/// Users and their passwords; only the SHA-256 hash of a password is stored.
/// </summary>
internal class UserService : IUserService
{
    private readonly IUserRepository _userRepository;

    public UserService(IUserRepository userRepository)
    {
        _userRepository = userRepository;
    }

    public async Task<UserModel> GetUserOrDefaultAsync(string userName)
    {
        return await _userRepository.GetUserOrDefaultAsync(userName);
    }

    public async Task ChangePasswordAsync(string userName, string newPassword)
    {
        // The name must belong to an existing user, because the looked-up user is used without a
        // null check; the plain password itself is never stored.
        var user = await _userRepository.GetUserOrDefaultAsync(userName);
        user.PasswordHash = StringHasher.GetSha256Hash(newPassword);
        await _userRepository.UpdateAsync(user);
    }
}
