using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using System.IO;
using System.Threading;
using SydaRo.Utils;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Reflection;
using System.Diagnostics;
using System.Net;
using IXVEVO.SupportFramework.Common.Security;
using System.Runtime.InteropServices;

namespace SydaRo.Models
{
    /// <summary>
    /// Holds COM references to the BITS manager and job that Dispose releases; its persisted state
    /// lives in Common.WarrantyCheckerRegKey, so every instance in every run reads and writes the
    /// same values.
    /// </summary>
    public class AutoUpdater : IDisposable
    {
        public enum UpdateStatusType
        {
            // Negative error codes make sense in transport across processes, but not really
            // within the process. negative error code = updater status * 10 - |programexitcode|
            ServerXmlError = -12,
            DownloadAttemptsMaxedOut = -10,
            UpdateTimedout = -9,
            DownloadTimedout = -8,
            ExceptionInUpdating = -7,
            XCopyError = -6,
            ExtractFailed = -5,
            CertificateError = -4,
            ExceptionInExtraction = -3,
            ExceptionInChecking = -2,
            DownloadError = -1,
            /// <summary>
            /// Zero separates the two ranges: CheckOrStartUpdateIfAvailable and
            /// WaitForDownloadAndUpdate treat any value below Idle as an error to report and then
            /// reset to Idle.
            /// </summary>
            Idle = 0,
            Checking = 1,
            Downloading = 2,
            Downloaded = 3,
            BeforeUpdate = 4,
            Updated = 5
        }
        /// <summary>
        /// Stays null when the constructor cannot create the BITS manager; the check path then
        /// skips job handling and downloads each cab with WebClientDownload.
        /// </summary>
        private IBackgroundCopyManager bcm = null;
        /// <summary>
        /// Either reattached from the id stored in DownloadJobId or created during a check;
        /// OnTimerCheck sets it to null once the job is transferred or in error, and Dispose
        /// releases it.
        /// </summary>
        private IBackgroundCopyJob downloadJob;

