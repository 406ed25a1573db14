using System;
using System.Security.Cryptography;

namespace TrackIt.Utility.Encryption
{
    /// <summary>
    /// One-way, salted encryption of secrets such as passwords (PBKDF2 with SHA-256).
    /// </summary>
    public static class ComponentEncryption
    {
        #region Fields

        private const int SaltSize = 16;
        private const int HashSize = 32;
        private const int Iterations = 100000;

        #endregion

        #region Methods

        /// <summary>
        /// Returns the Base64 text of a new random salt followed by the hash of the value.
        /// </summary>
        public static string EncryptData(string value)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(SaltSize);
            byte[] result = new byte[SaltSize + HashSize];

            salt.CopyTo(result, 0);
            Hash(value, salt).CopyTo(result, SaltSize);

            return Convert.ToBase64String(result);
        }

        /// <summary>
        /// Returns whether the clear value hashes, with the stored salt, to the encrypted value.
        /// </summary>
        public static bool AreValuesEqual(string value, string encryptedValue)
        {
            if (value == null || String.IsNullOrEmpty(encryptedValue))
            {
                return false;
            }

            byte[] stored = Convert.FromBase64String(encryptedValue);

            if (stored.Length != SaltSize + HashSize)
            {
                return false;
            }

            byte[] hash = Hash(value, stored.AsSpan(0, SaltSize).ToArray());

            return CryptographicOperations.FixedTimeEquals(hash, stored.AsSpan(SaltSize));
        }

        private static byte[] Hash(string value, byte[] salt)
        {
            return Rfc2898DeriveBytes.Pbkdf2(value, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        }

        #endregion
    }
}
