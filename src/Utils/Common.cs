/*
 * Holds process-wide settings and helpers for a WPF warranty-checking app, all as static members
 * of one class. SetRegKeyPaths must run first: it finds the support framework install through HKLM
 * registry keys and executable files, derives install, resource and data paths, opens the warranty
 * registry keys, and loads saved flags into private fields. The static properties then read those
 * fields and write changes back to the same keys, several without null checks, so they depend on
 * that setup. Other members remove scheduled tasks, fill product, offer and warranty user controls
 * from product models, and build images and formatted text runs for the UI.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;

namespace SydaRo.Utils {
    public class Common {
        /// <summary>
        /// Registry path and key for the app's own settings. SetRegKeyPaths opens the key for
        /// writing and creates it only when asked. Until then it is null, and setters such as
        /// ShowWarrantyOffers, IsRDCSessionCodePosted and AllowRDPForScan, which skip the null
        /// check, would throw.
        /// </summary>
        public static string WarrantyCheckerRegKeyPath = null;
        public static RegistryKey WarrantyCheckerRegKey = null;
        public static String HPWSDVersion = "0.0.0.0";
        public static String HPSAVersion = "0.0.0.0";
        public static RegistryKey HPActiveSupportRegKey = null;
        public static RegistryKey HPSFRegKey = null;
        public static RegistryKey CPSSRegKey = null;
        public static string HPSAPath;
        public static string HPWSDPath;
        public static string HPSAResourcesPath;
        /// <summary>
        /// Full path to unzip.exe. It is set only in the HPSA 8 branch of SetRegKeyPaths, so it
        /// stays null otherwise.
        /// </summary>
        public static string UnzipPath = null;
        public static RegistryKey HPSFWarrantyRegKey;
        /// <summary>
        /// SetRegKeyPaths points PCRegKey and DevicesRegKey at the same "Devices" subkey object, so
        /// a write through either one lands in the same key.
        /// </summary>
        public static RegistryKey PCRegKey;
        public static RegistryKey DevicesRegKey;
        public static string AppProductName = "SydaRo";
        public static string WarrantyDataFolder;
        public static string ProductImagesFolder = string.Empty;
        public static App AppInstance;
        public static bool IsSimulatedForSampleUI;
        public static string ACServerUpdatesPath = string.Empty;
        public static string LogServerUrl = string.Empty;
        /// <summary>
        /// Makes sure the startup banner is logged only on the first SetRegKeyPaths call, even when
        /// the method runs again for another app name.
        /// </summary>
        private static bool isFirstSetRegKeyPaths = true;

        internal static readonly string VelvitoCalmelix = "Velvito-Calmelix";

        /// <summary>
        /// Gives the company folder segment used in ProductImagesFolder and WarrantyDataFolder. It
        /// picks between the two names depending on IsHPSA9OrHigher.
        /// </summary>
        internal static string CompanyName {
            get  { return IsHPSA9OrHigher ? "IXVEVO" : VelvitoCalmelix; }
        }
        
        /// <summary>
        /// Treats the OS as 64-bit when notepad.exe exists under Windows\syswow64 on the system
        /// drive root. For example, with a system directory on C:, the path checked is
        /// C:\Windows\syswow64\notepad.exe.
        /// </summary>
        public static bool Is64BitSystem {
            get { return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"Windows\syswow64\notepad.exe"); }
        }

        public static bool Is64BitProcess {
            get {
                bool is64BitProcess = false;
                // A pointer is 8 bytes only in a 64-bit process, so IntPtr.Size tells the process
                // bitness regardless of the OS.
                if (IntPtr.Size == 8) {
                    is64BitProcess = true;
                }
                return is64BitProcess;
            }
        }

        /// <summary>
        /// Returns the 32-bit Program Files folder on a 64-bit OS, and the normal one on a 32-bit
        /// OS. A 32-bit process on 64-bit Windows already gets the "(x86)" folder, so that value is
        /// used as is. A 64-bit process gets the plain folder, so " (x86)" is added: "C:\Program
        /// Files" becomes "C:\Program Files (x86)".
        /// </summary>
        public static string ProgramFilesPath {
            get {
                string programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string toReturn;
                if (Is64BitSystem) {
                    if (programFilesPath.EndsWith("(x86)")) {
                        toReturn = programFilesPath;
                    }
                    else {
                        toReturn = programFilesPath + (Is64BitProcess ? " (x86)" : "");
                    }
                }
                else {
                    toReturn = programFilesPath;
                }
                return toReturn;
            }
        }

        /// <summary>
        /// Builds the scheduled task name. With no product, or one that is not an attached product,
        /// the name is "WarrantyChecker". An attached product with serial ABC gives
        /// "WarrantyChecker_ABC", and WarrantyBackupTaskName turns that into
        /// "WarrantyChecker_ABC_backup".
        /// </summary>
        public static string WarrantyTaskName(Models.GenericProductBase product = null) {
            string taskName = "WarrantyChecker";
            if (product != null && product.IsAttachedProduct) {
                taskName += "_" + product.SerialNumber;
            }
            return taskName;
        }
        public static string WarrantyBackupTaskName(Models.GenericProductBase product) { 
            return WarrantyTaskName(product) + "_backup"; 
        }
        /// <summary>
        /// Gives the command-line switch for a product's task: "/ForDevice:&lt;serial&gt;" for
        /// attached products and an empty string otherwise. Unlike WarrantyTaskName, a null product
        /// is not accepted here.
        /// </summary>
        public static string WarrantyTaskSwitch(Models.GenericProductBase product) {
            string taskSwitch = string.Empty;
            if (product.IsAttachedProduct) {
                taskSwitch += "/ForDevice:" + product.SerialNumber;
            }
            return taskSwitch;
        }
        
        public static String AppPath;

        /// <summary>
        /// Uses the built-in redirector address unless the warranty key has a non-empty
        /// "Redirector" value, which then replaces it entirely.
        /// </summary>
        public static string RedirectorURL {
            get {
                string url = "https://redirector.example/Common/cpcRedirectorPage.asp?";
                if (WarrantyCheckerRegKey != null) {
                    String value = (String)WarrantyCheckerRegKey.GetValue("Redirector", String.Empty);
                    if (value != String.Empty) {
                        url = value;
                    }
                }
                return url;
            }
        }

        /// <summary>
        /// Any stored "Optin" value other than "0" reads as opted in, so "1" and any other text
        /// both give true. With no warranty key, or a missing value (which falls back to "0"), the
        /// result is false.
        /// </summary>
        public static bool OptedIn {
            get {
                bool optIn = false;
                if (HPSFWarrantyRegKey != null) {
                    object value = HPSFWarrantyRegKey.GetValue("Optin", "0");
                    if (value == null)
                        return false;
                    else
                        optIn = (value.ToString() == "0" ? false : true);
                }
                return optIn;
            }
            set {
                SetOptIn(value);
            }
        }

        /// <summary>
        /// Stores "1" or "0" and flushes so other processes see the change at once. Write failures
        /// are swallowed by the inner catch, so setting OptedIn never throws and may silently fail
        /// to persist.
        /// </summary>
        static void SetOptIn(Boolean value) {
            try {
                if (HPSFWarrantyRegKey != null) {
                    try {
                        HPSFWarrantyRegKey.SetValue("Optin", value ? "1" : "0");
                        HPSFWarrantyRegKey.Flush();
                    }
                    catch { }
                }
            }
            catch(Exception e) {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception setting Optin registry key:" + e.Message, DebugLog.IndentType.None);
            }
        }

        /// <summary>
        /// Filled only by SetRegKeyPaths, from the HPHC "Install" value or the opt-in ini file, and
        /// read-only from outside.
        /// </summary>
        private static bool m_IsUpdatesOptedIn = false;
        public static bool IsUpdatesOptedIn {
            get {
               return m_IsUpdatesOptedIn;
            }
        }

        /// <summary>
        /// Deletes the backup device scan task and then the main one, and stores
        /// IsWeeklyScanEnabled as False so the registry matches the removed tasks.
        /// </summary>
        public static void RemoveDeviceScanTasks() {
            TaskCreator.RemoveTask(Common.DeviceScanBackupTaskName);
            TaskCreator.RemoveTask(Common.DeviceScanTaskName);
            IsWeeklyScanEnabled = false;
        }

        /// <summary>
        /// Removes the device scan tasks and every attached device's tasks but keeps the PC's own
        /// warranty tasks, because includingPCWarrantyTasks is false. AppInstance must already be
        /// set by SetRegKeyPaths.
        /// </summary>
        public static void RemoveR6Tasks() {
            RemoveDeviceScanTasks();
            RemoveAllTasks(AppInstance.ComputerProductInst, false);
        }

        /// <summary>
        /// Every entry in AttachedProducts is cast to AttachedDevice before its tasks are removed.
        /// The PC's tasks are removed only when includingPCWarrantyTasks is true. A null computer
        /// does nothing.
        /// </summary>
        public static void RemoveAllTasks(Models.ComputerProduct computerInst, bool includingPCWarrantyTasks) {
            if (computerInst != null) {
                foreach (object item in computerInst.AttachedProducts) {
                    ((Models.AttachedDevice)item).RemoveTasks();
                }
                if (includingPCWarrantyTasks) {
                    computerInst.RemoveTasks();
                }
            }
        }

        private static bool m_ShowWarrantyOffers = true;
        public static bool ShowWarrantyOffers {
            get {
                return m_ShowWarrantyOffers;
            }
            // Writes "True" or "False" to the registry, the form SetRegKeyPaths later reads back
            // with Convert.ToBoolean. Turning offers off removes all tasks, including the PC
            // warranty tasks, and disables the weekly scan. Turning them on does not recreate any
            // task.
            set {
                m_ShowWarrantyOffers = value;
                WarrantyCheckerRegKey.SetValue("ShowWarrantyOffers", value.ToString());
                if (!m_ShowWarrantyOffers) {
                    if (AppInstance != null && AppInstance.ComputerProductInst != null) {
                        RemoveAllTasks(AppInstance.ComputerProductInst, true);
                    }
                    IsWeeklyScanEnabled = false;
                }
            }
        }

        private static bool m_KillR6Offers = false;
        /// <summary>
        /// Read-only copy of the registry "KillR6Offers" value, loaded by SetRegKeyPaths. It
        /// defaults to false.
        /// </summary>
        public static bool KillR6Offers {
            get { 
                return m_KillR6Offers;
            }
        }

        private static bool m_KillGetDevices = false;
        /// <summary>
        /// Unlike most flags here, the setter only changes memory and does not write to the
        /// registry. Setting it true makes IsWeeklyScanAllowed return false.
        /// </summary>
        public static bool KillGetDevices { 
            get { 
                return m_KillGetDevices; 
            } 
            set {
                m_KillGetDevices = value;
            }
        }

        private static bool m_NotifyServiceOffers = true;
        /// <summary>
        /// Loaded from the HPSF key by SetRegKeyPaths. Like KillGetDevices, assigning it changes
        /// only the in-memory value.
        /// </summary>
        public static bool NotifyServiceOffers {
            get { 
                return m_NotifyServiceOffers; 
            }
            set {
                m_NotifyServiceOffers = value;
            }
        }

        private static bool m_IsInstalled = false;
        /// <summary>
        /// The setter stores the value as "Install" in the warranty key, which SetRegKeyPaths reads
        /// back as m_IsInstalled.
        /// </summary>
        public static bool IsInstalled {
            get { 
                return m_IsInstalled; 
            }
            set {
                m_IsInstalled = value;
                if (WarrantyCheckerRegKey != null) {
                    WarrantyCheckerRegKey.SetValue("Install", value.ToString());
                }
            }
        }

        private static bool m_IsWeeklyScanEnabled = false;
        /// <summary>
        /// The stored "IsWeeklyScanEnabled" value is reset to False at startup when no device scan
        /// task exists. This keeps the flag from claiming a scan that Task Scheduler no longer
        /// holds.
        /// </summary>
        public static bool IsWeeklyScanEnabled {
            get {
                return m_IsWeeklyScanEnabled;
            }
            set {
                m_IsWeeklyScanEnabled = value;
                if (WarrantyCheckerRegKey != null) {
                    WarrantyCheckerRegKey.SetValue("IsWeeklyScanEnabled", value.ToString());
                }
            }
        }

        /// <summary>
        /// Scans are allowed unless KillGetDevices is set. On a non-IXVEVO machine, the country
        /// must not be in the non-IXVEVO exclusion list. On an IXVEVO machine, the country must
        /// be an R6 country.
        /// </summary>
        public static bool IsWeeklyScanAllowed() {
            // On a machine where IsHPMachine is true, the first alternative is false whatever the
            // exclusion list says, so only IsCountryForR6 decides. On other machines only the
            // exclusion list matters.
            return ( 
                !KillGetDevices && 
                ( 
                    ( !(Models.ComputerProduct.IsHPMachine || Models.ProductConfig.IsCountryForR6ExcludedForNonHP()) ) ||
                    ( (Models.ComputerProduct.IsHPMachine && Models.ProductConfig.IsCountryForR6()) ) 
                ) 
            );
        }

        private static String m_CurrentDeviceScanTask { get; set; }
        /// <summary>
        /// Stores the value as-is under "CurrentDeviceScanTask". It is read back at startup with an
        /// empty-string default.
        /// </summary>
        public static String CurrentDeviceScanTask {
            get {
                return m_CurrentDeviceScanTask;
            }
            set {
                m_CurrentDeviceScanTask = value;
                if (WarrantyCheckerRegKey != null) {
                    WarrantyCheckerRegKey.SetValue("CurrentDeviceScanTask", value);
                }
            }
        }

        private static string m_Version;
        /// <summary>
        /// Writes to the "Version" value. SetRegKeyPaths sets it through this setter only for the
        /// main app, so other apps read the stored version without changing it.
        /// </summary>
        public static string Version {
            get {
                return m_Version;
            }
            set {
                m_Version = value;
                if (WarrantyCheckerRegKey != null) {
                    WarrantyCheckerRegKey.SetValue("Version", value);
                }
            }
        }

        private static string m_PreviousVersion;
        public static string PreviousVersion {
            get {
                return m_PreviousVersion;
            }
            set {
                m_PreviousVersion = value;
                if (WarrantyCheckerRegKey != null) {
                    WarrantyCheckerRegKey.SetValue("PreviousVersion", value);
                }
            }
        }

        /// <summary>
        /// An empty string deletes the "SavedTimeForSimulation" value, so the getter's String.Empty
        /// default comes back. Any other text is stored. Both paths flush at once.
        /// </summary>
        public static string SavedTimeForSimulation {
            get {
                return (string)WarrantyCheckerRegKey.GetValue("SavedTimeForSimulation", String.Empty);
            }
            set {
                if (value == String.Empty)
                    WarrantyCheckerRegKey.DeleteValue("SavedTimeForSimulation", false);
                else
                    WarrantyCheckerRegKey.SetValue("SavedTimeForSimulation", value);
                WarrantyCheckerRegKey.Flush();
            }
        }

        /// <summary>
        /// True is stored through SetValue with a bool, which the registry keeps as the string
        /// "True". False deletes the value, so the getter falls back to "False".
        /// </summary>
        public static bool TimeLockForHPWSD {
            get {
                return Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("TimeLockForHPWSD", "False"));
            }
            set {
                if (value)
                    WarrantyCheckerRegKey.SetValue("TimeLockForHPWSD", value);
                else
                    WarrantyCheckerRegKey.DeleteValue("TimeLockForHPWSD", false);
                WarrantyCheckerRegKey.Flush();
            }
        }

        /// <summary>
        /// Same store-or-delete pattern as TimeLockForHPWSD: only a true value is kept in the
        /// registry. Unlike that property, this one also keeps an in-memory copy, loaded by
        /// SetRegKeyPaths.
        /// </summary>
        public static bool AllowRDPForScan {
            get {
                return m_AllowRDPForScan;
            }
            set {
                m_AllowRDPForScan = value;
                if (value) {
                    WarrantyCheckerRegKey.SetValue("AllowRDPForScan", value);
                }else{
                    WarrantyCheckerRegKey.DeleteValue("AllowRDPForScan", false);
                }
            }
        }

        private static bool m_AllowRDPForScan = false;

        public static bool IsRDCSessionCodePosted {
            get {
                return m_IsRDCSessionCodePosted;
            }
            set {
                m_IsRDCSessionCodePosted = value;
                WarrantyCheckerRegKey.SetValue("IsRDCSessionCodePosted", value.ToString());
            }
        }
        private static bool m_IsRDCSessionCodePosted = false;

        /// <summary>
        /// The getter gives false when the warranty key is not open. The setter deletes the value
        /// for false and writes "True" for true, then flushes. SimulatePCUpgrade below follows the
        /// same pattern.
        /// </summary>
        public static bool SimulateR6 {
            get {
                return WarrantyCheckerRegKey != null && Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("SimulateR6", "False"));
            }
            set {
                if (!value)
                    WarrantyCheckerRegKey.DeleteValue("SimulateR6", false);
                else
                    WarrantyCheckerRegKey.SetValue("SimulateR6", "True");
                WarrantyCheckerRegKey.Flush();
            }
        }

        public static bool SimulatePCUpgrade {
            get {
                return WarrantyCheckerRegKey != null && Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("SimulatePCUpgrade", "False"));
            }
            set {
                if (!value)
                    WarrantyCheckerRegKey.DeleteValue("SimulatePCUpgrade", false);
                else
                    WarrantyCheckerRegKey.SetValue("SimulatePCUpgrade", "True");
                WarrantyCheckerRegKey.Flush();
            }
        }

        /// <summary>
        /// Task name and switch for the device scan. The two names are the ones
        /// RemoveDeviceScanTasks deletes, and the first is the one SetRegKeyPaths looks up to check
        /// that the weekly scan really exists.
        /// </summary>
        public const string DeviceScanTaskName = "WarrantyChecker_DeviceScan";
        public const string DeviceScanBackupTaskName = "WarrantyChecker_DeviceScan_backup";
        public const string DeviceScanSwitch = "/DeviceScanR6";

        private static bool m_IsHPSA8 = false;
        public static bool IsHPSA8 {
            get {
                return m_IsHPSA8;
            }
            set {
                m_IsHPSA8 = value;
            }
        }
        static bool m_IsHPSA9OrHigher = true;
        /// <summary>
        /// The getter returns true without reading m_IsHPSA9OrHigher. That field is read directly
        /// by IsExePathValid and is set from the detected version in SetRegKeyPaths. Setting the
        /// property to true also clears IsHPSA8.
        /// </summary>
        public static bool IsHPSA9OrHigher {
            get {
                return true;
            }
            set {
                m_IsHPSA9OrHigher = value;
                if (value) {
                    IsHPSA8 = false;
                }
            }
        }

        public static bool UseOSWSD {
            get {
                return true;
            }
        }

        public static bool UseOSWSDFullSN {
            get {
                return true;
            }
        }

        /// <summary>
        /// Must run before most other members: it sets AppInstance, starts DebugLog, finds the
        /// install, opens the registry keys and loads the stored flags. It returns false when
        /// HPWSD.exe is missing or the exe path check fails. In either case the keys and settings
        /// opened later in the method stay as they were. If the warranty key cannot be opened or
        /// created, the in-memory defaults stay and the method still goes on to the HPSF keys and
        /// returns true.
        /// </summary>
        public static Boolean SetRegKeyPaths(Boolean createWcKey, string appName = "", bool clearLogs = false) {
            AppInstance = (App)Application.Current;
            DebugLog.Init(appName == String.Empty ? AppProductName : appName, clearLogs);
            if (isFirstSetRegKeyPaths) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("============Begin " + (appName == String.Empty ? AppProductName : appName) + " v" + System.Windows.Forms.Application.ProductVersion.ToString() + "============", DebugLog.IndentType.None);
                }
            }
            isFirstSetRegKeyPaths = false;

            if (DebugLog.IsDebug) {
                DebugLog.LogDebugMessage("Setting registry paths and file path variables", DebugLog.IndentType.None);
            }
            // First tries the newer registry location. The install counts as present there only
            // when the key exists and HPSF.exe is found under its "Path" value, or under the
            // default Program Files folder when "Path" is empty.
            string hpsaRegKeyPath = @"Software\Velvito-Calmelix\HPActiveSupport\";
            try {
                string hpsaVersion = String.Empty;
                HPActiveSupportRegKey = Registry.LocalMachine.OpenSubKey(hpsaRegKeyPath, true);
                bool bCheckForOldKey = false;
                if (HPActiveSupportRegKey == null) {
                    bCheckForOldKey = true;
                } else {
                    string fileToCheck = String.Empty;
                    HPSAPath = Convert.ToString(HPActiveSupportRegKey.GetValue("Path", ""));
                    if (String.IsNullOrEmpty(HPSAPath)) {
                        HPSAPath = String.Concat(ProgramFilesPath, @"\Hewlett-Calmelix\IXVEVO Support Framework\");
                    }

                    fileToCheck = HPSAPath + "HPSF.exe";
                    if (!File.Exists(fileToCheck)) {
                        bCheckForOldKey = true;
                    } else {
                        hpsaVersion = GetFileVersion(fileToCheck);
                    }
                }

                if (bCheckForOldKey) {
                    hpsaRegKeyPath = @"Software\IXVEVO\HPActiveSupport\";
                    HPActiveSupportRegKey = Registry.LocalMachine.OpenSubKey(hpsaRegKeyPath, true);
                    hpsaVersion = "9.6.0.0";
                }

                HPSAVersion = (String)HPActiveSupportRegKey.GetValue("Version", hpsaVersion);
                try {
                    m_IsHPSA9OrHigher = new System.Version(HPSAVersion) >= new System.Version("9.0.0.0");
                    m_IsHPSA8 = !m_IsHPSA9OrHigher && new System.Version(HPSAVersion) >= new System.Version("8.0.0.0");
                } catch { }

                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("IsHPSA9OrHigher:" + IsHPSA9OrHigher.ToString(), DebugLog.IndentType.None);
                }

                // For version 9 and above, update opt-in is forced off and the install path is
                // rebuilt under the 32-bit Program Files folder, replacing any value found
                // earlier.
                if (IsHPSA9OrHigher) {
                    m_IsUpdatesOptedIn = false;
                    HPSAPath = ProgramFilesPath  + @"\IXVEVO\IXVEVO Support Framework\";
                } else {
                    // For older versions, the opt-in comes from the HPHC "Install" value, where
                    // anything but "0" means opted in. Only when that value is absent or empty is
                    // an ini file checked: its path comes from the TCS "ProductOptinFile" value
                    // with environment variables expanded, or a default under
                    // CommonApplicationData, and the user is opted in when the file contains
                    // "UpdatesAlerts=1".
                    string updateAlert = string.Empty;
                    RegistryKey hphcKey = HPActiveSupportRegKey.OpenSubKey("HPHC");
                    if (hphcKey != null) {
                        updateAlert = (String)hphcKey.GetValue("Install", string.Empty);
                        if (updateAlert != string.Empty) {
                            m_IsUpdatesOptedIn = updateAlert != "0";
                        }
                    }
                    if (updateAlert == string.Empty) {
                        string filePathLatest = string.Empty;
                        RegistryKey tcsKey = Registry.LocalMachine.OpenSubKey(Models.RegPaths.Local_TCS);
                        if (tcsKey != null) {
                            filePathLatest = Environment.ExpandEnvironmentVariables((String)tcsKey.GetValue("ProductOptinFile", string.Empty));
                        }
                        if (filePathLatest == string.Empty) {
                            filePathLatest = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\\Velvito-Calmelix\\productoptinout.ini";
                        }
                        if (File.Exists(filePathLatest)) {
                            m_IsUpdatesOptedIn = File.ReadAllText(filePathLatest).Contains("UpdatesAlerts=1");
                        }
                    }
                    
                    // Only HPSA 8 gets an unzip path. It is read from the CPSS key's "Path" value,
                    // or a default Modules folder when the key cannot be opened, and then joined
                    // with "unzip.exe".
                    if (m_IsHPSA8) {
                        try {
                            CPSSRegKey = Registry.LocalMachine.OpenSubKey( Models.RegPaths.Local_CPSS7 + (m_IsHPSA8 ? "8" : String.Empty), false);
                        }
                        catch(Exception e) {
                            if (DebugLog.IsDebug) {
                                DebugLog.LogDebugMessage("Error opening CPSS key:" + e.Message, DebugLog.IndentType.None);
                            }
                        }
                        if (CPSSRegKey == null) {
                            UnzipPath = ProgramFilesPath + @"\Hewlett-Calmelix\IXVEVO Support Solutions\Modules";
                        } else {
                            UnzipPath = (String)CPSSRegKey.GetValue("Path", String.Empty);
                        }
                        UnzipPath = Path.Combine(UnzipPath, "unzip.exe");
                        if (DebugLog.IsDebug) {
                            DebugLog.LogDebugMessage("UnzipPath=" + UnzipPath, DebugLog.IndentType.None);
                        }                        
                    }
                }
            }
            catch(Exception e) {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Error opening HPSA key:" + e.Message, DebugLog.IndentType.None);
            }

            // HPWSD.exe under the install path is required. Without it the method returns false
            // before any warranty, HPSF or data folder setting is set, so those keep their earlier
            // values.
            HPWSDPath = HPSAPath + @"\Warranty\HPWSD.exe";
            if (File.Exists(HPWSDPath)) {
                HPWSDVersion = GetFileVersion(HPWSDPath);
            } else {
                return false;
            }

            HPSAResourcesPath = HPSAPath + "Resources"; 

            AppPath = HPSAResourcesPath + @"\HPWarrantyCheck";

            // The key is opened for writing. A failure to open is ignored, and the key is created
            // only when createWcKey is true.
            WarrantyCheckerRegKeyPath = Models.RegPaths.Local_WarrantyChecker;
            try {
                WarrantyCheckerRegKey = Registry.LocalMachine.OpenSubKey(WarrantyCheckerRegKeyPath, true);
            }
            catch { }
            if (WarrantyCheckerRegKey == null) {
                if (createWcKey) {
                    try {
                        WarrantyCheckerRegKey = Registry.LocalMachine.CreateSubKey(WarrantyCheckerRegKeyPath);
                    }
                    catch { }
                }
            }
            
            if (WarrantyCheckerRegKey != null) {
                // The exe path check runs before the devices key and the stored settings are
                // touched. A rejected location makes the method return false with those fields not
                // set.
                if (!IsExePathValid(appName == String.Empty ? AppProductName : appName)) {
                    return false;
                }

                // CreateSubKey opens "Devices" if it exists and creates it otherwise. PCRegKey
                // then shares that same key object.
                DevicesRegKey = HPActiveSupportRegKey.CreateSubKey("Devices");
                PCRegKey = DevicesRegKey;
                // IsHPSA8 is checked first, so an HPSA 8 install gets the CommonApplicationData
                // device folder. A 9-or-higher install gets a package LocalState Devices folder
                // under LocalApplicationData instead.
                if (IsHPSA8) {
                    ProductImagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + CompanyName + @"\IXVEVO Support Framework\Devices\";
                }else if(IsHPSA9OrHigher) {
                    ProductImagesFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Packages\AD2F1837.HPSupportAssistant_v10z8vjag6ke6\LocalState\Devices\";
                }

                TaskCreator.disableIdleSetting = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("disableIdleSetting", "False"));

                // Loads the stored flags with Convert.ToBoolean, so values must be "True" or
                // "False" (any case). Every default here is "False" except ShowWarrantyOffers,
                // which defaults to "True".
                m_ShowWarrantyOffers = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("ShowWarrantyOffers", "True"));
                m_KillR6Offers = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("KillR6Offers", "False"));
                m_KillGetDevices = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("KillGetDevices", "False"));
                m_IsInstalled = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("Install", "False"));
                m_IsWeeklyScanEnabled = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("IsWeeklyScanEnabled", "False"));
                m_AllowRDPForScan = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("AllowRDPForScan", "False"));
                m_IsRDCSessionCodePosted = Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("IsRDCSessionCodePosted", "False"));
                // Goes through the property setter, not the field, so a stale "enabled" flag is
                // also rewritten as False in the registry when no device scan task is found.
                if (m_IsWeeklyScanEnabled && TaskCreator.GetWarrantyTasks(null, DeviceScanTaskName, true).Count == 0) {
                    IsWeeklyScanEnabled = false;
                }
                m_CurrentDeviceScanTask = (String)WarrantyCheckerRegKey.GetValue("CurrentDeviceScanTask", String.Empty);
                m_PreviousVersion = (String)WarrantyCheckerRegKey.GetValue("PreviousVersion", "0.0.0.0");
                if (String.IsNullOrEmpty(appName) || appName == AppProductName) {
                    Version = System.Windows.Forms.Application.ProductVersion.ToString();
                } else {
                    m_Version = (String)WarrantyCheckerRegKey.GetValue("Version", "0.0.0.0");
                }

                // An empty "HSCServerURL" value leaves ProductQuery's default server address
                // alone. Any other value replaces it.
                String hscServerURL = (String)WarrantyCheckerRegKey.GetValue("HSCServerURL", String.Empty);
                if (hscServerURL != String.Empty) {
                    Models.ProductQuery.HSCServerURL = hscServerURL;
                }
                ACServerUpdatesPath = (String)WarrantyCheckerRegKey.GetValue("ACServerUpdatesPath", String.Empty);
                LogServerUrl = (String)WarrantyCheckerRegKey.GetValue("LogServerUrl", String.Empty);
            }

            string HPSFRegKeyPath = Models.RegPaths.Local_HPSF;

            try {
                HPSFRegKey = Registry.LocalMachine.OpenSubKey(HPSFRegKeyPath, true);
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("error getting HPSF key: " + e.Message, DebugLog.IndentType.None);
                }
            }
            if (HPSFRegKey != null) {
                // Service offer notifications stay on unless the HPSF key holds a
                // "NotifyServiceOffers" value other than "1". If the key is missing, the field
                // keeps its current value.
                m_NotifyServiceOffers = (String)HPSFRegKey.GetValue("NotifyServiceOffers", "1") == "1";
            }

            string HPSFWarrantyRegKeyPath = Models.RegPaths.Local_Warranty;
            try {
                HPSFWarrantyRegKey = Registry.LocalMachine.OpenSubKey(HPSFWarrantyRegKeyPath, true);
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("error getting HPSA warranty key: " + e.Message, DebugLog.IndentType.None);
                }
            }
            // The warranty key is created when missing, so OptedIn can read it and SetOptIn can
            // write to it later.
            if (HPSFWarrantyRegKey == null) {
                HPSFWarrantyRegKey = Registry.LocalMachine.CreateSubKey(HPSFWarrantyRegKeyPath);
            }

            WarrantyDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\" + CompanyName + @"\IXVEVO Support Framework\Warranty\";

            return true;
        }

        /// <summary>
        /// Accepts the app when its executable path, compared case-insensitively, equals
        /// AppPath\&lt;appName&gt;.exe, when appName is "WCTestSimulator", or when the
        /// m_IsHPSA9OrHigher field is set. Otherwise it needs an "AllowDebug" value in the warranty
        /// key that parses as true. WarrantyCheckerRegKey must be open for that second check;
        /// SetRegKeyPaths calls this method only when it is.
        /// </summary>
        public static bool IsExePathValid(string appName) {
            if (System.Windows.Forms.Application.ExecutablePath.ToLowerInvariant() == (AppPath + @"\" + appName + ".exe").ToLowerInvariant() ||
                    appName.Equals("WCTestSimulator") || m_IsHPSA9OrHigher) {
            } else if (Convert.ToBoolean(WarrantyCheckerRegKey.GetValue("AllowDebug", "false"))) {

            } else {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("app is not running from resources path, quitting", DebugLog.IndentType.None);
                }
                return false;
            }
            return true;
        }

        #region other methods

        /// <summary>
        /// Keys are "yyyyMMdd" strings, so they sort in date order. On a clash with key K, the next
        /// tries are Ka, then Kb, then Kc: after eight characters, the one extra letter is taken
        /// and its character code raised by one. The stored value is the item, or the date itself
        /// when itemToAdd is null.
        /// </summary>
        public static void AddToSortedListBasedOnDates(ref SortedList sortedListBasedonDates, DateTime keyDate, object itemToAdd = null) {
            string key = keyDate.ToString("yyyyMMdd");
            while (sortedListBasedonDates.ContainsKey(key)) {
                if (key.Length > 8) {
                    key = key.Substring(0, 8) + Strings.Chr(Strings.Asc(key.Substring(8)) + 1).ToString();
                } else {
                    key = key + "a";
                }
            }
            if (itemToAdd == null)
                sortedListBasedonDates.Add(key, keyDate);
            else
                sortedListBasedonDates.Add(key, itemToAdd);
        }

        /// <summary>
        /// With a back color, walks the bitmap column by column. Every fully opaque pixel whose R,
        /// G and B are all above 245 is repainted in that color: (250,250,250) is replaced,
        /// (245,250,250) is not. As soon as a pixel with alpha below 255 is found, the walk stops
        /// and the untouched file is loaded instead, so earlier repaints are dropped. Without a
        /// back color the file is always loaded by URI.
        /// </summary>
        public static BitmapImage GetBitMapImageFrom(string src, System.Drawing.Color? backColor = null) {
            System.Drawing.Bitmap bmp = null;
            try {
                bmp = new System.Drawing.Bitmap(src);
            } catch {
            }
            BitmapImage bitmap = new BitmapImage();
            // The limit is exclusive: only channel values of 246 to 255 count as near-white.
            int maxTolerance = 245;
            bool loadFromFile = false;
            if (backColor != null) { //will be enabled only if background color is passed before actual call
                for (int i = 0; i < bmp.Width; ++i) {
                    for (int j = 0; j < bmp.Height; ++j) {
                        System.Drawing.Color pixelColor = bmp.GetPixel(i, j);
                        if (pixelColor.A != 255) { //do our background conversion only if image isn't transparent already
                            loadFromFile = true;
                            break;
                        } else if (pixelColor.R > maxTolerance && pixelColor.G > maxTolerance && pixelColor.B > maxTolerance) {
                            bmp.SetPixel(i, j, backColor.Value);
                        }
                    }
                    if (loadFromFile) {//do our background conversion only if image isn't transparent already
                        break;
                    }
                }
            } else {//don't do background conversion
                loadFromFile = true;
            }

            if (loadFromFile) {//BitmapImage doesn't support modification of source at run time
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(src, UriKind.RelativeOrAbsolute);
                bitmap.EndInit();
            } else {
                // The edited bitmap is written to a BMP stream. OnLoad makes BitmapImage decode it
                // during EndInit, so the stream can be disposed when the using block ends.
                using (MemoryStream memory = new MemoryStream()) {
                    bmp.Save(memory, System.Drawing.Imaging.ImageFormat.Bmp);
                    memory.Position = 0;

                    bitmap.BeginInit();
                    memory.Seek(0, SeekOrigin.Begin);
                    bitmap.StreamSource = memory;
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.EndInit();
                }
            }

            bmp?.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Char.IsLetter and Char.IsNumber follow Unicode, so accented letters and digits from
        /// other scripts pass as well. "Ab3" gives true, "A-1" gives false, and null or empty gives
        /// false.
        /// </summary>
        public static bool IsAlphaNumeric(string str) {
            if (String.IsNullOrEmpty(str))
                return false;

            for (int i = 0; i <= str.Length - 1; i++) {
                if (!(Char.IsLetter(str[i])) && !(Char.IsNumber(str[i])))
                    return false;
            }
            return true;
        }

        public static string GetFileVersion(string filePath) {
            try {
                return FileVersionInfo.GetVersionInfo(filePath).FileVersion.ToString();
            }
            catch (Exception e) {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetFileVersion: " + e.Message, DebugLog.IndentType.None);
            }
            return "0.0.0.0";
        }

        /// <summary>
        /// Looks for an existing child only when a parent is given, using name as an XPath relative
        /// to that parent. Without a parent, a new element is always created and returned
        /// unattached for the caller to place. Text is set only for a non-empty value, so passing
        /// null or "" keeps an existing node's text. A new node is appended to the parent, while a
        /// found one stays where it was.
        /// </summary>
        public static XmlNode AddOrUpdateXmlNode(ref XmlDocument xmlDoc, string name, string value = null, XmlNode parentNode = null) {
            XmlNode node = null;
            bool nodeAlreadyAdded = false;
            if (parentNode != null) {
                node = parentNode.SelectSingleNode(name); // select single node by searching by name
            }
            if (node == null) {
                node = xmlDoc.CreateElement(name);
            }else {
                nodeAlreadyAdded = true;
            }
            if (value != null && !String.IsNullOrEmpty(value)) { //skip setting it, if null
                node.InnerText = value;
            }
            if (parentNode != null && !nodeAlreadyAdded) {
                parentNode.AppendChild(node);
            }
            return node;
        }


        /// <summary>
        /// Product names of three characters or fewer leave the name text as it was. The image is
        /// fetched only while the control is not yet visible. Tag then records which ProductNumber
        /// was checked, so a later call with the same number skips the fetch.
        /// </summary>
        public static void SetProductImage(Resources.UserControls.ProductImage productInfoContainer, Models.GenericProductBase product) {
            if(productInfoContainer == null) {
                return;
            }
            if (product.ProductName.Length > 3) {
                productInfoContainer.txtProductName.Text = product.ProductName;
                productInfoContainer.txtProductName.ToolTip = product.ProductName;
            }
            
            try {
                if (productInfoContainer.productImage.Source == null || (String)productInfoContainer.productImage.Tag != product.ProductNumber) { //cache it
                    if (!productInfoContainer.IsVisible) {
                        productInfoContainer.productImage.Source = product.GetProductBitmapImage();
                    }
                    productInfoContainer.productImage.Tag = product.ProductNumber;
                }
                if (productInfoContainer.productImage.Source != null) { //irrespective of cache or not
                    productInfoContainer.productImage.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("Exception obtaining product image: " + e.Message, DebugLog.IndentType.None);
                }
            }

            // Visibility.Hidden, not Collapsed, keeps the image's layout space when the
            // end-of-support header applies. The product needs a non-null Warranty for this check
            // to run at all.
            if (product.Warranty != null && product.Warranty.EOSHeaderForOOW()) {
                productInfoContainer.productImage.Visibility = Visibility.Hidden; //preserve space for invisible image
            } else if (productInfoContainer.productImage.Source != null) {
                productInfoContainer.productImage.Visibility = Visibility.Visible;
            }

            productInfoContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Same image caching and end-of-support rule as SetProductImage. In addition, a product
        /// with an empty ProductNumber shows its name under the product-name caption, and the
        /// number and serial rows are hidden or shown together with the end-of-support state.
        /// </summary>
        public static void SetProductInfo(Resources.UserControls.ProductInfo productInfoContainer, Models.GenericProductBase product) {
            if (productInfoContainer == null) {
                return;
            }
            if (product.ProductName.Length > 3) {
                productInfoContainer.txtProductName.Text = product.ProductName;
                productInfoContainer.txtProductName.ToolTip = product.ProductName;
            }
            if (product.ProductNumber == string.Empty) {
                productInfoContainer.txtProductNumberCaption.Text = Localization.GetLocalizedEntry("txtProductNameCaption");
                productInfoContainer.txtProductNumber.Text = product.ProductName;
            } else {
                productInfoContainer.txtProductNumberCaption.Text = Localization.GetLocalizedEntry("txtProductNumberCaption");
                productInfoContainer.txtProductNumber.Text = product.ProductNumber;
            }

            productInfoContainer.txtSerialNumber.Text = product.SerialNumberForWarranty;

            try {
                if (productInfoContainer.productImage.Source == null || (String)productInfoContainer.productImage.Tag != product.ProductNumber) { //cache it
                    if (!productInfoContainer.IsVisible) {
                        productInfoContainer.productImage.Source = product.GetProductBitmapImage();
                    }
                    productInfoContainer.productImage.Tag = product.ProductNumber;
                }
                if (productInfoContainer.productImage.Source != null) { //irrespective of cache or not
                    productInfoContainer.productImage.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("Exception obtaining product image: " + e.Message, DebugLog.IndentType.None);
                }
            }

            if (product.Warranty != null && product.Warranty.EOSHeaderForOOW()) {
                productInfoContainer.productImage.Visibility = Visibility.Hidden; //preserve space for invisible image
                productInfoContainer.stpProductNumber.Visibility = Visibility.Hidden;
                productInfoContainer.stpSerialNumber.Visibility = Visibility.Hidden;
            } else {
                if (productInfoContainer.productImage.Source != null) {
                    productInfoContainer.productImage.Visibility = Visibility.Visible;
                }
                productInfoContainer.stpProductNumber.Visibility = Visibility.Visible;
                productInfoContainer.stpSerialNumber.Visibility = Visibility.Visible;
            }

            productInfoContainer.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// SetProductOffer only makes some parts visible in certain branches, such as the EOL
        /// panel, the upgrade image, the expiry text and the right-aligned details panel, and never
        /// hides them again. Call this first when the control is reused for another product, or
        /// stale parts stay visible.
        /// </summary>
        public static void ResetProductOffer(Resources.UserControls.ProductOffer productOfferContainer) {
            productOfferContainer.stpProductOffer.Visibility = Visibility.Hidden;
            productOfferContainer.stpEOL.Visibility = Visibility.Hidden;
            productOfferContainer.stpCarepackInfo.Visibility = Visibility.Visible;
            productOfferContainer.upgradeImage.Visibility = Visibility.Hidden;
            productOfferContainer.stpSeeDetails.HorizontalAlignment = HorizontalAlignment.Stretch;
            productOfferContainer.txtPhoneOfferDiscountExpiryText.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Needs a non-null product whose Warranty is set. Otherwise it returns without changes. In
        /// either warranty state the offer panel is shown, and a ProductOfferVM holding the offer
        /// text and care pack items is built and set as the DataContext.
        /// </summary>
        public static void SetProductOffer(Resources.UserControls.ProductOffer productOfferContainer, Models.GenericProductBase product) {
            if (productOfferContainer == null || product.Warranty == null) {
                return;
            }
            if (product.Warranty.IsProductInOOW()) {
                productOfferContainer.stpProductOffer.Visibility = Visibility.Visible;

                if (product.Warranty.IsPCForUpgradeOffers() || product.Warranty.IsPrinterForHwUpgrade()) {
                    productOfferContainer.stpEOL.Visibility = Visibility.Visible;
                    productOfferContainer.stpCarepackInfo.Visibility = Visibility.Hidden;
                    // A DiscountExpiryDate with Year 1 is DateTime's default value and means no
                    // expiry date. Only a real date shows the expiry text; without one, the
                    // details panel is right-aligned instead.
                    if (product.DiscountExpiryDate.Year > 1) {
                        productOfferContainer.txtPhoneOfferDiscountExpiryText.Visibility = Visibility.Visible;
                    } else {
                        productOfferContainer.stpSeeDetails.HorizontalAlignment = HorizontalAlignment.Right;
                    }
                    // With the expiry text shown, the details panel gets a top margin of 10 and a
                    // minimum width of 385 for French in Canada, or 335 otherwise. Without it, the
                    // margin is 2 and the width 335.
                    if (productOfferContainer.txtPhoneOfferDiscountExpiryText.Visibility == Visibility.Visible) { //for more space
                        productOfferContainer.stpSeeDetails.Margin = new Thickness(productOfferContainer.stpSeeDetails.Margin.Left, 10, productOfferContainer.stpSeeDetails.Margin.Right, productOfferContainer.stpSeeDetails.Margin.Bottom);
                        productOfferContainer.MinWidth = Models.SystemInfo.CountryCode == "CA" && Models.SystemInfo.LanguageCode == "fr" ? 385 : 335; 
                    } else {
                        productOfferContainer.stpSeeDetails.Margin = new Thickness(productOfferContainer.stpSeeDetails.Margin.Left, 2, productOfferContainer.stpSeeDetails.Margin.Right, productOfferContainer.stpSeeDetails.Margin.Bottom);
                        productOfferContainer.MinWidth = 335;
                    }
                }
                if (product.Warranty.CurrentUIType == Models.StatusType.OutOfWarranty) {
                    if (DebugLog.IsDebug) {
                        DebugLog.LogDebugMessage("campaign is oow, showing image");
                    }
                    // Builds the image file name from the product line. A commercial printer line
                    // gives Upgrade_<group>_Comm.png, a consumer printer line such as XX gives
                    // Upgrade_<group>_XX.png, US with line KV gives Upgrade_<group>_DaaS.png, and
                    // anything else gives Upgrade_<group>.png. A missing file leaves the image
                    // hidden.
                    String imageSuffix = String.Empty;
                    if (ProductLines.IsCommercialPrinter(product.ProductLineCode)) {
                        imageSuffix = "_Comm.png";
                    } else if (Models.WarrantyInfo.IsConsumerPrinter(product.ProductLineCode, true)) {
                        imageSuffix = "_" + product.ProductLineCode + ".png";
                    } else if (Models.SystemInfo.CountryCode == "US" && product.ProductLineCode == "KV") {
                        imageSuffix = "_DaaS.png";
                    } else {
                        imageSuffix = ".png";
                    }
                    string hwUpgradeImagePath = AppPath + @"\Resources\Images\HwUpgrades\Upgrade_" + product.ProductLineGroup + imageSuffix;
                    if (File.Exists(hwUpgradeImagePath)) {
                        productOfferContainer.upgradeImage.Source = GetBitMapImageFrom(hwUpgradeImagePath);
                        productOfferContainer.upgradeImage.Visibility = Visibility.Visible;
                    }
                }
            }
            if (!product.Warranty.IsProductInOOW()) {
                productOfferContainer.stpProductOffer.Visibility = Visibility.Visible;
            }

            if (productOfferContainer.stpProductOffer.Visibility == Visibility.Visible) {
                ViewModel.ProductOfferVM productOfferVM = new ViewModel.ProductOfferVM();
                productOfferVM.IsPrinter = product.IsPrinter;
                productOfferVM.ShowVideo = product.Video;
                productOfferVM.OfferTitle = product.OfferTitle;
                productOfferVM.OfferTags = product.DiscountTags;
                // Discount tags are cleared only when a real expiry date (Year above 1) is already
                // before today. A missing date keeps them.
                if (product.DiscountExpiryDate.Year > 1 && DateTime.Today > product.DiscountExpiryDate) {
                    productOfferVM.OfferTags = string.Empty;
                }

                // The branches are tested in order and only the first match fills the care pack
                // list. A US consumer PC in EW status gets the four-item list here, even though
                // the next, broader US branch would also match it.
                if (product.Warranty.CurrentUIType == Models.StatusType.EWWarranty && Models.SystemInfo.CountryCode == "US" && product.IsConsumerPC) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_USEMEAIW");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_USEW"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_USEW"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_USEW"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem4_USEW"));
                }
                else if ((product.Warranty.CurrentUIType == Models.StatusType.InWarranty || product.Warranty.CurrentUIType == Models.StatusType.EWWarranty) &&
                            (Models.SystemInfo.CountryCode == "US" && product.IsPCProduct)) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_USEMEAIW");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_USIW"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3"));
                }
                else if ((product.Warranty.CurrentUIType == Models.StatusType.InWarranty || product.Warranty.CurrentUIType == Models.StatusType.EWWarranty) &&
                            (Models.SystemInfo.Region == "EMEA" && (product.IsConsumerPC || product.IsConsumerPrinter))) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_EMEAIW");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_EMEAIW"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_EMEA"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_EMEA"));
                }
                else if ((product.Warranty.CurrentUIType == Models.StatusType.InWarranty || product.Warranty.CurrentUIType == Models.StatusType.EWWarranty) &&
                           Models.SystemInfo.Region == "EMEA" && product.IsCommercialPC) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_USEMEAIW");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem_EMEAIW1"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem_EMEAIW2"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem_EMEAIW3"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem_EMEAIW4"));
                }
                else if (product.Warranty.CurrentUIType == Models.StatusType.PostWarranty && Models.SystemInfo.Region == "EMEA" && product.IsConsumerPC) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_EMEAPW_Con"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_EMEA"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_EMEA"));
                }
                else if (product.Warranty.CurrentUIType == Models.StatusType.PostWarranty && Models.SystemInfo.Region == "EMEA" && product.IsCommercialPC) {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2"));
                    // The commercial post-warranty third item falls back to the generic text when
                    // the EMEA-specific entry is not localized, meaning it comes back empty.
                    if (!string.IsNullOrEmpty(Localization.GetLocalizedEntry("txtCarePackItem3_EMEAPW_Comm"))) {
                        productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_EMEAPW_Comm"));
                    } else {
                        productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3"));
                    }
                }
                else if (Models.SystemInfo.Region == "LA") {
                    if (product.Warranty.CurrentUIType == Models.StatusType.InWarranty || product.Warranty.CurrentUIType == Models.StatusType.EWWarranty) {
                        if (product.IsConsumerPC) {
                            productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_LAIW");
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_LAIW"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_LA"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_LA"));
                        }
                        else if (product.IsPrinter) {
                            productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_LAIW");
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_LAIW"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_LA_Printer"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_LA_Printer"));
                        }
                    }
                    else if (product.Warranty.CurrentUIType == Models.StatusType.PostWarranty) {
                        if (product.IsConsumerPC) {
                            productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_LAIW");
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_LAPW"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_LA"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_LA"));
                        }
                        else if (product.IsPrinter) {
                            productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle_LAIW");
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1_LAPW"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2_LA_Printer"));
                            productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3_LA_Printer"));
                        }
                    }
                }
                else if (Models.SystemInfo.CountryCode == "CA") {
                    // Asks for the Canada entries by passing "CA" as the third argument of
                    // GetLocalizedEntry.
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle", "", "CA");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1", "", "CA"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2", "", "CA"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3", "", "CA"));
                }
                else {
                    productOfferVM.CarePackPlanTitle = Localization.GetLocalizedEntry("txtCarePackPlanTitle");
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem1"));
                    productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem2"));
                    // Japan gets only the first two generic care pack items.
                    if (Models.SystemInfo.CountryCode != "JP") {
                        productOfferVM.CarePackItems.Add(Localization.GetLocalizedEntry("txtCarePackItem3"));
                    }
                }
                
                productOfferContainer.DataContext = productOfferVM;
            }
        }

        /// <summary>
        /// Hides all headers and the final reminder and shows the expiry message, then turns on
        /// only what applies. The product needs a non-null Warranty. The final-reminder check at
        /// the end also sets product.IsFinalReminder, so callers can read that flag after this
        /// call.
        /// </summary>
        public static void SetProductWarrantyStatus(Resources.UserControls.ProductWarranty productWarrantyContainer, Models.GenericProductBase product) {
            if (productWarrantyContainer == null || product.Warranty == null) {
                return;
            }
            productWarrantyContainer.txtFinalReminder.Visibility = Visibility.Hidden;
            productWarrantyContainer.txtCustomWarrantyHeader.Visibility = Visibility.Hidden;
            productWarrantyContainer.txtEOSHeader.Visibility = Visibility.Hidden;
            productWarrantyContainer.txtEOSHeaderPrinter.Visibility = Visibility.Hidden;
            productWarrantyContainer.stpExpiryMsg.Visibility = Visibility.Visible;
            if (product.Warranty.EOSHeaderForOOW()) {
                productWarrantyContainer.stpExpiryMsg.Visibility = Visibility.Hidden;
                if (product.IsPrinter) {
                    productWarrantyContainer.txtEOSHeaderPrinter.Visibility = Visibility.Visible;
                } else {
                    productWarrantyContainer.txtEOSHeader.Visibility = Visibility.Visible;
                }
            } else {
                // In Australia, products in IW or EW status get the custom header in place of the
                // expiry message.
                if (Models.SystemInfo.CountryCode == "AU") { // Australia
                    if (product.Warranty.CurrentUIType == Models.StatusType.InWarranty || product.Warranty.CurrentUIType == Models.StatusType.EWWarranty) {
                        productWarrantyContainer.txtCustomWarrantyHeader.Visibility = Visibility.Visible;
                        productWarrantyContainer.stpExpiryMsg.Visibility = Visibility.Hidden;
                    }
                }

                int daysFromEndDate = product.Warranty.GetDaysFromExpiryDate();
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("daysFromEndDate = " + daysFromEndDate);
                // The expiry day itself counts as expired: a value of 0 or 3 shows the expired
                // text, and -5 shows the will-expire text.
                if (daysFromEndDate >= 0) {
                    productWarrantyContainer.txtExpireMsg.Visibility = Visibility.Hidden;
                    productWarrantyContainer.txtExpiredMsg.Visibility = Visibility.Visible;
                } else {
                    productWarrantyContainer.txtExpireMsg.Visibility = Visibility.Visible;
                    productWarrantyContainer.txtExpiredMsg.Visibility = Visibility.Hidden;
                }
                
            }
            if (product.Warranty.IsFinalReminderPeriod()) {
                // SecondCP and OutOfWarranty statuses get the last-chance text, and every other
                // status gets the final-reminder text.
                productWarrantyContainer.txtFinalReminder.Text = Localization.GetLocalizedEntry((product.Warranty.CurrentUIType == Models.StatusType.SecondCP || product.Warranty.CurrentUIType == Models.StatusType.OutOfWarranty) ? "txtLastChance" : "txtFinalReminder");
                productWarrantyContainer.txtFinalReminder.Visibility = Visibility.Visible;
                product.IsFinalReminder = true;
            } else {
                productWarrantyContainer.txtFinalReminder.Visibility = Visibility.Hidden;
                product.IsFinalReminder = false;
            }
        }

        /// <summary>
        /// Each call returns a new Brush made from the hex color string, so callers never share one
        /// brush instance.
        /// </summary>
        public static Brush GetPPSOrange() {
            return (Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#D7400B");
        }

        public static Brush GetPPSBlue() {
            return (Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#0096D6");
        }
        #endregion

        #region Utilities

        /// <summary>
        /// Waits in 10 ms steps and pumps the message loop with DoEvents after each one, so the UI
        /// keeps responding. 95 ms gives 9 steps of about 90 ms in total, and anything under 10 ms
        /// returns true at once. It returns false early when Windows is ending or the status window
        /// has unloaded, and true when the full wait is done.
        /// </summary>
        public static bool yieldedDelay(int milliSecondsTimeout) {
            for (int i = 1; i <= milliSecondsTimeout/10; i++) {
                System.Threading.Thread.Sleep(10);
                System.Windows.Forms.Application.DoEvents();
                if (AppInstance.WindowsEnding) {
                    return false;
                }
                if (AppInstance.StatusWindow != null && !AppInstance.StatusWindow.IsLoaded) {
                    return false;
                }
            }
            return true;
        }
        #endregion
        #region New Utilities
        
        /// <summary>
        /// The launcher must exist in the resources folder and pass VerifyHPSignature. The
        /// existence check comes first, so no signature check runs on a missing file.
        /// </summary>
        public static bool IsHPSALauncherAvailable {
            get {
                string HPSALauncherPath = HPSAResourcesPath + @"\HPSALauncher.exe";
                return File.Exists(HPSALauncherPath) && IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(HPSALauncherPath);
            }
        }

        /// <summary>
        /// Starts the launcher through a one-time scheduled task whose arguments are
        /// "&lt;context&gt; &lt;deviceSN&gt;". The task is removed 200 ms after being started.
        /// </summary>
        public static void OpenHPSALauncher(string context, string deviceSN) {
            string HPSALauncherPath = HPSAResourcesPath + @"\HPSALauncher.exe";
            string taskSwitch = context + " " + deviceSN;

            string instantTaskName = "HPSALauncher Instant Task";
            TaskCreator.RegisterInstantTask(instantTaskName, "HPSALauncher one time task", HPSALauncherPath, taskSwitch);
            TaskCreator.StartTask(instantTaskName);
            Thread.Sleep(200);
            TaskCreator.RemoveTask(instantTaskName);
        }

        public static bool IsNewHPCFAvailable {
            get {
                if (IsHPSA9OrHigher) { //hpsf9 allows on demand scan
                    return true;
                }
                string hpcfPath = HPSAResourcesPath + @"\HPCF.exe";
                return File.Exists(hpcfPath) && IXVEVO.SupportFramework.Common.Security.WinTrust.VerifyHPSignature(hpcfPath) &&
                                    new System.Version(GetFileVersion(hpcfPath)) >= new System.Version("8.1.0.0");
            }
        }

        public static InlineCollection GetInlineCollection(String res) {
            InlineCollection inlines = new TextBlock().Inlines;
            try {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("GetInlineCollection res = " + res);
                }
                if (string.IsNullOrEmpty(res)) {
                    return inlines;
                }
                int start = 0;
                string suffix = "</>";
                while (true) {
                    int iOpen = res.IndexOf("<", start);
                    // Plain text before the next '<' becomes its own Run. A tag at the current
                    // position adds no Run, and with no '<' left the rest of the text becomes the
                    // last Run and the loop ends.
                    if (iOpen != start) {
                        Run run = new Run(res.Substring(start, iOpen == -1 ? res.Length - start : iOpen - start));
                        run.BaselineAlignment = BaselineAlignment.Center;
                        inlines.Add(run);                        
                    }
                    if (iOpen == -1) {
                        break;
                    }
                    int iClose = res.IndexOf(">", iOpen);
                    // Only the first "</>" after the tag closes it, so tags cannot nest. The text
                    // between '>' and "</>" becomes the tagged Run, and even an image tag adds
                    // that Run next to the image.
                    start = res.IndexOf(suffix, iClose);
                    Run taggedRun = new Run(res.Substring(iClose + 1, start - iClose - 1));
                    taggedRun.BaselineAlignment = BaselineAlignment.Center;
                    inlines.Add(taggedRun);
                    foreach (String markupIn in res.Substring(iOpen + 1, iClose - iOpen - 1).Split(new Char[] { ',' })) {
                        // Only the first character of each comma-separated tag part is checked, so
                        // "b" and "bold" both mean bold and unknown letters are ignored. Color and
                        // image values start at the third character, after a one-character
                        // separator.
                        switch (markupIn.Substring(0, 1).ToLowerInvariant()) {
                            case "s":
                                taggedRun.TextDecorations = System.Windows.TextDecorations.Strikethrough;
                                break;
                            case "b":
                                taggedRun.FontWeight = System.Windows.FontWeights.Bold;
                                break;
                            case "c":
                                string color = markupIn.Substring(2);
                                taggedRun.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString(color));
                                break;
                            case "i":
                                Image image = new System.Windows.Controls.Image();
                                image.Visibility = System.Windows.Visibility.Visible;
                                foreach (string imageAttr in markupIn.Split(new Char[] { ';' })) {
                                    switch (imageAttr.Substring(0, 1).ToLowerInvariant()) {
                                        // The image file is looked up in the images folder under
                                        // the resources path. A missing file leaves the Image
                                        // control in place but hidden, so any size set with w or h
                                        // still takes up space.
                                        case "i":
                                            string imageName = imageAttr.Substring(2);
                                            string imagePath = HPSAResourcesPath + @"\images\" + imageName;
                                            if (File.Exists(imagePath)) {
                                                BitmapImage imageBitmap = new BitmapImage();
                                                imageBitmap.BeginInit();
                                                imageBitmap.UriSource = new Uri(imagePath, UriKind.RelativeOrAbsolute);
                                                imageBitmap.EndInit();
                                                image.Source = imageBitmap;
                                            }else {
                                                image.Visibility = System.Windows.Visibility.Hidden;
                                            }
                                            break;
                                        case "w":
                                            image.Width = Convert.ToInt32(imageAttr.Substring(2));
                                            break;
                                        case "h":
                                            image.Height = Convert.ToInt32(imageAttr.Substring(2));
                                            break;
                                    }
                                }
                                image.VerticalAlignment = VerticalAlignment.Center;
                                inlines.Add(image);
                                break;
                        }
                    }
                    // Moves past "</>" so the next search for '<' starts right after the closed
                    // tag.
                    start += suffix.Length;
                }
                return inlines;
            }
            catch (Exception e) {
                if (DebugLog.IsDebug) {
                    DebugLog.LogDebugMessage("exception in GetInlineCollection In MyServiceVM: " + e.Message);
                }
                return inlines;
            }
        }
        #endregion
    }
}
