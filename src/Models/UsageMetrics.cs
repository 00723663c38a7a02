using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using IXVEVO.SupportFramework.Common.Utilities;

namespace SydaRo.Models
{
    /// <summary>
    /// Loads the support framework's reporting types by reflection so the tool still runs where
    /// that assembly is absent; every public method becomes a no-op unless the constructor set
    /// isMetricsAvailable.
    /// </summary>
    public class UsageMetrics
    {
        private object ApplicationDataObj; //HPSF usage data type
        private Type propertyType; //_Property type of HPSF
        private object SessionReporting; //Reporting type of HPSF

        /// <summary>
        /// Captured when the object is built, so the reported session length runs from construction
        /// to SendData, not from process start.
        /// </summary>
        private DateTime sessionStartTime = DateTime.Now; //Start time of the LANLELOR session

        private bool isMetricsAvailable; //Flag to indicate if required types, methods are available

        /// <summary>
        /// Counters start at -1 so the first Interlocked.Increment yields index 0 for each metric
        /// type; each type keeps its own index sequence.
        /// </summary>
        private int bPropertyCount = -1; //_Property index of "Tracking" type metric 
        private int dPropertyCount = -1; //_Property index of "Diagnostics" type metric 
        private int ePropertyCount = -1; //_Property index of "Error" type metric    
        private int pPropertyCount = -1; //_Property index of a full error code

        /// <summary>
        /// Set only if getCIP returned 1 at construction; SendData asks getCIP again instead of
        /// trusting this flag.
        /// </summary>
        public bool CIPSet;
        /// <summary>
        /// Becomes true after the first tracking, diagnostic or error metric is added; SendData
        /// sends nothing while it is false.
        /// </summary>
        public bool HasData;
        public bool CountryBasedReportingAvailable; //Flag to identify if new sendReportForCountry method is available 

        /// <summary>
        /// Constructor that instantiates metrics objects and checks availability of critical types and methods for using HPSF metrics
        /// </summary>
        public UsageMetrics()
        {
            // Any failure here leaves isMetricsAvailable false, so later calls return quietly
            // instead of throwing.
            try
            {
                string hpsaAssemblyPath = getHPSAAssembly();
                // getHPSAAssembly returns String.Empty both when the file is not found and when
                // the search throws.
                if (hpsaAssemblyPath == String.Empty)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("HP.SupportFramework assembly is not found in GAC", DebugLog.IndentType.None); }
                    return;
                }

                Assembly reportingAssembly = Assembly.LoadFrom(hpsaAssemblyPath);
                if (reportingAssembly == null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("reportingAssembly is not loaded", DebugLog.IndentType.None); }
                    return;
                }

