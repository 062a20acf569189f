/*
 * Hash builds the stored string and Verify reruns PBKDF2 on a typed password with the salt read
 * back from that string. Both sides must use the same iteration count and the same 32-byte output
 * length. Changing Iterations therefore makes every hash stored before the change fail to verify.
 */
using System;
using System.Security.Cryptography;

namespace JallaRel.Services
{
    /// <summary>
    /// User.PasswordHash holds "pbkdf2:" + salt + ":" + hash, both in Base64: PBKDF2 with SHA-256
    /// and a new random salt for every password.
    /// </summary>
    public static class PasswordHasher
    {
        public const string Prefix = "pbkdf2:";
        private const int Iterations = 100000;

        public static string Hash(string password)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);
            return Prefix + Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public static bool Verify(string password, string stored)
        {
            string[] parts = stored.Split(':');
            // Base64 never contains ':', so a value made by Hash always splits into exactly three
            // parts. Anything else, a plain password included, is refused here.
            if (parts.Length != 3 || !stored.StartsWith(Prefix, StringComparison.Ordinal)) return false;
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(parts[1]), Iterations, HashAlgorithmName.SHA256, 32);
            return CryptographicOperations.FixedTimeEquals(hash, Convert.FromBase64String(parts[2]));
        }
    }
}
