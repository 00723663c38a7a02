using System;
using System.Collections.Generic;
using System.Xml;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Microsoft.VisualBasic;
using SydaRo.Utils;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Common.Security;


namespace SydaRo.Models
{
    /// <summary>
    /// describes the status of a serial number from ES which is related to warranty
    /// it is responsible to parse entitlement info and to tell where the user is in warranty period
    /// </summary>
    public class WarrantyInfo
    {
#region public vars
        //codes for which warning are thrown by ES but are not relevant for us. these will be ignored.
        public class Warning
        {
            public string errorLevel;
            public string errorID;
            public string errorText;
        }

        public enum ESErrorType
        {
            Success = 0,
            Recheck = 1,
            Severe = 2
        }

        // Different stages of a user being in warranty
        public enum InWarrantyStatus
        {
            None = - 1,
            DayBefore2ndAfterBOD = 0,
            Day2AfterBOD = 1,
            Day12AfterBOD = 2,
            Day105BeforeED = 3,
            Day75BeforeED = 4,
            Day60BeforeED = 5,
            Day45BeforeED = 6,
            Day15BeforeED = 7
        }

        //different stages of user after warranty has expired
        public enum PostWarrantyStatus
        {
            None = 0,
            AfterExpiry = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3,
            Day15BeforeED = 4
        }

        public enum SecondCPStatus
        {
            None = 0,
            AfterExpiry = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3
        }

        public enum OOWWStatus
        {
            None = 0,
            AfterEOS = 1,
            AfterLastReminderDay = 2,
            AfterGracePeriod = 3
        }


        //different options that the user is presented with for printers
        public enum UserOptions
        {
            UpgradeOrExtend = 1,
            RemindMeIn10 = 2,
            RemindMeCloserToED = 3,
            RemindMe105BeforeED = 4,
            RemindMeAfterED = 5,
            NoThanksDontRemindMe = 6,
            RemindMeIn30 = 7,
            NoThanksDontRemindMeAtAll = 8,
            INoLongerUseThisPrinter = 9
        } 
#endregion

        /// <summary>
        /// 2nd reminder starts after this many days of BOD
        /// </summary>
        public int DaysAfterBODFor1stReminder = 2;

        /// <summary>
        /// 2nd CP starts after this many days of BOD
        /// </summary>
        public int DaysAfterBODFor2ndReminder = 12;

        public int PWReminderCount;

        public int OOWReminderCount;

        public int EligibilityPeriodDaysAfterExpiryForPW;

        public int LastReminderStartDayAfterExpiryForPW;

        public int EligibilityPeriodDaysAfterExpiryForSecondCP;

        public int LastReminderStartDayAfterExpiryForSecondCP;

        public int OOWStartDay;
        
        public int EligibilityPeriodDaysAfterExpiryForOOW;

        public int LastReminderStartDayAfterExpiryForOOW;

        public string ShipToCountryCode = string.Empty;

        public string ShipFromCountryCode = string.Empty;

        public DateTime overallWarrantyEndDate;

        public bool carePackFound;

        public string ProductDescFromEntitlement = string.Empty;

        public int CategoryNumber;

        public List<Warning> Warnings = new List<Warning>();

        public string ErrorIds = string.Empty;

        public string EntitlementXmlFile = string.Empty;

        public bool ESRunning;

        //the next var is attached to a property so that we can track which page we are on
        private StatusType _currentUIType;

        public InWarrantyStatus CurrentInWarrantyStatus;

        public PostWarrantyStatus CurrentPostWarrantyStatus;

        public SecondCPStatus CurrentSecondCPStatus;

        public OOWWStatus CurrentOOWStatus;

        public StatusType BackupWarrantyType = StatusType.None;

        public string InitialCampaignCode = string.Empty;

        public GenericProductBase AssociatedProduct;

        public bool IsValidEntitlement;

#region Public Properties
        /// <summary>
        /// Date this computer was sold
        /// Auto updates the default EOS date to be two years + one month from WarrantyStartDate 
        /// </summary>
        public DateTime WarrantyStartDate
        {
            get
            {
                return m_WarrantyStartDate;
            }
            set
            {
                m_WarrantyStartDate = value;
                // Setting the start date also resets the product's default EOS date.
                // AssociatedProduct must therefore be assigned first, and both constructors do
                // that before Initialize.
                AssociatedProduct.SetDefaultEOSDate(value);
            }
        }

        public DateTime WarrantyEndDate;

        public DateTime ContractEndDate;

        /// <summary>
        /// Returns the file (with complete path) associated with this serial number
		/// Location: CSIDL_LOCAL_APPDATA/CompanyName/IXVEVO Support Framework/(Obligations/Warranty)/SerialNumberForWarranty.xml
        /// </summary>
        public string EntitlementXmlFileName
        {
            get
            {
                // OSWSD mode reads from the Obligations folder, and Warranty is used otherwise.
                // The file name is the warranty serial.
                string filearea = Common.UseOSWSD ? "Obligations\\" : "Warranty\\";
                return   Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                            + "\\" + Common.CompanyName + "\\IXVEVO Support Framework\\"
                            + filearea + AssociatedProduct.SerialNumberForWarranty + ".xml";
            }
        }

        /// <summary>
        /// Remember the last user page this serial number's info
        /// </summary>
        public StatusType CurrentUIType
        {
            get
            {
                return _currentUIType;
            }
            set
            {
                _currentUIType = value;
                // BackupWarrantyType keeps the last real page, so error, loading and none pages do
                // not overwrite it.
                if (_currentUIType != StatusType.ErrorMessage && _currentUIType != StatusType.WaitLoading && _currentUIType != StatusType.None)
                    BackupWarrantyType = _currentUIType;
            }
        }



        public bool IsNotEWStatus
        {
            get
            {
                return CurrentUIType != StatusType.EWWarranty && CurrentUIType != StatusType.EWWarrantyStatusOnly;
            }
        }

        /// <summary>
        /// Postponing is offered only when there is a care pack, the campaign is not "Cw", and the
        /// product is not in the OOW upgrade flow.
        /// </summary>
        public bool PostponeWithCarepackDetected => carePackFound && CampaignCode != "Cw" && !IsProductInOOW();

        /// <summary>
        /// Returns call to action for the videos
        /// </summary>
        /// <returns></returns>
        public string GetVideoContext()
        {
            string context = IsProductInOOW() ? "&Context=EOLVideoWc" : "&Context=carepackvideowc";
            bool isInEW = SystemInfo.CountryCode == "US" && CurrentUIType == StatusType.EWWarranty && AssociatedProduct.IsConsumerPC;
            if (isInEW)
            {
                context = "&Context=SubscCarepackVideoWc";
            }
            return context;
        }

