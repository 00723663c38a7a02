/*
 * Works out the user's country, language and sales region, and maps between them. It reads Windows
 * geographic settings through kernel32, reads the Geo key of the system account in the registry,
 * and parses two XML files embedded in the assembly. GetRegion, when no country is passed, calls
 * GetLangCountryCode and sorts the country part of the returned tag into NA, LA, EMEA, APJ or WW.
 * GetProductRegionCodesForCountry and GetLocalizedCountryName load their embedded XML on first use
 * and keep the result in static fields, so later calls reuse it. The other methods are switch
 * tables: country to translation file code, country to default language, registry Nation value to
 * ISO 3166 code, and a small remap of the system language code.
 */
using SydaRo.Models;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;


namespace SydaRo.Utils
{
    /// <summary>
    /// Every member is static, and the class holds no instance state. The static caches declared
    /// below are shared by all callers.
    /// </summary>
    public class LangCountry
    {
        //To label the GEO enum constants

        #region Constants

        const int GEO_NATION = 0x0001;
        const int GEO_LATITUDE = 0x0002;
        const int GEO_LONGITUDE = 0x0003;
        //GEO_ISO2: use two- letter abbreviation form ISO 3166
        const int GEO_ISO2 = 0x0004; /* two letter ISO country code*/
        const int GEO_ISO3 = 0x0005;
        /// <summary>
        /// GEO_RFC1766 is the only GEOTYPE this class passes to GetGeoInfo. It asks for a
        /// language-country tag, which GetLangCountryCode then reads.
        /// </summary>
        const int GEO_RFC1766 = 0x0006;

        const int GEO_LCID = 0x0007;

        /// <summary>
        /// This is the class passed to GetUserGeoID, so the ID returned is the user's location at
        /// nation level.
        /// </summary>
        const int GEOCLASS_NATION = 16; //   default

        const int GEO_FRIENDLYNAME = 8;

        const int GEO_OFFICIALNAME = 9;

        const int GEO_TIMEZONES = 0x000A;

        const int GEO_OFFICIALLANGUAGES = 0x000B;  /* OfficialLanguages*/


        const int GEOCLASS_REGION = 14;
        const int GEOID_NOT_AVAILABLE = -1;

        #endregion
        #region Kernel32 functions

        /// <summary>
        /// Returns the geographic ID of the user's location for the given class. GetLangCountryCode
        /// passes the result directly as GetGeoInfo's geoid argument.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        static extern int GetUserGeoID(int geoclass);

        //To return the GEO-information such as getting the language or form from geographical locations
        #region To determine GEO-Information

        [DllImport("Kernel32.dll", EntryPoint = "GetGeoInfoA", CharSet = CharSet.Auto)]
        static extern int GetGeoInfo(
        int geoid,
        int GeoType,
        [MarshalAs(UnmanagedType.LPStr)]
        StringBuilder lpGeoData,
        int cchData,
        int langid);


        #endregion
        #endregion

        #region get ISO 3166 country code
        //Get Language Code from Native Language Support			
        public static string GetLangCountryCode()
        {
            // This capacity must be at least the cchData value of 64 passed below, because that
            // count tells GetGeoInfo how many characters it may write into the builder.
            StringBuilder str = new StringBuilder(64);
            // GEO_RFC1766 yields a tag such as "en-us". Its country part is read by GetRegion,
            // which assumes a two-letter language prefix.
            GetGeoInfo(GetUserGeoID(GEOCLASS_NATION), GEO_RFC1766, str, 64, System.Globalization.CultureInfo.CurrentUICulture.LCID);
            // The count returned by GetGeoInfo is not read, so the builder's text is the whole
            // result. Trim removes surrounding whitespace and ToLowerInvariant fixes the case, so
            // "EN-US" becomes "en-us". GetRegion upper-cases the country part again before
            // matching it.
            string langCountry = str.ToString().Trim().ToLowerInvariant();
            str = null;
            return langCountry;
        }
        #endregion

        #region Region Code Mapping

        /// <summary>
        /// Get Region code for current country
        /// </summary>
        /// <returns>Region Code string for current country</returns>
        public static string GetRegion(string countryCode = "")
        {
            // A country passed in by the caller must already be two upper-case letters, because
            // the switch below compares case-sensitively: "us" falls to the default and gives
            // "WW". A null argument also skips this branch, matches no case and gives "WW".
            if (countryCode == string.Empty)
            {
                // Substring(3) skips the language prefix and hyphen. For example "en-us" gives
                // "us", then "US". A tag shorter than three characters, as when no location is
                // set, gives no country and so "WW".
                string langCountry = LangCountry.GetLangCountryCode();
                countryCode = langCountry.Length >= 3 ? langCountry.Substring(3).ToUpperInvariant() : string.Empty;
            }
            string regionCode = null;
            // Each listed country maps to one of four region buckets. Any code not listed,
            // including an empty one, gives "WW". For example, "CA" gives "NA", "ZA" gives "EMEA"
            // and "AU" gives "APJ".
            switch (countryCode)
            {
                case "US":
                case "CA":
                    regionCode = "NA";
                    break;
                case "AR":
                case "BR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                    regionCode = "LA";
                    break;
                case "GB":
                case "IE":
                case "AT":
                case "BE":
                case "CH":
                case "DE":
                case "DK":
                case "ES":
                case "FI":
                case "FR":
                case "IT":
                case "NL":
                case "PL":
                case "PT":
                case "SE":
                case "TR":
                case "NO":
                case "ZA":
                    regionCode = "EMEA";
                    break;
                case "SG":
                case "MY":
                case "HK":
                case "CN":
                case "JP":
                case "KR":
                case "IN":
                case "TH":
                case "AU":
                case "ID":
                    regionCode = "APJ";
                    break;
                default:
                    regionCode = "WW";
                    break;
            }
            // Never null, since every path through the switch assigns a value.
            return regionCode;
        }

