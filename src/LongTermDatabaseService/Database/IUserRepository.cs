/*
 * Finds a user by user name, if there is one, and updates a user's record.
 */
using LongTermDatabaseService.Models;

namespace LongTermDatabaseService.Database
{
    internal interface IUserRepository
    {
        Task<UserModel> GetUserOrDefaultAsync(string userName);
        Task UpdateAsync(UserModel model);
    }
}
