// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace IXVEVO.SupportFramework.Common.Security
{
    public static class WinTrust
    {
        /// <summary>The publisher names a trusted file's signing certificate may carry.</summary>
        private static readonly string[] Publishers = { "IXVEVO", "Velvito-Calmelix" };

        /// <summary>WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy.</summary>
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [In] ref Guid pgActionID, [In] ref WinTrustData pWVTData);

        /// <summary>
        /// True only when Windows verifies the file's embedded Authenticode signature (the content
        /// matches it and the signing chain is trusted, judged at the signature's time stamp) and
        /// the signer's subject names one of the company's publisher names. Revocation is not
        /// checked and no URL is fetched, so no network is needed. An unsigned, foreign-signed,
        /// altered or missing file gives false.
        /// </summary>
        public static bool VerifyHPSignature(string filePath)
        {
            IntPtr fileInfo = IntPtr.Zero;
            try
            {
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
                Marshal.StructureToPtr(new WinTrustFileInfo { cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo)), pcwszFilePath = filePath }, fileInfo, false);
                WinTrustData data = new WinTrustData
                {
                    cbStruct = (uint)Marshal.SizeOf(typeof(WinTrustData)),
                    dwUIChoice = 2,             // WTD_UI_NONE
                    fdwRevocationChecks = 0,    // WTD_REVOKE_NONE
                    dwUnionChoice = 1,          // WTD_CHOICE_FILE
                    pFile = fileInfo,
                    dwStateAction = 0,          // WTD_STATEACTION_IGNORE
                    dwProvFlags = 0x10 | 0x1000 // WTD_REVOCATION_CHECK_NONE, WTD_CACHE_ONLY_URL_RETRIEVAL
                };
                Guid action = GenericVerifyV2;
                if (WinVerifyTrust(new IntPtr(-1), ref action, ref data) != 0)
                {
                    return false;
                }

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
                return publisherMatches;
            }
            catch (Exception)
            {
                // No wintrust.dll, an unreadable file or a missing file.
                return false;
            }
            finally
            {
                if (fileInfo != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
                    Marshal.FreeHGlobal(fileInfo);
                }
            }
        }
    }
}
