/*
 * Hashes passwords with PBKDF2 (Rfc2898DeriveBytes, 10000 iterations) and a random 16-byte salt,
 * storing the salt followed by the 20-byte hash as one Base64 string; ComparePassword splits that
 * layout back apart.
 */
using System;
using System.Security.Cryptography;

public static class Cryptography
{
    public const string UNLOCK_PASS = "UNLOCK_PASSWORD_HASH_PLACEHOLDER";

    public static string HashPassword(string password)
    {
        byte[] salt;
        using (RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider())
        {
            rngCsp.GetBytes(salt = new byte[16]);
        }

        byte[] hash;
        using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
        {
            hash = pbkdf2.GetBytes(20);
        }

        byte[] hashBytes = new byte[16 + 20];
        Array.Copy(salt, 0, hashBytes, 0, 16);
        Array.Copy(hash, 0, hashBytes, 16, 20);

        return Convert.ToBase64String(hashBytes);
    }

    /// <summary>
    /// Re-derives the hash from the stored salt and checks the last 20 bytes; malformed or shorter
    /// input makes the Base64 decode or the copy throw instead of returning false.
    /// </summary>
    public static bool ComparePassword(string password, string passwordHash)
    {
        byte[] hashBytes = Convert.FromBase64String(passwordHash);

        byte[] salt = new byte[16];
        Array.Copy(hashBytes, 0, salt, 0, 16);

        byte[] hash;
        using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
        {
            hash = pbkdf2.GetBytes(20);
        }

        for (int i = 0; i < 20; i++)
            if (hashBytes[i + 16] != hash[i])
                return false;
        return true;
    }
}
