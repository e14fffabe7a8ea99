using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PaymentGatewaySwipe
{
    /// <summary>
    /// Tells one security key from another without keeping the key: a salted SHA-256, with a salt
    /// that lives only as long as this run.
    /// </summary>
    internal static class KeyFingerprint
    {
        private static readonly byte[] salt = NewSalt();

        public static byte[] Of(string securityKey)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(securityKey)).ToArray());
            }
        }

        public static bool Matches(byte[] fingerprint, string securityKey)
        {
            return fingerprint != null && securityKey != null && fingerprint.SequenceEqual(Of(securityKey));
        }

        private static byte[] NewSalt()
        {
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
