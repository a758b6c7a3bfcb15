/*
 * Converts between plain strings and SecureString. CreateSecureString copies each character into a
 * new SecureString and seals it read-only. ConvertSecureStringToString copies the text back out
 * through unmanaged memory that is zeroed and freed afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Services.PHome.SharedLibrary
{
    public static class SecureStringExtensions
    {
        public static SecureString CreateSecureString(this string value)
        {
            SecureString secureString = new SecureString();
            // null is treated as empty, giving an empty read-only SecureString instead of an
            // exception.
            foreach (char character in value ?? string.Empty)
            {
                secureString.AppendChar(character);
            }
            secureString.MakeReadOnly();
            return secureString;
        }

        public static string ConvertSecureStringToString(this SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                return Marshal.PtrToStringUni(pointer);
            }
            finally
            {
                // Runs even if the copy throws, so the unmanaged copy of the secret is always
                // wiped.
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }
    }
}