                Type reportingType = reportingAssembly.GetType("HP.SupportFramework.HPSFReporting.Reporting");
                if (reportingType == null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("ReportingType is not present", DebugLog.IndentType.None); }
                    return;
                }

                Type applicationDataType = reportingAssembly.GetType("HP.SupportFramework.HPSFReporting.ApplicationData");
                if (applicationDataType == null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("ApplicationDataType is not present", DebugLog.IndentType.None); }
                    return;
                }

                propertyType = reportingAssembly.GetType("HP.SupportFramework.HPSFReporting._Property");
                if (propertyType == null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("propertyType present", DebugLog.IndentType.None); }
                    return;
                }

                // All three types were already checked for null above, so this condition always
                // holds at this point.
                if (reportingType != null && propertyType != null && applicationDataType != null)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Instantiating sessionReporting", DebugLog.IndentType.None); }
                    SessionReporting = Activator.CreateInstance(reportingType);
                    ApplicationDataObj = Activator.CreateInstance(applicationDataType);
                }

                // Metrics count as available only when both reporting objects were created; the
                // optional country and getCIP checks below cannot turn this off.
                if (SessionReporting != null && ApplicationDataObj != null)
                {
                    isMetricsAvailable = true;

                    //Check if sendReportForCountry method is accessible on reportingType object, if so, set flag
                    if (reportingType.GetMethod("sendReportForCountry") != null)
                    {
                        CountryBasedReportingAvailable = true;
                    }

                    //Check if getCIP method is available and CIP is enabled
                    MethodInfo getCIPMethod = SessionReporting.GetType().GetMethod("getCIP");
                    if (getCIPMethod == null)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData: getCIP method not available", DebugLog.IndentType.None); }
                    }
                    else if (Convert.ToInt32(getCIPMethod.Invoke(SessionReporting, new object[] { })) == 1)
                    {
                        CIPSet = true;
                    }
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("UsageMetrics: isMetricsAvailable=" + isMetricsAvailable.ToString(), DebugLog.IndentType.None);
                }
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception instantiating UsageMetrics: " + exp.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Accepts an index value as argument, which indicates a particular calling LANLELOR UI element
        /// Invokes the addProperty inner method to include an index-value as tracking metric (type 'b'). 
        /// </summary>
        /// <param name="trackingIndex">Index denotes the calling UI</param>
        public void AddTracking(int trackingIndex)
        {
            if (!isMetricsAvailable) { return; }

            try
            {
                // Interlocked.Increment returns the new counter value; with the counter at 2, it
                // returns 3 and Max(3, 2) is 3, so the new index is the incremented value.
                addProperty("b", Math.Max(Interlocked.Increment(ref bPropertyCount), bPropertyCount - 1), trackingIndex.ToString());
                HasData = true;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in AddTracking: " + exp.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Accepts two index values as arguments, which indicates a particular type of diagnostic info 
        /// and a corresponding value.
        /// Invokes the addProperty inner method to include the index-value pair as a diagnostic metric (type 'd'). 
        /// </summary>
        /// <param name="index">const DIAG_QUAL_INT: Gives details about which mode the tool is invoked in.
        /// Valid values: 0 - LANLELORDirect, 1 - LANLELORService</param>
        /// <param name="value">Obtained from methods such as: Common.IsAdminMode, Common.IsWaitTimedOut etc.</param>
        public void AddDiagnosticInfo(int index, int value)
        {
            if (!isMetricsAvailable) { return; }

            try
            {
                // The pair is joined with no separator: index 1 and value 0 send "10", and index
                // 10 and value 0 send "100".
                addProperty("d", Math.Max(Interlocked.Increment(ref dPropertyCount), dPropertyCount - 1), index.ToString() + value.ToString());
                HasData = true;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in AddDiagnosticInfo: " + exp.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Accepts two index values as arguments, which indicates a particular type of error info 
        /// and a corresponding value.
        /// Value is truncated to a maximum of 11 characters, as per HPSF requirement. Full 
        /// value is added to _Property with type 'p' 
        /// Invokes the addProperty inner method to include the index-value pair as an error metric (type 'e'). 
        /// </summary>
        /// <param name="index">ErrorType</param>
        /// <param name="errorCode">Value to be included in error metrics - each type of error can have multiple corresponding values</param>
        public void AddErrorInfo(int index, string errorCode)
        {
            if (!isMetricsAvailable) { return; }

            try
            {
                // Error values of 11 characters or fewer are sent unchanged in the 'e' property.
                string shortHand = errorCode; //Not expecting this variable to be 12 chars

                // A 15-character code is sent as its first 11 characters under 'e', and the full
                // code goes under 'p' at the next free 'p' index.
                if (errorCode.Length > 11)
                {
                    shortHand = errorCode.Substring(0, 11);
                    // The 'p' property is added before the 'e' property, so it is already in the
                    // report when the truncated entry is added.
                    addProperty("p", Math.Max(Interlocked.Increment(ref pPropertyCount), pPropertyCount - 1), errorCode);
                }

                // Null errorCode throws on .Length above and is caught below, so no metric is
                // added and HasData does not change.
                addProperty("e", Math.Max(Interlocked.Increment(ref ePropertyCount), ePropertyCount - 1), index.ToString() + shortHand);
                HasData = true;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in AddErrorInfo: " + exp.Message, DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Composes product, LANLELOR version and ApplicationDataObj with mandatory properties and metric properties
        /// Total number of calls to sendReportxxx method should not exceed one, per session.
        /// Call this just before exiting LANLELOR application when LANLELOR UI window is closed.
        /// </summary>
        public void SendData(string productName)
        {
            // Returns before any report is sent, so a session without the framework sends nothing.
            if (!isMetricsAvailable)
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData: No data has been posted, exiting without sending any report", DebugLog.IndentType.None); }
                return;
            }

            if (HasData)
            {
                try
                {
                    // Consent is checked again at send time so a change made during the session is
                    // respected.
                    MethodInfo getCIPMethod = SessionReporting.GetType().GetMethod("getCIP");
                    if (getCIPMethod == null)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData: getCIP method not available, aborting", DebugLog.IndentType.None); }
                        return;
                    }

                    // Only a getCIP result of 1 lets the report be sent; any other value returns
                    // without sending.
                    if (Convert.ToInt32(getCIPMethod.Invoke(SessionReporting, new object[] { })) == 1)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("SendData: CIP is set to 1, proceeding with composing metrics data", DebugLog.IndentType.None);
                        }
                    }
                    else
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("SendData: CIP is not set. Please set it in HPSA by opting in to customer improvement program", DebugLog.IndentType.None);
                        }
                        return;
                    }

                    //Construct mandatory metrics
                    addProperty("a", 0, productName); //Application tool name
                    addProperty("a", 1, Assembly.GetExecutingAssembly().GetName().Version.ToString()); //Application tool version
                    addProperty("a", 2, "1"); //Session ID, always constant - a single session
                    addProperty("a", 3, "0"); //Event number
                    TimeSpan diff = (DateTime.Now - sessionStartTime);
                    string sessionLength = string.Format("{0:00}.{1:00}.{2:00}.{3:00}", diff.Days, diff.Hours, diff.Minutes, diff.Seconds);
                    addProperty("a", 4, sessionLength); //Session length
                    addProperty("a", 5, "0"); //Session end


                    if (CountryBasedReportingAvailable)
                    {
                        // The newer API takes the country code directly, so the registry value is
                        // left alone on this path.
                        SessionReporting.GetType().InvokeMember("sendReportForCountry", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { ApplicationDataObj, 0, SystemInfo.CountryCode });
                    }
                    else
                    {
                        // The older sendReport reads the country from the registry, so the value
                        // is swapped in for the send and restored afterwards.
                        string countryVal = String.Empty;
                        if (Utils.Common.HPSFRegKey != null)
                        {
                            //Reading the value present in the key, which was set by respective HPSA/LANLELOR 
                            //installer on the test PC
                            countryVal = (string)Utils.Common.HPSFRegKey.GetValue("Country", String.Empty);
                            //Add country key and value
                            Utils.Common.HPSFRegKey.SetValue("Country", SystemInfo.CountryCode);
                        }

                        //Send the metric report to HPSA usage metrics
                        try
                        {
                            // Failures here are caught on their own so the registry restore below
                            // still runs.
                            SessionReporting.GetType().InvokeMember("sendReport", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { ApplicationDataObj, 0 });
                        }
                        catch (Exception exp)
                        {
                            if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception in sendReport call: " + exp.Message, DebugLog.IndentType.None); }
                        }

                        //Postcaution for the test PC - Look up the value of HPSA reg key if it is 
                        //not String.Empty, and if true, set that corresponding value in the key intact so that
                        //HPSA doesn't mess with it.
                        if (Utils.Common.HPSFRegKey != null && countryVal != String.Empty)
                        {
                            //Restoring the value of HPSA country property
                            Utils.Common.HPSFRegKey.SetValue("Country", countryVal);
                        }
                    }

                    // getSendError returns the result of the send; an empty string means it
                    // succeeded.
                    string errorText = (string)SessionReporting.GetType().InvokeMember("getSendError", BindingFlags.InvokeMethod, null, SessionReporting, new object[] { });
                    if (errorText == String.Empty)
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData success", DebugLog.IndentType.None); }
                    }
                    else
                    {
                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData error: " + errorText, DebugLog.IndentType.None); }
                    }
                }
                catch (Exception exp)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("SendData exception: " + exp.Message, DebugLog.IndentType.None); }
                }
            }
            else
            {
                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Metrics:SendData - No tracking, diag or error metrics are reported, not sending metrics for this session", DebugLog.IndentType.None); }
            }
        }

        /// <summary>
        /// Checks whether HPSF assembly is at the parent of the exe location (HPSA9) or in GAC.
        /// Returns the file path if present, empty string otherwise.
        /// </summary>
        /// <returns>Returns the location of the assembly in string format, or empty string</returns>
        private string getHPSAAssembly()
        {
            try
            {
                if (Utils.Common.IsHPSA9OrHigher)
                {
                    // This builds "<exe dir>\..\HP.SupportFramework.dll", which is the parent of
                    // the executable's folder.
                    string hpsaLikely = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + Path.Combine(Path.DirectorySeparatorChar.ToString(), ".." + Path.DirectorySeparatorChar), "HP.SupportFramework.dll");
                    if (File.Exists(hpsaLikely))
                    {
                        return hpsaLikely;
                    }
                    // With framework version 9 or later the GAC is never searched, even when the
                    // parent folder has no copy.
                    return String.Empty;
                }

                var systemDirectory = Environment.ExpandEnvironmentVariables("%windir%");

                // Searches the GAC_MSIL folder two levels down for the first DLL whose path
                // contains the name; folder order decides which copy is used when there are
                // several.
                foreach (var firstLevelDirectory in Directory.GetDirectories(systemDirectory + "\\assembly\\GAC_MSIL"))
                {
                    foreach (var subDirectory in Directory.GetDirectories(firstLevelDirectory))
                    {
                        foreach (var file in Directory.GetFiles(subDirectory, "*.dll", SearchOption.TopDirectoryOnly))
                        {
                            if (file.Contains("HP.SupportFramework"))
                            {
                                return file;
                            }
                        }
                    }
                }
                return String.Empty;
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("getHPSAAssembly exception: " + exp.Message, DebugLog.IndentType.None);
                }
            }

            return String.Empty;
        }

        /// <summary>
        /// Inner method to add a _Property type usage metric object to ApplicationData object 
        /// </summary>
        private void addProperty(string type, int index, string value)
        {
            // Reflection failures are not caught here; each caller catches and logs them.
            object propertyObj = Activator.CreateInstance(propertyType);

            propertyType.GetProperty("Index").SetValue(propertyObj, index, BindingFlags.SetProperty, null, null, null);
            propertyType.GetProperty("Type").SetValue(propertyObj, type, BindingFlags.SetProperty, null, null, null);
            propertyType.GetProperty("Value").SetValue(propertyObj, value, BindingFlags.SetProperty, null, null, null);
            ApplicationDataObj.GetType().InvokeMember("addProperty", BindingFlags.InvokeMethod, null, ApplicationDataObj, new object[] { propertyObj });
        }
    }
}
