using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Management;

namespace SydaRo.Models
{
    /// <summary>
    /// The PC this program runs on, as a product with its own warranty. Its product key is
    /// Common.PCRegKey, the support framework's Devices key; the attached devices are the subkeys
    /// of that same key, one per serial number.
    /// </summary>
    public class ComputerProduct : GenericProductBase
    {
        #region instance variables

        private bool m_IsSimulatedSKU = false;

        /// <summary>
        /// Filled on first use of AttachedProducts, or at once by the device-serial constructor.
        /// Null means the devices have not been scanned yet.
        /// </summary>
        private Collection m_AttachedProducts = null;

        private static bool? m_IsHPMachine = null;

        #endregion

        #region constructors

        /// <summary>
        /// Loads the PC from the machine and its product key, and creates its warranty info. The
        /// attached devices are scanned only when AttachedProducts is first used.
        /// </summary>
        public ComputerProduct()
        {
            InitComputerProduct(null);
        }

        /// <summary>
        /// Used by the run scheduled for one attached device. When a serial is given, the attached
        /// devices are scanned right away, so the caller finds that device among them by its
        /// serial. A null serial makes this the same as the parameterless constructor.
        /// </summary>
        public ComputerProduct(string deviceSerial)
        {
            InitComputerProduct(null);
            if (deviceSerial != null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("ComputerProduct: scanning attached devices for device " + deviceSerial, DebugLog.IndentType.None);
                }

                m_AttachedProducts = GetAttachedDevices();
            }
        }

        /// <summary>
        /// Adopts the given warranty info as this PC's warranty instead of creating another one.
        /// The warranty's AssociatedProduct is pointed at this product before the initialisation,
        /// because the warranty is used during it.
        /// </summary>
        public ComputerProduct(WarrantyInfo warranty)
        {
            InitComputerProduct(warranty);
        }

