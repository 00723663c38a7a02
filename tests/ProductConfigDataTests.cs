// Test host: compiles the program's unchanged ConfigParser.cs (linked in the test project) with
// small stand-ins for SystemInfo and ProductConfig, which reach Common and cannot load without WPF.
using SydaRo.Models;
using Xunit;

namespace SydaRo.Models
{
    /// <summary>
    /// What the linked ConfigParser reads from the program's SystemInfo and ProductConfig; both
    /// reach Common, which cannot load without WPF.
    /// </summary>
    internal static class SystemInfo
    {
        public static string CountryCode = "US";
    }

    internal static class ProductConfig
    {
        public static void ClearCache() { }
    }
}

namespace SydaRo.Tests
{
    /// <summary>
    /// The shipped ProductConfig.xml, read by the program's own ConfigParser, answers the
    /// lookups ProductConfig makes: offers by country (IsValidCountryForOffers), R6 countries
    /// and R6 printer lines.
    /// </summary>
    public class ProductConfigDataTests
    {
        private static bool IsValidCountryForOffers(ConfigParser parser)
        {
            return parser.IsItemValid("ValidNACountry") || parser.IsItemValid("ValidLACountry") ||
                   parser.IsItemValid("ValidEMEACountry") || parser.IsItemValid("ValidAPJCountry");
        }

        [Fact]
        public void OffersAreValidOnlyInTheCountriesOfTheFourRegions()
        {
            ConfigParser parser = new ConfigParser();
            foreach (string country in new[] { "US", "MX", "DE", "ZA", "JP" })
            {
                ConfigParser.CountryCode = country;
                Assert.True(IsValidCountryForOffers(parser), country);
            }
            // Codes that only exist across a separator in the lists, and parts of a listed code,
            // must not match either.
            foreach (string country in new[] { "NZ", "RU", "SC", "AA", "U", "" })
            {
                ConfigParser.CountryCode = country;
                Assert.False(IsValidCountryForOffers(parser), country);
            }
            Assert.Contains("DE", parser.AllValidCountry);
            // The list is read once per process and every later parser sees it too.
            Assert.Contains("DE", new ConfigParser().AllValidCountry);
        }

        [Fact]
        public void R6PrintersDependOnBothCountryAndProductLine()
        {
            ConfigParser parser = new ConfigParser();
            ConfigParser.CountryCode = "AU";
            Assert.True(parser.IsItemValid("ValidAPJR6Country"));
            Assert.True(parser.IsItemValid("ValidAPJPrinter", "T4"));
            Assert.False(parser.IsItemValid("ValidAPJPrinter", "KV"));
            Assert.False(parser.IsItemValid("ValidLAR6Country"));

            ConfigParser.CountryCode = "BR";
            Assert.True(parser.IsItemValid("ValidLAPrinter", "30"));
            Assert.False(parser.IsItemValid("ValidAPJPrinter", "T4"));
        }
    }
}