        #region Private Properties
        /// <summary>
        /// Persists the BITS job id across runs so a later check can reattach to a job still in
        /// progress; assigning Guid.Empty deletes the value, and the getter then parses the
        /// Guid.Empty default back.
        /// </summary>
        private Guid DownloadJobId
        {
            get { return new Guid(Common.WarrantyCheckerRegKey.GetValue("DownloadJobId", Guid.Empty).ToString()); }
            set
            {
                if (value == Guid.Empty)
                {
                    Common.WarrantyCheckerRegKey.DeleteValue("DownloadJobId", false);
                }
                else
                {
                    Common.WarrantyCheckerRegKey.SetValue("DownloadJobId", value.ToString());
                }
                Common.WarrantyCheckerRegKey.Flush();
            }
        }
        /// <summary>
        /// Counts cab downloads queued across runs; stored as a string, deleted at zero so the "0"
        /// default applies, and reset only when the running version is newer than the previous one.
        /// </summary>
        private int DownloadAttempt
        {
            get { return Convert.ToInt32(Common.WarrantyCheckerRegKey.GetValue("DownloadAttempt", "0")); }
            set
            {
                if (value == 0)
                {
                    Common.WarrantyCheckerRegKey.DeleteValue("DownloadAttempt", false);
                }
                else
                {
                    Common.WarrantyCheckerRegKey.SetValue("DownloadAttempt", value.ToString());
                }
                Common.WarrantyCheckerRegKey.Flush();
            }
        }
        /// <summary>
        /// Keeps the DownloadAttemptsMaxedOut report to one post per version; false deletes the
        /// value so the "False" default applies.
        /// </summary>
        private bool DownloadFailurePosted
        {
            get { return Convert.ToBoolean(Common.WarrantyCheckerRegKey.GetValue("DownloadFailurePosted", "False")); }
            set
            {
                if (!value)
                {
                    Common.WarrantyCheckerRegKey.DeleteValue("DownloadFailurePosted", false);
                }
                else
                {
                    Common.WarrantyCheckerRegKey.SetValue("DownloadFailurePosted", "True");
                }
                Common.WarrantyCheckerRegKey.Flush();
            }

        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Locked because OnTimerCheck writes it from timer ticks while WaitForDownloadAndUpdate
        /// polls it; 100 means finished either way, and 101 marks an exception during polling.
        /// </summary>
        public int DownloadPercentage
        {
            get
            {
                lock (instanceLock)
                {
                    return m_DownloadPercentage;
                }
            }
            set
            {
                lock (instanceLock)
                {
                    m_DownloadPercentage = value;
                }
            }
        }
        /// <summary>
        /// Not persisted; a later run learns of a finished download only through the Downloaded
        /// value of UpdateStatus.
        /// </summary>
        public bool IsDownloadSuccess
        {
            get
            {
                return m_IsDownloadSuccess;
            }
            set
            {
                m_IsDownloadSuccess = value;
            }
        }
        /// <summary>
        /// Every assignment is also written to the registry as its integer and flushed, so the next
        /// run's constructor sees the last status; registry failures are ignored and the field
        /// still changes.
        /// </summary>
        public UpdateStatusType UpdateStatus
        {
            get { return m_UpdateStatus; }
            set
            {
                m_UpdateStatus = value;
                try
                {
                    Common.WarrantyCheckerRegKey.SetValue("UpdateStatus", Convert.ToInt32(value).ToString());
                    Common.WarrantyCheckerRegKey.Flush();
                }
                catch { }
            }
        }
        #endregion

        /// <summary>
        /// Created only when a BITS job resumes, and stopped and set to null by OnTimerCheck when
        /// the job ends.
        /// </summary>
        DispatcherTimer progressCheckTimer = null;

        private string localHPSFResourcesFile;
        /// <summary>
        /// Only manifest resources whose name starts with this prefix are compared, downloaded and
        /// extracted; the same prefix names the progress file.
        /// </summary>
        private const string cabNameCheck = "HPWarrantyCheck";
        private List<string> resourceDownloadJobs;
        private string HPSF_ResourcesFile = "HPSF_Resources.xml";

        private int m_DownloadPercentage;
        /// <summary>
        /// Last error message seen; it goes into the progress XML file, and PosterRoutine sends at
        /// most 80 characters of it.
        /// </summary>
        private string ErrorText = string.Empty;
        /// <summary>
        /// Read in the BeforeUpdate case of a later run, where its text is expected in the form
        /// name=number with the copy's exit code after the equals sign.
        /// </summary>
        private string xcopyResultCodeFile = string.Empty;
        /// <summary>
        /// Rewritten on each timer tick with status, progress and error text; deleted before a new
        /// BITS job is created and before or after a failed finalize.
        /// </summary>
        private string progressXmlFile;
        private bool m_IsDownloadSuccess = false;
        private UpdateStatusType m_UpdateStatus = UpdateStatusType.Idle;
        private object instanceLock = new object();

        /// <summary>
        /// Writes to m_UpdateStatus directly so loading the stored status does not write it back to
        /// the registry.
        /// </summary>
        public AutoUpdater()
        {
            localHPSFResourcesFile = Common.HPSAResourcesPath + "\\" + HPSF_ResourcesFile;
            xcopyResultCodeFile = System.Environment.ExpandEnvironmentVariables("%TEMP%\\" + Common.AppProductName + "_updateCode.log");
            progressXmlFile = System.Environment.ExpandEnvironmentVariables("%TEMP%") + "\\" + cabNameCheck + "_PartialProgress.xml";
            m_UpdateStatus = (AutoUpdater.UpdateStatusType)Convert.ToInt32(Common.WarrantyCheckerRegKey.GetValue("UpdateStatus", "0"));
            try
            {
                // Creating the COM BITS manager can fail on some systems; a null bcm routes every
                // download through WebClientDownload.
                bcm = (IBackgroundCopyManager)(new BackgroundCopyManager());
            }
            catch
            {
                bcm = null;
            }
        }
        #region Public methods
        /// <summary>
        /// This method is used by the main process to see if there's an update available.  It starts off by calling the HPSF
        /// autoupdate server and determines if an update is available.
        /// </summary>

        public bool CheckOrStartUpdateIfAvailable(bool checkOnly)
        {
            // Offline checks return before any state changes, so a stored negative status waits
            // for an online run to be reported.
            if (!ConnectivityCheck.isInternetConnected(null))
            {
                return false;
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: entered", DebugLog.IndentType.Indent);
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("AutoUpdater current UpdateStatus: " + this.m_UpdateStatus.ToString(), DebugLog.IndentType.None);
            }
            // A negative status left by the previous run is reported once here and cleared before
            // a new check starts.
            if ((int)m_UpdateStatus < 0)
            {
                //if we have encountered any previous negative status
                PostErrorLog((int)m_UpdateStatus);
                UpdateStatus = UpdateStatusType.Idle;
            }
            else
            {
                switch (m_UpdateStatus)
                {
                    // A download that finished in an earlier run makes the method return true
                    // below without contacting the server.
                    case UpdateStatusType.Downloaded:
                        IsDownloadSuccess = true;
                        break;
                    case UpdateStatusType.Downloading:
                        // A Downloading status without a stored job id has no job to reattach, so
                        // it falls back to Idle and a fresh check.
                        if (DownloadJobId == Guid.Empty)
                        {
                            //the update status can staleness, check this as well
                            UpdateStatus = UpdateStatusType.Idle;
                        }
                        break;
                    case UpdateStatusType.BeforeUpdate:
                        //last time BITS calling process did not post back after the update
                        try
                        {
                            // A running version above the recorded previous version shows the
                            // relaunched copy is the new one, so the update counts as done without
                            // reading the copy result.
                            if (new Version(Common.Version) > new Version(Common.PreviousVersion))
                            {
                                UpdateStatus = UpdateStatusType.Updated;
                                PostErrorLog((int)m_UpdateStatus);
                            }
                            else
                            {
                                string contents = string.Empty;
                                // The result file is deleted after reading so the same exit code
                                // is not reported by a later run.
                                if (File.Exists(xcopyResultCodeFile))
                                {
                                    contents = File.ReadAllText(xcopyResultCodeFile);
                                    DeleteFile(xcopyResultCodeFile);
                                }
                                if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("AutoUpdater Xcopy code=" + contents, DebugLog.IndentType.None); }
                                if (contents != string.Empty)
                                {
                                    // Takes the text after the first equals sign; text without one
                                    // makes the index throw, and the catch below logs it and the
                                    // case still ends Idle.
                                    contents = contents.Split('=')[1].Trim();
                                    if (Microsoft.VisualBasic.Information.IsNumeric(contents))
                                    {
                                        int retVal = Convert.ToInt32(contents);
                                        if (retVal == 0)
                                        {
                                            UpdateStatus = UpdateStatusType.Updated;
                                            if (DebugLog.IsDebug)
                                            { 
                                                DebugLog.LogDebugMessage("AutoUpdater Xcopy was successful, but no newer version of warranty checker was downloaded", DebugLog.IndentType.None);
                                            }
                                            PostErrorLog((int)UpdateStatus);
                                        }
                                        else
                                        {
                                            // Encodes the copy's exit code into the reported
                                            // value: with XCopyError at -6 and an exit code of 4,
                                            // -6 * 10 + (-1 * 4) gives -64.
                                            UpdateStatus = UpdateStatusType.XCopyError;
                                            retVal = Convert.ToInt32(m_UpdateStatus) * 10 + (-1 * retVal);
                                            PostErrorLog(retVal);
                                        }
                                    }
                                }
                            }
                            // Only a confirmed update swaps the temporary manifest saved during
                            // the check in for the real one, so a failed update leaves the old
                            // manifest and the same resources are seen as out of date again.
                            if (UpdateStatus == UpdateStatusType.Updated)
                            {
                                //after warranty checker is updated, let the new version update its resources file
                                //by replacing the current one with a temporary one. New version might have new resources 
                                //which will required to be downloaded.
                                if (File.Exists(localHPSFResourcesFile + ".tmp"))
                                {
                                    DeleteFile(localHPSFResourcesFile);
                                    File.Move(localHPSFResourcesFile + ".tmp", localHPSFResourcesFile);
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception in AutoUpdater comparing versions: " + ex.Message, DebugLog.IndentType.None);
                            }
                            ErrorText = ex.Message;
                            PostErrorLog((int)m_UpdateStatus);
                        }
                        // Every outcome of the BeforeUpdate case, including an exception, ends
                        // with the status reset to Idle.
                        UpdateStatus = UpdateStatusType.Idle;
                        break;
                    case UpdateStatusType.Updated:
                        //last time HPSA calling process did not post back after the update - most likely customer missed the
                        // final prompt or maybe this check came right after update happened.
                        UpdateStatus = UpdateStatusType.Idle;
                        break;
                    default:
                        break;
                }
            }
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("AutoUpdater UpdateStatus after processing it: " + this.m_UpdateStatus.ToString(), DebugLog.IndentType.None);
            }
            // Returns early with 100 percent so the caller can go straight to
            // WaitForDownloadAndUpdate and FinalizeUpdate; PreviousVersion is not advanced on this
            // path.
            if (IsDownloadSuccess)
            {
                //if the last time a check found an update, started a download and it finished successfully
                DownloadPercentage = 100;
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: IsDownloadSuccess is true, exiting", DebugLog.IndentType.Outdent);
                }
                return true;
            }
            else
            {
                // True only on the first run after the version changed, because PreviousVersion is
                // set to the current version just below on every run that reaches here.
                if (new Version(Common.Version) > new Version(Common.PreviousVersion))
                {
                    //reset count because the last upgrade was successful either from HPSF or auto update
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Upgrade was successful either from HPSA or auto update. Resetting attempt counter", DebugLog.IndentType.None);
                    }
                    this.DownloadAttempt = 0;
                    DownloadFailurePosted = false;
                }