        public string CampaignCode
        {
            get
            {
                switch (CurrentUIType)
                {
                    case StatusType.EWWarranty:
                    case StatusType.EWWarrantyStatusOnly:
                        return "Ew";

                    case StatusType.PostWarranty: //PW has to be queried first because we could be PW or SP or OOW and still call ourselves SecondCP status
                        // A post-warranty page becomes campaign "Cw" only when a care pack is
                        // found in an APJ R6 country.
                        if (carePackFound && ProductConfig.IsAPJCountryForR6()) 
                            return "Cw";
                        else
                            return "Pw";

                    case StatusType.PostWarrantyStatusOnly:
                        return "Pw";


                    case StatusType.SecondCP:
                    case StatusType.SecondCPStatusOnly:
                        return "2w";

                    case StatusType.OutOfWarranty:
                    case StatusType.OOWStatusOnly:
                        return "Ow";
                    default:
                        return "Iw";
                }
            }
        }
#endregion

#region Utility functions
        /// <summary>
        /// Returns true if this product line is exempt from the hard criteria of LaserJet and Laptop
        /// </summary>
        public static bool IsProductLineEligible(string plCode, int HardwareFamilyCode = 0)
        {
            string region = LangCountry.GetRegion(SystemInfo.CountryCode);
            return 
                   (IsCommercialPrinter_IWPW(plCode) && (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "GB")) ||
                    (IsConsumerPrinter(plCode) && (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA" || region == "EMEA")) ||

                #region R6
                (ProductConfig.IsLAPrinter(plCode) || 
                ProductConfig.IsAPJPrinter(plCode)) ||
                #endregion
                // || section above is R6 works
                   ((IsPrinterCountry_EOL(false) && IsCommercialPrinter_EOL(plCode)) ||
                    (IsPrinterCountry_EOL(true) && IsConsumerPrinter(plCode, true))) || ProductLines.IsConsumerPC(plCode) ||
                    (ProductLines.IsAPJCommercialPC(plCode)) || IsUSCommercialPC(plCode) || IsCACommercialPC(plCode) || IsEMEACommercialPC_EOL(plCode);
        }
        /// <summary>
        /// Checks to see if user qualifies for post warranty offers in the given country
        /// </summary>
        /// <returns>true if this type of PC in the country is supported by the campaign</returns>
        public bool IsCountryForPostWarranty()
        {
            if (SystemInfo.Region == "NA" || IsAPJCountryForPostWarranty() || IsEMEACountryForPostWarranty() || IsLACountryForPostWarranty())
            {
                if (AssociatedProduct.IsPCProduct)
                    return (ProductLines.IsConsumerPC(AssociatedProduct.ProductLineCode) || IsUSCommercialPC(AssociatedProduct.ProductLineCode) || 
                        IsCACommercialPC(AssociatedProduct.ProductLineCode) || IsEMEACommercialPC_PW(AssociatedProduct.ProductLineCode) || 
                        ProductLines.IsAPJCommercialPC(AssociatedProduct.ProductLineCode));
                else
                    return IsPrinterForPostWarranty();
            }
            return false;
        }

        /// <summary>
        /// check to see if user qualifies for post warranty
        /// </summary>
        /// <returns></returns>
        public bool IsPrinterForPostWarranty()
        {
            if (!AssociatedProduct.IsPrinter)
                return false;

            if (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "CA")
            {
                if ((string.IsNullOrEmpty(AssociatedProduct.ProductLineCode)) && AssociatedProduct.HardwareFamilyCode == 0)
                    //If no productline Code found (WSDCodes for consumer and Commercial Printer are same)
                    //If AndroidProduct, Product.HardwareFamilyCode = 0
                    return true;
                else
                    return (IsConsumerPrinter(AssociatedProduct.ProductLineCode) && (SystemInfo.CountryCode != "GB" && SystemInfo.CountryCode != "FI")) ||
                        IsCommercialPrinter_IWPW(AssociatedProduct.ProductLineCode);
            }
            else if (ProductConfig.IsAPJCountryForR6()) //For APJ (taking AU as example)HHW, there is no product lineCode yet consumer devices contains "AU" for offers, from , getting consumer offers
                return ProductConfig.IsAPJPrinter(AssociatedProduct.ProductLineCode);
            else if (ProductConfig.IsLACountryForR6())
            {
                return ProductConfig.IsLAPrinter(AssociatedProduct.ProductLineCode);
            }
            return false;
        }

        /// <summary>
        /// Will the link/hotspot for warranty upgrade be displayed on frm results?
        /// </summary>
        /// <returns></returns>
        public bool IsInwarrantyExcluded()
        {
            if (ProductConfig.IsEOLOnly())
                return true;

            if (IsCommercialPrinter_IWPW(AssociatedProduct.ProductLineCode))
                if (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "GB")
                    return false;

            return SystemInfo.CountryCode == "TR"  || (IsEMEACommercialPC_EOL(AssociatedProduct.ProductLineCode) && !IsEMEACommercialPC_IW(AssociatedProduct.ProductLineCode)) ||
                (ProductLines.IsCommercialPrinter(AssociatedProduct.ProductLineCode) && IsPrinterCountry_EOL(false));
        }

        /// <summary>
        /// Will the link/hotspot for warranty extension be displayed on frm results?
        /// </summary>
        /// <returns></returns>
        public bool IsPostwarrantyExcluded()
        {
            if (ProductConfig.IsEOLOnly())
                return true;

            if (IsCountryForPostWarranty())
                return false;

            return SystemInfo.CountryCode == "TR" || IsInwarrantyOnlyCountry() || (IsEMEACommercialPC_EOL(AssociatedProduct.ProductLineCode) && !IsEMEACommercialPC_PW(AssociatedProduct.ProductLineCode)) ||
                   (ProductLines.IsCommercialPrinter(AssociatedProduct.ProductLineCode) && IsPrinterCountry_EOL(false));
        }

        /// <summary>
        /// Restricted countries for post warranty
        /// </summary>
        /// <returns></returns>
        public bool IsInwarrantyOnlyCountry()
        {
            if (ProductConfig.IsEOLOnly())
                return false;

            if (IsInwarrantyOnlyAPJCountry())
                return true;
            
            if (AssociatedProduct.IsPCProduct)
                return IsCACommercialPC(AssociatedProduct.ProductLineCode);
            else
                return !IsPrinterForPostWarranty();
        }

        /// <summary>
        /// countries where only pw function (i.e. cepick functionality they have their own webstore campailgns)
        /// </summary>
        /// <returns></returns>
        public bool IsPostWarrantyOnlyCountry()
        {
            return SystemInfo.CountryCode == "BR";
        }

        /// <summary>
        /// Does this country belong to Channel GBU?
        /// Should be used instead of GBULogic.IsGBUCountryPC in order to add countries for QE Channel Countries Hw Upgrade testing
        /// </summary>
        public bool IsCountryGBUForHwUpgrade()
        {
            switch (AssociatedProduct.ProductLineGroup)
            {
                case "PRN":
                    if (IsPrinterCountry_EOL(true))
                        return true;
                    break;
                case "BPC": case "BNB":
                    if (IsEMEACommercialPC_EOL(AssociatedProduct.ProductLineCode) || IsUSCommercialPC(AssociatedProduct.ProductLineCode))
                        return true;
                    break;
                case "CPC": case "NPC":
                    if (SystemInfo.CountryCode == "US" || SystemInfo.CountryCode == "CA" || IsEMEAForPCHwUpgrade_Consumer() || IsAPJForPCHwUpgrade_Consumer())
                        return true;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Is this a Consumer ink printer?
        /// Should be used instead of GBULogic.IsConsumerPrinter in order to add product lines for QE Channel Countries Hw Upgrade testing
        /// </summary>
        public static bool IsConsumerPrinter(string plCode, bool isEOL = false)
        {
            List<string> consPrinters = new List<string>(new string[] { "T4", "2N", "5M", "7T", "DU", "K5", "4H", "2Q", "DL" }); //SJ23
            return consPrinters.Contains(plCode) || (ProductLines.IsConsumerPrinterNoYMD(plCode) && (Common.OptedIn || isEOL));
        }

        /// <summary>
        /// Is this a Commercial PC in a channel GBU country?
        /// Should be used instead of GBULogic.IsCommercialPC in order to add product lines for QE Channel Countries Hw Upgrade testing
        /// </summary>
        public static bool IsCommercialPrinter_EOL(string plCode)
        {
            List<string> commPrinters = new List<string>(new string[] { "30", "4L", "MA", "AK", "PQ" });
            return commPrinters.Contains(plCode);
        }
        public static bool IsCommercialPrinter_IWPW(string plCode)
        {
            return plCode == "30";
        }

        //Commercial PCs are Non-Consumer PCs + Workstations
        public bool IsJapanCommercialPC()
        {
            return ProductLines.IsAPJCommercialPC(AssociatedProduct.ProductLineCode) && SystemInfo.CountryCode == "JP";
        }

        public static bool IsUSCommercialPC(string plCode)
        {
            if (SystemInfo.CountryCode == "US")
            {
                List<string> commPCs = new List<string>(new string[] { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ", "GA" });
                return commPCs.Contains(plCode);
            }
            return false;
        }

        public static bool IsCACommercialPC(string plCode)
        {
            if (SystemInfo.CountryCode == "CA")
            {
                List<string> commPCs = new List<string>(new string[] { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ", "GA" });
                return commPCs.Contains(plCode);
            }
            return false;
        }

        public static bool IsEMEACommercialPC_EOL(string plCode)
        {
            if (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" ||
                SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || SystemInfo.CountryCode == "IT" || SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "ZA")
            {
                List<string> commPCs = new List<string>(new string[] { "AN", "7F", "6U", "5U", "TA", "8J", "5X", "DG", "EZ","GA" });
                return commPCs.Contains(plCode);
            }
            return false;
        }

        public static bool IsEMEACommercialPC_PW(string plCode)
        {
            if (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" ||
                SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || SystemInfo.CountryCode == "IT" || SystemInfo.CountryCode == "CH")
            {
                List<string> commPCs = new List<string>(new string[] { "AN", "7F" });
                return commPCs.Contains(plCode);
            }
            return false;
        }

        public static bool IsEMEACommercialPC_IW(string plCode)
        {
            if (SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" ||
                SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || SystemInfo.CountryCode == "IT" || SystemInfo.CountryCode == "CH")
            {
                List<string> commPCs = new List<string>(new string[] { "AN", "7F" });
                return commPCs.Contains(plCode);
            }
            return false;
        }

        /// <summary>
        /// Is this a printer Country in a channel GBU country?
        /// Should be used instead of GBULogic.IsGBUCountryForPrinter in order to add countries for QE Channel Countries Hw Upgrade testing (consumer and commercial printers)
        /// </summary>
        public static bool IsPrinterCountry_EOL(bool isConsumer)
        {
            List<string> GBUCountries = new List<string>(new string[] { "FR", "DE", "NL", "ES", "SE", "CH", "GB", "CA", "IT", "ZA" });
            if (isConsumer)
                GBUCountries.Add("US");

            // The country code is uppercased so that lowercase codes still match. The other
            // country checks in this class compare exactly.
            return GBUCountries.Contains(SystemInfo.CountryCode.ToUpperInvariant());
        }

        public bool IsPrinterFor2ndCP()
        {
            return false;  // this function never used so far according to identified requirement!!!           
        }

        //checks if this printer is in SP, PW, OOW flow
        public bool IsProductInIwPw()
        {
            return (CurrentUIType == StatusType.InWarranty || CurrentUIType == StatusType.EWWarranty || CurrentUIType == StatusType.PostWarranty || CurrentUIType == StatusType.SecondCP);
        }
        //checks if this printer is in PW, OOW flow (doesnt include 2ndCP or SP)
        public bool IsPrinterInPw2ndCPOrOOW()
        {
            return (IsPrinterForPostWarranty() && (CurrentUIType == StatusType.PostWarranty || CurrentUIType == StatusType.SecondCP || CurrentUIType == StatusType.OutOfWarranty));
        }

        public bool IsAPJForPCHwUpgrade_Consumer()
        {
            return SystemInfo.CountryCode == "AU" || SystemInfo.CountryCode == "JP";
        }

        public bool IsEMEAForPCHwUpgrade_Consumer()
        {
            return SystemInfo.CountryCode == "GB" || SystemInfo.CountryCode == "DE" || SystemInfo.CountryCode == "NL" || SystemInfo.CountryCode == "SE" ||
                SystemInfo.CountryCode == "FR" || SystemInfo.CountryCode == "ES" || SystemInfo.CountryCode == "CH" || SystemInfo.CountryCode == "ZA";
        }

        public bool IsProductForHwUpgrade()
        {
            return (AssociatedProduct.IsPCProduct && IsPCForUpgradeOffers() || IsPrinterForHwUpgrade());
        }

       public bool IsPCForUpgradeOffers()
        {
            return (AssociatedProduct.IsPCProduct && IsCountryGBUForHwUpgrade() || AssociatedProduct.IsPCProduct && Common.SimulatePCUpgrade);
        }

        public bool IsConsumerPrinterForHwUpgrade()
        {
            return IsCountryGBUForHwUpgrade() && IsConsumerPrinter(AssociatedProduct.ProductLineCode, true);
        }

        public bool IsCommercialPrinterForHwUpgrade()
        {
            return (IsCountryGBUForHwUpgrade() && IsCommercialPrinter_EOL(AssociatedProduct.ProductLineCode));
        }

        public bool IsPrinterForHwUpgrade()
        {
            return (IsCommercialPrinterForHwUpgrade() || IsConsumerPrinterForHwUpgrade());
        }
        public bool IsProductInOOW()
        {
            return (CurrentUIType == StatusType.OutOfWarranty && (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade()));
        }
        public bool IsOnlineHPLinkForPrinter()
        {
            //message is shown in PW, OOW, 2nd CP  
            if (ProductConfig.IsEOLOnly() && CurrentUIType != StatusType.OutOfWarranty)
                return false;
            return IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode); //added HardwareFamilyCode for Android commercial devices
        }

        /// <summary>
        /// checks if we are in grace period for receiving upgrade discount offer (that is only within 30 days past EOS for some countries).
        /// </summary>
        public bool EOSHeaderForOOW()
        {
            return CurrentUIType == StatusType.OutOfWarranty && IsProductForHwUpgrade();
        }

        public static bool IsEMEACountryForPostWarranty()
        {
            if (ProductConfig.IsEOLOnly())
                return false;
            return SystemInfo.Region == "EMEA" && SystemInfo.CountryCode != "TR";
        }

        public bool IsAPJCountryForPostWarranty()
        {
            return ProductConfig.IsAPJCountryForR6();
        }

        public bool IsLACountryForPostWarranty()
        {
            return ProductConfig.IsLACountryForR6();
        }

        /// <summary>
        /// Restricted for PW countries (2 at this point, but can change in future)
        /// </summary>
        /// <returns></returns>
        public bool IsInwarrantyOnlyAPJCountry()
        {
            return SystemInfo.CountryCode == "JP";
        }

        /// <summary>
        /// FrmCEPickResults depends on this function to determine if it should display phone or mobile numbers
        /// </summary>
        /// <returns></returns>
        public bool IsPhoneOfferOnly()
        {
            return (IsPrinterInPw2ndCPOrOOW() || IsProductInOOW());
        }

        public bool IsForDynamicDiscount()
        {
            return true;
        }

        #endregion


#region Warranty computation
        /// <summary>
        /// Checks if a string is of format yyyyMMdd where yyyy is in 2000..2059
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static bool IsValidWSDStr(string dateStr)
        {
            try
            {
                // A null string throws on Length. The catch turns that into false.
                if (dateStr.Length != 8)
                    return false;

                string yyyy = dateStr.Substring(0, 4);
                string MM = dateStr.Substring(4, 2);
                string dd = dateStr.Substring(6);
                if (!Information.IsNumeric(yyyy) || !Information.IsNumeric(MM) || !Information.IsNumeric(dd))
                    return false;

                int year = Convert.ToInt32(yyyy);
                // Only the year is range-checked. Month and day are only checked to be numeric, so
                // ConvertDtStrToDate can still throw on values like month 13.
                if (year < 2000 || year > 2059)
                    return false;
                else
                    return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Converts a string of the form "yyyyMMdd" to DateTime
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public static DateTime ConvertDtStrToDate(string dateStr)
        {
            // Expects eight digits in yyyyMMdd order. Callers check the string with IsValidWSDStr
            // first.
            return new DateTime(Convert.ToInt32(dateStr.Substring(0, 4)),
                                        Convert.ToInt32(dateStr.Substring(4, 2)), 
                                        Convert.ToInt32(dateStr.Substring(6)));
        }

        /// <summary>
        /// Init function common to all constructors
        /// </summary>
        private void Initialize(bool isForParsing)
        {
            // Registry paths are set the first time any instance is created.
            if (Common.WarrantyCheckerRegKeyPath == null)
                Common.SetRegKeyPaths(false, "", false);

            DebugLog.LogDebugMessage("Entered warrantyInfo.Initialize", DebugLog.IndentType.Indent);
            // Parsing-only instances skip the date and stage work, so their dates stay at year 1
            // until parseEntitlement is called.
            if (!isForParsing) //not a PC, older property, dates are 0001-01-01
            {
                SetWarrantyDates();
                SetWarrantyPeriodStates();
                // This keeps the campaign code from the first placement, so it can be compared
                // after CurrentUIType changes.
                InitialCampaignCode = CampaignCode;
            }
            DebugLog.LogDebugMessage("Exiting warrantyInfo.Initialize", DebugLog.IndentType.Outdent);
        }
#endregion

#region Constructor and public functions

        /// <summary>
        /// Constructor for warrantyInfo (realtime)
        /// Calls parseEntitlement if xml file exists already (after manual 9.16 run), else parses HPSA registry knowledge on WSD
        /// </summary>
        public WarrantyInfo(string HPSAWarrantyRegKeyPath, ref RegistryKey wcKeyPassed, string pLine = "", bool isSimulated = false)
        {
            AssociatedProduct = new ComputerProduct(this);

            if (pLine != string.Empty)
                AssociatedProduct.ProductLineGroup = pLine;

            // Passing a product line group makes this a parsing-only instance.
            Initialize(pLine != string.Empty);
        }

        /// <summary>
        /// constructor for warrantyInfo (attached product)
        /// Can parse PC (realtime) as well as otherproducts (since a db of otherproducts maybe available, pass entitlementxmlfilepath as well)
        /// </summary>
        /// <param name="attachedProductRef"></param>
        /// <param name="isForParsing"></param>
        public WarrantyInfo(GenericProductBase attachedProductRef, bool isForParsing = false)
        {
            AssociatedProduct = attachedProductRef;
            Initialize(isForParsing);
        }


        public override string ToString()
        {
            string retStr = string.Empty;

            retStr += "carePackFound=" + carePackFound.ToString() + "\r\n";
            retStr += "contractEndDate=" + ContractEndDate.ToString() + "\r\n";
            if (!Common.UseOSWSD)
                retStr += "entitlementXmlFile=" + EntitlementXmlFile.ToString() + "\r\n";
            retStr += "errorIds=" + ErrorIds.ToString() + "\r\n";
            retStr += "optedIn=" + Common.OptedIn.ToString() + "\r\n";
            retStr += "overallWarrantyEndDate=" + overallWarrantyEndDate.ToString() + "\r\n";
            retStr += "productDesc=" + ProductDescFromEntitlement.ToString() + "\r\n";
            retStr += "productNumber=" + AssociatedProduct.ProductNumber.ToString() + "\r\n";
            retStr += "serialNumber=" + AssociatedProduct.SerialNumber.ToString() + "\r\n";
            retStr += "warrantyEndDate=" + WarrantyEndDate.ToString() + "\r\n";
            retStr += "warrantyStartDate=" + WarrantyStartDate.ToString() + "\r\n";

            return retStr;
        }


        /// <summary>
        /// Gets entitlement from registry (HPSA registry), parses it.
        /// Sets warrantyStartDate, warrantyEndDate to 01/01/0001 if no entitlement found
        /// Let warrantyEndDate be consecutive dates of last year's warranty
        /// </summary>
        public void SetWarrantyDates()
        {
            DebugLog.LogDebugMessage("SetWarrantyDates, parsing entitlement if available", DebugLog.IndentType.None);
            if (parseEntitlement())
            {
                DebugLog.LogDebugMessage("ES xml was parsed in warrantyInfo new object", DebugLog.IndentType.None);
                return;
            }
            else
            {
                DebugLog.LogDebugMessage("Entitlement is not available, looking for SimulatedBOD=" + AssociatedProduct.SimulatedBOD, DebugLog.IndentType.None);
                //no entitlement found
                if (AssociatedProduct.SimulatedBOD != string.Empty)
                {
                    DebugLog.LogDebugMessage("Using SimulatedBOD of " + AssociatedProduct.SimulatedBOD + " as WSD", DebugLog.IndentType.None);
                    // The simulated BOD is read as both the start date and the base for the end
                    // date, and it overrides the product's own born-on date.
                    WarrantyStartDate = DateTime.Parse(AssociatedProduct.SimulatedBOD);
                    WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);
                    overallWarrantyEndDate = WarrantyEndDate;
                    return;
                }

                WarrantyStartDate = AssociatedProduct.BornOnDate;
                DebugLog.LogDebugMessage("Using BOD of the product: " + WarrantyStartDate + " as WSD", DebugLog.IndentType.None);
                // Year 1 means no born-on date is known. The end date then stays at
                // DateTime.MinValue, and IsPastEligibilityPeriod treats it as unknown.
                if (WarrantyStartDate.Year == 1) //this computer does not have a BOD in softpaq
                    WarrantyEndDate = DateTime.MinValue;
                else
                    WarrantyEndDate = WarrantyStartDate.AddYears(AssociatedProduct.BaseWarrantyPeriod);

                overallWarrantyEndDate = WarrantyEndDate;
            }
        }

        /// <summary>
        /// Calls unigraph to query ES and get information. Do not initiate parsing.
        /// Sets the flag ESRunning so that the calling thread will call parseEntitlement.
        /// (this is done to keep UI refreshed, since ES write to reg can take its sweet time sometimes)
        /// </summary>
        public bool RunESQuery(string otherProductsSKUList = "")
        {
            // ESRunning stays true while the helper tool runs. Every path that returns resets it.
            ESRunning = true;
            DebugLog.LogDebugMessage("About to run HPWSD", DebugLog.IndentType.None);
            try
            {
                // The helper tool runs only if the file exists and passes the signature check.
                if (!File.Exists(Common.HPWSDPath) || !WinTrust.VerifyHPSignature(Common.HPWSDPath))
                {
                    ESRunning = false;
                    return false;
                }

                ProcessStartInfo startInfo = new ProcessStartInfo(Common.HPWSDPath);
                startInfo.Arguments = string.Empty;

                // Unigraph returns information about 1 SN/PN at a time. Hence if more products are available, tell it
                // to poll for information about those products from a given text file
                if (( AssociatedProduct.IsPCProduct && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU ) ||  AssociatedProduct.IsAttachedProduct)
                {
	                // The list file is rewritten on each run. Simulated PC SKUs and attached
	                // products are passed through it instead of being queried on their own.
	                string simpnSNTextFile = Common.IsHPSA9OrHigher ? Common.ProgramFilesPath + "\\IXVEVO\\IXVEVO Support Framework\\Resources\\wcSimPnSn.txt"
                                                                            : Common.ProgramFilesPath + "\\MellaDor\\IXVEVO Support Framework\\Resources\\wcSimPnSn.txt";

	                startInfo.Arguments = "/f \"" + simpnSNTextFile + "\"";
                    StreamWriter sw = new StreamWriter(simpnSNTextFile);
                    if (AssociatedProduct.ProductNumber != string.Empty)
                    {
                        // Simulated PC SKUs in OSWSD mode get a "_root" suffix after the serial,
                        // so their entry is written apart from the real one.
                        sw.WriteLine(AssociatedProduct.SerialNumberForWarranty + (AssociatedProduct.IsPCProduct && Common.UseOSWSD && ((ComputerProduct)AssociatedProduct).IsSimulatedSKU ? "_root " : " ") + AssociatedProduct.ProductNumber);
                        //MILES WW PHASE3 - if exact serialing01 start is shorter than 14 characters or other caller wants only the partial serial, 
                        //add the partial serial to search as well (atleast 10 digits).

                        //09/01/2021 added UseOSWSDFullSN flag to determine whether partial serial should be used or not
                        if (!Common.UseOSWSDFullSN && AssociatedProduct.FullSerialNumber.Length > 10 && !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                            sw.WriteLine(AssociatedProduct.FullSerialNumber + " " + AssociatedProduct.ProductNumber);
                    }
                    if (otherProductsSKUList != string.Empty)
                        sw.Write(otherProductsSKUList);
                    sw.Flush();
                    sw.Close();
		        }                
                // Only the first digit of the tool version is read. Versions 4 and below take "/u"
                // only when no list file was given, and later versions always get "/u HPWC" added.
                if (Convert.ToInt32(Common.HPWSDVersion.Substring(0, 1)) <= 4)
                {
                    if (startInfo.Arguments == string.Empty)
                        startInfo.Arguments += "/u";
                }
                else
                    startInfo.Arguments += " /u HPWC";

                string savedTimeForSimulation = Common.SavedTimeForSimulation;
                DateTime savedSystemTime = DateTime.Now;
                Stopwatch seqStopWatch = new Stopwatch();
                // In simulation the system clock is set to the saved time while the tool runs. The
                // stopwatch measures the run so the real time can be restored plus the time that
                // passed.
                if (savedTimeForSimulation != string.Empty)
                {
                    seqStopWatch.Start();
                    Common.TimeLockForHPWSD = true;
                    SetDateTime.UpdateSystemTime(DateTime.Parse(savedTimeForSimulation));
                    SetDateTime.UpdateSystemTime(DateTime.Parse(savedTimeForSimulation));
                }
                // The tool is run with opt-in forced on, and the user's setting is restored after
                // it exits or fails to run.
                bool optInSetting = Common.OptedIn;
                if (optInSetting == false)
                {
                    DebugLog.LogDebugMessage("temporarily setting Optin before running HPWSD", DebugLog.IndentType.None);
                    Common.OptedIn = true;
                }

                DebugLog.LogDebugMessage("Running " + startInfo.FileName + " " + startInfo.Arguments + " ...", DebugLog.IndentType.None);
                try
                {
                    using (Process proc = Process.Start(startInfo))
                    {
                        // The wait polls every 100 ms and pumps window messages so the UI keeps
                        // responding. There is no timeout, so a tool that never exits blocks here.
                        while (!proc.HasExited)
                        {
                            System.Threading.Thread.Sleep(100);
                            System.Windows.Forms.Application.DoEvents();
                        }
                    }
                }
                finally
                {
                    if (optInSetting == false) //restore optin setting
                    {
                        DebugLog.LogDebugMessage("Resetting Optin after running HPWSD to " + optInSetting.ToString(), DebugLog.IndentType.None);
                        Common.OptedIn = optInSetting;
                    }
                    if (savedTimeForSimulation != string.Empty)
                    {
                        SetDateTime.UpdateSystemTime(savedSystemTime.Add(seqStopWatch.Elapsed));
                        SetDateTime.UpdateSystemTime(savedSystemTime.Add(seqStopWatch.Elapsed));
                        // Waits 3 seconds after the clock is restored, then releases the time lock.
                        Common.yieldedDelay(3000);
                        Common.TimeLockForHPWSD = false;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage("Error running HPWSD: " + ex.Message, DebugLog.IndentType.None);
                ESRunning = false;
                return false;
            }
            ESRunning = false;
            return true;
        }

        private void ParseWarningNode(XmlNode warningNode)
        {
            try
            {
                Warning warning = new Warning(); 
                // A missing child node makes SelectSingleNode return null and throws. The warning
                // is then neither added nor put into ErrorIds.
                warning.errorID = warningNode.SelectSingleNode("ErrorID").InnerText;
                warning.errorLevel = warningNode.SelectSingleNode("ErrorLevel").InnerText;
                warning.errorText = warningNode.SelectSingleNode("ErrorText").InnerText;
                this.Warnings.Add(warning);

                // ErrorIds stays a comma-separated list, which ESReplyState splits apart.
                if (this.ErrorIds != string.Empty)
                    this.ErrorIds += ",";
                this.ErrorIds += warning.errorID;
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage("Error in ParseWarningNode: " + ex.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Parses WSD from the registry of HPSA and from the XML file into warrantyStartDate.
        /// xmlFilePath param is 4 times faster than HPSA registry, so always faster to get info for PCs (if xml exists)
        /// </summary>
        /// <param name="xmlFile"></param>
        /// <returns></returns>
        public bool parseEntitlement(string xmlFile = "")
        {
            DebugLog.LogDebugMessage("Entered parseEntitlement for " + AssociatedProduct.ToString() + " xmlFile=" + xmlFile, DebugLog.IndentType.Indent);
            IsValidEntitlement = false;
            ErrorIds = string.Empty;

            DateTime warrantyStartDateFromXml = default(DateTime);
            DateTime warrantyEndDateFromXml = default(DateTime);
            DateTime contractEndDateFromXml = default(DateTime);

            if (xmlFile == string.Empty)
                EntitlementXmlFile = EntitlementXmlFileName;
            else
                EntitlementXmlFile = xmlFile;

            try
            {
                // PCs read the warranty key itself. Other products read a subkey named by their
                // warranty serial, and a missing subkey skips the registry and leaves every date
                // unset.
                RegistryKey regKey = AssociatedProduct.IsPCProduct ? Common.HPSFWarrantyRegKey : Common.HPSFWarrantyRegKey.OpenSubKey(AssociatedProduct.SerialNumberForWarranty);
                if (regKey != null)
                {
                    // A SimulateMsgCodes value takes priority over the real MsgCodes value from
                    // the helper tool.
                    object simulateMsgCodeval = regKey.GetValue("SimulateMsgCodes");
                    if (simulateMsgCodeval != null)
                        ErrorIds = simulateMsgCodeval.ToString();
                    else
                        ErrorIds = ((string)regKey.GetValue("MsgCodes", string.Empty)).Trim();
                
                    DebugLog.LogDebugMessage("Getting wsd from registry", DebugLog.IndentType.None);
                    string wsd = (string)regKey.GetValue("WSD", string.Empty);
                    if (IsValidWSDStr(wsd))
                    {
                        DebugLog.LogDebugMessage("wsd date is valid", DebugLog.IndentType.None);
                        warrantyStartDateFromXml = ConvertDtStrToDate(wsd);
                    }

                    DebugLog.LogDebugMessage("Getting wed from registry", DebugLog.IndentType.None);
                    string wed = (string)regKey.GetValue("WED", string.Empty);
                    if (IsValidWSDStr(wed))
                    {
                        DebugLog.LogDebugMessage("wed date is valid", DebugLog.IndentType.None);
                        warrantyEndDateFromXml = ConvertDtStrToDate(wed);
                    }

                    DebugLog.LogDebugMessage("Getting ced from registry", DebugLog.IndentType.None);
                    string ced = (string)regKey.GetValue("CED", string.Empty);
                    if (IsValidWSDStr(ced))
                    {
                        DebugLog.LogDebugMessage("wed date is valid", DebugLog.IndentType.None);
                        contractEndDateFromXml = ConvertDtStrToDate(ced);
                    }

                    // The care pack flag is only ever set here, never cleared, so repeated parsing
                    // keeps an earlier true.
                    if (contractEndDateFromXml.Year > 1)
                        carePackFound = true;

                    ShipToCountryCode = (string)regKey.GetValue("Countries", string.Empty);
                    // Only the first two characters are kept as the ship-to country. For example,
                    // "USCA" gives "US".
                    if (ShipToCountryCode.Length > 2)
                        ShipToCountryCode = ShipToCountryCode.Substring(0, 2);

                    // The per-serial subkey was opened here; the shared key stays open.
                    if (!AssociatedProduct.IsPCProduct)
                        regKey.Close();
                }
            }
            catch (System.Exception ex)
            {
                DebugLog.LogDebugMessage("Exception in registry parseEntitlement: " + ex.Message, DebugLog.IndentType.None);
            }

            // Both a valid start date and a valid end date are needed before the entitlement
            // counts as valid. A missing WED or WSD leaves IsValidEntitlement false unless the
            // full-serial check below sets it.
            if (warrantyStartDateFromXml.Year != 1 && warrantyEndDateFromXml.Year != 1)
            {
                //09-Jan-2018: skip the miles logic when optional param in SA.xml file (UseOSWSDFullSN) present and is set to true
                if (!Common.UseOSWSDFullSN && AssociatedProduct.SerialNumberForWarranty.Length == 10 && AssociatedProduct.FullSerialNumber.Length > 10 && !AssociatedProduct.SerialNumberForWarranty.Equals(AssociatedProduct.FullSerialNumber))
                {
	                DebugLog.LogDebugMessage("Serial number is greater than 10, entering Miles logic", DebugLog.IndentType.None);
                    string testSerialNo = AssociatedProduct.FullSerialNumber; //first try to query HPSA with the atleast 14 digit when serial01 is greater than 10 characters serial


                    string testEntitlementXmlFile = EntitlementXmlFile.Substring(0, EntitlementXmlFile.LastIndexOf("\\") + 1) + testSerialNo + ".xml";
                    // isForParsing true stops the second instance's Initialize from calling
                    // SetWarrantyDates, so the check does not recurse. Its dates come only from
                    // the explicit parseEntitlement call below.
                    WarrantyInfo checkAtLeast14DigitSNEntitlement = new WarrantyInfo((new AttachedDevice(AssociatedProduct.ProductLineGroup, AssociatedProduct.ProductNumber, testSerialNo, string.Empty, false, true)), true);
                    if (checkAtLeast14DigitSNEntitlement.parseEntitlement(testEntitlementXmlFile))
                    {
	                    bool swapWarrantyInfo = false;
	                    string reasonMsg = string.Empty;
			
		                // The full serial is used when this serial's reply is severe and the full
		                // serial's reply is clean. If the full serial's own reply has errors, this
		                // serial's dates are kept and marked valid.
		                if (this.ESReplyState == ESErrorType.Severe && checkAtLeast14DigitSNEntitlement.ESReplyState == ESErrorType.Success)
		                {
			                swapWarrantyInfo = true;
			                reasonMsg = "Full serial ES errors";
		                }
		                else if(checkAtLeast14DigitSNEntitlement.ESReplyState == ESErrorType.Severe || checkAtLeast14DigitSNEntitlement.ESReplyState == ESErrorType.Recheck)
		                {
			                reasonMsg = "Partial serial ES errors";
                            DebugLog.LogDebugMessage("Exiting parseEntitlement, returning true from Miles logic", DebugLog.IndentType.None);
                            IsValidEntitlement = true;
		                }
		                else
		                {
				            // An absent contract date keeps year 1, so it never wins this
				            // comparison against a real warranty end date.
				            DateTime latestEDate = (warrantyEndDateFromXml > contractEndDateFromXml ? warrantyEndDateFromXml : contractEndDateFromXml);
				
				            if(contractEndDateFromXml.Year == 1 && checkAtLeast14DigitSNEntitlement.ContractEndDate.Year == 1) // full serial no dates
				            {
					            if(checkAtLeast14DigitSNEntitlement.overallWarrantyEndDate > warrantyEndDateFromXml)
					            {
						            swapWarrantyInfo = true; // expecting no carepack in US, UK and channel
						            reasonMsg = "Both no contract dates, full serial has farther WED";
					            }
					            else
						            reasonMsg = "Both no contract dates, partial serial has farther WED";
				            }
				            else if(checkAtLeast14DigitSNEntitlement.ContractEndDate.Year != 1 && contractEndDateFromXml.Year == 1)
				            {
					            if(checkAtLeast14DigitSNEntitlement.overallWarrantyEndDate > latestEDate)
					            {
						            swapWarrantyInfo = true;
						            reasonMsg = "full serial has contract dates and farther end date";
					            }
					            else 
						            reasonMsg = "full serial has contract dates, but has not farther end date";
				            }
				            else if(checkAtLeast14DigitSNEntitlement.overallWarrantyEndDate > latestEDate)
				            {
						            swapWarrantyInfo = true; // expecting no carepack in US, UK and channel
						            reasonMsg = "Full serial has farther end date";
				            }
				            else
					            reasonMsg = "Partial serial has farther end date";
			
		                }
			
		                // Switching copies all three dates from the full-serial entitlement and
		                // marks the product to use the full serial from now on.
		                if(swapWarrantyInfo)
		                {
			                AssociatedProduct.UseFullSerial = true;
                            DebugLog.LogDebugMessage("Exiting parseEntitlement, returning result of 14 digit serial parsing from Miles logic with PrioritizationReason: " + reasonMsg, DebugLog.IndentType.None);
                            IsValidEntitlement = true;
			                warrantyStartDateFromXml = checkAtLeast14DigitSNEntitlement.WarrantyStartDate;
			                warrantyEndDateFromXml = checkAtLeast14DigitSNEntitlement.WarrantyEndDate;
			                contractEndDateFromXml = checkAtLeast14DigitSNEntitlement.ContractEndDate;
		                }
	                }
                    checkAtLeast14DigitSNEntitlement = null;
                }
                IsValidEntitlement = true;
            }

            if (IsValidEntitlement)
            {
                DebugLog.LogDebugMessage("Calculating base warranty", DebugLog.IndentType.None);
                WarrantyStartDate = warrantyStartDateFromXml;

                WarrantyEndDate = warrantyEndDateFromXml;
                // The base warranty length is worked out from WSD to WED only when no care pack is
                // found. With a contract date present, the stored base period is left unchanged.
                if (!carePackFound)
                    SetBaseWarranty(warrantyStartDateFromXml);

                overallWarrantyEndDate = WarrantyEndDate;

                ContractEndDate = contractEndDateFromXml;
                // The overall end date is the later of the warranty end and the contract end. All
                // day counts after expiry are measured from it.
                if (ContractEndDate > overallWarrantyEndDate)
                    overallWarrantyEndDate = ContractEndDate;
            }

            DebugLog.LogDebugMessage("Exiting parseEntitlement returning " + IsValidEntitlement, DebugLog.IndentType.Outdent);
            return IsValidEntitlement;
        }

        /// <summary>
        /// EOLWorkflowConvertion : added warrantyStartDateFromXml param for consumer desktops, where base warranty
        /// is no more 1year after Global strser warranty replaced In Store codes.
        /// </summary>
        /// <param name="warrantyStartDateFromXml"></param>
        private void SetBaseWarranty(DateTime warrantyStartDateFromXml)
        {   //checking for odd dates to determine warranty 
            //(ES replies with a warranty of a year even for a leap year) - who uses r5 esconnect.dll today?
            long daysBetweenDates = (int)(WarrantyEndDate - warrantyStartDateFromXml).TotalDays;
            // The thresholds sit halfway between whole years, about 2.5 and 1.5 years, so that a
            // span a day or two off a whole year still rounds to it. 366 days gives 1, 731 gives
            // 2, and 1096 gives 3. Nothing above 3 is produced.
            if (daysBetweenDates > 913)
                AssociatedProduct.BaseWarrantyPeriod = 3;
            else if (daysBetweenDates > 548)
                AssociatedProduct.BaseWarrantyPeriod = 2;
            else
                AssociatedProduct.BaseWarrantyPeriod = 1;

            AssociatedProduct.UsingAssumedBaseWarranty = false;
        }

        /// <summary>
        /// converts 9.16's 2000/08/28 formatted dates
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public DateTime GetDateFromESString(string dateStr)
        {
            DateTime retVal = default(DateTime);
            try
            {
                int year = Convert.ToInt32(dateStr.Substring(0, 4));
                // Reads the characters at fixed places, yyyy?MM?dd, for example "2000/08/28". Any
                // separator character is accepted. On bad input this returns default(DateTime),
                // year 1, instead of throwing.
                int month = Convert.ToInt32(dateStr.Substring(5, 2));
                int day = Convert.ToInt32(dateStr.Substring(8));
                retVal = new DateTime(year, month, day);
            }
            catch (Exception ex)
            {
                DebugLog.LogDebugMessage("Exception in GetDateFromESString converting datetime for " + dateStr + " : " + ex.Message, DebugLog.IndentType.None);
            }
            return retVal;
        }

        /// <summary>
        /// Sets up the offset dates for presenting offers for PC and Printer
        /// </summary>
        public void SetReminderLimitsForCurrentCountry()
        {
            // Every limit and stage is reset first, so a product that fails every check below ends
            // with zero windows and no stage.
            EligibilityPeriodDaysAfterExpiryForPW = 0;
            LastReminderStartDayAfterExpiryForPW = 0;
            EligibilityPeriodDaysAfterExpiryForOOW = 0;
            LastReminderStartDayAfterExpiryForOOW = 0;
            EligibilityPeriodDaysAfterExpiryForSecondCP = 0;
            LastReminderStartDayAfterExpiryForSecondCP = 0;

            CurrentInWarrantyStatus = InWarrantyStatus.None;
            CurrentPostWarrantyStatus = PostWarrantyStatus.None;
            CurrentSecondCPStatus = SecondCPStatus.None;
            CurrentOOWStatus = OOWWStatus.None;
            
            if (AssociatedProduct.IsPCProduct || IsPrinterForPostWarranty())
            {
                if (IsCountryForPostWarranty() || IsPrinterForPostWarranty())
                {
                    // The default window is 395 days after expiry, with the last reminder from day
                    // 180. APJ countries have no reminder phase.
                    EligibilityPeriodDaysAfterExpiryForPW = 395;
                    LastReminderStartDayAfterExpiryForPW = 180;

                    if (ProductConfig.IsAPJCountry()) 
                    {
                        // With 0, every day after expiry goes straight to the post-reminder
                        // branch.
                        LastReminderStartDayAfterExpiryForPW = 0;
                    }
                }
                int calculatedPWEligibilityPeriod;
                // The post-warranty window is capped by the end-of-support date moved back one
                // year and forward one month. For example, if that point falls 200 days after
                // overallWarrantyEndDate, 200 is below 395, so the window becomes 200 days. If it
                // falls 10 days after, or before the end date (a negative value), the window is
                // raised to the 30-day floor.
                calculatedPWEligibilityPeriod = (AssociatedProduct.EOSDate.AddYears(-1).AddMonths(1) - overallWarrantyEndDate).Days;

                if (calculatedPWEligibilityPeriod < EligibilityPeriodDaysAfterExpiryForPW)
                {
                    EligibilityPeriodDaysAfterExpiryForPW = calculatedPWEligibilityPeriod > 30 ? calculatedPWEligibilityPeriod : 30;

                    // This keeps a 30-day final-reminder stretch at the end of the window. With a
                    // 200-day window the last reminder starts on day 170 instead of 180. With the
                    // 30-day floor it starts on day 0, so there is no reminder phase at all.
                    if (EligibilityPeriodDaysAfterExpiryForPW - 30 < LastReminderStartDayAfterExpiryForPW)
                        LastReminderStartDayAfterExpiryForPW = EligibilityPeriodDaysAfterExpiryForPW - 30;
                }
            }

            if (IsPrinterForHwUpgrade() || IsPCForUpgradeOffers())
            {
                // Out-of-warranty offers start at end of support when that is more than a month
                // after the overall end date, and 30 days after the end date otherwise. For
                // example, end of support 400 days after the end date gives OOWStartDay 400,
                // eligibility until day 795 and the last reminder from day 550. Every value here
                // counts days from overallWarrantyEndDate, not from end of support.
                OOWStartDay = AssociatedProduct.EOSDate > overallWarrantyEndDate.AddMonths(1) ? (AssociatedProduct.EOSDate - overallWarrantyEndDate).Days : 30;
                EligibilityPeriodDaysAfterExpiryForOOW = OOWStartDay + 395;
                LastReminderStartDayAfterExpiryForOOW = OOWStartDay + 150;
            }
            DebugLog.LogDebugMessage("SetReminderLimitsForCurrentCountry: BaseWarrantyPeriod=" + AssociatedProduct.BaseWarrantyPeriod + "; EligibilityPeriodDaysAfterExpiryForPW=" + EligibilityPeriodDaysAfterExpiryForPW + "; LastReminderStartDayAfterExpiryForPW=" + LastReminderStartDayAfterExpiryForPW, DebugLog.IndentType.None);
        }


        /// <summary>
        /// Recheck = 1, Severe = 2, success = 0
        /// </summary>
        public ESErrorType ESReplyState
        {
            get
            {
                // An empty ErrorIds, such as no MsgCodes value in the registry, counts as a clean
                // reply.
                if (ErrorIds == string.Empty)
                    return ESErrorType.Success;

                // Codes are read from the comma-separated ErrorIds. For each entry the severe list
                // is checked before the recheck list, and the first entry that matches either list
                // decides the result. So "500,200" returns Recheck, because 500 is read first.
                int[] SEVERE_ERROR_CODES = new int[]
                {
        			200, 201, 301, 302, 305, 319, 401, 403, 404, 
                    405, 452, 453, 454, 455, 457, 459, 460, 620, 621, 622, 623, 624, 625, 630, 631, 632, 633, 634, 635, 640, 641, 642, 643, 644, 645,
                    650, 651, 652, 653, 654, 655, 660, 661, 662, 663, 664, 665, 666, 670, 671, 672, 673, 682, 683, 100,
                };

                int[] RECHECK_CODES = new int[]
                {
                    -1, 1, 500, 501, 503, 504, 505
                };

                // Empty entries from doubled or trailing commas are dropped. Entries that are not
                // numeric never match, so an ErrorIds value made only of such entries reports
                // Success.
                string[] errors = ErrorIds.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string err in errors)
                {
                    foreach (int code in SEVERE_ERROR_CODES)
                    {
                        if (Information.IsNumeric(err) && Convert.ToInt32(err) == code)
                            return ESErrorType.Severe;
                    }
                    foreach (int code in RECHECK_CODES)
                    {
                        if (Information.IsNumeric(err) && Convert.ToInt32(err) == code)
                            return ESErrorType.Recheck;
                    }
                }
                return ESErrorType.Success;
            }
        }

        /// <summary>
        /// Return days from a referenced date (=today's date by default) to the product's warranty expiry date
        /// </summary>
        public int GetDaysFromExpiryDate(DateTime toDate = default(DateTime))
        {
            //days from date to overallwarrantyenddate
            //positive numbers indicate days after warranty is over. negative numbers indicate days to end of warranty.
            if (toDate.Year == 1)
                toDate = DateTime.Now;
            // The cast truncates toward zero, so a partial day never counts as a whole day. 36
            // hours past the end gives 1, and 36 hours before it gives -1.
            int differenceInDays = (int)(toDate - overallWarrantyEndDate).TotalDays; //returns days till today
            // Anything within one day before the end truncates to 0, the same as the end day
            // itself. A negative span in minutes is forced to -1 so callers still see the device
            // as in warranty. For example, 6 hours before the end is -0.25 days, which becomes 0
            // and then -1.
            if (differenceInDays == 0)
            {
                if ((toDate - overallWarrantyEndDate).TotalMinutes < 0)
                    differenceInDays = -1;
            }
            return differenceInDays;
        }


        /// <summary>
        /// Places us in the right part of the given country's time line
        /// </summary>
        public void SetWarrantyPeriodStates()
        {
            DebugLog.LogDebugMessage("Entered SetWarrantyPeriodStates for " + AssociatedProduct.ToString(), DebugLog.IndentType.Indent);
            SetReminderLimitsForCurrentCountry();

            //daysAfterBOD represents what portion of last year's warranty has elapsed
            int daysAfterBOD = (int)(DateTime.Now - WarrantyStartDate).TotalDays;
            DebugLog.LogDebugMessage("daysAfterBOD=" + daysAfterBOD, DebugLog.IndentType.None);

            int daysPastEndDate = GetDaysFromExpiryDate();
            DebugLog.LogDebugMessage("daysPastEndDate=" + daysPastEndDate, DebugLog.IndentType.None);

            // This is the default page. The branches below replace it as the dates place the
            // device further along the timeline.
            CurrentUIType = StatusType.InWarranty;
            // Reaching end of support overrides every in-warranty and post-warranty stage,
            // whatever the warranty dates say.
            if (DateTime.Today >= AssociatedProduct.EOSDate)
                AfterEOS(daysPastEndDate);
            else
            {
                // Stages run from BOD first, then by days to the end date. For example, on day 5
                // after BOD the stage is Day2AfterBOD even if the end date is near. At 80 days
                // before the end the stage is Day105BeforeED. At 50 days before it the stage is
                // Day60BeforeED with the EW page.
                if (daysAfterBOD < DaysAfterBODFor1stReminder)
                {
                    CurrentInWarrantyStatus = InWarrantyStatus.DayBefore2ndAfterBOD;
                }
                else if (daysAfterBOD < DaysAfterBODFor2ndReminder)
                {
                    DebugLog.LogDebugMessage("days from BOD is between " + DaysAfterBODFor1stReminder + " and " + DaysAfterBODFor2ndReminder, DebugLog.IndentType.None);
                    CurrentInWarrantyStatus = InWarrantyStatus.Day2AfterBOD;
                }
                else if (daysPastEndDate < -105)
                {
                    DebugLog.LogDebugMessage("setting CurrentInWarrantyStatus to Day12AfterBOD", DebugLog.IndentType.None);
                    CurrentInWarrantyStatus = InWarrantyStatus.Day12AfterBOD;
                }
                else if (daysPastEndDate < -75)
                    CurrentInWarrantyStatus = InWarrantyStatus.Day105BeforeED;
                else if (daysPastEndDate < -60)
                {
                    CurrentInWarrantyStatus = InWarrantyStatus.Day75BeforeED;
                    CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
                else if (daysPastEndDate < -45)
                {
                    CurrentInWarrantyStatus = InWarrantyStatus.Day60BeforeED;
                    CurrentUIType = StatusType.EWWarranty;
                }
                else if (daysPastEndDate < -15)
                {
                    CurrentInWarrantyStatus = InWarrantyStatus.Day45BeforeED;
                    CurrentUIType = StatusType.EWWarranty;
                }
                else
                {
                    if (IsInwarrantyOnlyCountry() || IsPostwarrantyExcluded())
                        CurrentUIType = StatusType.InWarrantyStatusOnly;
                    // daysPastEndDate is -15 to -1 here, and the status-only EW page is used.
                    if (daysPastEndDate < 0) //ED-15...ED-1
                    {
                        DebugLog.LogDebugMessage("Between ED-15 and ED", DebugLog.IndentType.None);
                        CurrentInWarrantyStatus = InWarrantyStatus.Day15BeforeED;
                        CurrentPostWarrantyStatus = PostWarrantyStatus.Day15BeforeED; // supp 102004 - special case to be treated inResults display for PW status
                        CurrentUIType = StatusType.EWWarrantyStatusOnly; // supp 101853 - no link-based PCCM for 30 and 45 days again, only case of US and EU commerical - SP only
                    }
                    else //post warranty standard reminder periods
                    {
                        CurrentUIType = StatusType.PostWarranty;
                        if (IsPostwarrantyExcluded())
                        {
                            DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + EligibilityPeriodDaysAfterExpiryForPW + " days past expiry date", DebugLog.IndentType.None);
                            CurrentUIType = StatusType.PostWarrantyStatusOnly;
                        }
                        else
                            CurrentUIType = StatusType.PostWarranty;
                        if (daysPastEndDate < LastReminderStartDayAfterExpiryForPW)
                        {
                            DebugLog.LogDebugMessage("Between ED and ED+" + LastReminderStartDayAfterExpiryForPW, DebugLog.IndentType.None);
                            CurrentPostWarrantyStatus = PostWarrantyStatus.AfterExpiry;
                            // The reminder count goes up by one every 30 days after expiry and
                            // starts at 1. Days 0 to 29 give 1, day 30 gives 2, and day 179 gives
                            // 6.
                            PWReminderCount = (daysPastEndDate / 30) + 1;
                            DebugLog.LogDebugMessage("PWReminderCount: " + PWReminderCount, DebugLog.IndentType.None);

                        }
                        else
                        {
                            // APJ countries use a fixed 30-day limit here instead of the computed
                            // eligibility window.
                            int daysMaxForPWForAPJCountry = EligibilityPeriodDaysAfterExpiryForPW;
                            if (ProductConfig.IsAPJCountry()) //AU and NZ
                            {
                                daysMaxForPWForAPJCountry = 30;
                            }

                            // A window of 0 means no post-warranty eligibility was set for this
                            // product or country, so the flow goes straight to the grace-period
                            // branch. APJ countries get only the first 30 days after expiry.
                            if (daysMaxForPWForAPJCountry > 0 && daysPastEndDate < daysMaxForPWForAPJCountry)
                            {
                                DebugLog.LogDebugMessage("Between ED+" + LastReminderStartDayAfterExpiryForPW + " and ED+" + EligibilityPeriodDaysAfterExpiryForPW, DebugLog.IndentType.None);
                                CurrentPostWarrantyStatus = PostWarrantyStatus.AfterLastReminderDay;
                                // The final count is fixed at the number the reminder phase would
                                // have reached. With LastReminderStartDayAfterExpiryForPW of 180
                                // it is 7. When that value is 0 (APJ), it is 1.
                                PWReminderCount = (LastReminderStartDayAfterExpiryForPW / 30) + 1;
                                DebugLog.LogDebugMessage("PWReminderCount Final: " + PWReminderCount, DebugLog.IndentType.None);
                            }
                            else
                            {
	                            DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - " + daysMaxForPWForAPJCountry + " days past expiry date", DebugLog.IndentType.None);
                                CurrentPostWarrantyStatus = PostWarrantyStatus.AfterGracePeriod;
                                // After the grace period, the device goes to the OOW flow if end
                                // of support has already passed. Otherwise it stays in a
                                // status-only second care pack state.
                                if (DateTime.Today >= AssociatedProduct.EOSDate)
                                    AfterEOS(daysPastEndDate);
                                else
                                {
                                    CurrentSecondCPStatus = SecondCPStatus.AfterGracePeriod;
                                    CurrentUIType = StatusType.SecondCPStatusOnly;
                                }
                            }
                        }
                    }
                }
            }

            //change to the next four lines to only show 'SP' for PCs but not printers
            if (carePackFound && CampaignCode != "Cw" || !ProductConfig.IsValidCountryForOffers("") || (!AssociatedProduct.IsPCProduct && !ProductConfig.IsCountryForR6() ||
                !IsProductLineEligible(AssociatedProduct.ProductLineCode, AssociatedProduct.HardwareFamilyCode)))
            {
                DebugLog.LogDebugMessage("Setting status only type", DebugLog.IndentType.None);
                switch (CurrentUIType)
                {
                    case StatusType.InWarranty:
                        CurrentUIType = StatusType.InWarrantyStatusOnly;
                        break;
                    case StatusType.EWWarranty:
                        CurrentUIType = StatusType.EWWarrantyStatusOnly; break;
                    case StatusType.PostWarranty:
                        CurrentUIType = StatusType.PostWarrantyStatusOnly;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // When no downgrade applied, in-warranty and EW pages are still made status-only
                // for excluded lines and for countries with post-warranty offers only.
                if (CurrentUIType == StatusType.InWarranty)
                {
                    if (IsInwarrantyExcluded() || IsPostWarrantyOnlyCountry())
                        CurrentUIType = StatusType.InWarrantyStatusOnly;
                }
                else if (CurrentUIType == StatusType.EWWarranty)
                {
                    if (IsInwarrantyExcluded() || IsPostWarrantyOnlyCountry())
                        CurrentUIType = StatusType.EWWarrantyStatusOnly;
                }
            }
            DebugLog.LogDebugMessage("Exiting SetWarrantyPeriodStates with CurrentUIType=" + CurrentUIType, DebugLog.IndentType.Outdent);
        }

        private void AfterEOS(int daysFromEndDate)
        {
            CurrentUIType = StatusType.OutOfWarranty;
            if (IsProductInOOW())
            {
                if (daysFromEndDate < LastReminderStartDayAfterExpiryForOOW)
                {
                    CurrentOOWStatus = OOWWStatus.AfterEOS;
                    int deltaDays = daysFromEndDate - (OOWStartDay);
                    // The count is measured from OOWStartDay, not from the warranty end date.
                    // Integer division truncates toward zero, so a delta between -29 and 29 gives
                    // 1. For example, with OOWStartDay 400 and day 430, the delta is 30 and the
                    // count is 2.
                    OOWReminderCount = (deltaDays / 30) + 1;
                    DebugLog.LogDebugMessage("OOWReminderCount: " + OOWReminderCount, DebugLog.IndentType.None);
                }
                else if (EligibilityPeriodDaysAfterExpiryForOOW > 0 && daysFromEndDate < (EligibilityPeriodDaysAfterExpiryForOOW))
                {
                    CurrentOOWStatus = OOWWStatus.AfterLastReminderDay;
                    // This is the count the reminder phase reaches at its end. With the usual
                    // 150-day gap between OOWStartDay and the last reminder it is (150 / 30) + 1 =
                    // 6.
                    OOWReminderCount = ((LastReminderStartDayAfterExpiryForOOW - OOWStartDay) / 30) + 1;
                    DebugLog.LogDebugMessage("OOWReminderCount Final: " + OOWReminderCount, DebugLog.IndentType.None);
                }
                else
                {
                    CurrentOOWStatus = OOWWStatus.AfterGracePeriod;
                    CurrentUIType = StatusType.OOWStatusOnly;
                }
            }
            else
            {
                CurrentOOWStatus = OOWWStatus.AfterGracePeriod;
                CurrentUIType = StatusType.OOWStatusOnly;
            }
           
        }

        public bool IsFinalReminderPeriod()
        {
            if (CurrentUIType == StatusType.PostWarranty || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW())
            {
                // When the discount expiry date is set and is less than 30 days away (or already
                // past), this counts as the final reminder period.
                if (IsProductInOOW() && IsForDynamicDiscount())
                {
                    //discount method only returns discount if we r 30 days from discountexpirydate, else standard price, so this experience doesnt apply
                    if (AssociatedProduct.DiscountExpiryDate.Year > 1)
                    {
                        if ((AssociatedProduct.DiscountExpiryDate - DateTime.Today).TotalDays < 30)
                            return true; //block old users from getting the new discount after likely expiration
                    }
                }
                if (CurrentPostWarrantyStatus == PostWarrantyStatus.AfterLastReminderDay || CurrentOOWStatus == OOWWStatus.AfterLastReminderDay || CurrentSecondCPStatus == SecondCPStatus.AfterLastReminderDay)
                {
                    return true;
                }
            }
            if (CurrentUIType == StatusType.EWWarranty && CurrentInWarrantyStatus == WarrantyInfo.InWarrantyStatus.Day45BeforeED)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reminder options depend on the in-warranty stage: the 10-day reminder for the first BOD
        /// days, a reminder 105 days before the end from day 12, and a 30-day reminder in post
        /// warranty and OOW reminder phases.
        /// </summary>
        public List<UserOptions> GetUserChoices()
        {
            // Status-only pages and PW after the grace period get null, not an empty list. Callers
            // must check for null.
            if (CurrentUIType == StatusType.InWarrantyStatusOnly || CurrentUIType == StatusType.EWWarrantyStatusOnly || 
                (CurrentUIType == StatusType.PostWarranty && CurrentPostWarrantyStatus == PostWarrantyStatus.AfterGracePeriod))
                return null;

            List<UserOptions> choices = new List<UserOptions>();

            if (CurrentUIType == StatusType.InWarranty || CurrentUIType == StatusType.EWWarranty)
            {
                if (CurrentInWarrantyStatus == InWarrantyStatus.Day2AfterBOD || CurrentInWarrantyStatus == InWarrantyStatus.DayBefore2ndAfterBOD)
                    choices.Add(UserOptions.RemindMeIn10);
                if (CurrentInWarrantyStatus == InWarrantyStatus.Day12AfterBOD)
                    choices.Add(UserOptions.RemindMe105BeforeED);
                else if (CurrentInWarrantyStatus == InWarrantyStatus.Day105BeforeED)
                    choices.Add(UserOptions.RemindMeCloserToED);
                else if (CurrentInWarrantyStatus == InWarrantyStatus.Day60BeforeED)
                    choices.Add(UserOptions.RemindMeIn30);
            }
            else if ((CurrentUIType == StatusType.PostWarranty) || IsPrinterInPw2ndCPOrOOW() || IsProductInOOW())
            {
                if (IsCountryForPostWarranty() && CurrentPostWarrantyStatus == PostWarrantyStatus.AfterExpiry)
                {
                    choices.Add(UserOptions.RemindMeIn30);
                }
                if (CurrentUIType == StatusType.OutOfWarranty && CurrentOOWStatus == OOWWStatus.AfterEOS)
                {
                    choices.Add(UserOptions.RemindMeIn30);
                }
                if (IsPrinterForPostWarranty() && !IsProductInOOW())
                    choices.Add(UserOptions.INoLongerUseThisPrinter);
            }

            // Every non-null list ends with NoThanksDontRemindMe, except the two-item case
            // reordered below.
            choices.Add(UserOptions.NoThanksDontRemindMe);

            // When the only choices are "no longer use" and "no thanks", they are swapped so that
            // "no thanks" comes first.
            if (choices.Count == 2 && choices[0] == UserOptions.INoLongerUseThisPrinter && choices[1] == UserOptions.NoThanksDontRemindMe)
            {
                choices.Clear();
                choices.Add(UserOptions.NoThanksDontRemindMe);
                choices.Add(UserOptions.INoLongerUseThisPrinter);
            }
            return choices;
        }

        public bool WithinDiscountPeriod()
        {
            // An unset expiry date, year 1, counts as still in the discount period.
            return AssociatedProduct.DiscountExpiryDate.Year == 1 || DateTime.Today <= AssociatedProduct.DiscountExpiryDate;
        }

        /// <summary>
        /// Check to see if the product has passed the end of eligibility period.
        /// Should be used by code that wants to display a message that the product is no longer eligible for any offers.
        ///warrantyInfo.overallWarrantyEndDate.Year != 1, since printer purl and pw purl same (maybe other LatCountries not handled), there is no product count and PW PURL will be invalid
        /// </summary>
        /// <returns></returns>
        public bool IsPastEligibilityPeriod()
        {
            // An unknown end date never counts as past eligibility.
            if (overallWarrantyEndDate.Year == 1)
                return false;

            int daysFrom = GetDaysFromExpiryDate();
            if (daysFrom >= 0)
            {
                // Upgrade-eligible products use the OOW window, which is measured from the
                // warranty end date. All others use the PW window. The second care pack branch is
                // never taken, because IsPrinterFor2ndCP always returns false.
                if (IsPCForUpgradeOffers() || IsPrinterForHwUpgrade())
                    return (daysFrom >= EligibilityPeriodDaysAfterExpiryForOOW);
                else if (IsPrinterFor2ndCP())
                    return (daysFrom >= EligibilityPeriodDaysAfterExpiryForSecondCP);
                else
                    return (daysFrom >= EligibilityPeriodDaysAfterExpiryForPW);
            }
            return false;
        }

#endregion

        #region Vars
        private DateTime m_WarrantyStartDate;
        #endregion 


    }

}
