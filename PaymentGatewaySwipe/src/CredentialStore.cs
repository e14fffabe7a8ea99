/*
 * Keeps at most one security key, held only as DPAPI ciphertext in a static field guarded by a
 * single lock. Store encrypts a new key and replaces the old one, TryGetKey decrypts a fresh copy
 * on each call, and Clear zeroes and drops the ciphertext. Plaintext byte arrays are zeroed once
 * used.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace PaymentGatewaySwipe
{
    // Holds the gateway security key in memory, protected with DPAPI.
    //
    // The key is encrypted to the scope of the current Windows user
    // (DataProtectionScope.CurrentUser), so only this user account on this
    // machine can decrypt it.
    internal static class CredentialStore
    {
        private static readonly object _lock = new object();
        private static byte[] _protected;

        public static bool HasKey
        {
            get
            {
                lock (_lock)
                {
                    return _protected != null;
                }
            }
        }

        public static void Store(string securityKey)
        {
            // Null or empty keys are rejected, so HasKey being true means a non-empty key was
            // stored.
            if (string.IsNullOrEmpty(securityKey))
            {
                throw new ArgumentException("A security key is required.", nameof(securityKey));
            }

            var plainBytes = Encoding.UTF8.GetBytes(securityKey);
            try
            {
                // Encryption runs outside the lock; only the swap of the stored array is
                // serialised.
                var cipherText = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
                lock (_lock)
                {
                    // Clear takes the same lock again, which a C# lock allows on one thread, and
                    // zeroes the previous ciphertext before it is replaced.
                    Clear();
                    _protected = cipherText;
                }
            }
            finally
            {
                Array.Clear(plainBytes, 0, plainBytes.Length);
            }
        }

        public static bool TryGetKey(out string securityKey)
        {
            lock (_lock)
            {
                securityKey = null;
                if (_protected == null)
                {
                    return false;
                }

                // A decryption failure throws from here; securityKey stays null, and the lock is
                // released as the exception leaves.
                var plainBytes = ProtectedData.Unprotect(_protected, null, DataProtectionScope.CurrentUser);
                try
                {
                    securityKey = Encoding.UTF8.GetString(plainBytes);
                    return true;
                }
                finally
                {
                    Array.Clear(plainBytes, 0, plainBytes.Length);
                }
            }
        }

        /// <summary>
        /// Returns an empty string when no key is stored.
        /// </summary>
        public static string GetKeyOrEmpty()
        {
            TryGetKey(out var securityKey);
            return securityKey ?? string.Empty;
        }

        public static void Clear()
        {
            lock (_lock)
            {
                if (_protected != null)
                {
                    // Zeroed before the reference is dropped so the old ciphertext does not linger
                    // in the array.
                    Array.Clear(_protected, 0, _protected.Length);
                }
                _protected = null;
            }
        }
    }
}
