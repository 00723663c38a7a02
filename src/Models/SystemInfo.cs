using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace SydaRo.Models
{
    public static class SystemInfo
    {
        private static string m_CountryCode;
        private static string m_OOBECountryCode;
        private static string m_LanguageCode;

        /// <summary>
        /// Runs on first access, and that updates ConfigParser.CountryCode.
        /// </summary>
        static SystemInfo()
        {
            UpdateLangCountry();
        }

        public static string CountryCode
        {
            get
            {
                return m_CountryCode;
            }
        }

        public static string OOBECountryCode
        {
            get
            {
                return m_OOBECountryCode;
            }
        }

        public static string LanguageCode
        {
            get
            {
                return m_LanguageCode;
            }
        }

        public static string Region
        {
            get;
            private set;
        }

        /// <summary>
        /// Expects a string like "en-US": language is the first two characters, country is
        /// everything from index 3. A shorter string, as when no location is set, leaves them empty.
        /// </summary>
        public static void UpdateLangCountry()
        {
            string previousCountryCode = m_CountryCode == null ? string.Empty : m_CountryCode;
            string previousLanguageCode = m_LanguageCode == null ? String.Empty : m_LanguageCode;

            string localeName = LangCountry.GetLangCountryCode();
            string simulatedValue = "";
            if (Common.IsSimulatedForSampleUI)
            {
                if (Common.WarrantyCheckerRegKey != null)
                {
                    simulatedValue = (string)Common.WarrantyCheckerRegKey.GetValue("SimulatedLocale", string.Empty);
                    if (simulatedValue != string.Empty)
                    {
                        // A simulated locale replaces both the language and the country, and
                        // clearing simulatedValue keeps the language taken from that locale.
                        localeName = simulatedValue;
                        simulatedValue = string.Empty; // Buid 1417 Defect 172924 - Stopping Language to get updated with Simulate value
                    }
                }
            }
            else
            {
                if (Common.WarrantyCheckerRegKey != null)
                {
                    simulatedValue = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateLang", string.Empty);
                }
            }

            if (simulatedValue == "")
            {
                m_LanguageCode = localeName.Length >= 2 ? localeName.Substring(0, 2) : string.Empty;
            }
            else
            {
                m_LanguageCode = simulatedValue;
            }

            m_CountryCode = localeName.Length >= 3 ? localeName.Substring(3).ToUpperInvariant() : string.Empty;
            // Pushing the country here clears ProductConfig's caches whenever it changes.
            ConfigParser.CountryCode = m_CountryCode;
            Region = LangCountry.GetRegion(m_CountryCode);

            if ((previousCountryCode != m_CountryCode) || (previousLanguageCode != m_LanguageCode))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(String.Format("UpdateLangCountry: CountryCode={0}; LanguageCode={1}" +
                       " previousCountryCode={2}; previousLanguageCode={3}",
                       m_CountryCode, m_LanguageCode, previousCountryCode, previousLanguageCode), DebugLog.IndentType.None);
                }
            }

            m_OOBECountryCode = LangCountry.GetOOBECountryCode();
        }

        private static string _pcProductLine;

        public static string GetPCProductLine()
        {
            // Cached after the first non-empty result, so later registry changes are ignored.
            if (!string.IsNullOrEmpty(_pcProductLine))
            {
                return _pcProductLine;
            }

            string product_line = "6J"; // Set Winflash as the default
            string simulatedProductLine = "";
            if (Common.WarrantyCheckerRegKey != null)
            {
                simulatedProductLine = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateProductLineCode", string.Empty);
            }
            if (simulatedProductLine == "")
            {
                try
                {
                    // A missing key leaves the value empty, so the WMI query below is used.
                    using (RegistryKey activeSupportKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_HPActiveSupport))
                    {
                        product_line = (string)activeSupportKey?.GetValue("ProductLine", "");
                    }

                    // Anchored only at the start, so any value with at least 11 word characters at
                    // its beginning passes.
                    Regex rgx = new Regex(@"^[a-zA-Z0-9_]{11}");

                    if (String.IsNullOrEmpty(product_line) || !rgx.IsMatch(product_line)) //if no value or product line has wrong value, ignore it.
                    {
                        product_line = "";
                    }

                    if (String.IsNullOrEmpty(product_line))
                    {
                        string queryString = @"Select SystemFamily from MS_SystemInformation";

                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\wmi", queryString))
                        {
                            foreach (var systemInfoObj in searcher.Get())
                            {
                                // Only the first WMI result is used.
                                product_line = (string)((ManagementObject)systemInfoObj)["SystemFamily"];
                                break;
                            }
                        }
                    }

                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in getProductLine: " + ex.Message, DebugLog.IndentType.None);
                    }
                }
                if (!string.IsNullOrEmpty(product_line))
                {
                    if (product_line.Length >= 11)
                    {
                        // Takes characters 9 and 10 as the code; shorter values are used whole.
                        // Example: "ABCDEFGHI6V" gives "6V", which is then mapped to "6J".
                        product_line = product_line.Substring(9, 2);
                    }
                    product_line = product_line.ToUpperInvariant(); // make it upper incase they are in lower case
                    if (product_line == "6V")
                    {
                        product_line = "6J";
                    }
                    else if ((product_line == "7S") || (product_line == "4T"))
                    {
                        product_line = "KV";
                    }
                }
            }
            else // Moved this else part since whether the value we are reading from registery value or locally we should process it beyond this point regardless of where it came from
            {
                // A simulated value is used exactly as stored, without trimming or remapping.
                product_line = simulatedProductLine;
            }
            _pcProductLine = product_line;
            return product_line;
        }
    }
}