        #endregion



        #region Product Region Code Mapping
        /// <summary>
        /// Holds the result of GetProductRegionCodesForCountry. Both fields start as empty strings
        /// rather than null, so callers can test them with string checks and need no null guard.
        /// </summary>
        public class RegionInfo
        {
            /// <summary>
            /// Filled as a list that starts with a comma. Each matching Country node adds "," and
            /// its RegionCodes text, so two nodes with "A" and "B" give ",A,B". When nothing
            /// matches it stays empty.
            /// </summary>
            public string ProductRegionCodes;
            /// <summary>
            /// The Region text of the first Country node whose Code equals the requested country.
            /// Stays empty when no such node exists.
            /// </summary>
            public string CountryRegion;
            public RegionInfo()
            {
                ProductRegionCodes = string.Empty;
                CountryRegion = string.Empty;
            }
        }

        /// <summary>
        /// The last result built. It is paired with RegionInfoCountry, which records the country it
        /// was built for.
        /// </summary>
        static RegionInfo RegionInfoObj;
        /// <summary>
        /// The country the cache was last built for. It is compared with !=, which is ordinal and
        /// case-sensitive, so "us" and "US" count as different countries and each one triggers a
        /// fresh lookup.
        /// </summary>
        static string RegionInfoCountry;

        /// <summary>
        /// Get Product Region code for current country
        /// </summary>
        /// <returns>Product Region Code for current country</returns>
        public static LangCountry.RegionInfo GetProductRegionCodesForCountry(string country)
        {
            // The result is cached for the country passed, and looked up again for another one.
            if (RegionInfoObj == null || RegionInfoCountry != country)
            {
                // Recorded before the load, so it names the country of this attempt even if the
                // load below throws.
                RegionInfoCountry = country;
                try
                {
                    // The mapping XML is parsed again each time the cache misses. Only the
                    // resulting RegionInfo is kept, not the document.
                    XmlDocument RegionMappingFile = new XmlDocument();

                    // GetExecutingAssembly returns the assembly that contains this class, so the
                    // resource must be embedded in that same assembly.
                    var assembly = Assembly.GetExecutingAssembly();
                    // The stream can be disposed as soon as Load returns, because XmlDocument
                    // reads the whole stream into memory.
                    using (Stream mappingStream = assembly.GetManifestResourceStream("SydaRo.Resources.RegionCodeMappings.xml"))
                    {
                        RegionMappingFile.Load(mappingStream);
                    }

                    // The new object replaces the cache before any lookup, so a country with no
                    // entry still caches an empty RegionInfo and does not cache null.
                    RegionInfoObj = new RegionInfo();
                    // The XPath selects a Country child of the root whose Code child's text equals
                    // the country, for example Country[Code='DE']. SelectSingleNode takes the
                    // first such node in document order.
                    XmlNode CountryRegion = RegionMappingFile.DocumentElement.SelectSingleNode("Country[Code='" + country + "']");
                    if (CountryRegion != null)
                    {
                        // This expects the matched Country to have a Region child. If it has none,
                        // SelectSingleNode returns null, reading InnerText throws, and the catch
                        // below handles the exception.
                        RegionInfoObj.CountryRegion = CountryRegion.SelectSingleNode("Region").InnerText;
                    }
                    // With no region there is nothing to collect, so ProductRegionCodes stays
                    // empty.
                    if (!string.IsNullOrEmpty(RegionInfoObj.CountryRegion))
                    {
                        // Finds every Country that shares the region, the requested one included,
                        // so the result joins the codes of all countries in that region.
                        XmlNodeList ProductRegionCodeList = RegionMappingFile.DocumentElement.SelectNodes("Country[Region='" + RegionInfoObj.CountryRegion + "']");
                        foreach (XmlNode currRegionCode in ProductRegionCodeList)
                        {
                            // Each matched entry must have a RegionCodes child. An entry without
                            // one throws here, and the cached object keeps whatever was appended
                            // before it.
                            RegionInfoObj.ProductRegionCodes += "," + currRegionCode.SelectSingleNode("RegionCodes").InnerText;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged only when debug logging is on. The method then returns
                    // whatever RegionInfoObj holds, which is null if the very first load fails.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in GetProductRegionCodesForCountry: " + ex.Message);
                    }
                }
            }
            // Every cache hit returns the same object, so a caller that edits its fields changes
            // what later callers receive.
            return RegionInfoObj;
        }

        #endregion

        #region Localized Country Names
        /// <summary>
        /// The country-name document, loaded on first use. Nothing in this class clears it, so it
        /// stays for the rest of the process once set.
        /// </summary>
        static XmlDocument countryNamesXmlDoc;

        /// <summary>
        /// Get Localized country name using xml file.
        /// </summary>
        /// <returns>Country Name string for country code</returns>
        public static string GetLocalizedCountryName(string countryCode, string languageCode)
        {
            // Checking that countryNamesXmlDoc is empty 
            if (countryNamesXmlDoc == null)
            {
                countryNamesXmlDoc = new XmlDocument();
                // Because the document is cached, this message is written at most once per
                // process.
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("loading country names from xml");
                }

                var assembly = Assembly.GetExecutingAssembly();
                // Nothing in this method catches exceptions, so an error while loading this
                // resource, or while evaluating a lookup below, goes straight to the caller.
                countryNamesXmlDoc.Load(assembly.GetManifestResourceStream("SydaRo.Resources.Strings.CountryNames.xml"));
            }
            //Assigning the current language name to the variable langLocaleName
            var langLocaleName = System.Globalization.CultureInfo.CurrentUICulture.Name;
            string langLocaleCountryCode;


            // If the language code is zh or the current UI culture is pt-BR, the current culture name is used, otherwise language and country code are combined
            langLocaleCountryCode = languageCode + "-" + countryCode;
            // Chinese, or a UI culture of pt-BR, uses the full UI culture name for the lookup. For
            // example, languageCode "zh" with UI culture "zh-TW" looks up "zh-TW" whatever
            // countryCode is. On this branch the Catalan, Basque and Galician remap below is not
            // applied.
            if (languageCode == "zh" || langLocaleName == "pt-BR")
                langLocaleCountryCode = langLocaleName;
            else
            {
                // Catalan, Basque and Galician fall back to Spanish (es)
                if (languageCode == "ca" || languageCode == "eu" || languageCode == "gl")  // For Catalan, BASQUE and GALICIAN languages, Use Spanish data.
                    languageCode = "es";

                // Example: ("ES", "ca") becomes "es-ES". The remapped languageCode is also used by
                // the first fallback below, so it looks up "es" and not "ca".
                langLocaleCountryCode = languageCode + "-" + countryCode;
            }
            // select value pair of xml basedd on their country code
            XmlNode xmlNode = countryNamesXmlDoc.DocumentElement.SelectSingleNode(langLocaleCountryCode);
            // If xmlNode is null, then return only language code country name that is present in xml for a particular language code as per langLocalCountryCode is not found in xml
            if (xmlNode == null)
            {
                // Second try is the element for the language alone, for example "fr" when no
                // "fr-BE" element exists. The lookup depends on the root having child elements
                // named by locale.
                xmlNode = countryNamesXmlDoc.DocumentElement.SelectSingleNode(languageCode);
            }
            if (xmlNode == null)
            {
                // The last language fallback is the English block, used when neither the combined
                // code nor the language has an element.
                xmlNode = countryNamesXmlDoc.DocumentElement.SelectSingleNode("en");
            }
            if (xmlNode != null)
            {
                // Inside the chosen language block, each country is a child element named by its
                // code. So ("fr", "DE") reads the text of the DE element in the fr-DE block, or in
                // the fr block if there is no fr-DE.
                XmlNode countryNode = xmlNode.SelectSingleNode(countryCode);
                if (countryNode != null)
                {
                    return countryNode.InnerText;
                }
            }
            // Returned when the chosen block has no element for the country code, and also when
            // not even an English block exists.
            return "United States";
        }
        #endregion