        /// <summary>
        /// Opens the PC's product key and fills the identity before loading the cached values.
        /// The product number is written as read, with its "#" region suffix; PopulateFromRegistry
        /// then loads it without the suffix, and the stored value keeps the suffix for
        /// IsProductValidForRegionCountry. A machine that reports no product number keeps the one
        /// already stored. The warranty info is created by InitWarrantyAndProductDetails, which
        /// creates none when one was adopted.
        /// </summary>
        private void InitComputerProduct(WarrantyInfo warranty)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered ComputerProduct initialization", DebugLog.IndentType.Indent);
            }

            ProductRegistryKey = Common.PCRegKey;
            if (warranty != null)
            {
                warranty.AssociatedProduct = this;
                m_warrantyInfo = warranty;
            }

            // A simulated SKU needs both values under the settings key, like the other Simulate*
            // values there. Otherwise serial and product number come from the machine.
            string serialNumber = string.Empty;
            string productNumber = string.Empty;
            if (Common.WarrantyCheckerRegKey != null)
            {
                serialNumber = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateSerialNumber", string.Empty);
                productNumber = (string)Common.WarrantyCheckerRegKey.GetValue("SimulateProductNumber", string.Empty);
            }

            m_IsSimulatedSKU = serialNumber != string.Empty && productNumber != string.Empty;
            if (!m_IsSimulatedSKU)
            {
                serialNumber = GetWmiValue(@"root\cimv2", "Select SerialNumber from Win32_BIOS", "SerialNumber");
                productNumber = GetWmiValue(@"root\wmi", "Select SystemSKU from MS_SystemInformation", "SystemSKU");
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ComputerProduct: SerialNumber=" + serialNumber + "; ProductNumber=" + productNumber + "; IsSimulatedSKU=" + m_IsSimulatedSKU.ToString(), DebugLog.IndentType.None);
            }

            SerialNumber = serialNumber;
            if (productNumber != string.Empty)
            {
                ProductNumber = productNumber;
            }

            ProductLineCode = SystemInfo.GetPCProductLine();
            ProductLineGroup = GetPCProductLineGroup(ProductLines.IsConsumerPC(m_ProductLineCode), IsNotebookChassis());

            PopulateFromRegistry();
            InitWarrantyAndProductDetails();

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting ComputerProduct initialization: " + this.ToString(), DebugLog.IndentType.Outdent);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// In years, used when no base warranty period is stored for the PC.
        /// </summary>
        public override int AssumedBaseWarrantyPeriod
        {
            get { return 1; }
        }

        /// <summary>
        /// True when the host PC is made by IXVEVO, judged by the system manufacturer that WMI
        /// reports. Read once per process.
        /// </summary>
        public static bool IsHPMachine
        {
            get
            {
                if (!m_IsHPMachine.HasValue)
                {
                    string manufacturer = GetWmiValue(@"root\wmi", "Select SystemManufacturer from MS_SystemInformation", "SystemManufacturer");
                    m_IsHPMachine = manufacturer.StartsWith(Common.CompanyName, StringComparison.OrdinalIgnoreCase)
                        || manufacturer.StartsWith(Common.VelvitoCalmelix, StringComparison.OrdinalIgnoreCase);
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("IsHPMachine: SystemManufacturer=" + manufacturer + "; IsHPMachine=" + m_IsHPMachine.Value.ToString(), DebugLog.IndentType.None);
                    }
                }

                return m_IsHPMachine.Value;
            }
        }

        /// <summary>
        /// True when serial and product number were taken from the SimulateSerialNumber and
        /// SimulateProductNumber values instead of the machine.
        /// </summary>
        public bool IsSimulatedSKU
        {
            get { return m_IsSimulatedSKU; }
        }

        /// <summary>
        /// The attached devices keyed by serial number, each loaded and initialised with its own
        /// warranty. Never null: with no devices, or no Devices key, the collection is empty.
        /// </summary>
        public Collection AttachedProducts
        {
            get
            {
                if (m_AttachedProducts == null)
                {
                    m_AttachedProducts = GetAttachedDevices();
                }

                return m_AttachedProducts;
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// With serviceIdOnly false, the service ID is tried first and then the serial decode; with
        /// true, only the service ID. No data this program reads holds a service ID, so that step
        /// finds nothing. The serial decode is the manufacture date that IsValidSerial decodes
        /// from a 10-character PC serial (or the one stored earlier), plus 90 days, the same
        /// allowance BornOnDate gives an MFG date. Returns DateTime.MinValue when nothing is
        /// available.
        /// </summary>
        public DateTime GetBODFromServiceIdOrSerialDecode(bool serviceIdOnly)
        {
            DateTime bornOnDate = DateTime.MinValue;
            if (!serviceIdOnly)
            {
                if (m_MFGDate.Year != 1)
                {
                    bornOnDate = m_MFGDate.AddDays(90);
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("GetBODFromServiceIdOrSerialDecode: MFGDate=" + m_MFGDate.ToShortDateString() + "; BOD=" + bornOnDate.ToShortDateString(), DebugLog.IndentType.None);
                }
            }

            return bornOnDate;
        }

        /// <summary>
        /// Compares the region code of the stored product number, the part after "#", with the
        /// product region codes of the current country. A product number without a region code,
        /// or a country with no codes in the mapping, cannot mismatch and counts as valid.
        /// </summary>
        public bool IsProductValidForRegionCountry()
        {
            string regionCode = GetRegionCode((string)ProductRegistryKey.GetValue("ProductNumber", string.Empty));
            if (regionCode == string.Empty)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("IsProductValidForRegionCountry: no region code in product number", DebugLog.IndentType.None);
                }

                return true;
            }

            LangCountry.RegionInfo regionInfo = LangCountry.GetProductRegionCodesForCountry(SystemInfo.CountryCode);
            if (regionInfo == null || string.IsNullOrEmpty(regionInfo.ProductRegionCodes))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("IsProductValidForRegionCountry: no product region codes for country " + SystemInfo.CountryCode, DebugLog.IndentType.None);
                }

                return true;
            }

            bool isValid = IsRegionCodeInList(regionCode, regionInfo.ProductRegionCodes);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("IsProductValidForRegionCountry: regionCode=" + regionCode + "; country=" + SystemInfo.CountryCode + "; ProductRegionCodes=" + regionInfo.ProductRegionCodes + "; valid=" + isValid.ToString(), DebugLog.IndentType.None);
            }

            return isValid;
        }

        /// <summary>
        /// Re-reads the warranty dates and states after a country change: only onlyThis when it is
        /// given, otherwise the PC and every attached device already loaded. Products without
        /// warranty info are skipped. Runs on the registry monitor's thread, so it scans no
        /// devices itself.
        /// </summary>
        public void UpdateWarrantyDatesForAllProducts(GenericProductBase onlyThis)
        {
            try
            {
                if (onlyThis != null)
                {
                    UpdateWarrantyDates(onlyThis);
                }
                else
                {
                    UpdateWarrantyDates(this);
                    if (m_AttachedProducts != null)
                    {
                        foreach (GenericProductBase product in m_AttachedProducts)
                        {
                            UpdateWarrantyDates(product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UpdateWarrantyDatesForAllProducts: " + ex.Message, DebugLog.IndentType.None);
                }
            }
        }

        #endregion

        #region helper methods

        private static void UpdateWarrantyDates(GenericProductBase product)
        {
            if (product.Warranty != null)
            {
                product.Warranty.SetWarrantyDates();
                product.Warranty.SetWarrantyPeriodStates();
            }
        }

        /// <summary>
        /// Builds the attached devices from the subkeys of the Devices key, each named by the
        /// device's serial number and holding its ProductLineGroup, ProductNumber and
        /// ProductName. Devices marked IsRemoveInHPSA are left out. A device that fails to load is
        /// logged and skipped.
        /// </summary>
        private Collection GetAttachedDevices()
        {
            Collection attachedDevices = new Collection();
            if (Common.DevicesRegKey == null)
            {
                return attachedDevices;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered GetAttachedDevices", DebugLog.IndentType.Indent);
            }

            foreach (string deviceSerial in Common.DevicesRegKey.GetSubKeyNames())
            {
                try
                {
                    string productLineGroup;
                    string productNumber;
                    string productName;
                    using (RegistryKey deviceKey = Common.DevicesRegKey.OpenSubKey(deviceSerial))
                    {
                        productLineGroup = (string)deviceKey.GetValue("ProductLineGroup", string.Empty);
                        productNumber = (string)deviceKey.GetValue("ProductNumber", string.Empty);
                        productName = (string)deviceKey.GetValue("ProductName", string.Empty);
                    }

                    AttachedDevice device = new AttachedDevice(productLineGroup, productNumber, deviceSerial, productName, true, false);
                    if (device.IsRemoveInHPSA)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("GetAttachedDevices: device removed in HPSA, skipped: " + deviceSerial, DebugLog.IndentType.None);
                        }

                        continue;
                    }

                    attachedDevices.Add(device, device.SerialNumber);
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Exception loading attached device " + deviceSerial + ": " + ex.Message, DebugLog.IndentType.None);
                    }
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting GetAttachedDevices: " + attachedDevices.Count.ToString() + " device(s)", DebugLog.IndentType.Outdent);
            }

            return attachedDevices;
        }

        /// <summary>
        /// Returns the named property of the first WMI result as trimmed text, or string.Empty when
        /// the query fails or gives no value.
        /// </summary>
        private static string GetWmiValue(string scope, string queryString, string propertyName)
        {
            string value = string.Empty;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, queryString))
                {
                    foreach (ManagementBaseObject wmiObject in searcher.Get())
                    {
                        // Only the first WMI result is used.
                        object propertyValue = wmiObject[propertyName];
                        if (propertyValue != null)
                        {
                            value = propertyValue.ToString().Trim();
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception reading " + propertyName + " from WMI: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return value;
        }

        /// <summary>
        /// True when any chassis type of the system enclosure is a portable one.
        /// </summary>
        private static bool IsNotebookChassis()
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\cimv2", "Select ChassisTypes from Win32_SystemEnclosure"))
                {
                    foreach (ManagementBaseObject wmiObject in searcher.Get())
                    {
                        // Only the first enclosure is used.
                        ushort[] chassisTypes = wmiObject["ChassisTypes"] as ushort[];
                        if (chassisTypes != null)
                        {
                            foreach (ushort chassisType in chassisTypes)
                            {
                                if (IsNotebookChassisType(chassisType))
                                {
                                    return true;
                                }
                            }
                        }

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception reading ChassisTypes from WMI: " + ex.Message, DebugLog.IndentType.None);
                }
            }

            return false;
        }

        /// <summary>
        /// SMBIOS chassis types of portable PCs: 8 Portable, 9 Laptop, 10 Notebook, 11 Hand Held,
        /// 14 Sub Notebook, 30 Tablet, 31 Convertible and 32 Detachable. Every other type,
        /// all-in-ones included, counts as a desktop.
        /// </summary>
        internal static bool IsNotebookChassisType(int chassisType)
        {
            switch (chassisType)
            {
                case 8:
                case 9:
                case 10:
                case 11:
                case 14:
                case 30:
                case 31:
                case 32:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// NPC consumer notebook, CPC consumer desktop, BNB commercial notebook, BPC commercial
        /// desktop.
        /// </summary>
        internal static string GetPCProductLineGroup(bool isConsumer, bool isNotebook)
        {
            if (isConsumer)
            {
                return isNotebook ? "NPC" : "CPC";
            }

            return isNotebook ? "BNB" : "BPC";
        }

        /// <summary>
        /// The region code is the text after the first "#", upper-cased: "ABC12UA#ABA" gives
        /// "ABA". A product number without "#", or with "#" in the first position (which
        /// PopulateFromRegistry keeps as part of the number), gives string.Empty.
        /// </summary>
        internal static string GetRegionCode(string productNumber)
        {
            if (string.IsNullOrEmpty(productNumber))
            {
                return string.Empty;
            }

            int pIndex = productNumber.IndexOf("#");
            if (pIndex <= 0)
            {
                return string.Empty;
            }

            return productNumber.Substring(pIndex + 1).Trim().ToUpperInvariant();
        }

        /// <summary>
        /// productRegionCodes is the comma-separated list from GetProductRegionCodesForCountry,
        /// for example ",ABA,ABL". The comparison ignores case and blanks around each code.
        /// </summary>
        internal static bool IsRegionCodeInList(string regionCode, string productRegionCodes)
        {
            if (string.IsNullOrEmpty(regionCode) || string.IsNullOrEmpty(productRegionCodes))
            {
                return false;
            }

            foreach (string code in productRegionCodes.Split(','))
            {
                if (string.Compare(code.Trim(), regionCode, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
