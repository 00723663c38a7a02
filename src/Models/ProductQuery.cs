/*
 * Fetches product family, care-pack, device-identification and image data from remote HTTP
 * services and maps the replies onto model objects. GetWebResponse is the shared transport: it
 * returns an HttpWebResponse or null, and each caller disposes it. The CrestInfo calls append
 * their arguments unescaped to HSCServerURL, POST with an empty body and parse JSON with
 * DataContractJsonSerializer; GetProductIDLookup instead posts a serialized request through
 * AWS.WebPost. Every method except GetWebResponse catches its own exceptions, logs them only when
 * DebugLog.IsDebug is set, and returns null or whatever was read before the failure.
 */
using System;
using System.Runtime.Serialization.Json;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Xml;
using System.Net;
using System.IO;
using System.Drawing;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using SydaRo.Utils;

namespace SydaRo.Models
{
    public class ProductQuery
    {       
        /// <summary>
        /// Public, static and writable, so assigning it redirects all three CrestInfo.svc calls; it
        /// must end with a slash because each endpoint path is appended directly.
        /// </summary>
        public static string HSCServerURL = "https://warranty-redirectors.example/CarepacksEOL/";


        /// <summary>
        /// A null response leaves result null. An error-status response still has its body parsed;
        /// if that body is not the expected JSON, the read throws, the exception is swallowed and
        /// null is returned.
        /// </summary>
        public static ProductLookup GetCrestProductLookupForProduct(string productNumber)
        {
            string serviceEndpoint = HSCServerURL + "CrestInfo.svc/GetCrestFamilyInfo?ProductNumber=" + productNumber;
            ProductLookup result = null;
            try
            {
                using (HttpWebResponse response = GetWebResponse(serviceEndpoint, "POST"))
                {
                    var serializer = new DataContractJsonSerializer(typeof(ProductLookup));
                    if (response != null)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            result = (ProductLookup)serializer.ReadObject(responseStream);
                            responseStream.Close();
                        }
                        response.Close();
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetFamilyCodeForProduct: " + e.Message, DebugLog.IndentType.None); }
            }
            return result;
        }

        /// <summary>
        /// Same request, null handling and parsing as GetCrestProductLookupForProduct, but against
        /// the Ex endpoint and into ProductLookupEx.
        /// </summary>
        public static ProductLookupEx GetCrestProductLookupExForProduct(string productNumber)
        {
            string serviceEndpoint = HSCServerURL + "CrestInfo.svc/GetCrestFamilyInfoEx?ProductNumber=" + productNumber;
            ProductLookupEx result = null;
            try
            {
                using (HttpWebResponse response = GetWebResponse(serviceEndpoint, "POST"))
                {
                    var serializer = new DataContractJsonSerializer(typeof(ProductLookupEx));
                    if (response != null)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            result = (ProductLookupEx)serializer.ReadObject(responseStream);
                            responseStream.Close();
                        }
                        response.Close();
                    }
                    return result;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetFamilyCodeForProduct: " + e.Message, DebugLog.IndentType.None); }
            }
            return result;
        }

