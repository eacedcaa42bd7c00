/*
 * Looks up users by name and saves changes to them through the EF Core context.
 */
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;

namespace OtherVersion;

/// <inheritdoc cref="IUserRepository"/>
internal class UserRepository : IUserRepository
{
    private readonly ApplicationDbContext _context;

    public UserRepository(ApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<UserModel> GetUserByNameAsync(string userName)
    {
        // Returns null when no user has this exact name.
        return await _context.Users.FirstOrDefaultAsync(u => u.UserName == userName);
    }

    public async Task Update(UserModel user)
    {
        // Every property is marked as modified and saved immediately.
        _context.Users.Update(user);
        await _context.SaveChangesAsync();
    }
}