        #region Support Translation XML files

        /// <summary>
        /// Picks the language-country code for a translation XML file. The language is forced to
        /// one the country supports, and the country is sometimes replaced by the one whose file
        /// holds that language. Country labels are upper case and compared case-sensitively, so a
        /// lower-case code falls to the default "en-US".
        /// </summary>
        public static string getLangCountryCodeForTranslationXML(string countryCode, string languageCode)
        {
            // English returns before the switch for every country, so ("GB", "en") and ("CA",
            // "en") both give "en-US".
            if (languageCode == "en")
            {
                return "en-US";
            }
            switch (countryCode)
            {
                // These force English and keep the country, so ("US", "es") gives "en-US" and
                // ("ZA", "af") gives "en-ZA".
                case "US":
                case "ZA":
                    languageCode = "en";
                    break;
                // Canada keeps only French. Example: ("CA", "fr") gives "fr-FR", while ("CA",
                // "de") becomes English and gives "en-CA".
                case "CA":
                    if (!(languageCode == "en" || languageCode == "fr"))
                    {
                        languageCode = "en";
                    }
                    if (languageCode == "fr")
                    {
                        countryCode = "FR";
                    }
                    break;

                #region Languages -Spanish
                // All the listed Spanish-speaking countries, Spain included, share one file: any
                // non-English language becomes "es-ES", so ("MX", "fr") gives "es-ES".
                case "AR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                case "VE":
                case "ES":
                    if (!(languageCode == "es"))
                    {
                        languageCode = "es";
                    }
                    countryCode = "ES";
                    break;

                #endregion
                #region Languages -Brazil

                // Brazil keeps its own country code, so any non-English language gives "pt-BR".
                case "BR":
                    if (languageCode != "pt")
                    {
                        languageCode = "pt";
                    }
                    break;
                #endregion
                #region Languages -German
                // Austria shares Germany's file, so both give "de-DE" for any non-English
                // language.
                case "AT":
                case "DE":
                    countryCode = "DE";
                    languageCode = "de";
                    break;
                #endregion

                #region Multilanguage Belgium
                // Belgium uses the file of the country named after the language: ("BE", "fr")
                // gives "fr-FR" and ("BE", "de") gives "de-DE". Any other non-English language
                // falls to Dutch and gives "nl-NL".
                case "BE":
                    if (languageCode == "fr" || languageCode == "de" || languageCode == "nl")
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        languageCode = "nl";
                        countryCode = languageCode.ToUpper();
                    }
                    break;
                #endregion
                #region Multilanguage Switzerland
                // Switzerland works like Belgium, with Italian in place of Dutch and German as the
                // fallback: ("CH", "it") gives "it-IT" and ("CH", "es") gives "de-DE".
                case "CH":
                    if (languageCode == "fr" || languageCode == "de" || languageCode == "it")
                    {
                        countryCode = languageCode.ToUpper();
                    }
                    else
                    {
                        languageCode = "de";
                        countryCode = languageCode.ToUpper();
                    }
                    break;

                #endregion
                #region Languages- Danish

                // The countries from here to Turkey force their one language and keep their own
                // code. For example, ("DK", "de") gives "da-DK" and ("FI", "sv") gives "fi-FI".
                case "DK":
                    languageCode = "da";
                    break;
                #endregion
                #region Languages- Finland

                case "FI":
                    languageCode = "fi";
                    break;
                #endregion
                #region Languages - France

                case "FR":
                    languageCode = "fr";
                    break;

                #endregion
                #region Languages- Italian

                case "IT":
                    languageCode = "it";
                    break;
                #endregion
                #region Languages- Dutch

                case "NL":
                    languageCode = "nl";
                    break;
                #endregion
                #region Languages- POLAND

                case "PL":
                    languageCode = "pl";
                    break;

                #endregion
                #region Languages	Portugal

                case "PT":
                    languageCode = "pt";
                    break;
                #endregion
                #region Languages - Norway

                // Norway uses the code "nb", so it gives "nb-NO".
                case "NO":
                    languageCode = "nb";
                    break;
                #endregion
                #region Languages	Sweden

                case "SE":
                    languageCode = "sv";
                    break;
                #endregion
                #region Languages	Turkey

                case "TR":
                    languageCode = "tr";
                    break;

                #endregion	
                #region Languages - Chinese Simplified

                // China gives "zh-CN" for any non-English language.
                case "CN":
                    languageCode = "zh";
                    break;
                #endregion

                #region Languages- Hong Kong
                // Hong Kong: a language other than English becomes zh and the country is kept, so
                // ("HK", "fr") gives "zh-HK".
                case "HK":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        //Assigning countryCode as US indicates that there is 
                        //no existing XML for HK - en but an existing HK-en XML translations comes from en-US.xml
                        countryCode = "US";
                    }
                    else
                    {
                        languageCode = "zh";
                    }
                    break;
                #endregion
                #region Languages - Japanese

