/*
 * Plain data classes for a device-list information exchange. A request carries a language code, a
 * country code and a list of DeviceInformation entries. A response carries a list of
 * DeviceInfoProperties, a nullable fallback flag and a list of Fault entries. Each class has
 * public get/set properties, an empty constructor and a second constructor whose parameters are
 * all optional and are copied one to one into the properties. No class checks or changes its
 * values, so any property may be null.
 */
using System.Collections.Generic;

namespace SydaRo.Utils
{
    /// <summary>
    /// Every property starts as null when the parameterless constructor is used.
    /// </summary>
    public class GetDeviceListInformationRequest
    {
        public GetDeviceListInformationRequest()
        {
        }

        /// <summary>
        /// A call with no arguments, new GetDeviceListInformationRequest(), binds to the empty
        /// constructor and not to this one, because C# overload resolution prefers the candidate
        /// that needs no default values filled in. Both paths leave every property null.
        /// </summary>
        public GetDeviceListInformationRequest(string languageCode = null, string countryCode = null, IList<DeviceInformation> deviceList = null)
        {
            LanguageCode = languageCode;
            CountryCode = countryCode;
            DeviceList = deviceList;
        }

        public string LanguageCode { get; set; }

        public string CountryCode { get; set; }

        /// <summary>
        /// The constructor stores the caller's list by reference, so later changes the caller makes
        /// to that list show here too.
        /// </summary>
        public IList<DeviceInformation> DeviceList { get; set; }
    }

    /// <summary>
    /// DeviceList, FallbackResponse and FaultItemList are independent, so a response may carry
    /// results, faults, both or neither.
    /// </summary>
    public class GetDeviceListInformationResponse
    {
        public GetDeviceListInformationResponse()
        {
        }

        /// <summary>
        /// Lists passed in are kept by reference, not copied.
        /// </summary>
        public GetDeviceListInformationResponse(IList<DeviceInfoProperties> deviceList = null, bool? fallbackResponse = null, IList<Fault> faultItemList = null)
        {
            DeviceList = deviceList;
            FallbackResponse = fallbackResponse;
            FaultItemList = faultItemList;
        }

        public IList<DeviceInfoProperties> DeviceList { get; set; }

        /// <summary>
        /// Nullable, so null (no value given) stays distinct from false.
        /// </summary>
        public bool? FallbackResponse { get; set; }

        public IList<Fault> FaultItemList { get; set; }
    }

    /// <summary>
    /// One entry in a request's device list.
    /// </summary>
    public class DeviceInformation
    {
        public DeviceInformation()
        {
        }

        /// <summary>
        /// Any argument left out stays null, e.g. new DeviceInformation("SN1") sets only
        /// SerialNumber.
        /// </summary>
        public DeviceInformation(string serialNumber = null, string productNumber = null, string productName = null, bool? isSamsung = null)
        {
            SerialNumber = serialNumber;
            ProductNumber = productNumber;
            ProductName = productName;
            IsSamsung = isSamsung;
        }

        public string SerialNumber { get; set; }

        public string ProductNumber { get; set; }

        public string ProductName { get; set; }

        /// <summary>
        /// Nullable, so an unknown value stays distinct from false.
        /// </summary>
        public bool? IsSamsung { get; set; }
    }

    public class DeviceInfoProperties
    {
        public DeviceInfoProperties()
        {
        }

        /// <summary>
        /// Fourteen optional parameters map in order onto the fourteen properties below. Named
        /// arguments are the safe way to set only a few of them.
        /// </summary>
        public DeviceInfoProperties(string productName = null, string productNumber = null, string productLineCode = null, int? productType = null, string productNameOID = null, string productSeriesOID = null, string supportLink = null, string faqLink = null, string manualLink = null, string imageLink = null, string detectMethod = null, string productBigSeriesOID = null, string productAudience = null, bool? identified = null)
        {
            ProductName = productName;
            ProductNumber = productNumber;
            ProductLineCode = productLineCode;
            ProductType = productType;
            ProductNameOID = productNameOID;
            ProductSeriesOID = productSeriesOID;
            SupportLink = supportLink;
            FaqLink = faqLink;
            ManualLink = manualLink;
            ImageLink = imageLink;
            DetectMethod = detectMethod;
            ProductBigSeriesOID = productBigSeriesOID;
            ProductAudience = productAudience;
            Identified = identified;
        }

        public string ProductName { get; set; }

        public string ProductNumber { get; set; }

        public string ProductLineCode { get; set; }

        /// <summary>
        /// Nullable int, so null (not given) differs from 0.
        /// </summary>
        public int? ProductType { get; set; }

        public string ProductNameOID { get; set; }

        public string ProductSeriesOID { get; set; }

        public string SupportLink { get; set; }

        public string FaqLink { get; set; }

        public string ManualLink { get; set; }

        public string ImageLink { get; set; }

        public string DetectMethod { get; set; }

        public string ProductBigSeriesOID { get; set; }

        public string ProductAudience { get; set; }

        /// <summary>
        /// Nullable, so null (not reported) differs from false.
        /// </summary>
        public bool? Identified { get; set; }
    }

    /// <summary>
    /// An error entry carried in GetDeviceListInformationResponse.FaultItemList.
    /// </summary>
    public class Fault
    {
        public Fault()
        {
        }

        /// <summary>
        /// Arguments map one to one onto the five properties. Any argument left out stays null.
        /// </summary>
        public Fault(string origin = null, string returnCode = null, string statusText = null, string debugMessage = null, string debugStackTrace = null)
        {
            Origin = origin;
            ReturnCode = returnCode;
            StatusText = statusText;
            DebugMessage = debugMessage;
            DebugStackTrace = debugStackTrace;
        }

        public string Origin { get; set; }

        public string ReturnCode { get; set; }

        public string StatusText { get; set; }

        public string DebugMessage { get; set; }

        public string DebugStackTrace { get; set; }
    }
}
