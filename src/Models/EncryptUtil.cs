/*
 * Encrypts strings to DPAPI-protected bytes and decrypts them back, using Encoding.Unicode
 * (UTF-16) text, machine scope and one fixed entropy value shared by both directions. Failures are
 * logged in debug mode and never thrown: EncryptString returns null and DecryptString returns an
 * empty string.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Security.Cryptography;
using System.Text;

namespace SydaRo.Models
{
    public static class EncryptUtil
    {
        public static byte[] EncryptString(string value)
        {
            try
            {
                // LocalMachine scope ties the bytes to this computer rather than to a user
                // account, so the result cannot be unprotected on another machine; a null value
                // makes GetBytes throw, which ends in the null return.
                return ProtectedData.Protect(Encoding.Unicode.GetBytes(value), GetRandomEntropy(), DataProtectionScope.LocalMachine);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in EncryptString: " + e.Message, DebugLog.IndentType.None);
                }
            }
            return null;
        }

        public static string DecryptString(byte[] data)
        {
            try
            {
                byte[] unprotectedData = null;

                // Null or zero-length input skips Unprotect and falls through to the empty-string
                // return.
                if ((data != null) && (data.Length > 0))
                {
                    unprotectedData = ProtectedData.Unprotect(data, GetRandomEntropy(), DataProtectionScope.LocalMachine);
                }

                if ((unprotectedData != null) && (unprotectedData.Length > 0))
                {
                    return Encoding.Unicode.GetString(unprotectedData);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in DecryptString: " + e.Message, DebugLog.IndentType.None);
                }
            }
            return String.Empty;          
        }

        /// <summary>
        /// Get the fixed entropy to encrypt with so that only
        /// the code that knows this can decrypt it
        /// </summary>
        /// <returns>entropy bytes</returns>
        private static byte[] GetRandomEntropy()
        {
            // Must return the same bytes on every call, because Unprotect succeeds only with the
            // entropy that Protect used.
            return Encoding.ASCII.GetBytes("ENTROPY_PLACEHOLDER");
        }
    }
}
