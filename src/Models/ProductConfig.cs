/*
 * Answers region and printer eligibility questions by asking one shared ConfigParser whether named
 * items of its embedded XML match the current country or product line. Per-country answers are
 * cached in nullable fields, and ConfigParser's CountryCode setter calls ClearCache whenever the
 * country changes, so cached values follow the current country. Printer checks are not cached
 * because they depend on the product line passed in. IsEOLOnly and IsCountryForR6 also read
 * SystemInfo directly.
 */
using System;
using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// This class is used to check the Country Code and Product Line Code is match or not
    /// Also record the Country & Prod LN code’s supported offer info
    /// </summary>
    public static class ProductConfig
    {
        /// <summary>
        /// Constructing the parser loads the embedded XML into its shared document the first time a
        /// ConfigParser is created.
        /// </summary>
        private static ConfigParser configParser = new ConfigParser();

        #region Checker    
        /// <summary>
        /// Null means not computed yet for the current country; ClearCache resets all four caches
        /// to null.
        /// </summary>
        private static bool? _isValidCountry = null;

        private static bool? _isAPJCountry = null;

        private static bool? _isAPJCountryForR6 = null;

        private static bool? _isLACountryForR6 = null;

        public static void ClearCache()
        {
            _isValidCountry = null;
            _isAPJCountry = null;
            _isAPJCountryForR6 = null;
            _isLACountryForR6 = null;
        }

        public static bool IsEOLOnly()
        {
            return SystemInfo.CountryCode == "ZA"; //Only EOL message needs to be shown for pooled Countries
        }

        public static bool IsCountryForR6()
        {
            // Example: CountryCode "TR" in region "EMEA" fails the EMEA clause but still returns
            // true if the LA or APJ R6 item matches, and SimulateR6 alone makes the result true
            // for any country.
            return (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA" ||   // North America
                    ((SystemInfo.Region == "EMEA") && (SystemInfo.CountryCode != "TR")) || // EMEA except Turkey
                    IsLACountryForR6() || IsAPJCountryForR6()) || Common.SimulateR6;
        }

        /// <summary>
        /// Returns true only when R6 is simulated
        /// </summary>
        /// <returns></returns>
        public static bool IsCountryForR6ExcludedForNonHP()
        {
            return Common.SimulateR6;
        }

        public static bool IsValidCountryForOffers(string countryCode = "")
        {
            // An explicit code is matched exactly and case-sensitively against the comma-split
            // list and is not cached; with a list of "US,CA", "CA" gives true but "ca" gives
            // false, and a list written "US, CA" would hold " CA", which "CA" does not match.
            if (!string.IsNullOrEmpty(countryCode))
            {
                // Must be one of the comma-separated codes of the list.
                return Array.IndexOf(configParser.AllValidCountry.Split(','), countryCode) >= 0;//used for myRegion
            }
            else
            {
                if (_isValidCountry.HasValue)
                {
                    return _isValidCountry.Value;
                }
                else
                {
                    // The || chain checks the regions in order and stops at the first match; the
                    // combined answer is cached until ClearCache.
                    _isValidCountry = configParser.IsItemValid("ValidNACountry") || configParser.IsItemValid("ValidLACountry") ||
                       configParser.IsItemValid("ValidEMEACountry") || configParser.IsItemValid("ValidAPJCountry");
                    return _isValidCountry.Value;
                }
            }
        }

        public static bool IsAPJCountry()
        {
            if (_isAPJCountry.HasValue)
            {
                return _isAPJCountry.Value;
            }
            else
            {
                _isAPJCountry = configParser.IsItemValid("ValidAPJCountry");
                return _isAPJCountry.Value;
            }
        }

        public static bool IsAPJCountryForR6()
        {
            if (_isAPJCountryForR6.HasValue)
            {
                return _isAPJCountryForR6.Value;
            }
            else
            {
                _isAPJCountryForR6 = configParser.IsItemValid("ValidAPJR6Country");
                return _isAPJCountryForR6.Value;
            }
        }

        public static bool IsAPJPrinter(string productLineCode)
        {
            // The country must pass the APJ R6 check first; product lines that IsPrinterNoYMD
            // reports are then rejected unless the user has opted in.
            if (!IsAPJCountryForR6())
            {
                return false;
            }

            if (ProductLines.IsPrinterNoYMD(productLineCode) && !Common.OptedIn)
            {
                return false;
            }

            // A non-empty productLineCode is stored in ConfigParser.ProductLineCode before the
            // item is checked, so it stays set for later checks.
            return configParser.IsItemValid("ValidAPJPrinter", productLineCode);
        }

        public static bool IsLACountryForR6()
        {
            if (_isLACountryForR6.HasValue)
            {
                return _isLACountryForR6.Value;
            }
            else
            {
                _isLACountryForR6 = configParser.IsItemValid("ValidLAR6Country");
                return _isLACountryForR6.Value;
            }
        }

        public static bool IsLAPrinter(string productLineCode)
        {
            if (!IsLACountryForR6())
            {
                return false;
            }

            if (ProductLines.IsPrinterNoYMD(productLineCode) && !Common.OptedIn)
            {
                return false;
            }

            // Mirrors IsAPJPrinter with the LA country and printer items.
            return configParser.IsItemValid("ValidLAPrinter", productLineCode);
        }
        #endregion
    }
}