                // Japan and Korea give "ja-JP" and "ko-KR".
                case "JP":
                    languageCode = "ja";
                    break;

                #endregion
                #region Languages- KOREAN
                case "KR":
                    languageCode = "ko";
                    break;
                #endregion
                #region Languages - Thailand
                // Thailand: a language other than English becomes th, giving "th-TH".
                case "TH":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        //Assigning countryCode as US indicates that there is 
                        //no existing XML for TH - en but TH-en XML translations come from en-US.xml
                        countryCode = "US";
                    }
                    else
                    {
                        languageCode = "th";
                    }
                    break;
                #endregion
                #region Languages- Indonesia

                // Indonesia: a language other than English becomes id, giving "id-ID".
                case "ID":
                    if (languageCode == "en")
                    {
                        languageCode = "en";
                        //Assigning countryCode as US indicates that there is 
                        //no existing XML for ID - en but ID-en XML translations come from en-US.xml
                        countryCode = "US";
                    }
                    else
                    {
                        languageCode = "id";
                    }
                    break;
                #endregion
                // Every other country, and any country code not in upper case, gives "en-US"
                // whatever the language.
                default:
                    countryCode = "US";
                    languageCode = "en";
                    break;
            }

            // Every path gives a lower-case language and an upper-case country, because the
            // country either matched an upper-case case label or was replaced with one.
            return languageCode + "-" + countryCode;
        }

        #endregion

        #region Default language for country

        /// <summary>
        /// Picks the language to assume for a country. The table mostly agrees with the languages
        /// that getLangCountryCodeForTranslationXML forces. Switzerland differs: it defaults to
        /// "fr" here, and passing that on gives "fr-FR", although that method falls back to German
        /// for Swiss languages it does not list.
        /// </summary>
        public static string getDefaultLanguageForCountry(string countryCode)
        {
            // This first value only matters if no path assigns one. In fact the switch assigns on
            // every path, and unknown or lower-case codes reach the default "en".
            string defaultLanguageToSet = "en";
            switch (countryCode)
            {
                #region Languages - US, Canada, Ireland, UK, Australia, Singapore, Malaysia, India, South Africa
                // The English-speaking countries listed here give the same "en" as the default, so
                // they do not change any result.
                case "US":
                case "CA":
                case "IE":
                case "GB":
                case "AU":
                case "SG":
                case "MY":
                case "IN":
                case "ZA":
                    defaultLanguageToSet = "en";
                    break;
                #endregion
                #region Languages -Spanish

                case "AR":
                case "CL":
                case "CO":
                case "EC":
                case "MX":
                case "PE":
                case "VE":
                    defaultLanguageToSet = "es";
                    break;

                #endregion
                #region Languages -Brazil

                // Brazil and Portugal both give "pt". The translation mapping then separates them
                // as "pt-BR" and "pt-PT".
                case "BR":
                    defaultLanguageToSet = "pt";
                    break;
                #endregion
                #region Languages -German
                case "AT":
                case "DE":
                    defaultLanguageToSet = "de";
                    break;
                #endregion

                #region Multilanguage Belgium
                // Belgium defaults to Dutch, which matches the Belgian fallback in the translation
                // mapping.
                case "BE":
                    defaultLanguageToSet = "nl";
                    break;
                #endregion

                #region Languages- Danish

                case "DK":
                    defaultLanguageToSet = "da";
                    break;

                #endregion
                #region Multilanguage Spain
                case "ES":
                    defaultLanguageToSet = "es";
                    break;
                #endregion
                #region Multilanguage FInland

                case "FI":
                    defaultLanguageToSet = "fi";
                    break;

                #endregion
                #region Multilanguage Switzerland & France
                // Switzerland shares France's default, "fr".
                case "CH":
                case "FR":
                    defaultLanguageToSet = "fr";
                    break;
                #endregion

                #region Languages- Italian

                case "IT":
                    defaultLanguageToSet = "it";
                    break;
                #endregion

                #region Multilanguage Netherlands

                case "NL":
                    defaultLanguageToSet = "nl";
                    break;

                #endregion

                #region Languages - Polish

                case "PL":
                    defaultLanguageToSet = "pl";
                    break;
                #endregion

                #region Languages- Portugese or Portugal

                case "PT":
                    defaultLanguageToSet = "pt";
                    break;

                #endregion

                #region Languages- Swedish
                case "SE":
                    defaultLanguageToSet = "sv";
                    break;
                #endregion

                #region Languages - Turkish
                case "TR":
                    defaultLanguageToSet = "tr";
                    break;
                #endregion

                #region Languages- Chinese- Simplified

                case "CN":
                    defaultLanguageToSet = "zh";
                    break;

                #endregion
                #region Languages- Japanese
                case "JP":
                    defaultLanguageToSet = "ja";
                    break;
                #endregion
                #region Languages - Korean

                case "KR":
                    defaultLanguageToSet = "ko";
                    break;

                #endregion
                #region Languages- Hong Kong
                // Hong Kong defaults to "zh" like China. The translation mapping keeps the country
                // code, giving "zh-HK".
                case "HK":
                    defaultLanguageToSet = "zh";
                    break;
                #endregion
                #region Languages- Thailand
                case "TH":
                    defaultLanguageToSet = "th";
                    break;

                #endregion

                #region Languages- Norwegian
                // Norwegian is "nb" here, as it is in the translation mapping.
                case "NO":
                    defaultLanguageToSet = "nb";
                    break;
                #endregion
                default:
                    defaultLanguageToSet = "en";
                    break;
            }
            return defaultLanguageToSet;
        }
        #endregion

        /// <summary>
        /// Reads the Nation value from the LocalSystem account's profile (S-1-5-18) under
        /// HKEY_USERS, not from the current user's profile, and converts it to a two-letter country
        /// code.
        /// </summary>
        public static string GetOOBECountryCode()
        {
            object returnObject;
            // The using block disposes the key handle once the value has been read.
            using (RegistryKey geoKey = Registry.Users.OpenSubKey("S-1-5-18\\Control Panel\\International\\Geo"))
            {
                // A missing Nation value returns the supplied default "", which matches no case
                // and gives "WW".
                returnObject = geoKey.GetValue("Nation", "");
            }
            string returnValue;
            // The value is compared as text, so a string value and a numeric value with the same
            // decimal digits match the same case. Example: "244" returns "US" and "94" returns
            // "DE".
            switch (returnObject.ToString())
            {
                #region OOBE Country code to ISO 3166 country code mapping

                    // The cases are in no numeric order, so when adding a value, search for it by
                    // its text to avoid a duplicate label, which would not compile.
                    case "3":
                        returnValue = "AF";
                        break;
                    case "6":
                        returnValue = "AL";
                        break;
                    case "8":
                        returnValue = "AD";
                        break;
                    case "9":
                        returnValue = "AO";
                        break;
                    case "10":
                        returnValue = "AS";
                        break;
                    case "10028789":
                        returnValue = "AX";
                        break;
                    case "4":
                        returnValue = "DZ";
                        break;
                    case "15":
                        returnValue = "AI";
                        break;
                    case "2":
                        returnValue = "AG";
                        break;
                    case "11":
                        returnValue = "AR";
                        break;
                    case "7":
                        returnValue = "AM";
                        break;
                    case "1":
                        returnValue = "AW";
                        break;
                    case "12":
                        returnValue = "AU";
                        break;
                    case "14":
                        returnValue = "AT";
                        break;
                    case "5":
                        returnValue = "AZ";
                        break;
                    case "19":
                        returnValue = "BW";
                        break;
                    case "22":
                        returnValue = "BS";
                        break;
                    case "17":
                        returnValue = "BH";
                        break;
                    case "23":
                        returnValue = "BD";
                        break;
                    case "18":
                        returnValue = "BB";
                        break;
                    case "28":
                        returnValue = "BJ";
                        break;
                    case "29":
                        returnValue = "BY";
                        break;
                    case "21":
                        returnValue = "BE";
                        break;
                    case "24":
                        returnValue = "BZ";
                        break;
                    case "20":
                        returnValue = "BM";
                        break;
                    case "26":
                        returnValue = "BO";
                        break;
                    case "27":
                        returnValue = "MM";
                        break;
                    case "25":
                        returnValue = "BA";
                        break;
                    case "32":
                        returnValue = "BR";
                        break;
                    case "34":
                        returnValue = "BT";
                        break;
                    case "35":
                        returnValue = "BG";
                        break;
                    case "37":
                        returnValue = "BN";
                        break;
                    case "38":
                        returnValue = "BI";
                        break;
                    case "40":
                        returnValue = "KH";
                        break;
                    case "39":
                        returnValue = "CA";
                        break;
                    case "41":
                        returnValue = "TD";
                        break;
                    case "43":
                        returnValue = "CG";
                        break;
                    case "44":
                        returnValue = "CD";
                        break;
                    case "47":
                        returnValue = "KY";
                        break;
                    case "46":
                        returnValue = "CL";
                        break;
                    case "45":
                        returnValue = "CN";
                        break;
                    case "49":
                        returnValue = "CM";
                        break;
                    case "50":
                        returnValue = "KM";
                        break;
                    case "135":
                        returnValue = "CX";
                        break;
                    case "48":
                        returnValue = "CC";
                        break;
                    case "51":
                        returnValue = "CO";
                        break;
                    case "58":
                        returnValue = "CK";
                        break;
                    case "54":
                        returnValue = "CR";
                        break;
                    case "55":
                        returnValue = "CF";
                        break;
                    case "56":
                        returnValue = "CU";
                        break;
                    case "57":
                        returnValue = "CV";
                        break;
                    case "108":
                        returnValue = "HR";
                        break;
                    case "59":
                        returnValue = "CY";
                        break;
                    case "75":
                        returnValue = "CZ";
                        break;
                    case "61":
                        returnValue = "DK";
                        break;
                    case "62":
                        returnValue = "DJ";
                        break;
                    case "63":
                        returnValue = "DM";
                        break;
                    case "65":
                        returnValue = "DO";
                        break;
                    case "66":
                        returnValue = "EC";
                        break;
                    case "67":
                        returnValue = "EG";
                        break;
                    case "69":
                        returnValue = "GQ";
                        break;
                    case "71":
                        returnValue = "ER";
                        break;
                    case "72":
                        returnValue = "SV";
                        break;
                    case "73":
                        returnValue = "ET";
                        break;
                    case "70":
                        returnValue = "EE";
                        break;
                    case "78":
                        returnValue = "FJ";
                        break;
                    case "77":
                        returnValue = "FI";
                        break;
                    case "80":
                        returnValue = "FM";
                        break;
                    case "81":
                        returnValue = "FO";
                        break;
                    case "84":
                        returnValue = "FR";
                        break;
                    case "76":
                        returnValue = "GF";
                        break;
                    case "86":
                        returnValue = "GM";
                        break;
                    case "87":
                        returnValue = "GA";
                        break;
                    case "88":
                        returnValue = "GE";
                        break;
                    case "94":
                        returnValue = "DE";
                        break;
                    case "89":
                        returnValue = "GH";
                        break;
                    case "98":
                        returnValue = "GR";
                        break;
                    case "90":
                        returnValue = "GI";
                        break;
                    case "91":
                        returnValue = "GD";
                        break;
                    case "93":
                        returnValue = "GL";
                        break;
                    case "96":
                        returnValue = "GP";
                        break;
                    case "99":
                        returnValue = "GT";
                        break;
                    case "100":
                        returnValue = "GN";
                        break;
                    case "101":
                        returnValue = "GY";
                        break;
                    case "103":
                        returnValue = "HT";
                        break;
                    case "106":
                        returnValue = "HN";
                        break;
                    case "104":
                        returnValue = "HK";
                        break;
                    case "109":
                        returnValue = "HU";
                        break;
                    case "110":
                        returnValue = "IS";
                        break;
                    case "113":
                        returnValue = "IN";
                        break;
                    case "114":
                        returnValue = "IO";
                        break;
                    case "111":
                        returnValue = "ID";
                        break;
                    case "116":
                        returnValue = "IR";
                        break;
                    case "119":
                        returnValue = "CI";
                        break;
                    case "121":
                        returnValue = "IQ";
                        break;
                    case "68":
                        returnValue = "IE";
                        break;
                    case "117":
                        returnValue = "IL";
                        break;
                    case "118":
                        returnValue = "IT";
                        break;
                    case "124":
                        returnValue = "JM";
                        break;
                    case "122":
                        returnValue = "JP";
                        break;
                    case "126":
                        returnValue = "JO";
                        break;
                    case "137":
                        returnValue = "KZ";
                        break;
                    case "129":
                        returnValue = "KE";
                        break;
                    case "131":
                        returnValue = "KP";
                        break;
                    case "133":
                        returnValue = "KI";
                        break;
                    case "134":
                        returnValue = "KR";
                        break;
                    case "136":
                        returnValue = "KW";
                        break;
                    case "130":
                        returnValue = "KG";
                        break;
                    case "138":
                        // Here "LA" is a country code. GetRegion also returns "LA", as a region
                        // name, so results of the two methods must not be mixed.
                        returnValue = "LA";
                        break;
                    case "140":
                        returnValue = "LV";
                        break;
                    case "139":
                        returnValue = "LB";
                        break;
                    case "141":
                        returnValue = "LT";
                        break;
                    case "142":
                        returnValue = "LR";
                        break;
                    case "145":
                        returnValue = "LI";
                        break;
                    case "146":
                        returnValue = "LS";
                        break;
                    case "147":
                        returnValue = "LU";
                        break;
                    case "148":
                        returnValue = "LY";
                        break;
                    case "151":
                        returnValue = "MO";
                        break;
                    case "149":
                        returnValue = "MG";
                        break;
                    case "167":
                        returnValue = "MY";
                        break;
                    case "160":
                        returnValue = "MU";
                        break;
                    case "165":
                        returnValue = "MV";
                        break;
                    case "166":
                        returnValue = "MX";
                        break;
                    case "152":
                        returnValue = "MD";
                        break;
                    case "156":
                        returnValue = "MW";
                        break;
                    case "158":
                        returnValue = "MC";
                        break;
                    case "154":
                        returnValue = "MN";
                        break;
                    case "155":
                        returnValue = "MS";
                        break;
                    case "157":
                        returnValue = "ML";
                        break;
                    case "159":
                        returnValue = "MA";
                        break;
                    case "162":
                        returnValue = "MR";
                        break;
                    case "163":
                        returnValue = "MT";
                        break;
                    case "176":
                        returnValue = "NL";
                        break;
                    case "168":
                        returnValue = "MZ";
                        break;
                    case "169":
                        returnValue = "AN";
                        break;
                    case "170":
                        returnValue = "NC";
                        break;
                    case "178":
                        returnValue = "NP";
                        break;
                    case "180":
                        returnValue = "NR";
                        break;
                    case "183":
                        returnValue = "NZ";
                        break;
                    case "182":
                        returnValue = "NI";
                        break;
                    case "175":
                        returnValue = "NG";
                        break;
                    case "52":
                        returnValue = "MP";
                        break;
                    case "177":
                        returnValue = "NO";
                        break;
                    case "164":
                        returnValue = "OM";
                        break;
                    case "190":
                        returnValue = "PK";
                        break;
                    case "161498099":
                        returnValue = "PS";
                        break;
                    case "192":
                        returnValue = "PA";
                        break;
                    case "194":
                        returnValue = "PG";
                        break;
                    case "185":
                        returnValue = "PY";
                        break;
                    case "187":
                        returnValue = "PE";
                        break;
                    case "195":
                        returnValue = "PW";
                        break;
                    case "196":
                        returnValue = "GW";
                        break;
                    case "201":
                        returnValue = "PH";
                        break;
                    case "191":
                        returnValue = "PL";
                        break;
                    case "193":
                        returnValue = "PT";
                        break;
                    case "202":
                        returnValue = "PR";
                        break;
                    case "197":
                        returnValue = "QA";
                        break;
                    case "198":
                        returnValue = "RE";
                        break;
                    case "200":
                        returnValue = "RO";
                        break;
                    case "203":
                        returnValue = "RU";
                        break;
                    case "204":
                        returnValue = "RW";
                        break;
                    case "207":
                        returnValue = "KN";
                        break;
                    case "208":
                        returnValue = "SC";
                        break;
                    case "210":
                        returnValue = "SN";
                        break;
                    case "214":
                        returnValue = "SM";
                        break;
                    case "218":
                        returnValue = "LC";
                        break;
                    case "248":
                        returnValue = "VC";
                        break;
                    case "259":
                        returnValue = "WS";
                        break;
                    case "205":
                        returnValue = "SA";
                        break;
                    case "215":
                        returnValue = "SG";
                        break;
                    case "143":
                        returnValue = "SK";
                        break;
                    case "212":
                        returnValue = "SI";
                        break;
                    case "213":
                        returnValue = "SL";
                        break;
                    case "30":
                        returnValue = "SB";
                        break;
                    case "209":
                        returnValue = "ZA";
                        break;
                    case "216":
                        returnValue = "SO";
                        break;
                    case "217":
                        returnValue = "ES";
                        break;
                    case "219":
                        returnValue = "SD";
                        break;
                    case "42":
                        returnValue = "LK";
                        break;
                    case "181":
                        returnValue = "SR";
                        break;
                    case "220":
                        returnValue = "SJ";
                        break;
                    case "221":
                        returnValue = "SE";
                        break;
                    case "222":
                        returnValue = "SY";
                        break;
                    case "223":
                        returnValue = "CH";
                        break;
                    case "232":
                        returnValue = "TG";
                        break;
                    case "237":
                        returnValue = "TW";
                        break;
                    case "228":
                        returnValue = "TJ";
                        break;
                    case "227":
                        returnValue = "TH";
                        break;
                    case "225":
                        returnValue = "TT";
                        break;
                    case "231":
                        returnValue = "TO";
                        break;
                    case "233":
                        returnValue = "ST";
                        break;
                    case "234":
                        returnValue = "TN";
                        break;
                    case "235":
                        returnValue = "TR";
                        break;
                    case "236":
                        returnValue = "TV";
                        break;
                    case "238":
                        returnValue = "TM";
                        break;
                    case "239":
                        returnValue = "TZ";
                        break;
                    case "229":
                        returnValue = "TC";
                        break;
                    case "240":
                        returnValue = "UG";
                        break;
                    case "241":
                        returnValue = "UA";
                        break;
                    case "224":
                        returnValue = "AE";
                        break;
                    case "242":
                        returnValue = "GB";
                        break;
                    case "244":
                        returnValue = "US";
                        break;
                    case "245":
                        returnValue = "BF";
                        break;
                    case "246":
                        returnValue = "UY";
                        break;
                    case "247":
                        returnValue = "UZ";
                        break;
                    case "174":
                        returnValue = "VU";
                        break;
                    case "206":
                        returnValue = "PM";
                        break;
                    case "249":
                        returnValue = "VE";
                        break;
                    case "251":
                        returnValue = "VN";
                        break;
                    case "250":
                        returnValue = "VG";
                        break;
                    case "252":
                        returnValue = "VI";
                        break;
                    case "253":
                        returnValue = "VA";
                        break;
                    case "254":
                        // Here "NA" is a country code, while GetRegion returns "NA" as a region
                        // name for US and CA. The two methods share this text with different
                        // meanings.
                        returnValue = "NA";
                        break;
                    case "257":
                        returnValue = "EH";
                        break;
                    case "260":
                        returnValue = "SZ";
                        break;
                    case "261":
                        returnValue = "YE";
                        break;
                    case "263":
                        returnValue = "ZM";
                        break;
                    case "264":
                        returnValue = "ZW";
                        break;
                    case "270":
                        returnValue = "ME";
                        break;
                    case "271":
                        returnValue = "RS";
                        break;
                    case "301":
                        returnValue = "AQ";
                        break;
                    case "306":
                        returnValue = "BV";
                        break;
                    case "315":
                        returnValue = "FK";
                        break;
                    case "318":
                        returnValue = "PF";
                        break;
                    case "319":
                        returnValue = "TF";
                        break;
                    case "322":
                        returnValue = "GU";
                        break;
                    case "324":
                        returnValue = "GG";
                        break;
                    case "325":
                        returnValue = "HM";
                        break;
                    case "328":
                        returnValue = "JE";
                        break;
                    case "330":
                        returnValue = "MQ";
                        break;
                    case "331":
                        returnValue = "YT";
                        break;
                    case "335":
                        returnValue = "NU";
                        break;
                    case "336":
                        returnValue = "NF";
                        break;
                    case "339":
                        returnValue = "PN";
                        break;
                    case "342":
                        returnValue = "GS";
                        break;
                    case "343":
                        returnValue = "SH";
                        break;
                    case "347":
                        returnValue = "TK";
                        break;
                    case "352":
                        returnValue = "WF";
                        break;
                    case "15126":
                        returnValue = "IM";
                        break;
                    case "19618":
                        returnValue = "MK";
                        break;
                    case "31706":
                        returnValue = "MF";
                        break;
                    case "161832015":
                        returnValue = "BL";
                        break;
                    case "161832256":
                        returnValue = "UM";
                        break;
                    default:
                        // Unlisted values, the empty default included, give "WW". This is the same
                        // text GetRegion returns for unknown countries, and GetRegion("WW") itself
                        // falls to its default and returns "WW".
                        returnValue = "WW";
                        break;
                };
            #endregion

            // The result is always two upper-case letters, whether from a case or from the
            // default.
            return (returnValue);
        }

        #region Get Mapped Language Code

        /// <summary>
        /// Returns the system language code in lower case, with three codes replaced by Chinese
        /// script tags.
        /// </summary>
        public static string getMappedLanguageCode()
        {
            // The null-conditional keeps a null LanguageCode as null. The switch then matches no
            // case, and null is returned.
            var mappedLanguageCode = SystemInfo.LanguageCode?.ToLowerInvariant();
            // Matching runs after lower-casing, so "CN" and "cn" both give "zh-hans", and "TW" or
            // "HK" give "zh-hant".
            switch (mappedLanguageCode)
            {
                case "cn":
                    mappedLanguageCode = "zh-hans";
                    break;
                case "tw":
                    mappedLanguageCode = "zh-hant";
                    break;
                case "hk":
                    mappedLanguageCode = "zh-hant";
                    break;
            }
            // Any other code passes through in lower case, so "FR" returns "fr".
            return mappedLanguageCode;
        }
        #endregion

    }
}
