using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// A device attached to the PC, a printer ("PRN") or a monitor ("MON"), with its own product
    /// key and warranty. Its product key is the subkey of the Devices key named by its serial
    /// number.
    /// </summary>
    public class AttachedDevice : GenericProductBase
    {
        #region constructor

        /// <summary>
        /// With isForParsing true the device only carries the given values: it opens no product
        /// key, makes no web lookup and creates no warranty info. WarrantyInfo uses such a device
        /// to parse the entitlement of another serial. Otherwise the device's product key is
        /// opened (created when missing), the non-empty values given are stored, the cached values
        /// are loaded, and, when initWarrantyAndProductDetails is true and the device was not
        /// removed in HPSA, its warranty info and product details are set up.
        /// </summary>
        public AttachedDevice(string productLineGroup, string productNumber, string serialNumber, string productName, bool initWarrantyAndProductDetails, bool isForParsing)
        {
            if (isForParsing)
            {
                m_ProductLineGroup = productLineGroup;
                m_ProductNumber = productNumber;
                m_ProductName = productName;
                SerialNumber = serialNumber;
                return;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered AttachedDevice initialization for " + serialNumber, DebugLog.IndentType.Indent);
            }

            ProductRegistryKey = Common.DevicesRegKey.CreateSubKey(serialNumber);
            SerialNumber = serialNumber;

            // The product number is stored as given; PopulateFromRegistry loads it without a "#"
            // suffix.
            if (!string.IsNullOrEmpty(productLineGroup))
            {
                ProductLineGroup = productLineGroup;
            }

            if (!string.IsNullOrEmpty(productNumber))
            {
                ProductNumber = productNumber;
            }

            if (!string.IsNullOrEmpty(productName))
            {
                ProductName = productName;
            }

            PopulateFromRegistry();

            if (initWarrantyAndProductDetails && !IsRemoveInHPSA)
            {
                InitWarrantyAndProductDetails();
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting AttachedDevice initialization: " + this.ToString(), DebugLog.IndentType.Outdent);
            }
        }

        #endregion

        #region properties

        /// <summary>
        /// In years, used when no base warranty period is stored for the device.
        /// </summary>
        public override int AssumedBaseWarrantyPeriod
        {
            get { return 1; }
        }

        #endregion
    }
}
