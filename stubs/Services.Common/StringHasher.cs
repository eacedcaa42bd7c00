/*
 * Replacement of the shared Services.Common library (not served by any registry): hashes passwords.
 */
using System.Security.Cryptography;
using System.Text;

namespace Services.Common;

public static class StringHasher
{
    /// <summary>
    /// SHA-256 of the UTF-8 bytes of the text, as 64 lower-case hex digits.
    /// </summary>
    public static string GetSha256Hash(string text)
    {
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(text));
        return Convert.ToHexStringLower(hash);
    }
}