        /// <summary>
        /// Returns the first care-pack record, or null when there is no response or the read fails;
        /// hasResponse reports whether the service answered with HTTP 200 even when the body was
        /// unusable.
        /// </summary>
        public static CarepackDetails GetCarepackInfoForProduct(string productNumber, string serialNumber, string gbu, string country, string lang, string campaign, GenericProductBase product, out bool hasResponse)
        {
            // There may be times where we get a cp with a blank URL, if so return notfound
            CarepackDetails result = null;
            int productType = 0;
            // A gbu of "PRN" is sent as "NHP" when ComputerProduct's machine flag is false, so
            // "PRN" on such a machine gives "&GBU=NHP"; any other value is sent unchanged.
            string serviceEndpoint = (HSCServerURL + 
                "CrestInfo.svc/GetCarePackInfoListForProduct?ProductNumber=" + productNumber + 
                "&SerialNumber=" + serialNumber + 
                "&GBU=" + (gbu == "PRN" && !ComputerProduct.IsHPMachine ? "NHP" : gbu) +
                "&cc=" + country + 
                "&lc=" + lang + 
                "&Campaign=" + campaign + 
                "&ContextName=" + Utils.Common.AppInstance.GetContextInfo(product, out productType));

            // An out parameter must be assigned on every path, including the catch, so it is
            // cleared before anything can throw.
            hasResponse = false;
            try
            {
                var serializer = new DataContractJsonSerializer(typeof(CarepackDetails[]));
                bool isParsed = false;
                using (HttpWebResponse response = GetWebResponse(serviceEndpoint, "POST"))
                {
                    if (response != null)
                    {
                        using (var responseStream = response.GetResponseStream())
                        {
                            // Set before the body is read, so the catch can tell an
                            // answered-but-unusable reply from a failed request.
                            hasResponse = (response.StatusCode == HttpStatusCode.OK);
                            // Only element 0 of the returned array is used; an empty array throws
                            // IndexOutOfRangeException, which lands in the catch with result still
                            // null.
                            result = ((CarepackDetails[])serializer.ReadObject(responseStream))[0];
                            isParsed = true;
                            responseStream.Close();
                        }
                        response.Close();
                    }                    
                }
                
                // isParsed is false when GetWebResponse returned null, so result is not
                // dereferenced then; a record with an empty link gets "NotFound" instead.
                if (isParsed && string.IsNullOrEmpty(result.CarepackLink))
                {
                    result.CarepackLink = "NotFound";
                }

                return result;
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) 
                {
                    // Any exception after a 200 status, including a JSON parse error, is logged as
                    // an empty response; only failures without a 200 status log the exception
                    // message.
                    if (hasResponse)
                    {
                        DebugLog.LogDebugMessage("Web response is empty in GetCarepackInfoForProduct", DebugLog.IndentType.None);
                    }
                    else
                    {
                        DebugLog.LogDebugMessage("Exception in GetCarepackInfoForProduct: " + e.Message, DebugLog.IndentType.None); 
                    }                    
                }
            }
            return result;
        }

        /// <summary>
        /// Identifies a device by product number and name through the device-list service; returns
        /// null when the reply is empty, reports faults, or the device is not identified.
        /// </summary>
        public static ProductIDServiceResult GetProductIDLookup(string serialNumber = "", string productName = "", string productNumber = "")
        {
            try
            {
                GetDeviceListInformationRequest requestArgs = new GetDeviceListInformationRequest();
                requestArgs.LanguageCode = LangCountry.getMappedLanguageCode();
                requestArgs.DeviceList = new System.Collections.Generic.List<DeviceInformation>();
                DeviceInformation device = new DeviceInformation();
                device.IsSamsung = false;
                // remove the method identifer from product number
                if (!string.IsNullOrEmpty(productNumber))
                {
                    // Example: "AB123A#ABC" becomes "AB123A". Because the check is idx > 0, a
                    // string starting with "#" is sent unchanged.
                    int idx = productNumber.IndexOf("#");
                    if (idx > 0)
                    {
                        productNumber = productNumber.Substring(0, idx);
                    }
                }
                device.ProductNumber = productNumber;
                // ProductName is assigned only when non-empty; the product number is assigned even
                // when empty.
                if (!string.IsNullOrEmpty(productName))
                {
                    device.ProductName = productName;
                }
                requestArgs.DeviceList.Add(device);
                var response = AWS.WebPost(JsonHelper.Serialize(requestArgs), "GetDeviceListInformation");

                // A null or empty reply from AWS.WebPost ends the lookup with null before any
                // parsing.
                if (string.IsNullOrEmpty(response))
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("[Error]: Can't get PIDS Info.", DebugLog.IndentType.None); }
                    return null;
                }

                var pidResult = JsonHelper.Deserialize<GetDeviceListInformationResponse>(response);
                if (null == pidResult)
                {
                    return null;
                }

                //if there exists a message
                if (pidResult.FaultItemList.Count > 0)
                {
                    // Every fault is logged in debug mode, and any fault makes the lookup return
                    // null even if devices were also returned.
                    foreach (Fault fault in pidResult.FaultItemList)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage(fault.ReturnCode + ": " + fault.StatusText, DebugLog.IndentType.None); }
                    }
                    return null;
                }

                // The loop body returns on its first pass either way, so only the first device
                // counts; an empty DeviceList falls through to the final return null.
                foreach (DeviceInfoProperties deviceInfo in pidResult.DeviceList)
                {
                    ProductIDServiceResult prod = new ProductIDServiceResult();
                    // Identified must be present and true; null or false yields null rather than a
                    // partial result.
                    if (deviceInfo.Identified.HasValue && deviceInfo.Identified.Value)
                    {
                        prod.FaqLink = deviceInfo.FaqLink;
                        prod.LgImgUri = deviceInfo.ImageLink;
                        prod.ManualLink = deviceInfo.ManualLink;
                        prod.ProductAudience = deviceInfo.ProductAudience;
                        prod.ProductBigSeriesOid = deviceInfo.ProductBigSeriesOID;
                        prod.ProductLineCode = deviceInfo.ProductLineCode;
                        prod.ProductName = deviceInfo.ProductName;
                        prod.ProductNumber = deviceInfo.ProductNumber;
                        prod.SmImgUri = deviceInfo.ImageLink;
                        prod.SupportLink = deviceInfo.SupportLink;
                        // A missing ProductType becomes "1"; otherwise the text of its value is
                        // used.
                        prod.ProductType = (!deviceInfo.ProductType.HasValue) ? "1" : deviceInfo.ProductType.ToString();
                        if (!string.IsNullOrEmpty(prod.SupportLink))
                        {
                            if (prod.SupportLink.ToLower().StartsWith("http://") || prod.SupportLink.ToLower().StartsWith("https://"))
                            {
                                prod.SoftwareLink = prod.SupportLink.Substring(0, prod.SupportLink.Length - 1) + "2";
                            }
                        }

                        if (!string.IsNullOrEmpty(deviceInfo.DetectMethod))
                        {
                            // Convert.ToInt32 throws FormatException on non-numeric text; the
                            // catch then returns null for the whole lookup, so one bad OID loses
                            // the device.
                            prod.DetectMethod = Convert.ToInt32(deviceInfo.DetectMethod);
                        }

                        if (!string.IsNullOrEmpty(deviceInfo.ProductNameOID))
                        {
                            prod.ProductNameOid = Convert.ToInt32(deviceInfo.ProductNameOID);
                        }

                        if (!string.IsNullOrEmpty(deviceInfo.ProductSeriesOID))
                        {
                            prod.ProductSeriesOid = Convert.ToInt32(deviceInfo.ProductSeriesOID);
                        }

                        return prod;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetDevicesInfoFromPID: " + e.Message, DebugLog.IndentType.None); }
            }
            return null;
        }

        /// <summary>
        /// GETs broker XML and returns { product_name_oid, support_category_oid } from the first
        /// product/product_master node, with "" for an absent field; returns null if both are
        /// absent, count is not positive, or anything throws.
        /// </summary>
        private static string[] GetOidsFromBrokerUrl(string brokerUrl)
        {
            int count = 0;
            try
            {
                XmlDocument responseXML = new XmlDocument();
                using (HttpWebResponse response = GetWebResponse(brokerUrl))
                {
                    if (response != null)
                    {
                        using(var responseStream = response.GetResponseStream())
                        {
                            responseXML.Load(responseStream);
                            responseStream.Close();                       
                        }
                        response.Close();
                    }
                }

                // With no response, responseXML has no DocumentElement, so this throws
                // NullReferenceException, which is caught below. A missing count attribute reads
                // as "", fails TryParse and gives null.
                if (Int32.TryParse(responseXML.DocumentElement.GetAttribute("count"), out count) &&
                     count > 0)
                {
                    // there should only be one product
                    XmlNode productNode = responseXML.DocumentElement.SelectSingleNode("product/product_master");
                    if (productNode != null)
                    {
                        XmlNode productNameOidNode = productNode.SelectSingleNode("field[@name='product_name_oid']");
                        XmlNode supportCategoryOidNode = productNode.SelectSingleNode("field[@name='support_category_oid']");
                        if (productNameOidNode != null || supportCategoryOidNode != null)
                        {
                            return new string[] { productNameOidNode == null ? "" : productNameOidNode.InnerText,
                                                 supportCategoryOidNode == null ? "" : supportCategoryOidNode.InnerText};
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in GetOidFromBrokerXML: " + e.Message, DebugLog.IndentType.None); }
            }
            return null;
        }

        /// <summary>
        /// The caller owns and must dispose the response. A WebException carrying a response, such
        /// as a 404, returns that response, so callers must check StatusCode; without one, null is
        /// returned. Exceptions outside GetResponse, such as a malformed URL or a failed body
        /// write, propagate.
        /// </summary>
        public static HttpWebResponse GetWebResponse(string url, string requestMethod = "GET", string jsonString = "", string userAgent = "")
        {
            using (new ServerCertificateValidationScope(null))
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = WebRequest.DefaultWebProxy;
                // A POST without a body must declare zero length; when jsonString is given, the
                // body size replaces it below.
                if (requestMethod == "POST") { req.ContentLength = 0; }
                req.KeepAlive = false;
                req.Method = requestMethod;

                if (jsonString != String.Empty)
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(jsonString);
                    req.ContentLength = bytes.Length;
                    req.ContentType = "application/json; charset=utf-8";
                    // The user agent is applied only when a JSON body is sent; one passed without
                    // a body is ignored.
                    if (userAgent != String.Empty)
                    {
                        req.UserAgent = userAgent;
                    }
                    using (System.IO.Stream reqStream = req.GetRequestStream())
                    {
                        reqStream.Write(bytes, 0, bytes.Length);
                        reqStream.Close();
                    }
                }
                
                HttpWebResponse response = null;
                try
                {
                    response = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException exp)
                {
                    response = (HttpWebResponse)exp.Response;
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("GetWebResponse exception:" + exp.ToString(), DebugLog.IndentType.None);}
                }

                if (DebugLog.IsDebug && response == null) { DebugLog.LogDebugMessage("GetWebResponse return null", DebugLog.IndentType.None); };
                req = null;
                return response;
            }
        }

        public static Image LoadImageFromUrl(string url)
        {
            Image img = null;
            try
            {
                // A null response throws NullReferenceException here, which is caught and results
                // in null. The image needs its stream for its whole life, so the body is copied to
                // memory and the response is closed.
                using (HttpWebResponse response = GetWebResponse(url))
                {
                    MemoryStream imageStream = new MemoryStream();
                    response.GetResponseStream().CopyTo(imageStream);
                    // Image.FromStream throws on data that is not an image, such as an HTML error
                    // page returned for a failed request; the catch then leaves img null.
                    img = Image.FromStream(imageStream);
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in LoadImageFromUrl: " + e.Message, DebugLog.IndentType.None); }
            }
            return img;
        }
    }
}
