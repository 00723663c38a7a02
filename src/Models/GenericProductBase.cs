/*
 * Models one tracked product, either a computer (a ComputerProduct instance) or an attached device
 * such as a printer or monitor, whose state is mirrored in a per-product registry key. Almost
 * every property setter writes through ProductRegistryKey at once, and PopulateFromRegistry reads
 * the values back into the fields. InitWarrantyAndProductDetails is the main path: it validates
 * the serial (which can derive and store a manufacture date), creates the WarrantyInfo and
 * computes eligibility. Only for eligible products does it then refresh product-line dates, care
 * pack offer data, product name and image through ProductQuery. Eligibility is kept as one numeric
 * code, which IsEligbleForOffers resets and rebuilds and IneligibilityReason turns into text,
 * while the Simulate* members overwrite warranty dates and UI state for sample screens.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;

namespace SydaRo.Models
{
    /// <summary>
    /// Every setter that uses ProductRegistryKey without a null check throws when the key is unset,
    /// so the key must be assigned before those properties are written. SerialNumber,
    /// UseFullSerial, FullSerialNumber and BaseWarrantyPeriod test for null, and ProductLineCode
    /// and ProductLineGroup swallow the failure. A DateTime whose Year is 1 (DateTime.MinValue or
    /// default) means "unknown" throughout, and such values are deleted from the registry rather
    /// than stored.
    /// </summary>
    public abstract class GenericProductBase
    {
        #region instance variables

        #region registry variables

        /// <summary>
        /// Per-product registry key that backs nearly all state below. This class only reads and
        /// writes values under it and never opens, assigns or closes it, so its lifetime belongs to
        /// whoever assigns it.
        /// </summary>
        protected RegistryKey ProductRegistryKey;

        #endregion

        #region basic product info

        /// <summary>
        /// Cached result of IsValidSerial, refreshed by IsEligbleForOffers and
        /// InitWarrantyAndProductDetails; InitWarrantyAndProductDetails creates a WarrantyInfo only
        /// while it is true.
        /// </summary>
        private bool m_IsValidSerial = false;
        /// <summary>
        /// Zero means eligible; values 1 to 10 match the texts in IneligibilityReason.
        /// IsValidSerial sets 1, 2 and 3 itself and IsEligbleForOffers sets the rest. The code is
        /// kept in memory only and never written to the registry.
        /// </summary>
        private int m_IneligibilityCode = 0;
        private bool m_IsIneligibilityCodePosted = false;
        private bool m_CountryCodePosted = false;
        protected DateTime m_MFGDate = DateTime.MinValue;
        protected string m_ProductNumber;
        /// <summary>
        /// First serial assigned while a registry key was present; RemoveBackupTask compares it
        /// with the current serial to remove a backup task named after the earlier one.
        /// </summary>
        private string m_OriginalSerial = null;
        protected string m_SerialNumber;
        protected string m_ProductName;
        protected string m_ProductLineCode = null;
        protected string m_ProductLineGroup = null;
        /// <summary>
        /// Retry state for the product-ID lookup, kept as text: empty, "0", "1" or "2" allow
        /// another attempt, "-1" marks a success and "3" stops further attempts.
        /// </summary>
        protected string m_PIDSRetry = null;
        protected string m_ProductNameOID = null;
        private string m_ProductSeriesOID = null;
        protected int m_HardwareFamilyCode = 0;
        protected DateTime m_LiveDate = DateTime.MinValue;
        protected DateTime m_ObsoleteDate = DateTime.MinValue;
        protected DateTime m_EOSDate = DateTime.MinValue;
        protected DateTime m_ProductCheckDate = DateTime.MinValue;
        private bool m_IsObsolete = false;
        /// <summary>
        /// Base warranty length in years, since SimulateWarrantyStates adds it with AddYears. A
        /// stored 0 is treated as unknown and replaced by AssumedBaseWarrantyPeriod when loading.
        /// </summary>
        private int m_BaseWarrantyPeriod = 0;
        /// <summary>
        /// True while m_BaseWarrantyPeriod came from AssumedBaseWarrantyPeriod; IsEligbleForOffers
        /// then skips the past-eligibility-period test because the real period is not known.
        /// </summary>
        public bool UsingAssumedBaseWarranty = false;
        public string m_ProductImageFile = null;
        #endregion

        #region carepack information

        /// <summary>
        /// Care pack link returned by the offer query. Empty means nothing has been fetched yet,
        /// which makes NeedToPullCarepackLink ask again, and the literal "NotFound" is read by
        /// IsCarepackNotFound.
        /// </summary>
        string m_CarepackLink = null;
        bool m_Video = false;
        string m_OfferTitle = string.Empty;
        string m_CTAText = string.Empty;
        string m_DiscountTags = null;
        protected DateTime m_DiscountExpiryDate = DateTime.MinValue;
        int m_CoverageYears = 0;
        protected DateTime m_CarepackCheckDate = DateTime.MinValue;
        protected DateTime m_CarepackPostponeDate = DateTime.MinValue;
        int m_CarepackCategoryIndex = 0;
        /// <summary>
        /// Percentage used by ThrottleEnable; 0 switches the random check off.
        /// </summary>
        int m_Throttle = 0;
        int m_ThrottlePeriod = 0;
        /// <summary>
        /// Defaults to true; the registry holds a value only while it is false, and a missing value
        /// reads back as "True".
        /// </summary>
        protected bool m_CarepackEnabled = true;
        #endregion

        #region user cancellation/postponement information

        protected bool m_IsTerminated = false;
        /// <summary>
        /// Not persisted: unlike the termination reason and date, this code and the two postpone
        /// codes below live only as long as this instance.
        /// </summary>
        private int m_TerminationCode = 0;
        protected string m_TerminationReason = null;
        string m_TerminationDate = null;
        string m_PostponeDate = null;
        int m_TempPostponeCode = 0;
        int m_PostponeCode = 0;

        #endregion

        #region reminder scheduling information

        protected bool m_IsFinalReminder = false;
        protected string m_CurrentScheduledTask = null;
        protected string m_PostponeReason = null;
        protected int m_ReminderCount = 0;
        protected int m_ESCount = 0;
        protected int m_RecheckCount = 0;
        /// <summary>
        /// Changes only by a reset to 0 or a step of exactly one; see the HPSAPostponeCount setter.
        /// </summary>
        protected int m_HPSAPostponeCount = 0;
        int m_LastCampaign = 0;
        protected int m_LastDialog = 0;
        DateTime m_LastDialogDate = DateTime.MinValue;
        private string m_LastDialogVersion = null;
        protected bool m_IsUserScheduledReminder = false;
        #endregion

        #region resurrection related information

        /// <summary>
        /// Three-letter code that ResurrectionCodeValue maps to a number from 1 to 7, or to 0 when
        /// it is empty or unrecognised.
        /// </summary>
        private string m_ResurrectionCode = null;
        private int m_LastPostedResurrectionCode = 0;

        #endregion

        #region action event call info

        /// <summary>
        /// Warranty state for this product, exposed as Warranty. It is created only after the
        /// serial validates and is set back to null when a printer fails revalidation, so
        /// warranty-dependent members test it for null first.
        /// </summary>
        protected WarrantyInfo m_warrantyInfo = null;
        private bool m_IsRemoveInHPSA = false;
        #endregion

        #region simulation information

        /// <summary>
        /// Simulation inputs kept as text and parsed with DateTime.Parse when applied; assigning an
        /// empty string through a property deletes the matching registry value.
        /// </summary>
        private string m_SimulatedBOD;
        private string m_SimulatedWSD;
        private string m_SimulatedWED;
        private string m_SimulatedEOSDate;
        private string m_SimulatedDiscountText;
        private string m_SimulatedDiscountExpiryDate;
        private bool m_SimulateCarePack;
        private int m_SimulateUIType;
        private int m_SimulateBwPeriod;

        #endregion
        #endregion

        #region properties

        /// <summary>
        /// Fallback base warranty period supplied by each derived class; PopulateFromRegistry uses
        /// it when the registry holds 0 and then sets UsingAssumedBaseWarranty.
        /// </summary>
        public abstract int AssumedBaseWarrantyPeriod { get; }

        public bool IsPCProduct
        {
            // A type test; IsAttachedProduct is its exact negation, so every instance is either a
            // computer or an attached product.
            get { return this is ComputerProduct; }
        }

        public bool IsConsumerPC
        {
            // The group checks below work on four computer codes: "NPC" and "CPC" are consumer,
            // "BNB" and "BPC" commercial, "NPC" and "BNB" notebooks, "CPC" and "BPC" desktops,
            // while "PRN" and "MON" cover printers and monitors. Any other group makes all of them
            // false.
            get { return m_ProductLineGroup == "NPC" || m_ProductLineGroup == "CPC"; }
        }

        public bool IsCommercialPC
        {
            get { return m_ProductLineGroup == "BNB" || m_ProductLineGroup == "BPC"; }
        }

        public bool IsNotebook
        {
            get { return m_ProductLineGroup == "NPC" || m_ProductLineGroup == "BNB"; }
        }

        public bool IsDesktop
        {
            get { return m_ProductLineGroup == "CPC" || m_ProductLineGroup == "BPC"; }
        }

        public bool IsConsumerNotebook
        {
            get { return m_ProductLineGroup == "NPC"; }
        }

        public bool IsConsumerDesktop
        {
            get { return m_ProductLineGroup == "CPC"; }
        }

        public bool IsCommercialNotebook
        {
            get { return m_ProductLineGroup == "BNB"; }
        }

        public bool IsCommercialDesktop
        {
            get { return m_ProductLineGroup == "BPC"; }
        }

        public bool IsPrinter
        {
            get { return m_ProductLineGroup == "PRN"; }
        }

        public bool IsCommercialPrinter
        {
            // Splits the "PRN" group by ProductLines.IsConsumerPrinter on the line code, so every
            // printer is exactly one of commercial or consumer.
            get { return m_ProductLineGroup == "PRN" && !ProductLines.IsConsumerPrinter(ProductLineCode); }
        }

        public bool IsConsumerPrinter
        {
            get { return m_ProductLineGroup == "PRN" && ProductLines.IsConsumerPrinter(ProductLineCode); }
        }

        public bool IsMonitor
        {
            get { return m_ProductLineGroup == "MON"; }
        }

        public bool IsAttachedProduct
        {
            get { return !(this is ComputerProduct); }
        }

        public DateTime BornOnDate
        {
            // Resolves the born-on date in steps. First the WSD value in the shared warranty key
            // is tried: a computer reads the key itself, an attached product the subkey named by
            // its serial. If that gives nothing usable, a computer decodes a date through
            // GetBODFromServiceIdOrSerialDecode(false) and an attached product uses its
            // manufacture date plus 90 days. For a desktop with a registry date, a service-id date
            // wins; without one, the registry date is replaced by the manufacture-based date when
            // it lies over six months later. MinValue means unknown.
            get
            {
                DateTime bornOnDate = DateTime.MinValue;
                if (Common.HPSFWarrantyRegKey != null)
                {
                    RegistryKey warrantyKey = IsPCProduct ? Common.HPSFWarrantyRegKey : Common.HPSFWarrantyRegKey.OpenSubKey(m_SerialNumber);
                    if (warrantyKey != null)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Getting wsd from registry", DebugLog.IndentType.None);
                        }

                        string wsd = (string)warrantyKey.GetValue("WSD", string.Empty);
                        // The per-serial subkey was opened here; the shared key stays open.
                        if (!IsPCProduct)
                        {
                            warrantyKey.Close();
                        }

                        if (WarrantyInfo.IsValidWSDStr(wsd))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("wsd date is valid", DebugLog.IndentType.None);
                            }

                            // The value is a yyyyMMdd string already checked by IsValidWSDStr, so
                            // "20230415" splits into 2023, 04 and 15; Substring(6) takes
                            // everything after the month.
                            bornOnDate = new DateTime(Convert.ToInt32(wsd.Substring(0, 4)), Convert.ToInt32(wsd.Substring(4, 2)), Convert.ToInt32(wsd.Substring(6)));
                        }
                    }
                }

                // Year 1 means the registry gave no usable date, because the key or value was
                // missing or the string failed validation.
                if (bornOnDate.Year == 1)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("wsd is not available in HPSF or invalid, getting it from MFG date", DebugLog.IndentType.None);
                    }

                    if (IsPCProduct)
                    {
                        bornOnDate = ((ComputerProduct)this).GetBODFromServiceIdOrSerialDecode(false);
                    }
                    else if (m_MFGDate.Year != 1)
                    {
                        // Example: a manufacture date of 1 March gives a born-on date of 30 May.
                        // With no manufacture date the result stays MinValue.
                        bornOnDate = m_MFGDate.AddDays(90);
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("HPSF BOD is " + bornOnDate.ToString(), DebugLog.IndentType.None);
                    }

                    // Both desktop groups are cast to ComputerProduct here, so any object in group
                    // "CPC" or "BPC" has to be a ComputerProduct.
                    if (IsDesktop)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("BOD from HPSF is " + bornOnDate.ToString() + "; For desktop, attempting to get BOD from service id", DebugLog.IndentType.None);
                        }

                        DateTime desktopBOD = ((ComputerProduct)this).GetBODFromServiceIdOrSerialDecode(true);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("desktopBOD from service id: " + desktopBOD.ToString(), DebugLog.IndentType.None);
                        }

                        // Year 1 means the service id gave no date, so the registry date is kept
                        // unless the manufacture date shows it is too late.
                        if (desktopBOD.Year == 1)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Service id is not available", DebugLog.IndentType.None);
                            }

                            if (m_MFGDate.Year != 1)
                            {
                                DateTime mfgBOD = m_MFGDate.AddDays(90);
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("mfgBOD is " + mfgBOD.ToString() + " Checking HPSF BOD is 6 months or later than mfgBOD", DebugLog.IndentType.None);
                                }

                                // Example: with a manufacture-based date of 30 May the limit is 30
                                // November; a registry date of 1 January the following year is
                                // later, so 30 May is returned instead.
                                if (bornOnDate > mfgBOD.AddMonths(6))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("HPSF BOD was possibly reset, so using MFG BOD instead", DebugLog.IndentType.None);
                                    }

                                    bornOnDate = mfgBOD;
                                }
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Using service id based BOD for desktops: " + desktopBOD.ToString(), DebugLog.IndentType.None);
                            }

                            bornOnDate = desktopBOD;
                        }
                    }
                }

                return bornOnDate;
            }
        }

        /// <summary>
        /// Checks the serial layout for this kind of product and returns true when it fits. On the
        /// way it may set MFGDate, which stores the decoded date, and it sets m_IneligibilityCode
        /// to 1 for a bad length, 2 for non-alphanumeric text or any exception (a null serial
        /// included), and 3 for an ineligible product line. Other false results, such as a computer
        /// serial that is not ten characters, leave the code untouched, and IsEligbleForOffers then
        /// reports 6.
        /// </summary>
        public bool IsValidSerial()
        {
            try
            {
                if (m_SerialNumber.Length < 10 || m_SerialNumber.Length > 14)
                {
                    m_IneligibilityCode = 1;
                }
                else if (Common.IsAlphaNumeric(m_SerialNumber))
                {
                    // Computers and monitors share one layout: exactly ten characters, a year
                    // digit at index 3 and a two-digit week at indexes 4 and 5. Serials of 11 to
                    // 14 characters reach the final return false with no code set.
                    if (IsPCProduct || ProductLineGroup == "MON")
                    {
                        if (m_SerialNumber.Length == 10 && Information.IsNumeric(m_SerialNumber.Substring(3, 1)))
                        {
                            int year = GetYear(m_SerialNumber.Substring(3, 1));
                            if (Information.IsNumeric(m_SerialNumber.Substring(4, 2)))
                            {
                                int weeks = Convert.ToInt32(m_SerialNumber.Substring(4, 2));
                                // Week "00" is accepted and maps to 1 January; weeks 53 to 99
                                // fail.
                                if (weeks <= 52)
                                {
                                    // A manufacture date that is already known is kept, and the
                                    // serial then counts as valid without being decoded again.
                                    if (m_MFGDate.Year == 1)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("PC/Mon MFGDate: year=" + year.ToString() + " weeks=" + weeks.ToString(), DebugLog.IndentType.None);
                                        }

                                        try
                                        {
                                            // Example: week 12 gives 1 January of the year from
                                            // GetYear plus 84 days. Going through the MFGDate
                                            // property also stores the result under "MFGDate".
                                            MFGDate = new DateTime(year, 1, 1).AddDays(weeks * 7);
                                            return true;
                                        }
                                        catch (Exception ex)
                                        {
                                            if (DebugLog.IsDebug)
                                            {
                                                DebugLog.LogDebugMessage("Exception calculating MFG date: " + ex.Message, DebugLog.IndentType.None);
                                            }

                                            return false;
                                        }
                                    }

                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Attached devices other than monitors are accepted without decoding a
                        // date while the product line is unknown; InitWarrantyAndProductDetails
                        // validates printers again once a lookup has filled the line in.
                        if (string.IsNullOrEmpty(m_ProductLineCode))
                        {
                            return true;
                        }

                        if (WarrantyInfo.IsProductLineEligible(m_ProductLineCode, HardwareFamilyCode))
                        {
                            // Lines in the two NoYMD sets carry no date in the serial, so they
                            // pass as soon as the product line is eligible.
                            if (ProductLines.IsConsumerPrinterNoYMD(m_ProductLineCode) || ProductLines.IsCommercialPrinterNoYMD(m_ProductLineCode))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("NoYMD pl : " + m_ProductLineCode, DebugLog.IndentType.None);
                                }

                                return true;
                            }

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("YMD pl : " + m_ProductLineCode, DebugLog.IndentType.None);
                            }

                            // Start index of the year, month and day characters: 4 for lines "2Q"
                            // and "K5" and for commercial printer lines other than "30", otherwise
                            // 2. The two layouts also decode each character differently below.
                            int dateOffset = 2;
                            if (ProductLineCode == "2Q" || ProductLineCode == "K5")
                            {
                                dateOffset = 4;
                            }
                            else if (ProductLines.IsCommercialPrinter(ProductLineCode) && ProductLineCode != "30")
                            {
                                dateOffset = 4;
                            }

                            string yearChar = m_SerialNumber.Substring(dateOffset, 1).ToLowerInvariant();
                            string monthChar = m_SerialNumber.Substring(dateOffset + 1, 1).ToLowerInvariant();
                            string dayChar = m_SerialNumber.Substring(dateOffset + 2, 1).ToLowerInvariant();
                            bool isYearValid = false;
                            bool isMonthValid = false;
                            // Year letters for the index-4 layout; a letter's position in the list
                            // is its offset from 2010, so "b" is 2010, "f" 2013 and "y" 2029,
                            // while a digit d means 2000 + d.
                            List<string> yearLetters = new List<string>(new string[] { "b", "c", "d", "f", "g", "h", "j", "k", "l", "m", "n", "p", "q", "r", "s", "t", "v", "w", "x", "y" });

                            // Index-2 layout: a digit for the year, later resolved by GetYear, and
                            // a digit or "a", "b", "c" for the month.
                            if (dateOffset == 2)
                            {
                                if (Information.IsNumeric(yearChar))
                                {
                                    isYearValid = true;
                                }

                                if (Information.IsNumeric(monthChar) || monthChar == "a" || monthChar == "b" || monthChar == "c")
                                {
                                    isMonthValid = true;
                                }
                            }
                            else
                            {
                                if (Information.IsNumeric(yearChar) || yearLetters.Contains(yearChar))
                                {
                                    isYearValid = true;
                                }

                                // Index-4 layout: the month must be a nonzero digit or "b", "c",
                                // "d"; && binds tighter than ||, so the letter test is a separate
                                // alternative.
                                if (Information.IsNumeric(monthChar) && monthChar != "0" || (monthChar == "b" || monthChar == "c" || monthChar == "d"))
                                {
                                    isMonthValid = true;
                                }
                            }

                            if (isYearValid & isMonthValid)
                            {
                                int year = 0;
                                int month = 0;
                                int day = 0;
                                if (dateOffset == 2)
                                {
                                    year = GetYear(yearChar);
                                    // Example: month "7" gives 7, "a" 10, "b" 11 and "c" 12; "0"
                                    // gives 0 and is moved to 10 just below.
                                    month = Information.IsNumeric(monthChar) ? Convert.ToInt32(monthChar) : monthChar == "a" ? 10 : monthChar == "b" ? 11 : 12;
                                    if (month == 0)
                                    {
                                        month = 10;
                                    }
                                }
                                else
                                {
                                    if (Information.IsNumeric(yearChar))
                                    {
                                        year = 2000 + Convert.ToInt32(yearChar);
                                    }
                                    else if (yearLetters.Contains(yearChar))
                                    {
                                        year = 2010 + yearLetters.IndexOf(yearChar);
                                    }

                                    // Letters count up from "b": "b" gives 10, "c" 11 and "d" 12.
                                    month = Information.IsNumeric(monthChar) ? Convert.ToInt32(monthChar) : 10 + Strings.Asc(monthChar) - Strings.Asc("b");
                                }

                                // Digits are shifted by one and letters continue from 11: "0"
                                // gives 1, "9" gives 10, "b" 11, "c" 12 and "a" 10. The clamps
                                // below keep the day between 1 and 28, so "t" (29) becomes 28 and
                                // the day fits every month.
                                day = Information.IsNumeric(dayChar) ? Convert.ToInt32(dayChar) + 1 : 11 + Strings.Asc(dayChar) - Strings.Asc("b");
                                if (day <= 0)
                                {
                                    day = 1;
                                }

                                if (day > 28)
                                {
                                    day = 28;
                                }

                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("printer MFGDate: year=" + year.ToString() + " month=" + month.ToString() + " day=" + day.ToString(), DebugLog.IndentType.None);
                                }

                                try
                                {
                                    // If the constructor rejects the values, m_MFGDate keeps
                                    // whatever value it held before.
                                    MFGDate = new DateTime(year, month, day);
                                }
                                catch (Exception ex)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Exception calculating MFG date: " + ex.Message, DebugLog.IndentType.None);
                                    }
                                }

                                // Validity is judged by whether any manufacture date is known,
                                // which can be an earlier stored value when this decode failed.
                                return m_MFGDate.Year != 1;
                            }
                        }
                        else
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("PL not eligible: " + m_ProductLineCode, DebugLog.IndentType.None);
                            }

                            // The product line is not eligible: reported as code 3.
                            m_IneligibilityCode = 3;
                        }
                    }
                }
                else
                {
                    // The serial holds non-alphanumeric characters: code 2.
                    m_IneligibilityCode = 2;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception validating serial number: " + ex.Message + "\r\n", DebugLog.IndentType.None);
                }

                m_IneligibilityCode = 2;
            }

            // Every path that did not return earlier ends here, with or without an ineligibility
            // code set.
            return false;
        }

        /// <summary>
        /// Accepts a product number of 5 to 8 alphanumeric characters. PopulateFromRegistry
        /// upper-cases it and drops a "#" suffix first, so "ABC12A#XYZ" is checked as "ABC12A".
        /// </summary>
        public bool IsValidProductNumber()
        {
            if (string.IsNullOrEmpty(m_ProductNumber))
            {
                return false;
            }

            if (m_ProductNumber.Length < 5 || m_ProductNumber.Length > 8)
            {
                return false;
            }

            if (!Common.IsAlphaNumeric(m_ProductNumber))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the ineligibility code from zero and returns true only when it stays 0. Each
        /// check runs only while the code is still 0, so the first failing check sets the reported
        /// reason, in this order: serial layout, placeholder prefixes, product number, obsolete
        /// flag, missing or expired warranty, missing care pack link, country for attached
        /// products, product line. It re-runs IsValidSerial, with that method's possible MFGDate
        /// write.
        /// </summary>
        public bool IsEligbleForOffers()
        {
            m_IneligibilityCode = 0;
            m_IsValidSerial = IsValidSerial();
            // IsValidSerial returns false without a code for layout mismatches; those are reported
            // as 6.
            if (!m_IsValidSerial && m_IneligibilityCode == 0)
            {
                m_IneligibilityCode = 6;
            }

            if (m_IneligibilityCode == 0)
            {
                // Checked only after the serial passed validation; the "0000" and "XXXX" prefixes
                // give code 4.
                if (m_SerialNumber.StartsWith("0000") || m_SerialNumber.StartsWith("XXXX"))
                {
                    m_IneligibilityCode = 4;
                }
            }

            if (m_IneligibilityCode == 0 && !IsValidProductNumber())
            {
                m_IneligibilityCode = 10;
            }

            if (m_IneligibilityCode == 0 && m_IsObsolete)
            {
                m_IneligibilityCode = 5;
            }

            if (m_IneligibilityCode == 0)
            {
                if (Warranty == null)
                {
                    m_IneligibilityCode = 6;
                }
                else if (!UsingAssumedBaseWarranty && Warranty.IsPastEligibilityPeriod())
                {
                    m_IneligibilityCode = 7;
                }
            }

            // A link recorded as "NotFound" blocks offers with code 8 unless the warranty says the
            // computer qualifies for upgrade offers; sample-UI simulation skips this check.
            if (m_IneligibilityCode == 0 && !Common.IsSimulatedForSampleUI && IsCarepackNotFound)
            {
                if (Warranty == null || !Warranty.IsPCForUpgradeOffers())
                {
                    m_IneligibilityCode = 8;
                }
            }

            // Attached products are eligible only in countries accepted by
            // ProductConfig.IsCountryForR6.
            if (m_IneligibilityCode == 0 && IsAttachedProduct && !ProductConfig.IsCountryForR6())
            {
                m_IneligibilityCode = 9;
            }

            // IsValidSerial checks the product line only for attached non-monitor products, so
            // this last test also covers computers and monitors; an empty line code passes.
            if (m_IneligibilityCode == 0 && !string.IsNullOrEmpty(m_ProductLineCode) && !WarrantyInfo.IsProductLineEligible(m_ProductLineCode, HardwareFamilyCode))
            {
                m_IneligibilityCode = 3;
            }

            return m_IneligibilityCode == 0;
        }

        /// <summary>
        /// The public setter lets callers override the code, but IsEligbleForOffers resets it to 0
        /// on every call.
        /// </summary>
        public int IneligibilityCode
        {
            get { return m_IneligibilityCode; }
            set { m_IneligibilityCode = value; }
        }

        public string IneligibilityReason
        {
            get
            {
                // Texts for the codes set by IsValidSerial and IsEligbleForOffers; any other
                // value, 0 included, gives "Unknown".
                switch (m_IneligibilityCode)
                {
                    case 1:
                        return "Serial number length not within valid range of 10 to 14: actual length=" + m_SerialNumber.Length.ToString();
                    case 2:
                        return "Serial number contains non-alphanumeric characters: '" + m_SerialNumber + "'";
                    case 3:
                        return "Product line not eligible: " + m_ProductLineCode;
                    case 4:
                        return "Serial number starts with 0000/xxxx: " + m_SerialNumber;
                    case 5:
                        return "Product Obsolete (not found in crest)";
                    case 6:
                        return "Invalid serial number";
                    case 7:
                        return "Product past eligibility period";
                    case 8:
                        return "Carepack link not assigned";
                    case 9:
                        return "Country not eligible: " + SystemInfo.CountryCode;
                    case 10:
                        return "Product number is empty or invalid";
                    default:
                        return "Unknown";
                }
            }
        }

        public bool IsIneligibilityCodePosted
        {
            get { return m_IsIneligibilityCodePosted; }
            // Bool flags are stored as "True"/"False" text and read back with Convert.ToBoolean in
            // PopulateFromRegistry.
            set
            {
                m_IsIneligibilityCodePosted = value;
                ProductRegistryKey.SetValue("IsIneligibilityCodePosted", value.ToString());
            }
        }

        public bool CountryCodePosted
        {
            get { return m_CountryCodePosted; }
            set
            {
                m_CountryCodePosted = value;
                ProductRegistryKey.SetValue("CountryCodePosted", value.ToString());
            }
        }

        /// <summary>
        /// Turns one year digit into a full year, in the 2020s when the digit is not above
        /// currentDigit and in the 2010s otherwise. currentDigit is the number of years since 2010,
        /// reduced by 10 once. Example: in 2025 currentDigit is 15 and then 5, so "3" gives 2023
        /// and "7" gives 2017. Callers must pass a digit, since Convert.ToInt32 throws otherwise.
        /// </summary>
        private int GetYear(string yearChar)
        {
            int year = Convert.ToInt32(yearChar);
            int currentDigit = DateTime.Today.Year - 2010;
            if (currentDigit >= 10)
            {
                currentDigit -= 10;
            }

            if (year <= currentDigit)
            {
                year += 2020;
            }
            else
            {
                year += 2010;
            }

            return year;
        }

        public DateTime MFGDate
        {
            get { return m_MFGDate; }
            // Year 1 removes the stored value; other dates are written as invariant yyyyMMdd text
            // such as "20240325", which GetDateValueFromRegistry reads back.
            set
            {
                m_MFGDate = value;
                if (value.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("MFGDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("MFGDate", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public string ProductNumber
        {
            get { return m_ProductNumber; }
            set
            {
                m_ProductNumber = value;
                ProductRegistryKey.SetValue("ProductNumber", value);
            }
        }

        public string SerialNumber
        {
            get { return m_SerialNumber; }
            // Setting the serial never writes the registry. The first assignment made while a key
            // is present is remembered as the original serial, and later changes are only logged.
            set
            {
                if (ProductRegistryKey != null)
                {
                    if (m_SerialNumber == null)
                    {
                        m_OriginalSerial = value;
                    }
                    else if (m_SerialNumber != value && DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Use long serial number from " + m_SerialNumber + " to " + value, DebugLog.IndentType.None);
                    }
                }

                m_SerialNumber = value;
            }
        }

        public string SerialNumberForWarranty
        {
            // The full serial is used only when the registry flag "UseFullSerial" equals "true" in
            // any case; FullSerialNumber itself falls back to the short serial when none is
            // stored.
            get
            {
                if (!UseFullSerial)
                {
                    return m_SerialNumber;
                }

                return FullSerialNumber;
            }
        }

        public bool UseFullSerial
        {
            private get
            {
                return ProductRegistryKey != null && string.Compare(ProductRegistryKey.GetValue("UseFullSerial", string.Empty).ToString(), "true", true) == 0;
            }
            // Can only switch the flag on: assigning false, or assigning while the key is unset,
            // leaves the stored value as it is. The getter is private.
            set
            {
                if (value && ProductRegistryKey != null)
                {
                    ProductRegistryKey.SetValue("UseFullSerial", "true");
                }
            }
        }

        public string FullSerialNumber
        {
            get
            {
                if (ProductRegistryKey != null)
                {
                    return ProductRegistryKey.GetValue("FullSerialNumber", m_SerialNumber).ToString();
                }

                return m_SerialNumber;
            }
            set
            {
                if (ProductRegistryKey != null)
                {
                    ProductRegistryKey.SetValue("FullSerialNumber", value);
                }
            }
        }

        public string ProductName
        {
            get { return m_ProductName; }
            set
            {
                m_ProductName = value;
                ProductRegistryKey.SetValue("ProductName", value);
            }
        }

        public string ProductNameCaption
        {
            // Names of three characters or fewer count as missing and the product number is shown
            // instead, matching PerformProductIDLookup, which blanks such names.
            get
            {
                if (m_ProductName.Length > 3)
                {
                    return m_ProductName;
                }

                return m_ProductNumber;
            }
        }

        public string ProductNameToolTip
        {
            // Same three-character rule as the caption; a usable name is followed by the product
            // number in parentheses.
            get
            {
                if (m_ProductName.Length > 3)
                {
                    return m_ProductName + "(" + m_ProductNumber + ")";
                }

                return m_ProductNumber;
            }
        }

        public string ProductLineCode
        {
            get { return m_ProductLineCode; }
            set
            {
                m_ProductLineCode = value;
                // Any failure, an unset registry key included, is swallowed, so the field is
                // updated even when nothing is stored.
                try
                {
                    ProductRegistryKey.SetValue("ProductLineCode", value);
                }
                catch
                {
                }
            }
        }

        public string ProductLineGroup
        {
            get { return m_ProductLineGroup; }
            set
            {
                m_ProductLineGroup = value;
                try
                {
                    ProductRegistryKey.SetValue("ProductLineGroup", value);
                }
                catch
                {
                }
            }
        }

        public string ProductType
        {
            get
            {
                // Maps group codes to a display word; GetProductBitmapImage also uses it to pick a
                // generic image named after that word.
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "BPC":
                        return "Desktop";
                    case "NPC":
                    case "BNB":
                        return "Notebook";
                    case "PRN":
                        return "Printer";
                    case "MON":
                        return "Monitor";
                    default:
                        return "Other";
                }
            }
        }

        public int ProductBaseMetricsIndex
        {
            // Only the consumer computer groups give 0; the commercial groups "BNB" and "BPC" fall
            // into the default 30 together with every unknown group.
            get
            {
                switch (m_ProductLineGroup)
                {
                    case "CPC":
                    case "NPC":
                        return 0;
                    case "PRN":
                        return 10;
                    case "MON":
                        return 20;
                    default:
                        return 30;
                }
            }
        }

        public string PIDSRetry
        {
            get { return m_PIDSRetry; }
            set
            {
                m_PIDSRetry = value;
                ProductRegistryKey.SetValue("PIDSRetry", value);
            }
        }

        public string ProductNameOID
        {
            get { return m_ProductNameOID; }
            set
            {
                m_ProductNameOID = value;
                ProductRegistryKey.SetValue("ProductNameOID", value);
            }
        }

        public string ProductSeriesOID
        {
            get { return m_ProductSeriesOID; }
            set
            {
                m_ProductSeriesOID = value;
                ProductRegistryKey.SetValue("ProductSeriesOID", value);
            }
        }

        public int HardwareFamilyCode
        {
            get { return m_HardwareFamilyCode; }
            set
            {
                m_HardwareFamilyCode = value;
                // Stored as text and read back with Convert.ToInt32.
                ProductRegistryKey.SetValue("HardwareFamilyCode", value.ToString());
            }
        }

        public DateTime LiveDate
        {
            // An unset live date falls back to the warranty start date, or to today when there is
            // no warranty, while the field itself keeps MinValue.
            get
            {
                if (m_LiveDate.Year == 1)
                {
                    if (Warranty == null)
                    {
                        return DateTime.Today;
                    }

                    return Warranty.WarrantyStartDate;
                }

                return m_LiveDate;
            }
            set
            {
                m_LiveDate = value;
                if (m_LiveDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("LiveDate2", false);
                    return;
                }

                // Stored under "LiveDate2" as yyyyMMdd; GetDateValueFromRegistry falls back to an
                // older "LiveDate" value when "LiveDate2" is missing.
                ProductRegistryKey.SetValue("LiveDate2", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public DateTime ObsoleteDate
        {
            get
            {
                // An unset obsolete date is derived as one year after LiveDate, which may itself
                // be derived.
                if (m_ObsoleteDate.Year == 1)
                {
                    return LiveDate.AddYears(1);
                }

                return m_ObsoleteDate;
            }
            set
            {
                m_ObsoleteDate = value;
                if (m_ObsoleteDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("ObsoleteDate2", false);
                    return;
                }

                ProductRegistryKey.SetValue("ObsoleteDate2", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public DateTime EOSDate
        {
            get { return m_EOSDate; }
            set
            {
                m_EOSDate = value;
                if (m_EOSDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("EOSDate2", false);
                    return;
                }

                ProductRegistryKey.SetValue("EOSDate2", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        /// <summary>
        /// Makes the end-of-support date at least the obsolete date plus 5 years for commercial
        /// computers and printers, or plus 3 years otherwise. A passed wsd seeds the live date only
        /// when none is set, and only in the field. Example: a consumer product with a live date of
        /// 1 June and no obsolete date gets an obsolete date one year later and an end of support
        /// three years after that.
        /// </summary>
        public void SetDefaultEOSDate(DateTime? wsd = null)
        {
            bool eosDateChanged = false;
            if (wsd.HasValue && m_LiveDate.Year == 1)
            {
                m_LiveDate = wsd.Value;
            }

            int supportYears = IsCommercialPC || IsCommercialPrinter ? 5 : 3;
            // An unset date, or one earlier than the minimum, is raised; a later stored date is
            // kept.
            if (m_EOSDate.Year == 1 || m_EOSDate < ObsoleteDate.AddYears(supportYears))
            {
                if (Warranty == null)
                {
                    // Without a warranty only the field changes, so the raised date is not stored
                    // and no period states are recomputed.
                    m_EOSDate = ObsoleteDate.AddYears(supportYears);
                }
                else
                {
                    // The property setter stores the date, and the flag makes the code below call
                    // SetWarrantyPeriodStates so the warranty states pick up the new end of
                    // support.
                    EOSDate = ObsoleteDate.AddYears(supportYears);
                    eosDateChanged = true;
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("SetDefaultEOSDate: WSD=" + (Warranty == null ? (!wsd.HasValue ? "warranty null" : wsd.Value.ToShortDateString()) : Warranty.WarrantyStartDate.ToShortDateString()) + "; livedate=" + LiveDate.ToShortDateString() + "; obsdate=" + ObsoleteDate.ToShortDateString() + "; EOSdate=" + m_EOSDate.ToShortDateString(), DebugLog.IndentType.None);
            }

            if (eosDateChanged && Warranty != null)
            {
                Warranty.SetWarrantyPeriodStates();
            }
        }

        public DateTime ProductCheckDate
        {
            get { return m_ProductCheckDate; }
            set
            {
                m_ProductCheckDate = value;
                if (m_ProductCheckDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("ProductCheckDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("ProductCheckDate", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public bool IsObsolete
        {
            get { return m_IsObsolete; }
            set
            {
                m_IsObsolete = value;
                ProductRegistryKey.SetValue("IsObsolete", value.ToString());
            }
        }

        public int BaseWarrantyPeriod
        {
            get { return m_BaseWarrantyPeriod; }
            set
            {
                m_BaseWarrantyPeriod = value;
                // Works with an unset key. The setter does not touch UsingAssumedBaseWarranty,
                // which callers such as InitWarrantyAndProductDetails set themselves. A 0 removes
                // the stored value, so the next load falls back to the assumed period.
                if (ProductRegistryKey != null)
                {
                    if (value == 0)
                    {
                        ProductRegistryKey.DeleteValue("BaseWarrantyPeriod", false);
                        return;
                    }

                    ProductRegistryKey.SetValue("BaseWarrantyPeriod", value.ToString());
                }
            }
        }

        public string ProductImageFile
        {
            get { return m_ProductImageFile; }
            set
            {
                m_ProductImageFile = value;
                ProductRegistryKey.SetValue("ProductImageFile", value);
            }
        }

        public string CarepackLink
        {
            get { return m_CarepackLink; }
            set
            {
                m_CarepackLink = value;
                // An empty link removes the stored value, so after a reload the link is empty
                // again and NeedToPullCarepackLink asks for a new one.
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("CarepackLink", false);
                    return;
                }

                ProductRegistryKey.SetValue("CarepackLink", value);
            }
        }

        public bool Video
        {
            get { return m_Video; }
            set
            {
                m_Video = value;
                if (!m_Video)
                {
                    ProductRegistryKey.DeleteValue("Video", false);
                    return;
                }

                // Only true is stored; RegistryKey.SetValue writes a bool as text, which
                // PopulateFromRegistry reads with Convert.ToBoolean.
                ProductRegistryKey.SetValue("Video", value);
            }
        }

        public string OfferTitle
        {
            get { return m_OfferTitle; }
            set
            {
                m_OfferTitle = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("OfferTitle", false);
                    return;
                }

                ProductRegistryKey.SetValue("OfferTitle", value);
            }
        }

        public string CTAText
        {
            get { return m_CTAText; }
            set
            {
                m_CTAText = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("CTAText", false);
                    return;
                }

                ProductRegistryKey.SetValue("CTAText", value);
            }
        }

        public string DiscountTags
        {
            get { return m_DiscountTags; }
            set
            {
                m_DiscountTags = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("DiscountTags", false);
                    return;
                }

                // Tags are stored as encrypted binary; when EncryptUtil returns null they are
                // stored as plain text instead, and PopulateFromRegistry accepts both forms.
                byte[] encryptedTags = EncryptUtil.EncryptString(value);
                if (encryptedTags != null)
                {
                    ProductRegistryKey.SetValue("DiscountTags", encryptedTags, RegistryValueKind.Binary);
                    return;
                }

                ProductRegistryKey.SetValue("DiscountTags", value);
            }
        }

        public DateTime DiscountExpiryDate
        {
            get { return m_DiscountExpiryDate; }
            set
            {
                m_DiscountExpiryDate = value;
                if (m_DiscountExpiryDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("DiscountExpiryDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("DiscountExpiryDate", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public int CoverageYears
        {
            get { return m_CoverageYears; }
            set
            {
                m_CoverageYears = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("CoverageYears", false);
                    return;
                }

                ProductRegistryKey.SetValue("CoverageYears", value.ToString());
            }
        }

        public DateTime CarepackCheckDate
        {
            get { return m_CarepackCheckDate; }
            set
            {
                m_CarepackCheckDate = value;
                if (m_CarepackCheckDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("CarepackCheckDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("CarepackCheckDate", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public DateTime CarepackPostponeDate
        {
            get { return m_CarepackPostponeDate; }
            set
            {
                m_CarepackPostponeDate = value;
                if (m_CarepackPostponeDate.Year == 1)
                {
                    ProductRegistryKey.DeleteValue("CarepackPostponeDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("CarepackPostponeDate", value.ToString("yyyyMMdd", DateTimeFormatInfo.InvariantInfo));
            }
        }

        public bool CarepackEnabled
        {
            get { return m_CarepackEnabled; }
            set
            {
                m_CarepackEnabled = value;
                if (m_CarepackEnabled)
                {
                    ProductRegistryKey.DeleteValue("CarepackEnabled", false);
                    return;
                }

                ProductRegistryKey.SetValue("CarepackEnabled", value);
            }
        }

        public int CarepackCategoryIndex
        {
            get { return m_CarepackCategoryIndex; }
            set
            {
                m_CarepackCategoryIndex = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("CarepackCategoryIndex", false);
                    return;
                }

                ProductRegistryKey.SetValue("CarepackCategoryIndex", value.ToString());
            }
        }

        public int Throttle
        {
            get { return m_Throttle; }
            set
            {
                m_Throttle = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("Throttle", false);
                    return;
                }

                ProductRegistryKey.SetValue("Throttle", value.ToString());
            }
        }

        public int ThrottlePeriod
        {
            get { return m_ThrottlePeriod; }
            set
            {
                m_ThrottlePeriod = value;
                if (value == 0)
                {
                    ProductRegistryKey.DeleteValue("ThrottlePeriod", false);
                    return;
                }

                ProductRegistryKey.SetValue("ThrottlePeriod", value.ToString());
            }
        }

        public bool IsCarepackNotFound
        {
            // "NotFound" counts only while MustPullCarepackLink is false, so a product in the
            // IsProductInOOW state is never treated as lacking a link.
            get { return !MustPullCarepackLink() && m_CarepackLink == "NotFound"; }
        }

        public bool MustPullCarepackLink()
        {
            // True only when a warranty exists and reports IsProductInOOW.
            return Warranty != null && Warranty.IsProductInOOW();
        }

        public bool CLMError { get; set; }

        /// <summary>
        /// Decides whether to query care pack offers. It needs a country valid for offers and a
        /// warranty, then a due-date check, then a product rule; ignoreCheckDate forces the date
        /// check to pass. Products that are neither computers nor printers never pull here.
        /// </summary>
        public bool NeedToPullCarepackLink(bool ignoreCheckDate = false)
        {
            bool needToPull = false;
            if (ProductConfig.IsValidCountryForOffers("") && Warranty != null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("NeedToPullCarepackLink: m_CarepackCheckDate=" + m_CarepackCheckDate.ToShortDateString() + "; m_CarepackPostponeDate=" + m_CarepackPostponeDate.ToShortDateString(), DebugLog.IndentType.None);
                }

                // The query is due when forced, when no link is stored, when the last check is
                // more than a day old, or while a postpone date is set and not yet reached.
                // Because the check date is stored as yyyyMMdd, after a reload a check made at
                // 09:00 counts from midnight, so it is due again from midnight the following day.
                if (ignoreCheckDate || string.IsNullOrEmpty(m_CarepackLink) || m_CarepackCheckDate.AddDays(1) < DateTime.Now || m_CarepackPostponeDate.Year > 1 && m_CarepackPostponeDate >= DateTime.Now)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("date check passed. IsPCProduct=" + IsPCProduct.ToString() + "; IsPrinter=" + IsPrinter.ToString(), DebugLog.IndentType.None);
                    }

                    // For computers the query is due in the in-warranty, extended-warranty and
                    // post-warranty UI states, and whenever MustPullCarepackLink holds in any
                    // state.
                    if (IsPCProduct && (Warranty.CurrentUIType == StatusType.InWarranty || Warranty.CurrentUIType == StatusType.EWWarranty || Warranty.CurrentUIType == StatusType.PostWarranty || MustPullCarepackLink()))
                    {
                        needToPull = true;
                    }
                    else if (IsPrinter)
                    {
                        // Printers pull for UI types below InWarrantyStatusOnly or extended-warranty
                        // status, and only when the warranty reports an online link for printers.
                        if (Warranty.CurrentUIType < StatusType.InWarrantyStatusOnly || !Warranty.IsNotEWStatus)
                        {
                            needToPull = Warranty.IsOnlineHPLinkForPrinter();
                        }
                    }
                }
            }

            DebugLog.LogDebugMessage("NeedToPullCarepackLink: returning " + needToPull.ToString(), DebugLog.IndentType.None);
            return needToPull;
        }

        public bool IsTerminated
        {
            get { return m_IsTerminated; }
            set
            {
                m_IsTerminated = value;
                ProductRegistryKey.SetValue("Terminated", value.ToString());
            }
        }

        public int TerminationCode
        {
            get { return m_TerminationCode; }
            set { m_TerminationCode = value; }
        }

        public string TerminationReason
        {
            get { return m_TerminationReason; }
            set
            {
                m_TerminationReason = value;
                ProductRegistryKey.SetValue("TerminationReason", value);
            }
        }

        public string TerminationDate
        {
            get { return m_TerminationDate; }
            set
            {
                m_TerminationDate = value;
                ProductRegistryKey.SetValue("TerminationDate", value);
            }
        }

        public string PostponeDate
        {
            get { return m_PostponeDate; }
            set
            {
                m_PostponeDate = value;
                ProductRegistryKey.SetValue("PostponeDate", value);
            }
        }

        public int TempPostponeCode
        {
            get { return m_TempPostponeCode; }
            set { m_TempPostponeCode = value; }
        }

        public int PostponeCode
        {
            get { return m_PostponeCode; }
            set { m_PostponeCode = value; }
        }

        public bool IsFinalReminder
        {
            get { return m_IsFinalReminder; }
            set
            {
                m_IsFinalReminder = value;
                ProductRegistryKey.SetValue("IsFinalReminder", value.ToString());
            }
        }

        public string CurrentScheduledTask
        {
            get { return m_CurrentScheduledTask; }
            set
            {
                m_CurrentScheduledTask = value;
                ProductRegistryKey.SetValue("ScheduledTask", value);
            }
        }

        public string PostponeReason
        {
            get { return m_PostponeReason; }
            set
            {
                m_PostponeReason = value;
                ProductRegistryKey.SetValue("PostponeReason", value);
            }
        }

        public int ReminderCount
        {
            get { return m_ReminderCount; }
            set
            {
                m_ReminderCount = value;
                // Counters are written as registry integers and read back with Convert.ToInt32.
                ProductRegistryKey.SetValue("ReminderCount", value);
            }
        }

        public int ESCount
        {
            get { return m_ESCount; }
            set
            {
                m_ESCount = value;
                ProductRegistryKey.SetValue("ESCount", value);
            }
        }

        public int RecheckCount
        {
            get { return m_RecheckCount; }
            set
            {
                m_RecheckCount = value;
                ProductRegistryKey.SetValue("RecheckCount", value);
            }
        }

        public int HPSAPostponeCount
        {
            get { return m_HPSAPostponeCount; }
            set
            {
                // Accepts only a reset to 0 or a step of exactly one and ignores anything else
                // without notice. Example: from 2, assigning 3 stores 3, while assigning 5 or 2
                // changes nothing.
                if (value == 0 || value == m_HPSAPostponeCount + 1)
                {
                    m_HPSAPostponeCount = value;
                    ProductRegistryKey.SetValue("HPSAPostponeCount", value);
                }
            }
        }

        public int LastCampaign
        {
            get { return m_LastCampaign; }
            set
            {
                m_LastCampaign = value;
                ProductRegistryKey.SetValue("LastCampaign", value);
            }
        }

        public int LastDialog
        {
            get { return m_LastDialog; }
            set
            {
                m_LastDialog = value;
                ProductRegistryKey.SetValue("LastDialog", value);
            }
        }

        public DateTime LastDialogDate
        {
            get { return m_LastDialogDate; }
            set
            {
                m_LastDialogDate = value;
                // RegistryKey.SetValue stores the DateTime as text in the current culture, which
                // GetShortDateValueFromRegistry parses back with Convert.ToDateTime.
                ProductRegistryKey.SetValue("LastDialogDate", value);
            }
        }

        public string LastDialogVersion
        {
            get { return m_LastDialogVersion; }
            set
            {
                m_LastDialogVersion = value;
                ProductRegistryKey.SetValue("LastDialogVersion", value);
            }
        }

        public DateTime NextScheduledTaskDate
        {
            // Reads the first task returned for "WarrantyChecker"; tasks[1] is the first item
            // because Microsoft.VisualBasic.Collection is one-based. Each item is cast to a
            // DictionaryEntry whose Value is a DateTime, and dates in or before 1900 count as no
            // date, which gives MinValue.
            get
            {
                DateTime nextDate = DateTime.MinValue;
                Collection tasks = TaskCreator.GetWarrantyTasks(this, "WarrantyChecker", false);
                if (tasks.Count > 0)
                {
                    DateTime taskDate = (DateTime)((DictionaryEntry)tasks[1]).Value;
                    if (taskDate.Year > 1900)
                    {
                        nextDate = taskDate;
                    }
                }

                return nextDate;
            }
        }

        public bool IsUserScheduledReminder
        {
            get { return m_IsUserScheduledReminder; }
            set
            {
                m_IsUserScheduledReminder = value;
                ProductRegistryKey.SetValue("IsUserScheduledReminder", value.ToString());
            }
        }

        public string ResurrectionCode
        {
            get { return m_ResurrectionCode; }
            set
            {
                m_ResurrectionCode = value;
                ProductRegistryKey.SetValue("ResurrectionCode", value);
            }
        }

        public int LastPostedResurrectionCode
        {
            get { return m_LastPostedResurrectionCode; }
            set
            {
                m_LastPostedResurrectionCode = value;
                ProductRegistryKey.SetValue("LastPostedResurrectionCode", value);
            }
        }

        public int ResurrectionCodeValue
        {
            get
            {
                // Numeric form of the stored code; an empty or unknown code gives 0.
                switch (m_ResurrectionCode)
                {
                    case "X60":
                        return 1;
                    case "Int":
                        return 2;
                    case "Unk":
                        return 3;
                    case "Usp":
                        return 4;
                    case "Obj":
                        return 5;
                    case "Wsd":
                        return 6;
                    case "Usr":
                        return 7;
                    default:
                        return 0;
                }
            }
        }

        public WarrantyInfo Warranty
        {
            get { return m_warrantyInfo; }
        }

        public bool IsEntitlementAvailable
        {
            // Sample-UI simulation always reports an entitlement. With Common.UseOSWSD set, the
            // result is whether an XML file named after SerialNumberForWarranty exists in an
            // Obligations folder under local application data; otherwise
            // Warranty.IsValidEntitlement decides whenever an entitlement file name is set.
            get
            {
                if (Common.IsSimulatedForSampleUI)
                {
                    return true;
                }

                if (Warranty != null)
                {
                    if (Common.UseOSWSD)
                    {
                        return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + Common.CompanyName + "\\HP Support Framework\\Obligations\\" + SerialNumberForWarranty + ".xml");
                    }

                    if (Warranty.EntitlementXmlFile != string.Empty)
                    {
                        return Warranty.IsValidEntitlement;
                    }
                }

                return false;
            }
        }

        public bool IsRemoveInHPSA
        {
            get { return m_IsRemoveInHPSA; }
        }

        public string SimulatedBOD
        {
            get { return m_SimulatedBOD; }
            set
            {
                m_SimulatedBOD = value;
                ProductRegistryKey.SetValue("SimulatedBOD", value);
            }
        }

        public string SimulatedWSD
        {
            get { return m_SimulatedWSD; }
            set
            {
                m_SimulatedWSD = value;
                // An empty value only removes the stored value. Otherwise the text is parsed with
                // DateTime.Parse into the warranty start date before being stored, so text that
                // cannot be parsed throws and nothing is stored.
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedWSD", false);
                    return;
                }

                if (Warranty != null)
                {
                    Warranty.WarrantyStartDate = DateTime.Parse(m_SimulatedWSD);
                }

                ProductRegistryKey.SetValue("SimulatedWSD", value);
            }
        }

        public string SimulatedWED
        {
            get { return m_SimulatedWED; }
            set
            {
                m_SimulatedWED = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedWED", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulatedWED", value);
            }
        }

        public string SimulatedEOSDate
        {
            get { return m_SimulatedEOSDate; }
            set
            {
                m_SimulatedEOSDate = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedEOSDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulatedEOSDate", value);
            }
        }

        public string SimulatedDiscountText
        {
            get { return m_SimulatedDiscountText; }
            set
            {
                m_SimulatedDiscountText = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedDiscountText", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulatedDiscountText", value);
            }
        }

        public string SimulatedDiscountExpiryDate
        {
            get { return m_SimulatedDiscountExpiryDate; }
            set
            {
                m_SimulatedDiscountExpiryDate = value;
                if (value == string.Empty)
                {
                    ProductRegistryKey.DeleteValue("SimulatedDiscountExpiryDate", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulatedDiscountExpiryDate", value);
            }
        }

        public bool SimulateCarePack
        {
            get { return m_SimulateCarePack; }
            // Copies the flag into Warranty.carePackFound; only true is stored.
            set
            {
                m_SimulateCarePack = value;
                if (Warranty != null)
                {
                    Warranty.carePackFound = value;
                }

                if (m_SimulateCarePack)
                {
                    ProductRegistryKey.SetValue("SimulateCarePack", value);
                    return;
                }

                ProductRegistryKey.DeleteValue("SimulateCarePack", false);
            }
        }

        public int SimulateUIType
        {
            get { return m_SimulateUIType; }
            set
            {
                // 0 removes the stored value, but ReadSimulatedValuesFromRegistry reads a missing
                // value as 4, so a cleared setting comes back as 4. Values are stored as DWORD
                // because the reader casts them straight to int.
                m_SimulateUIType = value;
                if (m_SimulateUIType == 0)
                {
                    ProductRegistryKey.DeleteValue("SimulateUIType", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulateUIType", value, RegistryValueKind.DWord);
            }
        }

        public int SimulateBwPeriod
        {
            get { return m_SimulateBwPeriod; }
            set
            {
                m_SimulateBwPeriod = value;
                if (m_SimulateBwPeriod == 0)
                {
                    ProductRegistryKey.DeleteValue("SimulateBwPeriod", false);
                    return;
                }

                ProductRegistryKey.SetValue("SimulateBwPeriod", value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Loads the simulation settings and applies them at once through SimulateWarrantyStates.
        /// The int casts need DWORD values, which is how SimulateUIType and SimulateBwPeriod store
        /// them; missing text values become empty strings.
        /// </summary>
        public void ReadSimulatedValuesFromRegistry()
        {
            m_SimulatedWSD = (string)ProductRegistryKey.GetValue("SimulatedWSD", string.Empty);
            m_SimulatedWED = (string)ProductRegistryKey.GetValue("SimulatedWED", string.Empty);
            m_SimulatedEOSDate = (string)ProductRegistryKey.GetValue("SimulatedEOSDate", string.Empty);
            m_SimulatedDiscountText = (string)ProductRegistryKey.GetValue("SimulatedDiscountText", string.Empty);
            m_SimulatedDiscountExpiryDate = (string)ProductRegistryKey.GetValue("SimulatedDiscountExpiryDate", string.Empty);
            m_SimulateCarePack = Convert.ToBoolean(ProductRegistryKey.GetValue("SimulateCarePack", "False"));
            m_SimulateUIType = (int)ProductRegistryKey.GetValue("SimulateUIType", 4);
            m_SimulateBwPeriod = (int)ProductRegistryKey.GetValue("SimulateBwPeriod", 0);
            SimulateWarrantyStates();
        }

        public void SimulateWarrantyStates()
        {
            // Runs only with a simulated start date and a warranty, and writes fields directly, so
            // none of the derived values are stored. Example: a start of 1 March, base period 1
            // and a simulated care pack give a warranty end one year after the start and an
            // overall end two years after it; without a simulated end of support it defaults to
            // four years after the start.
            if (!string.IsNullOrEmpty(m_SimulatedWSD) && Warranty != null)
            {
                m_BaseWarrantyPeriod = m_SimulateBwPeriod;
                Warranty.carePackFound = m_SimulateCarePack;
                Warranty.WarrantyStartDate = DateTime.Parse(m_SimulatedWSD);
                m_LiveDate = Warranty.WarrantyStartDate;
                if (m_SimulatedEOSDate != string.Empty)
                {
                    m_EOSDate = DateTime.Parse(m_SimulatedEOSDate);
                }
                else
                {
                    m_EOSDate = m_LiveDate.AddYears(4);
                }

                Warranty.WarrantyEndDate = Warranty.WarrantyStartDate.AddYears(m_BaseWarrantyPeriod);
                Warranty.overallWarrantyEndDate = Warranty.WarrantyEndDate.AddYears(m_SimulateCarePack ? 1 : 0);
                // UI type 4 computes the states from the simulated dates; 1, 2 and 3 force the
                // loading, no-internet and error screens, and any other value leaves the current
                // UI type unchanged.
                if (m_SimulateUIType == 4)
                {
                    Warranty.SetWarrantyPeriodStates();
                    return;
                }

                switch (m_SimulateUIType)
                {
                    case 1:
                        Warranty.CurrentUIType = StatusType.WaitLoading;
                        break;
                    case 2:
                        Warranty.CurrentUIType = StatusType.WaitInternet;
                        break;
                    case 3:
                        Warranty.CurrentUIType = StatusType.ErrorMessage;
                        break;
                }
            }
        }

        #endregion

        #region constructor

        public GenericProductBase()
        {
            // Shared registry paths are set up once, by the first product created while
            // Common.WarrantyCheckerRegKeyPath is still null.
            if (Common.WarrantyCheckerRegKeyPath == null)
            {
                Common.SetRegKeyPaths(false, "", false);
            }
        }

        #endregion

        #region helper methods

        /// <summary>
        /// Reads a stored date and returns a Year-1 date when it is missing or cannot be parsed.
        /// Names ending in "2" hold yyyyMMdd text; when such a value is missing, the older name
        /// without the "2" is read and parsed with Convert.ToDateTime, then as eight-digit text if
        /// that fails. forceyyyyMMdd applies the yyyyMMdd parse to other names. The string cast
        /// runs before the try, so a non-string value throws to the caller.
        /// </summary>
        private DateTime GetDateValueFromRegistry(string regName, bool forceyyyyMMdd = false)
        {
            DateTime dateVal = new DateTime();
            bool is2DigitRegKeyPresent = true;
            string val = (string)this.ProductRegistryKey.GetValue(regName, string.Empty);

            // Example: with "LiveDate2" absent and "LiveDate" present, the older value is read and
            // is2DigitRegKeyPresent becomes false, so it takes the Convert.ToDateTime path.
            if ((val == string.Empty) && regName.EndsWith("2"))
            {
                val = (string)this.ProductRegistryKey.GetValue(regName.Substring(0, regName.Length - 1), string.Empty);
                is2DigitRegKeyPresent = false;
            }

            if (val != string.Empty)
            {
                try
                {
                    if (regName.EndsWith("2") & is2DigitRegKeyPresent || forceyyyyMMdd)
                    {
                        dateVal = WarrantyInfo.ConvertDtStrToDate(val);
                    }
                    else
                    {
                        try
                        {
                            dateVal = Convert.ToDateTime(val);
                        }
                        catch
                        {
                            if (val.Length == 8)
                            {
                                dateVal = WarrantyInfo.ConvertDtStrToDate(val);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in GetDateValueFromRegistry getting " + regName + ": " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }

            return dateVal;
        }

        /// <summary>
        /// Culture-dependent reader used for LastDialogDate, whose setter stores DateTime text; a
        /// failed parse gives a Year-1 date.
        /// </summary>
        private DateTime GetShortDateValueFromRegistry(string regName)
        {
            DateTime dateVal = new DateTime();
            string val = (string)this.ProductRegistryKey.GetValue(regName, string.Empty);
            if (val != string.Empty)
            {
                try
                {
                    dateVal = Convert.ToDateTime(val);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in GetShortDateValueFromRegistry getting " + regName + ": " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }

            return dateVal;
        }

        /// <summary>
        /// Loads every field from the registry key and does nothing while the key is unset. One try
        /// wraps all reads, so an exception stops the load there and later fields keep their
        /// earlier values. Defaults stand in for missing values, and fields are written directly
        /// rather than through setters, so nothing is written back.
        /// </summary>
        protected virtual void PopulateFromRegistry()
        {
            if (ProductRegistryKey != null)
            {
                try
                {
                    m_ProductNumber = ((string)ProductRegistryKey.GetValue("ProductNumber", string.Empty)).ToUpper();
                    // The "#" suffix is removed only when "#" is not the first character, since
                    // pIndex must be greater than 0.
                    int pIndex = m_ProductNumber.IndexOf("#");
                    if (pIndex > 0)
                    {
                        m_ProductNumber = m_ProductNumber.Substring(0, pIndex);
                    }

                    m_ProductLineCode = (string)ProductRegistryKey.GetValue("ProductLineCode", string.Empty);
                    m_ProductLineGroup = (string)ProductRegistryKey.GetValue("ProductLineGroup", string.Empty);
                    m_ProductName = (string)ProductRegistryKey.GetValue("ProductName", string.Empty);
                    // "ProductOID" is preferred; "ProductNameOID", which the property setter
                    // writes, is read only when that value is missing or empty.
                    m_ProductNameOID = (string)ProductRegistryKey.GetValue("ProductOID", string.Empty);
                    if (m_ProductNameOID == string.Empty)
                    {
                        m_ProductNameOID = (string)ProductRegistryKey.GetValue("ProductNameOID", string.Empty);
                    }
                    m_PIDSRetry = (string)ProductRegistryKey.GetValue("PIDSRetry", string.Empty);
                    m_ProductSeriesOID = (string)ProductRegistryKey.GetValue("ProductSeriesOID", string.Empty);
                    m_ProductImageFile = (string)ProductRegistryKey.GetValue("ProductImageFile", string.Empty);

                    m_HardwareFamilyCode = Convert.ToInt32(ProductRegistryKey.GetValue("HardwareFamilyCode", "0"));
                    m_LiveDate = GetDateValueFromRegistry("LiveDate2");
                    m_ObsoleteDate = GetDateValueFromRegistry("ObsoleteDate2");
                    m_EOSDate = GetDateValueFromRegistry("EOSDate2");
                    m_ProductCheckDate = GetDateValueFromRegistry("ProductCheckDate", true);
                    m_IsObsolete = Convert.ToBoolean(ProductRegistryKey.GetValue("IsObsolete", "False"));
                    m_BaseWarrantyPeriod = Convert.ToInt32(ProductRegistryKey.GetValue("BaseWarrantyPeriod", "0"));
                    // A missing or zero period falls back to the derived class's assumed value and
                    // is marked as assumed.
                    if (m_BaseWarrantyPeriod == 0)
                    {
                        m_BaseWarrantyPeriod = AssumedBaseWarrantyPeriod;
                        UsingAssumedBaseWarranty = true;
                    }
                    m_IsIneligibilityCodePosted = Convert.ToBoolean(ProductRegistryKey.GetValue("IsIneligibilityCodePosted", "False"));
                    m_CountryCodePosted = Convert.ToBoolean(ProductRegistryKey.GetValue("CountryCodePosted", "False"));

                    // carepack and discount info
                    m_CarepackLink = (string)ProductRegistryKey.GetValue("CarepackLink", string.Empty);
                    m_CoverageYears = Convert.ToInt32(ProductRegistryKey.GetValue("CoverageYears", "0"));
                    m_CarepackCheckDate = GetDateValueFromRegistry("CarepackCheckDate");
                    m_CarepackPostponeDate = GetDateValueFromRegistry("CarepackPostponeDate");
                    m_CarepackEnabled = Convert.ToBoolean(ProductRegistryKey.GetValue("CarepackEnabled", "True"));
                    m_CarepackCategoryIndex = Convert.ToInt32(ProductRegistryKey.GetValue("CarepackCategoryIndex", "0"));
                    // DiscountTags is stored as encrypted binary by its setter, or as plain text
                    // when encryption failed.
                    object discountTags = ProductRegistryKey.GetValue("DiscountTags", null);
                    // A plain string is used directly; anything else is passed to
                    // EncryptUtil.DecryptString as a byte array.
                    m_DiscountTags = discountTags as string ?? EncryptUtil.DecryptString(discountTags as byte[]);
                    m_DiscountExpiryDate = GetDateValueFromRegistry("DiscountExpiryDate");
                    m_Throttle = Convert.ToInt32(ProductRegistryKey.GetValue("Throttle", "0"));
                    m_ThrottlePeriod = Convert.ToInt32(ProductRegistryKey.GetValue("ThrottlePeriod", "0"));
                    this.m_Video = Convert.ToBoolean(this.ProductRegistryKey.GetValue("Video", "False"));
                    m_CTAText = (string)ProductRegistryKey.GetValue("CTAText", string.Empty);
                    m_OfferTitle = (string)ProductRegistryKey.GetValue("OfferTitle", string.Empty);

                    // terminated / postponement info
                    m_IsTerminated = Convert.ToBoolean(ProductRegistryKey.GetValue("Terminated", "False"));
                    m_TerminationReason = (string)ProductRegistryKey.GetValue("TerminationReason", string.Empty);
                    m_PostponeReason = (string)ProductRegistryKey.GetValue("PostponeReason", string.Empty);
                    m_TerminationDate = (string)ProductRegistryKey.GetValue("TerminationDate", string.Empty);
                    m_PostponeDate = (string)ProductRegistryKey.GetValue("PostponeDate", string.Empty);

                    // reminder info
                    m_IsFinalReminder = Convert.ToBoolean(ProductRegistryKey.GetValue("IsFinalReminder", "False"));
                    m_CurrentScheduledTask = (string)ProductRegistryKey.GetValue("ScheduledTask", string.Empty);
                    m_ReminderCount = Convert.ToInt32(ProductRegistryKey.GetValue("ReminderCount", "0"));
                    m_ESCount = Convert.ToInt32(ProductRegistryKey.GetValue("ESCount", "0"));
                    m_RecheckCount = Convert.ToInt32(ProductRegistryKey.GetValue("RecheckCount", "0"));
                    m_HPSAPostponeCount = Convert.ToInt32(ProductRegistryKey.GetValue("HPSAPostponeCount", "0"));
                    m_LastCampaign = Convert.ToInt32(ProductRegistryKey.GetValue("LastCampaign", "0"));
                    m_LastDialog = Convert.ToInt32(ProductRegistryKey.GetValue("LastDialog", "0"));
                    m_LastDialogVersion = (string)ProductRegistryKey.GetValue("LastDialogVersion", string.Empty);
                    m_IsUserScheduledReminder = Convert.ToBoolean(ProductRegistryKey.GetValue("IsUserScheduledReminder", "False"));
                    m_LastDialogDate = GetShortDateValueFromRegistry("LastDialogDate");

                    //miscellaneous info
                    m_MFGDate = GetDateValueFromRegistry("MFGDate");
                    m_ResurrectionCode = (string)ProductRegistryKey.GetValue("ResurrectionCode", string.Empty);
                    m_LastPostedResurrectionCode = Convert.ToInt32(ProductRegistryKey.GetValue("LastPostedResurrectionCode", "0"));
                    m_SimulatedBOD = (string)ProductRegistryKey.GetValue("SimulatedBOD", string.Empty);

                    // attached product
                    if (IsAttachedProduct)
                    {
                        m_IsRemoveInHPSA = Convert.ToBoolean(ProductRegistryKey.GetValue("IsRemoveInHPSA", "False"));
                    }
                    else
                    {
                        m_IsRemoveInHPSA = false;
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception in PopulateFromRegistry: " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the reminder state to its starting point; every assignment goes through a
        /// setter, so each value is stored at once.
        /// </summary>
        public void Initialize()
        {
            CurrentScheduledTask = "InitialTask";
            ReminderCount = 0;
            LastCampaign = 0;
            LastDialog = 0;
            ESCount = 0;
            IsFinalReminder = false;
        }

        /// <summary>
        /// Main setup path. It validates the serial, creates the warranty when the serial is valid,
        /// and stops unless the product is eligible or the IsForHPSA option is on. It then
        /// refreshes product-line data at most every three months, checks eligibility again,
        /// refreshes care pack data when due, runs the product-ID lookup while retries remain and
        /// loads an image when none is recorded. Exceptions are caught and logged in debug mode, so
        /// a failure part-way keeps the steps already done.
        /// </summary>
        public void InitWarrantyAndProductDetails()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered InitWarrantyAndProductDetails", DebugLog.IndentType.Indent);
            }
            try
            {
                // do the validation only once and cache the result.
                m_IsValidSerial = IsValidSerial();
                if (m_IsValidSerial && m_warrantyInfo == null)
                {
                    // The warranty object is built once per instance; later calls keep it.
                    m_warrantyInfo = new WarrantyInfo(this, false);
                }

                // Check if product is valid early so we can filter out the eligibility and skip unnecessary web service queries.
                bool isValid = IsEligbleForOffers() || CommandLineOptions.IsForHPSA;
                if (isValid)
                {
                    // perform crest/productlineinfo lookup if (a) it has not already been done and (b) product number is valid and (c) not for HPSA.
                    if ((m_ProductCheckDate.AddMonths(3) < DateTime.Now) && IsValidProductNumber() && !CommandLineOptions.IsForHPSA)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: performing product lookup", DebugLog.IndentType.None);
                        }

                        ProductLookupEx result = ProductQuery.GetCrestProductLookupExForProduct(m_ProductNumber);
                        if (result != null)
                        {
                            if (result.Status == "OK")
                            {
                                // The answer is applied only when it echoes exactly this product
                                // number, which PopulateFromRegistry stores upper-cased.
                                if (result.ProductNumber == m_ProductNumber)
                                {
                                    HardwareFamilyCode = result.HwFamilyCode;
                                    if (IsAttachedProduct)
                                    {
                                        // Only attached products take the line code from the
                                        // lookup; computers keep their own.
                                        ProductLineCode = result.ProductLineCode;
                                    }

                                    LiveDate = result.LiveDate;
                                    ObsoleteDate = result.ObsoleteDate;
                                    EOSDate = result.EOSDate;
                                    // The looked-up dates are stored first so that
                                    // SetDefaultEOSDate can raise the end of support to at least
                                    // the obsolete date plus the support years.
                                    SetDefaultEOSDate();

                                    BaseWarrantyPeriod = result.BaseWarrantyPeriod;
                                    // The looked-up period replaces an assumed one; a 0 from the
                                    // lookup deletes the stored value while the flag stays false
                                    // for this run.
                                    UsingAssumedBaseWarranty = false;

                                    ProductCheckDate = DateTime.Now;
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: product lookup found.  m_HardwareFamilyCode=" + m_HardwareFamilyCode + " m_ProductLineCode=" + m_ProductLineCode, DebugLog.IndentType.None);
                                    }
                                    // for printer we need to re-check validity now that the HF code is known
                                    if (ProductLineGroup == "PRN")
                                    {
                                        // Printers are validated again because the product line
                                        // and family code are now known, which decides whether a
                                        // date is decoded from the serial or the line is rejected.
                                        m_IsValidSerial = IsValidSerial();
                                    }
                                    if (m_IsValidSerial)
                                    {
                                        Warranty.SetWarrantyDates();
                                        Warranty.SetWarrantyPeriodStates();
                                    }
                                    else
                                    {
                                        // Dropping the warranty makes the next IsEligbleForOffers
                                        // report code 6.
                                        m_warrantyInfo = null;
                                    }
                                }
                            }
                            else if (result.Status == "NotFound")
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Product is obsolete", DebugLog.IndentType.None);
                                }

                                // Stored, so later eligibility checks return code 5 until
                                // ResetProduct clears the flag.
                                IsObsolete = true;
                            }
                        }

                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Not performing crest product lookup because HardwareFamilyCode is already found OR is not valid p# or is for HPSA", DebugLog.IndentType.None);
                        }
                    }

                    // Evaluated again because the lookup may have changed the dates, the obsolete
                    // flag and the warranty.
                    isValid = IsEligbleForOffers();
                    // Care pack data is refreshed for eligible products when it is due or must be
                    // pulled, never under the IsForHPSA option.
                    if (isValid && (NeedToPullCarepackLink(false) || MustPullCarepackLink()) && !CommandLineOptions.IsForHPSA)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: checking existence of care pack links", DebugLog.IndentType.None);
                        }

                        UpdateCarepackInfo();

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("InitWarrantyAndProductDetails: m_CarepackLink=" + m_CarepackLink, DebugLog.IndentType.None);
                        }
                    }
                    else if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Not performing carepack lookup either because " + (IsEligbleForOffers() ? ((CommandLineOptions.IsForHPSA) ? " isForHPSA=true" : "NeedToPullCarepackLink is false") : "IsEligbleForOffers is false"), DebugLog.IndentType.None);
                    }

                    // perform pids / productid lookup.
                    if (string.IsNullOrEmpty(m_PIDSRetry) || (m_PIDSRetry == "0") || (m_PIDSRetry == "1") | (m_PIDSRetry == "2"))
                    {
                        // Only perform product ID lookup if the product is eligible for offers or is HPSA
                        if (isValid || CommandLineOptions.IsForHPSA)
                        {
                            PerformProductIDLookup();
                        }
                    }

                    // Set product image file only if the product is eligible for offer or is HPSA
                    if (this.m_ProductImageFile == string.Empty && (isValid || CommandLineOptions.IsForHPSA))
                    {
                        GetProductBitmapImage();
                    }
                }
                else if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Not performing any web service queries, because product is not eligible: " + IneligibilityReason, DebugLog.IndentType.None);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in InitWarrantyAndProductDetails : " + ex.Message + "\r\n" + ex.StackTrace, DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                string outString = "Exiting InitWarrantyAndProductDetails for + " + this.ToString() + " : ";
                outString += "IsObsolete=" + m_IsObsolete + " m_HardwareFamilyCode=" + m_HardwareFamilyCode + " m_CarepackLink=" + m_CarepackLink + "; ";
                outString += "isValidSerialNum=" + m_IsValidSerial;
                outString += "; LiveDate=" + LiveDate.ToString() + "; ObsoleteDate=" + ObsoleteDate.ToString() + "; EOSDate=" + EOSDate.ToString();
                DebugLog.LogDebugMessage(outString, DebugLog.IndentType.Outdent);
            }
        }

        /// <summary>
        /// Refreshes care pack and discount data only in the dynamic-discount case. A changed
        /// campaign code forces the pull past the date check, and the refresh happens when the last
        /// check is over a day old or the campaign changed. Returns the result of
        /// UpdateCarepackInfo, or false when nothing was refreshed.
        /// </summary>
        public bool UpdateDiscountIfNeeded()
        {
            // update the discount information if this is called for DynamicSavings page
            if (Warranty != null && Warranty.IsForDynamicDiscount())
            {
                if (Common.IsSimulatedForSampleUI)
                {
                    // In sample-UI simulation the error, default and loading screens never trigger
                    // a refresh.
                    if (Warranty.CurrentUIType == StatusType.ErrorMessage || Warranty.CurrentUIType == default(StatusType) || Warranty.CurrentUIType == StatusType.WaitLoading)
                    {
                        return false;
                    }
                }

                // Passing true when the campaign code changed makes NeedToPullCarepackLink skip
                // its date check.
                if (!NeedToPullCarepackLink(Warranty.InitialCampaignCode != Warranty.CampaignCode) && !MustPullCarepackLink())
                {
                    return false;
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("dynamicdiscount or MustPullCarepackLink", DebugLog.IndentType.None);
                }

                if (m_CarepackCheckDate.AddDays(1) < DateTime.Now || Warranty.InitialCampaignCode != Warranty.CampaignCode)
                {
                    return UpdateCarepackInfo();
                }
            }

            return false;
        }

        /// <summary>
        /// Queries care pack details and stores each returned field through its setter. The
        /// campaign code is recorded as the initial one first, so UpdateDiscountIfNeeded sees no
        /// campaign change afterwards. Returns false only when the query gives no details;
        /// exceptions are logged in debug mode and still end in true.
        /// </summary>
        public bool UpdateCarepackInfo()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("UpdateCarepackInfo: Entered", DebugLog.IndentType.Indent);
            }

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Calling GetCarepackInfoForProduct: ProductNumber=" + m_ProductNumber + "; ProductLineGroup=" + m_ProductLineGroup + "; CampaignCode=" + Warranty.CampaignCode, DebugLog.IndentType.None);
                }

                Warranty.InitialCampaignCode = Warranty.CampaignCode;
                bool carepackStatus;
                CarepackDetails carepackDetails = ProductQuery.GetCarepackInfoForProduct(m_ProductNumber, m_SerialNumber, m_ProductLineGroup, SystemInfo.CountryCode, SystemInfo.LanguageCode, Warranty.CampaignCode, this, out carepackStatus);
                if (carepackDetails == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("UpdateCarepackInfo: CarepackDetails object is null", DebugLog.IndentType.Outdent);
                    }

                    // No details: the error flag is set and the link cleared, so
                    // NeedToPullCarepackLink asks again next time; the check date is left as it
                    // was.
                    CLMError = true;
                    CarepackLink = string.Empty;
                    CarepackPostponeDate = DateTime.MinValue;
                    return !CLMError;
                }

                CLMError = false;
                CarepackLink = carepackDetails.CarepackLink;
                CoverageYears = carepackDetails.CoverageYears;
                DiscountTags = carepackDetails.DiscountTags;
                // Only the date part is kept, matching the yyyyMMdd storage.
                DiscountExpiryDate = carepackDetails.DiscountExpiry.Date;
                this.CarepackEnabled = carepackDetails.Enabled;
                CarepackPostponeDate = carepackDetails.PostponeTill;
                CarepackCategoryIndex = carepackDetails.CategoryIndex;
                Throttle = carepackDetails.Throttle;
                ThrottlePeriod = carepackDetails.ThrottlePeriod;
                OfferTitle = carepackDetails.OfferTitle;
                CTAText = carepackDetails.CTAText;
                Video = carepackDetails.Video;

                if (DiscountExpiryDate.Year == 1)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("No discount expiry date on server", DebugLog.IndentType.None);
                    }
                }
                // Warranty states are recomputed only when the server sent a discount expiry date.
                if (DiscountExpiryDate.Year > 1)
                {
                    Warranty.SetWarrantyPeriodStates();
                }

                // Stamped only on the success path, so the one-day check in NeedToPullCarepackLink
                // counts from the last successful query.
                CarepackCheckDate = DateTime.Now;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(carepackDetails.ToString(), DebugLog.IndentType.None);
                }

                // if we get an unexpected coverage yrs, we must use hardcoded values
                if (m_CoverageYears == 0)
                {
                    if (Warranty.CurrentUIType == StatusType.InWarranty || Warranty.CurrentUIType == StatusType.InWarrantyStatusOnly
                        || Warranty.CurrentUIType == StatusType.EWWarranty || Warranty.CurrentUIType == StatusType.EWWarrantyStatusOnly)
                    {
                        CoverageYears = 2;
                    }
                    else if (Warranty.CurrentUIType == StatusType.PostWarranty
                        || Warranty.CurrentUIType == StatusType.PostWarrantyStatusOnly)
                    {
                        CoverageYears = 1;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UpdateCarepackInfo : " + ex.ToString(), DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("UpdateCarepackInfo: Exiting", DebugLog.IndentType.Outdent);
            }
            return true;
        }

        /// <summary>
        /// Returns true when a random draw is above Throttle and false otherwise, and always false
        /// when Throttle is 0 or less. Random.Next(1, 100) gives 1 to 99, so with Throttle 30 the
        /// draws 1 to 30 (30 of 99) return false and 31 to 99 return true; a Throttle of 99 or more
        /// always returns false.
        /// </summary>
        public bool ThrottleEnable()
        {
            //We are trying to enable the throttle for traffic control on our services
            //Throttling reduces errors, e.g. during busy traffic
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ThrottleEnable: Throttle=" + Throttle.ToString(), DebugLog.IndentType.None);
            }
            if (Throttle > 0)
            {
                Random r = new Random();
                int n = r.Next(1, 100);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Random Number: " + n.ToString(), DebugLog.IndentType.None);
                }
                if (n <= Throttle)
                {
                    return false;
                }
                else
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Looks up product identity by serial, name and number. On an answer it fills the product
        /// number only when empty and the name only when longer than one character, stores both
        /// OIDs, sets the retry state to "-1" and downloads an image, preferring the large one.
        /// With no answer and a working connection the retry state moves on; offline it stays.
        /// Names of three characters or fewer, or containing "error" in any case, are then cleared.
        /// </summary>
        public void PerformProductIDLookup()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered PerformProductIDLookup for " + m_ProductNumber, DebugLog.IndentType.Indent);
            }

            try
            {
                // The serial is sent only when Common.OptedIn is true; otherwise an empty string
                // is sent in its place.
                ProductIDServiceResult result = ProductQuery.GetProductIDLookup((Common.OptedIn ? m_SerialNumber : string.Empty), m_ProductName, m_ProductNumber);
                if (result != null)
                {
                    if (string.IsNullOrEmpty(this.ProductNumber))
                    {
                        this.ProductNumber = result.ProductNumber;
                    }

                    if (result.ProductName.Length > 1)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Saving following product name from productId service to registry: " + result.ProductName, DebugLog.IndentType.None);
                        }

                        ProductName = result.ProductName;
                    }

                    ProductNameOID = result.ProductNameOid.ToString();
                    ProductSeriesOID = result.ProductSeriesOid.ToString();
                    PIDSRetry = "-1";

                    GetProductBitmapImage(imageUrl:
                        string.IsNullOrEmpty(result.LgImgUri) ? result.SmImgUri : result.LgImgUri);

                }
                else if (ConnectivityCheck.isInternetConnected())
                {
                    // Empty becomes "1", "1" becomes "2", and any other value, "0" and "2"
                    // included, becomes "3", which stops later attempts.
                    if (string.IsNullOrEmpty(this.m_PIDSRetry))
                    {
                        this.PIDSRetry = "1";
                    }
                    else if (this.m_PIDSRetry == "1")
                    {
                        this.PIDSRetry = "2";
                    }
                    else
                    {
                        this.PIDSRetry = "3";
                    }
                }

                if (m_ProductName.Length <= 3)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ProductName is less than 4 characters: " + m_ProductName, DebugLog.IndentType.None);
                    }

                    ProductName = string.Empty;
                }

                if (m_ProductName.ToLower().Contains("error"))
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ProductName contains 'error': " + m_ProductName, DebugLog.IndentType.None);
                    }
                    ProductName = string.Empty;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in PerformProductIDLookup: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting PerformProductIDLookup for " + m_ProductNumber, DebugLog.IndentType.Outdent);
            }
        }

        /// <summary>
        /// Downloads an image; any failure is logged in debug mode and gives null, which makes
        /// GetProductBitmapImage fall back to the generic picture.
        /// </summary>
        private Image GetImageFromUrl(string imageUrl)
        {
            Image img = null;
            try
            {
                using (HttpWebResponse webResponse = ProductQuery.GetWebResponse(imageUrl, "GET", "", ""))
                {
                    using (Stream stream = webResponse.GetResponseStream())
                    {
                        img = Image.FromStream(stream);
                        stream.Close();
                    }
                    webResponse.Close();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in GetProductBitmapImage getting product image from hub: " + ex.Message, DebugLog.IndentType.None);
                }
            }
            return img;
        }

        /// <summary>
        /// Returns the product picture from a cached PNG named after the product number, else from
        /// imageUrl (saved into that cache), else the generic image for ProductType under the
        /// application's Resources folder. A downloaded path is stored through ProductImageFile,
        /// while a generic path is set only in the field, so after a reload no image path is
        /// recorded. An exception clears the recorded path and returns whatever image was produced
        /// before it, possibly null.
        /// </summary>
        public BitmapImage GetProductBitmapImage(Color? backColor = null, string imageUrl = null)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("GetProductBitmapImage: imageUrl=" + (string.IsNullOrEmpty(imageUrl) ? "null" : imageUrl), DebugLog.IndentType.None);
            }

            // Computers cache directly in the images folder and attached products in a folder
            // named by their serial; the serial is appended with no separator, so
            // Common.ProductImagesFolder has to end with one.
            string folder = IsPCProduct ? Common.ProductImagesFolder : Common.ProductImagesFolder + m_SerialNumber;
            string imageFile = folder + "\\" + m_ProductNumber + ".png";
            BitmapImage image = null;
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("GetProductBitmapImage: SerialNumber=" + m_SerialNumber + " ProductNumber=" + m_ProductNumber, DebugLog.IndentType.None);
            }

            try
            {
                if (File.Exists(imageFile))
                {
                    image = Common.GetBitMapImageFrom(imageFile, backColor);
                }
                else
                {
                    Image productImage = null;
                    if (imageUrl != null)
                    {
                        productImage = GetImageFromUrl(imageUrl);
                    }
                    if (productImage == null)
                    {
                        imageFile = Common.AppPath + "\\Resources\\Images\\GenericProducts\\" + this.ProductType + ".png";
                        image = Common.GetBitMapImageFrom(imageFile, backColor);
                        m_ProductImageFile = imageFile;
                    }
                    else
                    {
                        if (!Directory.Exists(folder))
                        {
                            Directory.CreateDirectory(folder);
                        }

                        // The image is saved first and then loaded through
                        // Common.GetBitMapImageFrom, the same way as a cached file.
                        productImage.Save(imageFile, ImageFormat.Png);
                        productImage.Dispose();
                        image = Common.GetBitMapImageFrom(imageFile, backColor);
                        ProductImageFile = imageFile;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error in GetProductBitmapImage: " + ex.Message, DebugLog.IndentType.None);
                }

                m_ProductImageFile = imageFile = string.Empty;
            }

            return image;
        }

        /// <summary>
        /// Removes both scheduled tasks for this product and stores an empty current task.
        /// </summary>
        public void RemoveTasks()
        {
            TaskCreator.RemoveTask(Common.WarrantyTaskName(this));
            RemoveBackupTask();

            CurrentScheduledTask = string.Empty;
        }

        /// <summary>
        /// Also removes the backup task named after the original serial when the serial has changed
        /// since it was first assigned.
        /// </summary>
        public void RemoveBackupTask()
        {
            TaskCreator.RemoveTask(Common.WarrantyBackupTaskName(this));

            if (m_OriginalSerial != m_SerialNumber)
            {
                TaskCreator.RemoveTask(Common.WarrantyTaskName(null) + "_" + m_OriginalSerial + "_backup");
            }
        }

        /// <summary>
        /// Returns every care pack and discount value to its default; each setter deletes its
        /// registry value for that default, and the empty link makes the next
        /// NeedToPullCarepackLink pull fresh data.
        /// </summary>
        public void ClearCLMCache()
        {
            CarepackLink = string.Empty;
            CarepackCheckDate = DateTime.MinValue;
            CarepackPostponeDate = DateTime.MinValue;
            CoverageYears = 0;
            CarepackCategoryIndex = 0;
            this.CarepackEnabled = true;
            Throttle = 0;
            ThrottlePeriod = 0;
            DiscountTags = string.Empty;
            DiscountExpiryDate = DateTime.MinValue;
            OfferTitle = string.Empty;
            CTAText = string.Empty;
            Video = false;
        }

        /// <summary>
        /// Clears cached product, offer and reminder data, deletes a downloaded image, removes
        /// warranty data and scheduled tasks, clears termination and then recomputes warranty
        /// dates. The manufacture date is cleared before IsValidSerial runs, so validation decodes
        /// it again from the serial, and the Year-1 product check date makes the next
        /// InitWarrantyAndProductDetails run a fresh lookup.
        /// </summary>
        public void ResetProduct()
        {
            IsObsolete = false;
            ClearCLMCache();

            ProductCheckDate = DateTime.MinValue;
            BaseWarrantyPeriod = 0;
            MFGDate = DateTime.MinValue;
            ProductNameOID = string.Empty;
            ProductSeriesOID = string.Empty;
            HardwareFamilyCode = 0;
            LiveDate = DateTime.MinValue;
            ObsoleteDate = DateTime.MinValue;
            EOSDate = DateTime.MinValue;
            ProductLineCode = string.Empty;
            ESCount = 0;
            ReminderCount = 0;
            IsIneligibilityCodePosted = false;

            if (m_ProductImageFile != null)
            {
                // Only files whose path contains "ProgramData" are deleted; a failed delete is
                // ignored.
                if (File.Exists(m_ProductImageFile) && m_ProductImageFile.Contains("ProgramData"))
                {
                    try
                    {
                        File.Delete(m_ProductImageFile);
                    }
                    catch
                    {
                    }
                }
            }

            m_ProductImageFile = string.Empty;

            CurrentScheduledTask = string.Empty;

            ResetWSD();
            RemoveTasks();
            ResetTermination();
            // Warranty dates are recomputed only when the serial is still valid and a warranty
            // object exists.
            if (IsValidSerial() && m_warrantyInfo != null)
            {
                Warranty.SetWarrantyDates();
                Warranty.SetWarrantyPeriodStates();
            }
        }

        /// <summary>
        /// Removes cached warranty data: the entitlement XML file, with errors logged; the subkey
        /// named by the serial under the shared warranty key, where BornOnDate reads an attached
        /// product's WSD; and the warLog.xml file in Common.WarrantyDataFolder, which is not named
        /// per product. The last delete runs outside any try, so its failure reaches the caller.
        /// </summary>
        public void ResetWSD()
        {
            if (Warranty != null)
            {
                try
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("ResetWSD: deleting Warranty.EntitlementXmlFile: " + Warranty.EntitlementXmlFile, DebugLog.IndentType.None);
                    }

                    if (File.Exists(Warranty.EntitlementXmlFile))
                    {
                        File.Delete(Warranty.EntitlementXmlFile);
                    }

                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception deleting Warranty.EntitlementXmlFile: " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }

            if (Common.HPSFWarrantyRegKey != null)
            {
                Common.HPSFWarrantyRegKey.DeleteSubKey(SerialNumber, false);
            }

            // reset persisted warranty info
            if (File.Exists(Common.WarrantyDataFolder + "warLog.xml"))
            {
                File.Delete(Common.WarrantyDataFolder + "warLog.xml");
            }
        }
        #endregion

        /// <summary>
        /// Clears the termination and postponement text and stores each value; the in-memory
        /// TerminationCode and postpone codes are left unchanged.
        /// </summary>
        public void ResetTermination()
        {
            IsTerminated = false;
            TerminationReason = string.Empty;
            TerminationDate = string.Empty;
            PostponeReason = string.Empty;
            this.PostponeDate = string.Empty;
        }

        /// <summary>
        /// Summary line for logging. Missing warranty dates print "Not available", but a Year-1
        /// discount expiry prints as its formatted MinValue.
        /// </summary>
        public override string ToString()
        {
            return ProductType + ": " + m_ProductName + " (" + m_SerialNumber + " : " + m_ProductNumber + " : " + ProductLineCode +
                ") WSD: " + ((Warranty == null) ? "Not available" : ((Warranty.WarrantyStartDate.Year == 1) ? "Not available" : Warranty.WarrantyStartDate.ToShortDateString())) +
                " WED: " + ((Warranty == null) ? "Not available" : ((Warranty.overallWarrantyEndDate.Year == 1) ? "Not available" : Warranty.overallWarrantyEndDate.ToShortDateString())) +
                " DiscountExpiryDate=" + m_DiscountExpiryDate.ToString("MMM dd, yyyy");
        }
    }
}
