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
        /// Constructing this parser loads the embedded configuration when the class is first used.
        /// </summary>
        private static ConfigParser configParser = new ConfigParser();

        #region Checker    
        /// <summary>
        /// Cached per country; ConfigParser.CountryCode clears these values through ClearCache.
        /// </summary>
        private static bool? _isValidContry = null;

        private static bool? _isAPJContry = null;

        private static bool? _isAPJContryForR6 = null;

        private static bool? _isLAContryForR6 = null;

        public static void ClearCache()
        {
            _isValidContry = null;
            _isAPJContry = null;
            _isAPJContryForR6 = null;
            _isLAContryForR6 = null;
        }

        public static bool IsEOLOnly()
        {
            // This checks SystemInfo directly and bypasses the config.
            return SystemInfo.CountryCode == "ZA"; //Only EOL message needs to be shown for pooled Countries
        }

        public static bool IsCountryForR6()
        {
            // The trailing SimulateR6 forces true regardless of country.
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
            if (!string.IsNullOrEmpty(countryCode))
            {
                // Must be one of the comma-separated codes of the list.
                return Array.IndexOf(configParser.AllValidCountry.Split(','), countryCode) >= 0;//used for myRegion
            }
            else
            {
                if (_isValidContry.HasValue)
                {
                    return _isValidContry.Value;
                }
                else
                {
                    // Each region check stops at the first true result.
                    _isValidContry = configParser.IsItemValid("ValidNACountry") || configParser.IsItemValid("ValidLACountry") ||
                       configParser.IsItemValid("ValidEMEACountry") || configParser.IsItemValid("ValidAPJCountry");
                    return _isValidContry.Value;
                }
            }
        }

        public static bool IsAPJCountry()
        {
            if (_isAPJContry.HasValue)
            {
                return _isAPJContry.Value;
            }
            else
            {
                _isAPJContry = configParser.IsItemValid("ValidAPJCountry");
                return _isAPJContry.Value;
            }
        }

        public static bool IsAPJCountryForR6()
        {
            if (_isAPJContryForR6.HasValue)
            {
                return _isAPJContryForR6.Value;
            }
            else
            {
                _isAPJContryForR6 = configParser.IsItemValid("ValidAPJR6Country");
                return _isAPJContryForR6.Value;
            }
        }

        /// <summary>
        /// The result is not cached because it depends on the product line. Passing a line also
        /// updates the parser's shared ProductLineCode.
        /// </summary>
        public static bool IsAPJPrinter(string produceLineCode)
        {
            if (!IsAPJCountryForR6())
            {
                return false;
            }

            // Printers without YMD are offered only to users who have opted in.
            if (ProductLines.IsPrinterNoYMD(produceLineCode) && !Common.OptedIn)
            {
                return false;
            }

            return configParser.IsItemValid("ValidAPJPrinter", produceLineCode);
        }

        public static bool IsLACountryForR6()
        {
            if (_isLAContryForR6.HasValue)
            {
                return _isLAContryForR6.Value;
            }
            else
            {
                _isLAContryForR6 = configParser.IsItemValid("ValidLAR6Country");
                return _isLAContryForR6.Value;
            }
        }

        public static bool IsLAPrinter(string produceLineCode)
        {
            if (!IsLACountryForR6())
            {
                return false;
            }

            if (ProductLines.IsPrinterNoYMD(produceLineCode) && !Common.OptedIn)
            {
                return false;
            }

            return configParser.IsItemValid("ValidLAPrinter", produceLineCode);
        }
        #endregion
    }
}
