/*
 * Looks a user up by name and changes that user's password.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Services;

public interface IUserService
{
    Task<UserModel> GetUserOrDefaultAsync(string userName);
    Task ChangePasswordAsync(string userName, string newPassword);
}
