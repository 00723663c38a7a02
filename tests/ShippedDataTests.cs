/*
 * Reads the region table, country names and translation file embedded in SydaRo.exe through the
 * program's own loaders, so a change to that data which breaks a lookup fails here. A region check
 * takes a product number's region suffix with GetRegionCode and looks it up in the country's list
 * of product region codes.
 */
using System.Collections;
using System.Resources;
using System.Xml;
using SydaRo.Models;
using SydaRo.Utils;
using Xunit;

namespace SydaRo.Tests
{
    /// <summary>
    /// The data files that ship inside SydaRo.exe, read by the program's own loaders.
    /// </summary>
    public class ShippedDataTests
    {
        [Fact]
        public void RegionCheckAcceptsOnlyProductsLocalizedForTheCountrysRegion()
        {
            LangCountry.RegionInfo us = LangCountry.GetProductRegionCodesForCountry("US");

            Assert.Equal("NA", us.CountryRegion);
            Assert.True(ComputerProduct.IsRegionCodeInList(ComputerProduct.GetRegionCode("4XY12UA#ABA"), us.ProductRegionCodes));
            // The suffix matches in lower case too.
            Assert.True(ComputerProduct.IsRegionCodeInList(ComputerProduct.GetRegionCode("4XY12UA#abl"), us.ProductRegionCodes));
            // A suffix localized for another region is refused for the US.
            Assert.False(ComputerProduct.IsRegionCodeInList(ComputerProduct.GetRegionCode("4XY12EA#ABU"), us.ProductRegionCodes));
            // A product number with no suffix after a '#' yields nothing the list accepts, so it
            // is refused.
            Assert.False(ComputerProduct.IsRegionCodeInList(ComputerProduct.GetRegionCode("4XY12UA"), us.ProductRegionCodes));

            // A second country gets its own answer, not the first one's.
            LangCountry.RegionInfo de = LangCountry.GetProductRegionCodesForCountry("DE");
            Assert.Equal("EMEA", de.CountryRegion);
            Assert.True(ComputerProduct.IsRegionCodeInList(ComputerProduct.GetRegionCode("4XY12EA#ABD"), de.ProductRegionCodes));
        }

        [Fact]
        public void CountryNamesFallBackToEnglish()
        {
            Assert.Equal("Germany", LangCountry.GetLocalizedCountryName("DE", "en"));
            Assert.Equal("Brazil", LangCountry.GetLocalizedCountryName("BR", "fr"));
        }

        [Fact]
        public void TranslationsHoldTheIdsReadWithoutNullCheck()
        {
            // Localization loads the file from the assembly's WPF resources by its pack URI.
            XmlDocument translations = new XmlDocument();
            // A WPF build stores loose resource files in the SydaRo.g.resources manifest stream,
            // keyed by their relative path in lower case, so the key below is written in lower
            // case.
            using (ResourceReader reader = new ResourceReader(typeof(ComputerProduct).Assembly.GetManifestResourceStream("SydaRo.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    if ((string)entry.Key == "resources/strings/hpwarrantycheck_trans.xml")
                    {
                        translations.Load((System.IO.Stream)entry.Value);
                    }
                }
            }

            XmlNode english = translations.SelectSingleNode("HPWarrantyCheck_Trans/en-US");
            foreach (string id in new[] { "txtEOLTitle", "txtOptinTitle", "txtDisclaimer1", "txtCurrentLocation", "txtAdditionalInfo" })
            {
                // The ?. turns a missing id into a failure of this assertion, with the id as its
                // message, instead of a NullReferenceException.
                Assert.False(string.IsNullOrEmpty(english.SelectSingleNode(id)?.InnerText), id);
            }
            // The opt-out text becomes a settings link only when the assistant's name follows
            // other text.
            Assert.True(english.SelectSingleNode("txtHPSAOptout").InnerText.IndexOf("IXVEVO Support Assistant") > 0);
        }
    }
}
