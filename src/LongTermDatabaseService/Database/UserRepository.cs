/*
 * Looks up users by name and saves changes to them in the application database.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace LongTermDatabaseService.Database
{
    internal class UserRepository : IUserRepository
    {
        private readonly ApplicationDbContext _appContext;

        public UserRepository( ApplicationDbContext appContext ) {
            _appContext = appContext;
        }

        public async Task<UserModel?> GetUserOrDefaultAsync( string userName ) {
            // The comparison runs in the database, so whether case matters depends on its
            // collation. Returns null for an unknown name.
            var user = await _appContext.Users
                .FirstOrDefaultAsync( u => u.UserName == userName );

            return user;
        }

        public async Task UpdateAsync( UserModel model ) {
            _appContext.Users.Update( model );
            await _appContext.SaveChangesAsync();
        }
    }
}
