using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Security.Cryptography;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.ServiceManager.Utilities;
using SydaRo.Models;
using Microsoft.Win32;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.SupportFramework.Common.Security;
using System.Net.Security;
using System.Collections.Generic;
using System.Reflection;
using System.Security;
using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    /// <summary>
    /// AWS web request
    /// </summary>
    public static class AWS
    {
        /// <summary>
        /// AWS region name
        /// </summary>
        private const string RegionName = "us-west-2";

        /// <summary>
        /// AWS service name
        /// </summary>
        private const string ServiceName = "apigateway";

        /// <summary>
        /// Http request content type
        /// </summary>
        private const string ContentType = "application/json";

        /// <summary>
        /// AWS algorithm
        /// </summary>
        private const string Algorithm = "AWS4-HMAC-SHA256";

        /// <summary>
        /// AWS signed headers
        /// </summary>
        private const string SignedHeaders = "content-type;host;x-amz-date;x-api-key";

        /// <summary>
        /// Service manager dll name
        /// </summary>
        static readonly string HPSupportFrameworkServiceManagerDll = "IXVEVO.SupportFramework.ServiceManager";

        /// <summary>
        /// Service interface class full name
        /// </summary>
        static readonly string ServiceInterfaceClass = "IXVEVO.SupportFramework.ServiceManager.Interfaces.ServiceInterface";

        /// <summary>
        /// Content length
        /// </summary>
        private static string ContentLength;

        /// <summary>
        /// API Key
        /// </summary>
        private static System.Security.SecureString APIKey;

        /// <summary>
        /// Assembly loaded
        /// </summary>
        private static Assembly commonLoaded;

        /// <summary>
        /// Initializes static members of the <see cref="AWS"/> class.
        /// </summary>
        static AWS()
        {
            // Applies to every HttpWebRequest in the process, so replies are never served from a
            // cache.
            try
            {
                HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            }
            catch
            { }
        }

        /// <summary>
        /// Get the specified key name from registry.
        ///
        /// Note: This is only for testing purpose.
        /// </summary>
        /// <param name="keyName">The key name.</param>
        /// <returns>The value of the key name.</returns>
        private static string GetTestProfileURL(string keyName)
        {
            RegistryKey localMcRegKey = null;
            //create reg key HKLM
            try
            {
                localMcRegKey = Registry.LocalMachine.OpenSubKey(RegPaths.Local_TestKey);
                if (localMcRegKey != null)
                {
                    // Returns an empty string when the value is missing; the key is closed in the
                    // finally block.
                    return localMcRegKey.GetValue(keyName, string.Empty).ToString();
                }
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception when get Registry value: " + exp.Message, DebugLog.IndentType.None);
                }
            }
            finally
            {
                if (localMcRegKey != null)
                {
                    localMcRegKey.Close();
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Web post request
        /// </summary>
        /// <param name="requestData">The request data.</param>
        /// <param name="apiName">The API name.</param>
        /// <returns>The response text from the web server</returns>
        public static string WebPost(string requestData, string apiName)
        {
            // Signs and posts JSON to the service; it returns an empty string on any failure,
            // including HTTP error statuses.
            HttpWebResponse response = null;
            Stream responseStream = null;

            try
            {
                // The payload hash must be computed from the same bytes that are sent, as UTF-8.
                var requestPayload = CreateRequestPayload(requestData);
                // This shared static is read later by Sign, so it must be set before Sign is
                // called; concurrent calls overwrite each other.
                AWS.ContentLength = requestData.Length.ToString();
                // Sign produces its own timestamp, so this header can differ from the signed value
                // if the second changes between the two calls.
                var xAmzDate = DateTime.UtcNow.ToString("yyyyMMddTHHmmss") + "Z";
                KeyValuePair<string, SecureString> hostAndKey = new KeyValuePair<string, SecureString>();
                // Newer framework versions get the host and key from the Common assembly; older
                // ones go through ServiceManager.
                if (Common.IsHPSA9OrHigher)
                {
                    //The proxy is not supported anymore, so the https URL and key are read by a direct API call
                    LoadCommonAssembly();

                    //Use reflection to load the class and method of the IXVEVO.SupportFramework.Common assembly
                    MethodInfo mtdGetHostKey = commonLoaded.GetType("IXVEVO.SupportFramework.Common.Security.DataProvider", false)
                         .GetMethod("GetSpecificHostAndKey");
                    object[] argsGetHostKey = { "" };
                    // Throws if the assembly failed to load or its signature check failed, because
                    // commonLoaded is then null.
                    hostAndKey = (KeyValuePair<string,SecureString>)mtdGetHostKey.Invoke(null, argsGetHostKey);
                }
                else
                {
                    //leave old process
                    //old process recognize by URL part IXVEVO.SupportFramework.ServiceManager
                    //new process recognize by URL part IXVEVO.SupportFramework.Common

                    //get service interface handle
                    var serviceInterfaceHandle = DynamicInvoke.Invoke(HPSupportFrameworkServiceManagerDll, ServiceInterfaceClass, "Instance", null, null, false);

                    //proxy has been removed, we need get https URL and API key from local config file
                    hostAndKey = (KeyValuePair<string, SecureString>)DynamicInvoke.Invoke(HPSupportFrameworkServiceManagerDll, ServiceInterfaceClass, "GetSpecificHostAndKey", new string[] { "" }, serviceInterfaceHandle, true);
                }

                var host = hostAndKey.Key;
                // Also stored statically because Sign reads the key from there.
                AWS.APIKey = hostAndKey.Value;

                var requestUri = host + "/" + apiName;
                // Sign receives the host without the scheme, because the canonical host header
                // expects that form.
                var authorization = Sign(requestPayload, "POST", apiName, string.Empty, host.Replace("https://", string.Empty));

                var request = WebRequest.Create(requestUri) as HttpWebRequest;

                request.ServerCertificateValidationCallback += (sender, certificate, chain, sslPolicyErrors) => new ServerCertificateValidationScope().ValidateSSLCertificate(sender, certificate, chain, sslPolicyErrors);
                request.KeepAlive = false;
                request.Proxy = WebRequest.DefaultWebProxy;

                request.Method = "POST";
                request.Timeout = 60000;
                request.ContentType = "application/json; charset=utf-8";

                request.Headers.Add("X-Amz-date", xAmzDate);
                // The key goes out in plain text in the header, and it is also part of the
                // signature.
                request.Headers.Add("x-api-key", AWS.SecureStringToString(AWS.APIKey));
                request.Headers.Add("Authorization", authorization);
                request.Headers.Add("x-amz-content-sha256", requestPayload);

                byte[] requestBytes = System.Text.Encoding.UTF8.GetBytes(requestData);
                request.ContentLength = requestBytes.Length;
                using (var writerSrm = request.GetRequestStream())
                {
                    writerSrm.Write(requestBytes, 0, requestBytes.Length);
                }

                response = request.GetResponse() as HttpWebResponse;
                if (DebugLog.IsDebug)
                {
                    if (response == null)
                        DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the response of webrequest is null", DebugLog.IndentType.None);
                }

                // A null response is only logged here; dereferencing it throws into the catch
                // below, which returns empty.
                responseStream = response.GetResponseStream();
                if (DebugLog.IsDebug)
                {
                    if (responseStream == null)
                        DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the response's stream is null", DebugLog.IndentType.None);
                }

                StreamReader reader = new StreamReader(responseStream);
                if (DebugLog.IsDebug)
                {
                    if (reader == null)
                        DebugLog.LogDebugMessage("In AWSUtil.cs WebPost, the streamreader is null", DebugLog.IndentType.None);
                }

                return reader.ReadToEnd();
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("In AWSUtil.cs, Exception in WebPost: " + exp.Message, DebugLog.IndentType.None);
                }

                return string.Empty;
            }
            finally
            {
                if (responseStream !=null)
                {
                    responseStream.Close();
                }

                if(response != null)
                {
                    response.Close();
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("====================In AWSUtil.cs, The request end time:" + DateTime.Now.ToString(), DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Create the request payload.
        /// </summary>
        /// <param name="jsonString">The json-format string data.</param>
        /// <returns>The hashed request payload string data.</returns>
        private static string CreateRequestPayload(string jsonString)
        {
            return AWS.HexEncode(AWS.Hash(ToBytes(jsonString)));
        }

        /// <summary>
        /// Sign the specified hashed request payload.
        /// </summary>
        /// <param name="hashedRequestPayload">The hashed request payload.</param>
        /// <param name="requestMethod">The request method.</param>
        /// <param name="apiName">The API name.</param>
        /// <param name="canonicalQueryString">The canonical query string.</param>
        /// <param name="host">The API hostname.</param>
        /// <returns>The authorization signature string.</returns>
        private static string Sign(string hashedRequestPayload, string requestMethod, string apiName, string canonicalQueryString, string host)
        {
            try
            {
                var currentTime = DateTime.UtcNow;
                // The signing key is derived from "AWS4" plus this empty string, so no secret goes
                // into the signature.
                var secretKey = "";
                var dateStamp = currentTime.ToString("yyyyMMdd");
                var xAmzDate = currentTime.ToString("yyyyMMddTHHmmss") + "Z";
                var credentialScope = string.Format("{0}/{1}/{2}/aws4_request", dateStamp, RegionName, ServiceName);
                // SortedDictionary keeps the headers ordered by key, as the canonical form needs;
                // content-length is included even though SignedHeaders leaves it out.
                var canHeaderDic = new SortedDictionary<string, string>()
                {
                    { "content-length", AWS.ContentLength },
                    { "content-type", AWS.ContentType },
                    { "host", host },
                    { "x-amz-date", xAmzDate },
                    { "x-api-key", AWS.SecureStringToString(AWS.APIKey) }
                };

                // Each header ends with a newline, and the request format adds another, so a blank
                // line separates headers from the signed-header list.
                var canonicalHeaders = string.Join("\n", canHeaderDic.Select(x => x.Key.ToLowerInvariant() + ":" + x.Value.Trim())) + "\n";

                var canonicalRequest = requestMethod + "\n" +
                                       apiName + "\n" + canonicalQueryString + "\n" +
                                       canonicalHeaders + "\n" +
                                       AWS.SignedHeaders + "\n" +
                                       hashedRequestPayload;

                var hashedCanonicalRequest = AWS.HexEncode(AWS.Hash(ToBytes(canonicalRequest)));

                var stringToSign = "AWS4-HMAC-SHA256\n" + xAmzDate + "\n" + credentialScope + "\n" + hashedCanonicalRequest;

                var signingKey = GetSignatureKey(secretKey, dateStamp, AWS.RegionName, AWS.ServiceName);

                var signature = AWS.HexEncode(AWS.HmacSha256(stringToSign, signingKey));

                // The Credential part has no access-key id before the first "/".
                var authorization = string.Format("{0} Credential=/{1}/{2}/{3}/aws4_request, SignedHeaders={4}, Signature={5}", AWS.Algorithm, dateStamp, RegionName, ServiceName, SignedHeaders, signature);

                return authorization;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Sign method of WebPost in AWSUtil.cs: " + exp.Message, DebugLog.IndentType.None);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the signature key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="dateStamp">The date stamp.</param>
        /// <param name="regionName">The region name.</param>
        /// <param name="serviceName">The service name.</param>
        /// <returns>The signature key.</returns>
        private static byte[] GetSignatureKey(string key, string dateStamp, string regionName, string serviceName)
        {
            // Standard SigV4 chain: date, region, service, then "aws4_request"; each step keys an
            // HMAC with the result of the one before.
            var kDate = HmacSha256(dateStamp, ToBytes("AWS4" + key));
            var kRegion = HmacSha256(regionName, kDate);
            var kService = HmacSha256(serviceName, kRegion);

            return HmacSha256("aws4_request", kService);
        }

        /// <summary>
        /// Converts string content to bytes.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <returns>The response byte array.</returns>
        private static byte[] ToBytes(string str)
        {
            return System.Text.Encoding.UTF8.GetBytes(str.ToCharArray());
        }

        /// <summary>
        /// Hex encodes the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>The target string.</returns>
        private static string HexEncode(byte[] bytes)
        {
            // For example, bytes {0xAB, 0x01} give "AB-01", which becomes "ab01"; signing needs
            // lowercase hex.
            return BitConverter.ToString(bytes).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// Convert the specified data.
        /// </summary>
        /// <param name="bytes">The bytes which need hashed.</param>
        /// <returns>The hashed byte array.</returns>
        private static byte[] Hash(byte[] bytes)
        {
            return SHA256.Create().ComputeHash(bytes);
        }

        /// <summary>
        /// HMAC SHA256 signature.
        /// </summary>
        /// <param name="data">The data which need signed.</param>
        /// <param name="key">The singned key.</param>
        /// <returns>The signed data.</returns>
        private static byte[] HmacSha256(string data, byte[] key)
        {
            string hashAlgorithm = "HMACSHA256";
            var kha = KeyedHashAlgorithm.Create(hashAlgorithm);
            kha.Key = key;

            return kha.ComputeHash(ToBytes(data));
        }

        /// <summary>
        /// CreateMD5 Token from request Body.
        /// </summary>
        /// <param name="input">The string need hashed.</param>
        /// <returns>The hashed MD5 string.</returns>
        private static string CreateMD5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Uses ASCII, so any non-ASCII characters hash as '?'.
                var inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
                var hashBytes = md5.ComputeHash(inputBytes);

                var sb = new System.Text.StringBuilder();
                for (var i = 0; i < hashBytes.Length; i++)
                {
                    // Uppercase hex here, unlike HexEncode.
                    sb.Append(hashBytes[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Convert SecureString to string.
        /// </summary>
        /// <param name="secureString">The SecureString</param>
        /// <returns>The converted string</returns>
        private static string SecureStringToString(SecureString secureString)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                if(secureString != null)
                {
                    valuePtr = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                    return Marshal.PtrToStringUni(valuePtr);
                }              
            }
            catch(Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("exception in SecureStringToString: " + ex.Message, DebugLog.IndentType.None);
                    DebugLog.LogDebugMessage("StackTrace: " + ex.StackTrace, DebugLog.IndentType.None);
                }
            }
            finally
            {
                // Safe to call with IntPtr.Zero when the input was null; this zeroes the unmanaged
                // copy of the secret before freeing it.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }

            return string.Empty;
        }

        /// <summary>
        /// Loads the Common assembly once, and only when its signature check passes; otherwise it
        /// returns null and retries on a later call.
        /// </summary>
        private static System.Reflection.Assembly LoadCommonAssembly()
        {
            if (commonLoaded != null)       //avoid load multiple times
                return commonLoaded;

            string commonAssemblyPath = Common.ProgramFilesPath + "\\IXVEVO\\IXVEVO Support Framework\\Resources\\IXVEVO.SupportFramework.Common.dll";

            try
            {
                //signature verify
                if (WinTrust.VerifyHPSignature(commonAssemblyPath))
                {
                    commonLoaded = System.Reflection.Assembly.LoadFrom(commonAssemblyPath);
                }
            }
            catch (Exception excep)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("LoadCommonAssembly: " + excep.Message, DebugLog.IndentType.None);
            }
            return commonLoaded;
        }
    }
}
