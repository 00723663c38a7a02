using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    public class ConnectivityCheck
    {
        // Initialize internet connection
        // Params:
        //     lpszAgent: Pointer to a null-terminated string that specifies the name of the agent
        //                to be used when making HTTP requests. This name should be a short string
        //                that indicates the application's purpose; IE reports uses the name "Mozilla/4.0
        //                (compatible; MSIE 7.0; Windows NT 5.1; .NET CLR 1.1.4322)". This string is used
        //                for agent identification over the Internet.
        //     lAccessType: Unsigned long containing one of the pre-defined access type values.
        //                  If this value is INTERNET_OPEN_TYPE_PROXY and both lpszProxy and lpszProxyBypass
        //                  are NULL, they are retrieved from the registry.
        //     lpszProxyName: Pointer to a null-terminated string that specifies the name of the
        //                    proxy server(s) to be used if lAccessType is INTERNET_OPEN_TYPE_PROXY.
        //     lpszProxyBypass: Pointer to a null-terminated string that specifies an optional list
        //                      of host names or IP addresses, or both, that should not be routed through
        //                      the proxy when the proxy is in use (when lAccessType is set to INTERNET_OPEN_TYPE_PROXY).
        //     lFlags: Flag typeset of optional flags which may be taken from this list: INTERNET_FLAG_ASYNC,
        //             INTERNET_FLAG_FROM_CACHE, INTERNET_FLAG_OFFLINE.
        //
        // Returns:
        //     If the function succeeds, the function returns a valid handle.
        //     If the function fails, a NULL value is returned. To get extended error information,
        //     call GetLastError.

        [DllImport("wininet.dll", EntryPoint = "InternetOpenA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static public extern IntPtr InternetOpen(string sAgent, int lAccessType, string sProxyName, string sProxyBypass, int lFlags);

        // InternetConnect
        // Params:
        //    hInternetSession: an HINTERNET handle to an HTTP session that was returned previously from InternetOpen
        //    sServerName: pointer to a null-terminated string variable that specifies the host name of an Internet server
        //    nServerPort:  integer value setting containing the TCP/IP port number on the server to which you are connecting
        //    sUsername:  pointer to a null-terminated string variable that specifies the name of the user to log onto
        //                the server. If NULL, the function uses an anonymous login.
        //    sPassword:  pointer to a null-terminated string that specifies the password to use to log onto the server.
        //                If both sUsername and sPassword are NULL, the function uses the default "anonymous" password,
        //                or the non-expiring anonymous login when connecting to FTP servers.
        //                Passing an empty string for the password parameter is equivalent to passing sUsername="anonymous"
        //                and sPassword=NULL.
        //    lService:   Type of service to access.
        //    lFlags:     integer value variable that contains a typeset of bit flags (flags that can be joined by using the bitwise operator
        //                OR |) that affect the function.
        //    lContext:   pointer to a variable that contains an application-defined value that associates the context with this operation.
        //                If this function is called with a handle, subsequent references by the application to the handle also use the
        //                context value. The context value is passed to any status callback function set by an application's prior calls
        //                to the InternetSetStatusCallback function.

        [DllImport("wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false, SetLastError = true)]
        static public extern IntPtr InternetConnect(IntPtr hInternetSession, string sServerName, int nServerPort, string sUsername, string sPassword, int lService, int lFlags, IntPtr lContext);

        // HttpOpenRequest

        /*
         * Params:
         *  hConnect: an HINTERNET handle to an HTTP connection returned by InternetConnect.
         *  pwszVerb: pointer to a null-terminated string that contains the HTTP verb to use in the request.
         *            If this parameter is NULL, the function uses GET.Common verbs are GET, HEAD, and POST.
         *            The InternetReadFile and InternetWriteFile functions are also applicable.
         *  
         *  pwszObjectName: pointer to a null-terminated string that contains the name of the target object of the specified verb.
         *                  This is generally a file name, an executable module, or a search specifier.
         *  
         *  pwszVersion: pointer to a null-terminated string that contains the HTTP version. If the parameter is NULL, the function
         *               uses HTTP/1.0.
         *  
         *  pwszReferrer: Pointer to a null-terminated string that specifies the URL of the document that contains the URL being requested.
         *                If this parameter is NULL, no referrer is specified in the request. A referrer document is a document that has
         *                a hyperlink to the document being requested.
         *  
         *                For example, when using an HTML page as the referrer document, base the string on the URL of the HTML page.
         *  
         *                Examples of valid referrer URLs:
         *                [http://msdn.microsoft.com/workshop/networking/wininet/default.asp]
         *                [http://www.microsoft.com/catalog?id=11234]
         *                [http://www.microsoft.com/Search/default.asp?pc=MSWorks]
         *  
         *  ppwszAcceptTypes: Pointer to a NULL-terminated array of strings that indicates media types accepted by the client. If this
         *                    parameter is NULL, the Http_Open interface does not send an Accept header to the server. This indicates
         *                    to the server that the client only accepts files of default media type.
         *  
         *  dwFlags: flag values that specifify one or more HINTERNET handles creation options. Currently only one flag is supported
         *           (there is no flag for value 0x00000000).
         *  
         *  dwContext: Pointer to a variable that contains an application-defined value that associates the context with this operation.
         *             If this function is called with a handle, subsequent references by the application to the handle also use the context value.
         *             The context value is passed to any status callback function set by an application's prior calls to the InternetSetStatusCallback function.
         *  
         * Returns:
         *     Returns a valid handle if successful, or a NULL value otherwise.
         *     To get extended error information, call GetLastError
         */

        [DllImport("wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false, SetLastError = true)]
        static public extern IntPtr HttpOpenRequest(IntPtr hConnect, string pwszVerb, string pwszObjectName, string pwszVersion, string pwszReferrer, IntPtr ppwszAcceptTypes, int dwFlags, int dwContext);

        // HttpQueryInfo
        [DllImport("wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false, SetLastError = true)]
        static public extern int HttpQueryInfo(IntPtr hHttpRequest, int lInfoLevel, string sBuffer, ref int lBufferLength, ref long lIndex);

        // HttpSendRequest
        [DllImport("wininet.dll", CharSet = CharSet.Auto, ExactSpelling = false, SetLastError = true)]
        static public extern IntPtr HttpSendRequest(IntPtr hHttpRequest, string sHeaders,
        int lHeadersLength, string sOptional, int lOptionalLength);

        // InternetCloseHandle
        [DllImport("wininet.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static public extern int InternetCloseHandle(IntPtr hInet);

        /// <summary>
        /// Static state shared by every caller in the process.
        /// </summary>
        private static BackgroundWorker internetChecker = new BackgroundWorker();
        private static object networkListManager = null;

        /// <summary>
        /// Returns whether the machine reports internet access. A non-empty "simInternetCheck"
        /// value under the given registry key overrides the real check, and any failure falls back
        /// to NetworkInterface.GetIsNetworkAvailable.
        /// </summary>
        public static bool isInternetConnected(Microsoft.Win32.RegistryKey ResourceRegKey = null)
        {
            try
            {
                // The override applies only when a key is passed and the value reads as a
                // non-empty string. A value stored as a non-string type makes the cast throw,
                // which lands in the fallback.
                if (ResourceRegKey != null && ((string)ResourceRegKey.GetValue("simInternetCheck", string.Empty)) != string.Empty)
                {
                    // Convert.ToBoolean accepts only "True" or "False" in any case. Any other text
                    // throws and drops to the fallback, so a malformed override never yields a
                    // forced result.
                    return (System.Convert.ToBoolean(ResourceRegKey.GetValue("simInternetCheck")));
                }
                else
                {
                    // The COM object is created once and cached in a static field. Later calls
                    // reuse it, so they don't pay the activation cost again.
                    if (networkListManager == null)
                    {
                        // GetTypeFromCLSID returns a type even when the class is not registered.
                        // An unregistered class then fails inside CreateInstance and is caught
                        // below.
                        networkListManager = System.Activator.CreateInstance(System.Type.GetTypeFromCLSID(new System.Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")));
                    }

                    // Late-bound reflection reads the IsConnectedToInternet property, so no
                    // interop assembly or interface declaration is needed. The unboxing cast
                    // assumes the property returns a bool.
                    return (bool)(networkListManager.GetType().InvokeMember("IsConnectedToInternet", System.Reflection.BindingFlags.GetProperty, null,
                                            networkListManager, null));
                }
            }
            catch (Exception ex)
            {
                //Operators werent available - fall back to NetworkInterface method
                return NetworkInterface.GetIsNetworkAvailable();
            }
        }


    }
}
