/*
 * Encrypts and decrypts strings with the Windows data protection API. The result is bound to the
 * current user account and to entropy given per instance, and the cipher is carried as base64
 * text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Torritix.Services.PHome.Common
{
    /// <summary>
    /// Encrypts what the plug-in stores with the machine's data protection and the given entropy,
    /// as base64 text
    /// </summary>
    public class PHomeEncryption
    {
        private byte[] myEntropy;

        private PHomeEncryption(string entropy)
        {
            myEntropy = Encoding.UTF8.GetBytes(entropy);
        }

        public static PHomeEncryption getInstance(string entropy)
        {
            return new PHomeEncryption(entropy);
        }

        public string GetEncryptedString(string plainText)
        {
            // Decrypting needs the same entropy and the same user account; a null input is
            // encrypted as an empty string.
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText ?? string.Empty), myEntropy, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }

        public string GetDecryptedString(string encryptedText)
        {
            // Null or empty input returns an empty string without calling Unprotect.
            if (string.IsNullOrEmpty(encryptedText))
            {
                return string.Empty;
            }
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(encryptedText), myEntropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