                // Recording the version here is what makes the version comparisons above and in
                // the BeforeUpdate case detect a change only once.
                Common.PreviousVersion = Common.Version;
                // Stops checking after 20 queued downloads without a version change; the first run
                // past the limit reports DownloadAttemptsMaxedOut once, and later runs return
                // false quietly until a newer version resets the counter.
                if (DownloadAttempt >= 20)
                {
                    if (!DownloadFailurePosted)
                    {
                        UpdateStatus = UpdateStatusType.DownloadAttemptsMaxedOut;
                        PostErrorLog((int)m_UpdateStatus);
                        DownloadFailurePosted = true;
                        UpdateStatus = UpdateStatusType.Idle;
                    }
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: DownloadAttempt=" + 
                            DownloadAttempt.ToString() + ", exiting", DebugLog.IndentType.Outdent);
                    }
                    return false;
                }
            }
            bool updateFound = false;
            resourceDownloadJobs = new List<string>();
            try
            {
                // All three registry keys must exist; otherwise nothing is checked and the method
                // returns false with the status unchanged.
                if (Common.CPSSRegKey != null && Common.HPActiveSupportRegKey != null && Common.HPSFRegKey != null)
                {
                    // Reattaches to a job from an earlier run; if BITS no longer knows the id, the
                    // stored id is cleared and a fresh check follows.
                    Guid jobId = DownloadJobId;
                    if (bcm != null && jobId != Guid.Empty)
                    {
                        try
                        {
                            bcm.GetJob(ref jobId, out downloadJob);
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: Exception in getting job: " + ex.Message, DebugLog.IndentType.None);
                            }
                            downloadJob = null;
                            DownloadJobId = Guid.Empty;
                        }
                    }
                    // A server check runs only when no existing job was reattached; a reattached
                    // job skips the manifest comparison and just resumes.
                    if (downloadJob == null || bcm == null)
                    {
                        UpdateStatus = UpdateStatusType.Checking;
                        string serverLocation = Common.ACServerUpdatesPath;
                        if (serverLocation == string.Empty)
                        {
                            // A configured location takes precedence; otherwise the path is built
                            // from the registry ConfigVersion, raised to 8.0 when it parses lower,
                            // so "7.5" becomes "8.0" while an unparsable value is used as it
                            // stands.
                            string configVersion = (string)Common.HPSFRegKey.GetValue("ConfigVersion", "8.0");
                            double currentVersion = 8.0;
                            if (double.TryParse(configVersion, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out currentVersion))
                            {
                                if (currentVersion < 8.0)
                                {
                                    configVersion = "8.0";
                                }
                            }
                            serverLocation = "https://" + Common.CPSSRegKey.GetValue("ServerName", "updates.example") + "/HPApps/OnlineDiag/ActiveCheck/HPSFCommon/" + configVersion + "/HPSF/";
                        }
                        {
                            // The trailing separator is required because resource file names are
                            // appended directly to this path further on.
                            if (!(serverLocation.EndsWith("/") || serverLocation.EndsWith("\\")))
                                serverLocation = serverLocation + "/";
                            //save the server location in Common
                            if (Common.ACServerUpdatesPath == string.Empty) Common.ACServerUpdatesPath = serverLocation;
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: serverLocation: " + serverLocation, DebugLog.IndentType.None);
                            XmlDocument serverXmlDoc = new XmlDocument();
                            XmlDocument localXmlDoc = new XmlDocument();

                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage(
                                "CheckOrStartUpdateIfAvailable: download and verify HPSSFConfig.cab: " + serverLocation + HPSF_ResourcesFile, DebugLog.IndentType.None);


                            bool downloadFailed = false;
                            AutoUpdateConfig autoUpdateConfig = new AutoUpdateConfig();
                            autoUpdateConfig.ServerLocation = serverLocation;
                            // Tries the server manifest up to three times; a null stream or an
                            // exception moves to the next attempt.
                            for (int i = 1; i <= 3; i++)
                            {
                                try
                                {
                                    System.IO.Stream serverConfigFile = autoUpdateConfig.LoadServerConfigFile();
                                    if (serverConfigFile == null)
                                    {
                                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(
                                            "CheckOrStartUpdateIfAvailable: download and verify HPSSFConfig.cab fail", DebugLog.IndentType.None);
                                        continue;
                                    }
                                    serverXmlDoc.Load(serverConfigFile);
                                    // Despite its name, this flag becomes true once the server XML
                                    // has loaded, which both ends the retry loop and gates the
                                    // comparison below.
                                    downloadFailed = true;
                                }
                                catch (Exception ex)
                                {

                                    ErrorText = ex.Message;
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: error loading server xml:" + ex.Message, DebugLog.IndentType.None);
                                    }

                                }
                                if (downloadFailed) break;
                            }
                            ////do all this work only if we're able to get hold of the server xml to verify updates are needed.
                            if (downloadFailed)
                            {
                                if (File.Exists(localHPSFResourcesFile))
                                {
                                    try
                                    {
                                        localXmlDoc.Load(localHPSFResourcesFile);
                                    }
                                    catch (Exception ex)
                                    {
                                        if (DebugLog.IsDebug)
                                        {
                                            DebugLog.LogDebugMessage("Exception loading localHPSFResourcesFile: " + ex.Message, DebugLog.IndentType.None);
                                        }
                                        ErrorText = ex.Message;
                                    }
                                }
                                if (localXmlDoc.DocumentElement == null)
                                {

                                    //Local HPSF_Resources file from 4.10 does not have an XML document element, so this is required
                                    XmlNode hpsfResourcesNode = Common.AddOrUpdateXmlNode(ref localXmlDoc, "HPSF_Resources", null, localXmlDoc);
                                    Common.AddOrUpdateXmlNode(ref localXmlDoc, "ResourceVersion", "1.0.0.0", hpsfResourcesNode);
                                }
                                foreach (XmlNode aResource in serverXmlDoc.DocumentElement.SelectNodes("Resource"))
                                {
                                    string resourceName = aResource.SelectSingleNode("Name").InnerText;
                                    bool updateLocalCopy = false;
                                    if (resourceName.StartsWith(cabNameCheck))
                                    {
                                        Version serverVersion = new Version(aResource.SelectSingleNode("Version").InnerText);
                                        XmlNode localResource = localXmlDoc.DocumentElement.SelectSingleNode("Resource[Name='" + resourceName + "']");
                                        // A server entry with a VersionCheck element, or with no
                                        // local entry, is compared with the running version;
                                        // otherwise it is compared with the version recorded in
                                        // the local manifest.
                                        if (aResource.SelectSingleNode("VersionCheck") != null)
                                        {
                                            if (serverVersion > new Version(Common.Version)) updateLocalCopy = true;
                                        }
                                        else if (localResource == null)
                                        {
                                            if (serverVersion > new Version(Common.Version)) updateLocalCopy = true;
                                        }
                                        else if (serverVersion > new Version(localResource.SelectSingleNode("Version").InnerText))
                                        {
                                            if (DebugLog.IsDebug)
                                            {
                                                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: " + resourceName + " needs to be downloaded from server", DebugLog.IndentType.None);
                                            }
                                            updateLocalCopy = true;
                                        }
                                        if (updateLocalCopy)
                                        {
                                            if (localResource != null)
                                            {
                                                localXmlDoc.DocumentElement.RemoveChild(localResource);
                                            }
                                            // The server entry replaces the local one in the
                                            // in-memory document, which is saved only as the
                                            // temporary manifest that FinalizeUpdate later reads.
                                            localResource = localXmlDoc.ImportNode(aResource, true);
                                            localXmlDoc.DocumentElement.AppendChild(localResource);
                                        }
                                        if (updateLocalCopy)
                                        {
                                            updateFound = true;
                                            if (!checkOnly)
                                            {
                                                if (bcm != null)
                                                {
                                                    // One BITS job is created for the whole check and
                                                    // every out-of-date cab is added to it; the old
                                                    // progress file is removed first so stale progress
                                                    // is not shown.
                                                    if (downloadJob == null || jobId == Guid.Empty)
                                                    {
                                                        DeleteFile(progressXmlFile);
                                                        if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: Creating download job using BITS", DebugLog.IndentType.None); }
                                                        bcm.CreateJob("Application Update", SydaRo.Utils.BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out jobId, out downloadJob);
                                                        if (downloadJob != null)
                                                        {
                                                            downloadJob.SetPriority(SydaRo.Utils.BG_JOB_PRIORITY.BG_JOB_PRIORITY_HIGH);
                                                            // Asks BITS to wait at least 60 seconds before
                                                            // retrying after a transient error.
                                                            downloadJob.SetMinimumRetryDelay(60);
                                                        }
                                                    }
                                                }
                                                // Without a job the cab is fetched synchronously
                                                // here, and that call sets the Downloading,
                                                // Downloaded or error status itself.
                                                if (downloadJob == null)
                                                {
                                                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage(
                                                        "jobId is empty, need to start direct download here", DebugLog.IndentType.None);
                                                    WebClientDownload(serverLocation + resourceName + ".cab",
                                                    Common.HPSAResourcesPath + "\\" + resourceName + ".cab");

                                                }
                                                else
                                                {
                                                    if (DebugLog.IsDebug)
                                                    {
                                                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: jobid=" + jobId.ToString(), DebugLog.IndentType.None);
                                                    }
                                                    // Stored at once so a run that ends before the job
                                                    // completes can reattach to it next time.
                                                    DownloadJobId = jobId;
                                                    if (DebugLog.IsDebug)
                                                    {
                                                        DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: adding server file, '" +
                                                            serverLocation + resourceName + ".cab" + "' and local file " + Common.HPSAResourcesPath + "\\" +
                                                            resourceName + ".cab", DebugLog.IndentType.None);
                                                    }
                                                    downloadJob.AddFile(serverLocation + resourceName + ".cab",
                                                                                        Common.HPSAResourcesPath + "\\" + resourceName + ".cab");
                                                    // Names are kept so that, if BITS fails, each cab
                                                    // can be fetched again directly.
                                                    resourceDownloadJobs.Add(resourceName);
                                                }
                                                // Counts each queued cab, so one check with two
                                                // out-of-date resources adds two toward the limit of
                                                // 20.
                                                DownloadAttempt++;
                                            }

                                        }
                                    }

                                }
                            }
                            else
                            {
                                // Reported as an error at the end of this method and then reset to
                                // Idle.
                                UpdateStatus = UpdateStatusType.ServerXmlError;
                            }
                            if ((updateFound) && (!checkOnly))
                            {
                                // Saved to the .tmp name only; the real manifest is replaced after
                                // the update succeeds, in the BeforeUpdate case of a later run.
                                localXmlDoc.Save(localHPSFResourcesFile + ".tmp");
                            }
                        }
                    }
                    else if (jobId != Guid.Empty)
                    {
                        // A reattached job counts as a found update without another server check.
                        updateFound = true;
                    }
                    if (updateFound && !checkOnly)
                    {
                        if (downloadJob != null)
                        {
                            bool resumed = false;
                            try
                            {
                                // BITS jobs are created suspended, so nothing transfers until
                                // Resume is called, and a reattached job is resumed the same way.
                                downloadJob.Resume();
                                resumed = true;
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: error resuming job:" + ex.Message, DebugLog.IndentType.None);
                                }
                            }
                            if (resumed)
                            {
                                UpdateStatus = UpdateStatusType.Downloading;
                                // Polls the job every 100 ms on the dispatcher of the calling
                                // thread, so the timer ticks only while that dispatcher runs.
                                progressCheckTimer = new DispatcherTimer();
                                // Set the time interval for checking the progress.
                                progressCheckTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                                progressCheckTimer.Tick += new EventHandler(OnTimerCheck);
                                // And start it 
                                progressCheckTimer.Start();
                            }
                            else
                            {
                                // When resume fails, the job id is dropped and each cab tracked in
                                // this call is downloaded directly; for a job reattached from an
                                // earlier run this list is empty.
                                DownloadJobId = Guid.Empty;
                                foreach (string aResource in resourceDownloadJobs)
                                {
                                    WebClientDownload(Common.ACServerUpdatesPath + aResource + ".cab",
                                        Common.HPSAResourcesPath + "\\" + aResource + ".cab");
                                }
                                DownloadPercentage = 100;
                            }
                        }
                        else
                        {
                            // With no BITS job every cab was already downloaded directly above, so
                            // the wait loop can end at once.
                            DownloadPercentage = 100;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AreUpdatesAvailable: " + ex.Message, DebugLog.IndentType.None);
                }
                ErrorText = ex.Message;
                UpdateStatus = UpdateStatusType.ExceptionInChecking;
            }
            // A check that found nothing returns to Idle rather than leaving Checking stored in
            // the registry.
            if (!updateFound && m_UpdateStatus == UpdateStatusType.Checking)
            {
                UpdateStatus = UpdateStatusType.Idle;
            }
            // Any error set during this check, including ServerXmlError or ExceptionInChecking, is
            // reported once and cleared.
            if ((int)m_UpdateStatus < 0)
            {
                //We have encountered an error during the check
                PostErrorLog((int)m_UpdateStatus);
                UpdateStatus = UpdateStatusType.Idle;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("CheckOrStartUpdateIfAvailable: exiting and returning " + updateFound.ToString(), DebugLog.IndentType.Outdent);
            }
            return (updateFound);
        }
        /// <summary>
        /// Downloads one file synchronously and maps the outcome onto UpdateStatus and
        /// IsDownloadSuccess; it leaves DownloadPercentage alone, so callers set 100 themselves.
        /// </summary>
        private void WebClientDownload(string address, string fileName)
        {
            UpdateStatus = UpdateStatusType.Downloading;
            try
            {
                using (WebClient webClient = new WebClient())
                {
                    webClient.DownloadFile(address, fileName);
                }
                UpdateStatus = UpdateStatusType.Downloaded;
                IsDownloadSuccess = true;
            }
            catch (WebException wex)
            {
                // Only a timeout is told apart; every other WebException becomes DownloadError.
                if (wex.Status == WebExceptionStatus.Timeout)
                {
                    UpdateStatus = UpdateStatusType.DownloadTimedout;
                }
                else
                {
                    UpdateStatus = UpdateStatusType.DownloadError;
                }
                IsDownloadSuccess = false;
                ErrorText = wex.Message;
            }
            catch
            {
                UpdateStatus = UpdateStatusType.DownloadError;
                IsDownloadSuccess = false;
            }
        }
        /// <summary>
        /// Missing files are skipped and delete failures are ignored, so callers can use it for
        /// best-effort cleanup.
        /// </summary>
        private void DeleteFile(string fileName)
        {
            if (File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch { }
            }

        }
        /// <summary>
        /// Handles one tick: a transferred job is completed, a failed job is cancelled and the cabs
        /// are retried directly, and a transferring job updates the percentage; any exception sets
        /// DownloadError and 101 so the wait loop ends.
        /// </summary>
        private void OnTimerCheck(object sender, EventArgs e)
        {
            try
            {
                BG_JOB_STATE state = BG_JOB_STATE.BG_JOB_STATE_QUEUED;
                _BG_JOB_PROGRESS progress = new _BG_JOB_PROGRESS();
                downloadJob.GetState(out state);
                switch (state)
                {
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED:
                        //signals the download has completed
                        IsDownloadSuccess = true;
                        UpdateStatus = UpdateStatusType.Downloaded;
                        try
                        {
                            // BITS makes the transferred files available at their local names only
                            // after Complete.
                            downloadJob.Complete();
                        }
                        catch { }
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_ERROR:
                        try
                        {
                            // Cancelling removes the failed job so it is not reattached on a later
                            // run.
                            downloadJob.Cancel();
                        }
                        catch { }

                        progressCheckTimer.Stop();
                        UpdateStatus = UpdateStatusType.DownloadError;
                        break;
                    case BG_JOB_STATE.BG_JOB_STATE_TRANSFERRING:
                        {
                            downloadJob.GetProgress(out progress);
                            try
                            {
                                // Integer percentage of bytes moved, for example 512 of 2048 bytes
                                // gives 25; an exception from the calculation, such as a zero
                                // total, is logged and the previous percentage stays.
                                DownloadPercentage = (int)((progress.BytesTransferred * 100) / progress.BytesTotal);
                            }
                            catch (Exception ex)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Exception calculating percentage: " + ex.Message, DebugLog.IndentType.None);
                                }
                            }
                        }
                        break;
                }
                // Both end states clear the job, its stored id and the timer and set 100 percent,
                // which releases WaitForDownloadAndUpdate.
                if (state == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED || state == BG_JOB_STATE.BG_JOB_STATE_ERROR)
                {
                    // After a BITS error each cab queued in this process is fetched directly, and
                    // WebClientDownload replaces the DownloadError status with its own result.
                    if (UpdateStatus == UpdateStatusType.DownloadError && resourceDownloadJobs != null)
                    {
                        foreach (string aResource in resourceDownloadJobs)
                        {
                            WebClientDownload(Common.ACServerUpdatesPath + aResource + ".cab",
                                Common.HPSAResourcesPath + "\\" + aResource + ".cab");
                        }
                    }
                    downloadJob = null;
                    DownloadJobId = Guid.Empty;
                    progressCheckTimer.Stop();
                    progressCheckTimer = null;
                    DownloadPercentage = 100;
                }
                // Runs on every tick, so the progress file also records the final state after the
                // job ends.
                UpdateProgressXmlFile();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in OnTimerCheck: " + ex.Message, DebugLog.IndentType.None);
                }
                ErrorText = ex.Message;
                // 101 is above the 100 that WaitForDownloadAndUpdate waits for, so the loop stops
                // and its log reports an error rather than completion.
                DownloadPercentage = 101;
                UpdateStatus = UpdateStatusType.DownloadError;
            }
        }
        /// <summary>
        /// Creates the progress file with a ResourceDownloadProgress root on first use, then
        /// updates Status, Progress and ErrorText under it; any failure is ignored.
        /// </summary>
        private void UpdateProgressXmlFile()
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlNode root = null;
            try
            {
                if (File.Exists(progressXmlFile))
                {
                    xmlDoc.Load(progressXmlFile);
                    root = xmlDoc.DocumentElement;
                }
                else
                {
                    root = Common.AddOrUpdateXmlNode(ref xmlDoc, "ResourceDownloadProgress", null, xmlDoc);
                }
                if (root != null)
                {
                    Common.AddOrUpdateXmlNode(ref xmlDoc, "Status", Convert.ToInt32(m_UpdateStatus).ToString(), root);
                    Common.AddOrUpdateXmlNode(ref xmlDoc, "Progress", m_DownloadPercentage.ToString(), root);
                    Common.AddOrUpdateXmlNode(ref xmlDoc, "ErrorText", ErrorText, root);
                }
                xmlDoc.Save(progressXmlFile);
            }
            catch { }
        }
        /// <summary>
        /// Blocks in one-second steps until the download reports at least 100 percent, at most
        /// 10,800 seconds, which is three hours; success finalizes the update and ends the process,
        /// failure leaves a status to report.
        /// </summary>
        public void WaitForDownloadAndUpdate()
        {
            int seconds = 0;
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Waiting for download to complete...", DebugLog.IndentType.None);
            while (DownloadPercentage < 100)
            {
                //wait for 1 second
                Common.yieldedDelay(1000);
                seconds++;
                //wait for 3 hrs
                if (seconds >= 10800) break;
            }
            Common.yieldedDelay(5000);
            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage((DownloadPercentage == 100 ? "Download " + (IsDownloadSuccess ? "complete, proceeding with finalizing updates..." : "errored out") :
                    (seconds >= 10800 ? "Waiting timed out after 3 hours" : " errored out")), DebugLog.IndentType.None);
            // Environment.Exit runs whatever FinalizeUpdate returned, so the shell copy it started
            // can proceed without this process running.
            if (IsDownloadSuccess)
            {
                FinalizeUpdate();
                PostErrorLog((int)m_UpdateStatus);
                //not likely we will get here because the setup will be killing this process when it calls
                UpdateStatus = UpdateStatusType.Idle;
                // UpdateFiles' shell waits five seconds before copying, which gives this process
                // time to reach this exit.
                Environment.Exit(0);
            }
            else
            {
                // A failure that already set a negative status keeps it; only a wait that ended
                // without one is recorded as DownloadTimedout.
                if ((int)m_UpdateStatus >= 0)
                {
                    if (DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Download timed out after 3 hours", DebugLog.IndentType.None);
                    UpdateStatus = UpdateStatusType.DownloadTimedout;
                }
                // When offline the negative status stays in the registry, and the next online
                // CheckOrStartUpdateIfAvailable reports it and resets it.
                if (ConnectivityCheck.isInternetConnected(null))
                {
                    PostErrorLog((int)m_UpdateStatus);
                    UpdateStatus = UpdateStatusType.Idle;
                }
            }
        }
        /// <summary>
        /// Reads the temporary manifest saved by the check, verifies each downloaded cab's
        /// signature, extracts them into a temp folder and starts the copy; failures set a negative
        /// UpdateStatus and ErrorText instead of throwing.
        /// </summary>
        public void FinalizeUpdate()
        {
            // Download complete - unzip the new files into a temp directory and start the update process

            string updateTempPath = Common.ProgramFilesPath + "\\MellaDor\\IXVEVO Support Framework\\Resources\\Temp\\" + Common.AppProductName;
            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("FinalizeUpdate: extracting cab files to temp folder " + updateTempPath, DebugLog.IndentType.None);
            bool extractSuccess = false;
            try
            {
                // The temporary manifest lists the resources that were out of date; without it
                // nothing is extracted and the else branch records the missing file.
                if (File.Exists(localHPSFResourcesFile + ".tmp"))
                {
                    XmlDocument localXmlDoc = new XmlDocument();
                    localXmlDoc.Load(localHPSFResourcesFile + ".tmp");
                    bool isSigned = true;
                    Microsoft.VisualBasic.Collection strCabFilesToExtract = new Microsoft.VisualBasic.Collection();
                    foreach (XmlNode aResource in localXmlDoc.DocumentElement.SelectNodes("Resource"))
                    {
                        string resourceName = aResource.SelectSingleNode("Name").InnerText;
                        if (resourceName.StartsWith(cabNameCheck))
                        {
                            string cabPath = Common.HPSAResourcesPath + "\\" + resourceName + ".cab";
                            if (File.Exists(cabPath))
                            {
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Validating signaure for " + cabPath, DebugLog.IndentType.None);
                                // After the first cab fails verification, the rest are deleted
                                // without checking; cabs verified before the failure stay on disk
                                // but are not extracted.
                                if (isSigned)
                                {
                                    if (WinTrust.VerifyHPSignature(cabPath))
                                    {
                                        //can't call extract all at once because all the packages don't belong under a root folder
                                        strCabFilesToExtract.Add(cabPath, null, null, null);
                                    }
                                    else
                                    {
                                        isSigned = false;
                                        UpdateStatus = UpdateStatusType.CertificateError;
                                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage(
                                            "FinalizeUpdate: downloaded file has invalid or no certificate", DebugLog.IndentType.None);
                                        DeleteFile(cabPath);
                                    }
                                }
                                else
                                {
                                    //it servers no purpose to keep downloading all the cab files now
                                    //so just delete the unverified cab files
                                    DeleteFile(cabPath);
                                }
                            }
                        }
                    }
                    if (isSigned)
                    {
                        // Extracts in manifest order and stops at the first failure, leaving
                        // extractSuccess false.
                        foreach (string cabPath in strCabFilesToExtract)
                        {
                            if (DebugLog.IsDebug) DebugLog.LogDebugMessage("FinalizeUpdate: extracting " + cabPath, DebugLog.IndentType.None);
                            if (UnzipResource(cabPath, updateTempPath))
                            {
                                extractSuccess = true;
                            }
                            else
                            {
                                // One failed cab stops the update, so no partial set is copied.
                                extractSuccess = false;
                                UpdateStatus = UpdateStatusType.ExtractFailed;
                                if (DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("FinalizeUpdate: Extract returned false", DebugLog.IndentType.None);
                                break;
                            }
                        }
                    }
                    strCabFilesToExtract = null;
                }
                else
                {
                    ErrorText = HPSF_ResourcesFile + ".tmp" + " was not found";
                }
                // False both after a failure and when no matching cab was found on disk.
                if (extractSuccess)
                {
                    //now call the update script to do the update
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("FinalizeUpdate: Calling UpdateFiles", DebugLog.IndentType.None);
                    // Stored before the copy starts so the next run, in the BeforeUpdate case, can
                    // tell whether the relaunched program is the new version.
                    UpdateStatus = UpdateStatusType.BeforeUpdate;
                    string startProcList = Common.AppProductName + ".exe;";
                    // The quoted path of this assembly plus the current arguments becomes the last
                    // argument of UpdateFiles, the command started after the copy.
                    string relaunchCmd =
                        "\"" + Assembly.GetExecutingAssembly().Location + "\" " + CommandLineOptions.AllArgs;

                    DeleteFile(progressXmlFile);
                    UpdateFiles(startProcList, updateTempPath, Common.HPSAResourcesPath, relaunchCmd);
                }
                else
                {
                    // Update status type should have already been indicated by one of the earlier failures
                    if (ErrorText == string.Empty)
                        ErrorText = "no cab file present to update";
                    // A run that found no cab to extract ends with UpdateTimedout; a negative
                    // status from an earlier step is kept.
                    if ((int)m_UpdateStatus >= 0)
                        UpdateStatus = UpdateStatusType.UpdateTimedout;
                }
            }
            catch (Exception ex)
            {
                // The progress file is removed so stale download progress is not shown after the
                // failure.
                DeleteFile(progressXmlFile);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception while extracting in FinalizeUpdate: " + ex.Message, DebugLog.IndentType.None);
                }
                ErrorText = ex.Message;
                UpdateStatus = UpdateStatusType.ExceptionInExtraction;
            }
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Returns true only when the unzip tool at Common.UnzipPath passes signature verification,
        /// the argument string passes validation and the tool exits in time with code 0; every
        /// other case, including an exception, returns false.
        /// </summary>
        private bool UnzipResource(string cabPath, string destination)
        {
            try
            {
                if (!(WinTrust.VerifyHPSignature(Common.UnzipPath)))
                    return (false);
                else
                {
                    // -qq runs the tool quietly and -d names the destination folder.
                    string arg = "-qq \"" + cabPath + "\" -d \"" + destination + "\"";

                    if (!FieldValidator.IsValidCommandLineArgs(arg))
                        return false;

                    // The result is whether the tool exits within 5 * 60 * 1000 = 300,000 ms,
                    // which is five minutes, with exit code 0.
                    using (Process unzip = Process.Start(
                        new ProcessStartInfo(Common.UnzipPath)
                        {
                            WindowStyle = ProcessWindowStyle.Hidden, Arguments = arg
                        }))
                    {
                        return (unzip.WaitForExit(5 * 60 * 1000) && unzip.ExitCode == 0);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UnzipResource: " + ex.Message, DebugLog.IndentType.None);
                }
                ErrorText = ex.Message;
            }
            return (false);
        }
        /// <summary>
        /// Starts a hidden cmd.exe that waits five seconds, copies the extracted tree over the
        /// destination, removes the temp folder and starts the given command; it returns true as
        /// soon as the shell starts, not when the copy finishes.
        /// </summary>
        public bool UpdateFiles(string hitList,
            string sourceFolder, string destinationFolder, string startProcList)
        {
            try
            {
                Thread.Sleep(200);
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("=============Just about to perform auto update and resume with new version===================\r\n", DebugLog.IndentType.None);
                }
                string cmdFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "cmd.exe");
                // choice with /D Y /T 5 waits five seconds and then answers Y; xcopy /S /Y /I
                // copies subfolders, overwrites without asking and treats the destination as a
                // folder; each step joined by & runs even if the one before fails.
                string arguments = string.Format(@"/C choice /C Y /N /D Y /T 5 & xcopy ""{0}\*.*"" ""{1}"" /S /Y /I & RD /Q /S ""{2}"" & start """" " + startProcList, sourceFolder, destinationFolder, sourceFolder);
                Process.Start(new ProcessStartInfo()
                {
                    FileName = cmdFile,
                    Arguments = arguments,
                    UseShellExecute = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                });
                return true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in UpdateFiles: " + ex.Message, DebugLog.IndentType.None);
                }
                ErrorText = ex.Message;
                UpdateStatus = UpdateStatusType.ExceptionInUpdating;
            }
            return false;
        }

        public void PostErrorLog(int statusCode)
        {
        }

        /// <summary>
        /// Expects param to be an int array holding the status code and the attempt number; it
        /// sends them with version, product line and country code as query values in one request
        /// with a 10-second timeout and ignores every error.
        /// </summary>
        private void PosterRoutine(object param)
        {
            string err = this.ErrorText;
            int statusCode = ((int[])param)[0];
            int attempt = ((int[])param)[1];
            string errorUrl = (Common.LogServerUrl == string.Empty ? 
                "http://updatelog.example/status/WCUpdate.html" : Common.LogServerUrl);
            string errToSend = string.Empty;
            int tMax = 80;
            try
            {

                // Long messages are cut to 80 characters, so a 120-character message sends only
                // its first 80.
                if (err.Length > tMax)
                {
                    errToSend = err.Substring(0, tMax);
                }
                else
                {
                    errToSend = err;
                }
                if (errToSend != string.Empty)
                    errToSend = "&ErrorText=" + errToSend;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(errorUrl + "?" +
                    "pl=" + SystemInfo.GetPCProductLine() +
                    "&cc=" + SystemInfo.CountryCode +
                    "&from=" + Common.PreviousVersion +
                    "&to=" + Common.Version +
                    "&attempt=" + attempt.ToString() +
                    "&statusCode=" + statusCode.ToString() +
                    errToSend +
                    "&end");
                request.Timeout = 10000;
                request.GetResponse();
            }
            catch { }
        }
        private bool disposedValue = false;		// To detect redundant calls
        /// <summary>
        /// Releases both COM references on the explicit and the finalizer path alike, since
        /// disposing is not checked; the flag makes a second call do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (downloadJob != null)
                {
                    Marshal.ReleaseComObject(downloadJob);
                    downloadJob = null;
                }
                if (bcm != null)
                {
                    Marshal.ReleaseComObject(bcm);
                    bcm = null;
                }
            }
            // Set after the release so Dispose followed by finalization releases each COM object
            // only once.
            disposedValue = true;
        }
        /// <summary>
        /// Covers instances that are never disposed, so the BITS COM objects are still released.
        /// </summary>
        ~AutoUpdater()
        {
            Dispose(false);
        }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Suppressing finalization after the release prevents a second pass from the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
