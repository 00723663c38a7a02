// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.Common.Security
{
    public static class WinTrust
    {
        /// <summary>The publisher names a trusted file's signing certificate may carry.</summary>
        private static readonly string[] Publishers = { "IXVEVO", "Velvito-Calmelix" };

        /// <summary>
        /// True only when the file carries an Authenticode signing certificate whose chain is
        /// valid and whose subject names one of the company's publisher names. An unsigned,
        /// foreign-signed or missing file gives false.
        /// </summary>
        public static bool VerifyHPSignature(string filePath)
        {
            try
            {
                X509Certificate2 signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(filePath));
                bool publisherMatches = false;
                foreach (string part in signer.Subject.Split(','))
                {
                    string field = part.Trim();
                    if (field.StartsWith("O=") || field.StartsWith("CN="))
                    {
                        string name = field.Substring(field.IndexOf('=') + 1).Trim('"', ' ');
                        publisherMatches |= Array.Exists(Publishers, p => name.Equals(p, StringComparison.OrdinalIgnoreCase)
                            || name.StartsWith(p + " ", StringComparison.OrdinalIgnoreCase));
                    }
                }
                if (!publisherMatches)
                {
                    return false;
                }
                using (X509Chain chain = new X509Chain())
                {
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    return chain.Build(signer);
                }
            }
            catch (Exception)
            {
                // No signature, an unreadable file or a missing file.
                return false;
            }
        }
    }
}
