/*
 * Sorts product line codes into consumer PC, commercial PC, consumer printer and commercial
 * printer groups by checking them against fixed code lists, with the PC lists chosen by region
 * checks in ProductConfig and SystemInfo. The lists are rebuilt on every call. Matching is exact
 * string equality, so a lowercase or null code matches nothing.
 */
using System.Collections.Generic;
using SydaRo.Models;

namespace SydaRo
{
    public static class ProductLines
    {
        public static bool IsConsumerPC(string plCode)
        {
            List<string> CONSUMER_PC_LIST;

            // The LA and APJ branches yield the same three codes; any other region also accepts
            // "6V", "7S" and "4T".
            if (ProductConfig.IsLACountryForR6())
            {
                CONSUMER_PC_LIST = new List<string>() { "1M", "KV", "6J" };
            }
            else if (ProductConfig.IsAPJCountryForR6())
            {
                CONSUMER_PC_LIST = new List<string>() { "1M", "KV", "6J" };
            }
            else
            {
                CONSUMER_PC_LIST = new List<string>() { "1M", "KV", "6J", "6V", "7S", "4T" };
            }

            return CONSUMER_PC_LIST.Contains(plCode);
        }

        public static bool IsAPJCommercialPC(string plCode)
        {
            List<string> CMRC_PC_LIST = null;

            // JP is tested before the APJ check, so JP gets the six-code list even if
            // IsAPJCountryForR6 also holds.
            if (SystemInfo.CountryCode == "JP")
            {
                CMRC_PC_LIST = new List<string>() { "AN", "7F", "6U", "5U", "TA", "8J" };
            }
            else if (ProductConfig.IsAPJCountryForR6())
            {
                CMRC_PC_LIST = new List<string>() { "AN", "7F" };
            }
            else
            {
                // Outside JP and APJ the list is empty, so every code returns false.
                CMRC_PC_LIST = new List<string>() { };
            }

            return CMRC_PC_LIST.Contains(plCode);
        }

        public static bool IsConsumerPrinter(string plCode)
        {
            List<string> CONSUMER_PRINTER_LIST = new List<string>() { "T4", "2N", "5M", "7T", "DU", "83", "K5", "4H", "2Q", "DL", "1N", "2A", "GC", "KN", "MB" };
            // Also true for codes accepted by IsConsumerPrinterNoYMD, so "2B" returns true here
            // though it is not in the list.
            return CONSUMER_PRINTER_LIST.Contains(plCode) || IsConsumerPrinterNoYMD(plCode);
        }

        public static bool IsConsumerPrinterNoYMD(string plCode)
        {
            return plCode == "2B" || plCode == "SB";
        }

        public static bool IsCommercialPrinter(string plCode)
        {
            List<string> CMRC_PRINTER_LIST = new List<string>() { "30", "4L", "1D", "8A", "AK", "PQ" };
            return CMRC_PRINTER_LIST.Contains(plCode) || IsCommercialPrinterNoYMD(plCode);
        }

        public static bool IsCommercialPrinterNoYMD(string plCode)
        {
            return plCode == "C5" || plCode == "ST" || plCode == "4M" || plCode == "MA";
        }

        public static bool IsPrinterNoYMD(string plCode)
        {
            // True for any of the six NoYMD codes in either printer group.
            return IsConsumerPrinterNoYMD(plCode) || IsCommercialPrinterNoYMD(plCode);
        }
    }
}
