// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Linq;

namespace IXVEVO.SupportFramework.Common.Security
{
    /// <summary>
    /// Checks text before it is handed to Process.Start.
    /// </summary>
    public static class FieldValidator
    {
        /// <summary>
        /// True for an absolute http or https URL with a host, optionally with a query, that holds
        /// no white space, control characters, quotes or angle brackets.
        /// </summary>
        public static bool IsValidURLWithQuery(string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || url.Any(c => char.IsWhiteSpace(c) || char.IsControl(c) || "\"<>".IndexOf(c) >= 0))
            {
                return false;
            }
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp)
                && !string.IsNullOrEmpty(uri.Host);
        }
    }
}
