/*
 * Runs one of several modes per process start. Application_Startup reads the execution mode from
 * the command line and then prepares install state, scans attached devices and spaces out their
 * tasks, or checks one product through MainLogic. A product check flows from MainLogic through
 * ExpireOnOptIn and QueryAndProcessTimingLogic into ExpireOnTimingLogic and UpdateStatusWindow,
 * passing an exit string along the way: empty means continue, "postpone" means a later TaskCreator
 * task is already registered, and any other text is a termination reason for
 * TerminateWarrantyForProduct. The CurrentProduct, ComputerProductInst and StatusWindow fields
 * carry the shared state, and whether StatusWindow is loaded decides if the process stays up after
 * startup. Window handlers such as HandleClose, HandleUserOptions and the Launch methods later act
 * on the same fields, and Application_Exit counts shown reminders, removes the backup task and
 * sends the collected metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using Localization = SydaRo.Utils.Localization;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using SydaRo.Views;
using SydaRo.Models;
using SydaRo.Utils;
using Microsoft.VisualBasic;
using WinForms = System.Windows.Forms;
using IXVEVO.SupportFramework.Common.Security;
using System.Collections;

namespace SydaRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opt-in window. ExpireOnOptIn builds a new one for each showing and sets the field back
        /// to null once the modal dialog returns, while SimulateUI and ShowWindow reuse one
        /// instance. UpdateCountryCodeInUI refreshes it only while the field is non-null.
        /// </summary>
        public Views.Optin OptInDialog;
        /// <summary>
        /// Reminder window shared by the whole run. After the mode switch, Application_Startup ends
        /// the process if this is null or not loaded, so a loaded window left here keeps the
        /// process running after startup returns. MainLogic clears a window that never loaded so
        /// that the shutdown path applies.
        /// </summary>
        public Views.ReminderStatus StatusWindow;
        /// <summary>
        /// SimulateUI treats null as its first call and only then loads registry paths and stores
        /// the simulated products. ExpireOnOptIn and UpdateStatusWindow also assign it.
        /// </summary>
        private Window CurrentWindow;
        /// <summary>
        /// Video player window. ShowVideoPlayer creates one when this is null or the old one is
        /// unloaded, and CloseUI(2) closes it and clears the field.
        /// </summary>
        public Views.VideoPlayer VideoWindow;
        /// <summary>
        /// Set in QueryAndProcessTimingLogic when the product number lookup or the warranty query
        /// fails. While it is set, the current UI type is forced to ErrorMessage and a scheduled
        /// run keeps the window hidden. Only the CLM-error branch of a scheduled run clears it
        /// again.
        /// </summary>
        private bool ShowErrorStatus;
        /// <summary>
        /// Set when a recheck or CLM-failure task has been scheduled. UpdateStatusWindow then
        /// replaces the no-thanks text with retry text, and HandleClose and HandleRemindMeLater
        /// skip setting a user reminder on an error view, so the retry task stays in place.
        /// PostponeOnWarrantyErrors clears it once the rechecks run out.
        /// </summary>
        private bool ShowRetryTomorrow;
        /// <summary>
        /// Set by the session-ending handler. While it is true, Application_Exit leaves the
        /// reminder count and the backup task alone, and MainLogic drops a window that was created
        /// around the opt-in dialog.
        /// </summary>
        public bool WindowsEnding;
        /// <summary>
        /// Set by UpdateStatusWindow when an offer popup is about to be shown outside the sample
        /// UI. Application_Exit then adds one to ReminderCount, which MainLogic compares against
        /// its limit of 20.
        /// </summary>
        private bool ReminderTobeIncremented;
        /// <summary>
        /// Collects tracking and diagnostic values during the run. PostMetrics sends them at exit
        /// and sends nothing while this is null.
        /// </summary>
        public UsageMetrics MetricsObj;
        /// <summary>
        /// The PC product. Its AttachedProducts holds the devices that are looked up by serial,
        /// scanned weekly and queried together with the current product.
        /// </summary>
        public ComputerProduct ComputerProductInst;
        /// <summary>
        /// The product this run works on: either ComputerProductInst itself or one of its attached
        /// devices. Many methods below read it without a null check, so it must be set before
        /// MainLogic, the status window handlers or the launch methods run.
        /// </summary>
        public GenericProductBase CurrentProduct;

        /// <summary>
        /// Prepares a window for the sample UI without scheduling anything. The first call
        /// (CurrentWindow still null) loads registry paths without forcing key creation, logs a
        /// banner and stores the given products; later calls only switch windows. Type 0 reuses or
        /// creates the opt-in window and type 1 the status window; any other value leaves
        /// CurrentWindow unchanged. The windows are created but not shown, because ShowWindow does
        /// that, and the ref parameters are only read.
        /// </summary>
        public void SimulateUI(ref GenericProductBase simulatedProduct, ref ComputerProduct simulatedPC, int windowType)
        {

            if (CurrentWindow == null)
            {
                Common.SetRegKeyPaths(false);

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Concat("============Begin ", Common.AppProductName, " v", WinForms.Application.ProductVersion.ToString(), "============"));
                }

                ComputerProductInst = simulatedPC;
                CurrentProduct = simulatedProduct;
            }

            switch (windowType)
            {
                case 0: // optIn
                    if (OptInDialog == null)
                    {
                        OptInDialog = new Optin();
                    }
                    CurrentWindow = OptInDialog;
                    break;

                case 1: // Status
                    if (StatusWindow == null)
                    {
                        StatusWindow = new ReminderStatus();
                    }
                    CurrentWindow = StatusWindow;
                    break;
           }

        }

        /// <summary>
        /// Startup entry point. It runs one execution mode from the command line to the end on this
        /// thread. Every path without an exception reaches the check after the switch, which shuts
        /// the process down unless a status window is loaded, and an exception inside the try also
        /// ends in Shutdown. The single-instance check runs before any task is registered or
        /// removed.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // In the sample UI, SimulateUI and the view code drive everything, so startup does no
            // work and schedules no tasks.
            if (Common.IsSimulatedForSampleUI == true)
            {
                return;
            }

            // If the non-forced call returns false, the process ends before the session handler is
            // registered or metrics are created.
            if (!Common.SetRegKeyPaths(false))
            {
                Shutdown();
                return;
            }

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Concat("============Begin ", WinForms.Application.ProductName, " v", WinForms.Application.ProductVersion.ToString(), "============"));
                    DebugLog.LogDebugMessage(Environment.CommandLine);
                }

                // Register handler for windows shutdown
                Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SessionEndingEventHandler);

                // Created before the instance check, so PostMetrics, called from Application_Exit,
                // finds it set even when startup quits early below.
                MetricsObj = new UsageMetrics();

                // PreInstanceCheck counts processes that share this process's name. A second copy
                // started while another is still running therefore quits here without touching
                // tasks or products.
                if (PreInstanceCheck())
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Running instance detected, quitting");
                    }
                    Shutdown();
                    return;
                }

                try
                {
                    // Combines the TLS 1.0, 1.1 and 1.2 flags for outgoing web requests. The
                    // setter throws NotSupportedException where a listed protocol is unavailable,
                    // and the empty catch then keeps startup going with the existing setting.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                }
                catch { ; }

                // ParseCommandLine fills CommandLineOptions.ExecutionMode and DeviceSerial, which
                // the switch below reads.
                CommandLineOptions.ParseCommandLine(e.Args);
                // Gathers every reason to stop within a mode. The work for that mode runs only if
                // no check set it, and no later check sets it back to false.
                bool exitOut = false;

                switch (CommandLineOptions.ExecutionMode)
                {
                    // Both install modes share this branch. Only PreInstall checks the product
                    // line and country, and only PreInstall may add the weekly device scan.
                    case CommandLineOptions.ExecutionModeType.PreInstall:
                    case CommandLineOptions.ExecutionModeType.InstallActivate:
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("install mode - initializing " + Common.AppProductName);
                        }

                        // Stays true for InstallActivate, so that mode creates the key and the
                        // initial task whatever the product line or country.
                        bool productLineValidForCurrentCountry = true;
                        if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.PreInstall)
                        {
                            // installer is required only for eligible product lines
                            string productLine = SystemInfo.GetPCProductLine();
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("product line=" + productLine);
                            }
                            if ((!WarrantyInfo.IsProductLineEligible(productLine)) || (!ProductConfig.IsValidCountryForOffers()))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("Invalid product line or country for pre-install activation");
                                }
                                productLineValidForCurrentCountry = false;
                            }
                        }

                        // The single & evaluates both bool operands but gives the same result as
                        // &&. The key is created only when it is missing and the checks passed.
                        // The next test reads the key again, so a failed creation skips the rest
                        // of the install.
                        if (Common.WarrantyCheckerRegKey == null & productLineValidForCurrentCountry)
                        {
                            Common.SetRegKeyPaths(true, "", false);
                        }

                        if (Common.WarrantyCheckerRegKey != null & productLineValidForCurrentCountry)
                        {
                            ComputerProductInst = new ComputerProduct();
                            CurrentProduct = ComputerProductInst;
                            // On machines where ComputerProduct's machine check is false, the app
                            // is only marked as installed and no task is registered.
                            if (!ComputerProduct.IsHPMachine)
                            {
                                Common.IsInstalled = true;
                                Common.Version = WinForms.Application.ProductVersion.ToString();
                            }
                            else
                            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                Common.AppProductName + ": Initial task",
                                string.Empty, new TimeSpan(0, 30, 0)))
                            {
                                // Reached only when RegisterTask succeeded for the initial task,
                                // which is due in 30 minutes (TimeSpan(0, 30, 0)). If registration
                                // fails, the installed flag, the version and product
                                // initialisation are all left unset.
                                Common.IsInstalled = true;
                                Common.Version = WinForms.Application.ProductVersion.ToString();
                                CurrentProduct.Initialize();
                                // The weekly scan is added only for PreInstall and only while
                                // IsWeeklyScanAllowed returns true.
                                if ((Common.IsWeeklyScanAllowed() && (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.PreInstall)))
                                {
                                    RegisterWeeklyDeviceScan();
                                }
                            }
                        }
                        break;

                    // The next two modes only prepare state: the key is force-created and, in the
                    // first of them, the ComputerProduct is built. Because no window gets loaded,
                    // the check after the switch then shuts the process down.
                    case CommandLineOptions.ExecutionModeType.GetPCOIDForHPSA:
                        Common.SetRegKeyPaths(true, "", false);
                        ComputerProductInst = new ComputerProduct();
                        break;

                    case CommandLineOptions.ExecutionModeType.GetWarrantyForHPSA:
                        Common.SetRegKeyPaths(true, "", false);
                        break;

                    case CommandLineOptions.ExecutionModeType.DeviceScanForHPSA:
                    case CommandLineOptions.ExecutionModeType.WeeklyScanForR6:
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Calling SetRegKeyPaths with forcing to create key");
                        }
                        Common.SetRegKeyPaths(true, "", false);
                        // Both scan modes drop any pending backup scan task before deciding
                        // anything. That is the task SetupRDCSessionTask registers for a postponed
                        // scan, so it does not run again once this scan has started.
                        TaskCreator.RemoveTask(Common.DeviceScanBackupTaskName);

                        // The weekly mode stops when offers are globally off or the weekly scan is
                        // not allowed. In a remote desktop session it also stops, unless
                        // AllowRDPForScan is set. The other scan mode stops only when
                        // KillGetDevices is set.
                        if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.WeeklyScanForR6)
                        {
                            if (Common.ShowWarrantyOffers)
                            {
                                if (!Common.IsWeeklyScanAllowed())
                                {
                                    exitOut = true;
                                }
                                else if (WinForms.SystemInformation.TerminalServerSession && !Common.AllowRDPForScan)
                                {
                                    // In a remote desktop session the scan is postponed by an
                                    // hour, unless AllowRDPForScan is set.
                                    SetupRDCSessionTask();
                                    exitOut = true;
                                }
                            }
                            else
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("User had globally opted out of warranty offers. Quitting");
                                }
                                exitOut = true;
                            }
                        }
                        else
                        if (Common.KillGetDevices)
                        {
                            exitOut = true;
                        }

                        if (!exitOut)
                        {
                            // Builds the product list and, in the weekly mode, schedules the
                            // eligible devices.
                            PerformDeviceScanAndScheduleTasks();
                        }

                        break;

                    // Scheduled runs. A PC task runs without a serial, and a device task passes
                    // DeviceSerial. Without the registry key neither mode does any work.
                    case CommandLineOptions.ExecutionModeType.OnScheduleForPC:
                    case CommandLineOptions.ExecutionModeType.OnScheduleForDevice:
                        if (Common.WarrantyCheckerRegKey == null)
                        {
                            exitOut = true;
                        }
                        else
                        {
                            if (CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.OnScheduleForDevice)
                            {
                                // The ComputerProduct is built with the serial that was passed in,
                                // and the device is then looked up in AttachedProducts with that
                                // serial as the key.
                                ComputerProductInst = new ComputerProduct(CommandLineOptions.DeviceSerial);
                                if (CommandLineOptions.DeviceSerial != null)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Attempting to create device from serial: " + CommandLineOptions.DeviceSerial);
                                    }

                                    if (ComputerProductInst.AttachedProducts.Contains(CommandLineOptions.DeviceSerial))
                                    {
                                        CurrentProduct = (GenericProductBase)ComputerProductInst.AttachedProducts[CommandLineOptions.DeviceSerial];
                                    }

                                    // When the full serial is not found, the tasks registered
                                    // under it (the plain name and the _backup name) are removed
                                    // so they stop firing. A serial longer than 10 characters is
                                    // then tried again by its first 10: a 12-character serial
                                    // ABCDEFGHIJKL is retried as ABCDEFGHIJ.
                                    if (CurrentProduct == null)
                                    {
                                        TaskCreator.RemoveTask(Common.WarrantyTaskName() + "_" + CommandLineOptions.DeviceSerial);
                                        TaskCreator.RemoveTask(Common.WarrantyTaskName() + "_" + CommandLineOptions.DeviceSerial + "_backup");

                                        if (CommandLineOptions.DeviceSerial.Length > 10)
                                        {
                                            string shortSerial = CommandLineOptions.DeviceSerial.Substring(0, 10);
                                            if (ComputerProductInst.AttachedProducts.Contains(shortSerial))
                                            {
                                                CurrentProduct = (GenericProductBase)ComputerProductInst.AttachedProducts[shortSerial];
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ComputerProductInst = new ComputerProduct();
                                CurrentProduct = ComputerProductInst;
                            }

                            // CurrentProduct is still null here when no serial was passed or when
                            // neither lookup matched.
                            if (CurrentProduct == null)
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("CurrentProduct is null, serial number could not be converted to a device");
                                }
                                exitOut = true;
                            }
                            else
                            {
                                // The product's existing tasks are removed before any check. A run
                                // that stops below therefore leaves this product with no scheduled
                                // task, unless a later step registers one.
                                CurrentProduct.RemoveTasks();

                                if (CurrentProduct.IsTerminated)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Warranty checker has been terminated for current product. Quitting");
                                    }
                                    exitOut = true;
                                }

                                if (!Common.ShowWarrantyOffers)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("User had globally opted out of warranty offers. Quitting");
                                    }
                                    exitOut = true;
                                }

                                // KillR6Offers removes the R6 tasks and stops device runs, but a
                                // PC run, where CurrentProduct is ComputerProductInst, still
                                // continues.
                                if (Common.KillR6Offers)
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("KillR6Offers is set. Quitting");
                                    }
                                    Common.RemoveR6Tasks();
                                    if (!ReferenceEquals(CurrentProduct, ComputerProductInst))
                                    {
                                        exitOut = true;
                                    }
                                }

                                // Opt-out of service offers
                                if (DateTime.Today < CurrentProduct.EOSDate && TerminateOnNoServiceOffers())
                                {
                                    // The service-offer check runs only while today is before
                                    // EOSDate. The && keeps TerminateOnNoServiceOffers, which
                                    // terminates the product, from being called once EOS has
                                    // passed.
                                    exitOut = true;
                                }
                            }

                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("exitOut=" + exitOut);
                            }
                            if (!exitOut)
                            {
                                // The 30-minute backup task is registered before MainLogic runs.
                                // It is removed again after the switch when no window stays open,
                                // or in Application_Exit. If the process stops before either
                                // removal point, the task remains and triggers a new run.
                                SetupBackupTask();
                                MainLogic();
                            }
                        }


                        break;
                }

                // A loaded status window means MainLogic is showing a reminder. The process then
                // keeps running until the window closes, and Application_Exit does the cleanup. In
                // every other case the backup task is removed here and the process ends now.
                if (StatusWindow == null || !StatusWindow.IsLoaded)
                {
                    if (CurrentProduct != null)
                        CurrentProduct.RemoveBackupTask();

                    Shutdown();
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in startup : " + ex.Message + "\r\n" + ex.StackTrace);
                }
                try
                {
                    // Shutdown is attempted inside its own try, so an exception from it is
                    // discarded within the startup handler.
                    Shutdown();
                }
                catch { ; }
            }
        }

        /// <summary>
        /// Returns true and stops later work when NotifyServiceOffers is off. In that case the
        /// current product is terminated (code 27), both device-scan tasks are removed and the
        /// weekly-scan flag is cleared, so RegisterWeeklyDeviceScan would register the scan afresh.
        /// Otherwise it returns false and changes nothing.
        /// </summary>
        private bool TerminateOnNoServiceOffers()
        {
            if (!Common.NotifyServiceOffers)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("User opted out of service offers in HPSA. Quitting");
                }

                TerminateWarrantyForProduct("Opt out of service offers", CurrentProduct);

                TaskCreator.RemoveTask(Common.DeviceScanBackupTaskName);
                TaskCreator.RemoveTask(Common.DeviceScanTaskName);
                Common.IsWeeklyScanEnabled = false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skipped in the sample UI. On a session end the reminder count and the backup task are
        /// left as they are. Otherwise, if a status window was ever created, the count is raised
        /// when an offer popup was shown and the backup task is removed. Metrics are then sent and
        /// the session handler is detached.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (Common.IsSimulatedForSampleUI == true)
            {
                return;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Application_Exit");
            }

            if (!WindowsEnding)
            {
                if (StatusWindow != null)
                {
                    // Only offer popups set ReminderTobeIncremented, so status-only and error
                    // views do not count toward MainLogic's limit of 20 reminders.
                    if (ReminderTobeIncremented)
                    {
                        CurrentProduct.ReminderCount += 1;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Setting reminder count to " + CurrentProduct.ReminderCount.ToString());
                        }
                    }
                    if (CurrentProduct != null)
                        CurrentProduct.RemoveBackupTask();
                }
            }

            // Runs on every exit, including a session end, and sends the codes that the
            // termination and postpone steps stored on CurrentProduct. The session handler is then
            // detached with a new delegate instance; because delegate equality compares target and
            // method, this removes the one added at startup.
            PostMetrics();

            // unregister Windows Logoff/Shutdown event
            Microsoft.Win32.SystemEvents.SessionEnding -= new Microsoft.Win32.SessionEndingEventHandler(SessionEndingEventHandler);

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("============End session============" + Environment.NewLine);
            }
        }

        // Callback method for Windows Logoff/Shutdown
        private void SessionEndingEventHandler(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            // Only records the session end. Application_Exit and MainLogic read WindowsEnding to
            // skip reminder counting and to drop a window that appeared during logoff.
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("windows logoff/shutdown" + Environment.NewLine);
            }
            WindowsEnding = true;
        }

        /// <summary>
        /// Watches the current user's Geo key, where Windows stores the selected location, and
        /// routes each change to OnCountryLocationChanged. A failure to start the monitor is
        /// swallowed, so the warranty check goes on without live country updates.
        /// </summary>
        private void AddRegMonHandler()
        {
            try
            {
                RegistryMonitor registryMonitor = new RegistryMonitor(RegistryHive.CurrentUser, "Control Panel\\International\\Geo");
                registryMonitor.RegChanged += new EventHandler(OnCountryLocationChanged);
                registryMonitor.Start();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Decides the outcome of the run for CurrentProduct, using the exit-string convention
        /// described in the overview. The checks run in this order: country and product line,
        /// serial and product number, R6 and region rules, query and reminder limits, care pack and
        /// obsolete states, then the eligibility period. After that, the opted-in path queries at
        /// once and the other path shows the opt-in dialog first. Exceptions from the query stage
        /// are logged, and the exit string reached so far is used.
        /// </summary>
        private void MainLogic()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered mainLogic");
            }

            // The location monitor starts before any window can appear, so a location change while
            // a window is open refreshes that window.
            AddRegMonHandler();

            string exitMethod = string.Empty;
            // A country that is not valid for offers ends with "Country: " plus the code, which
            // TerminateWarrantyForProduct maps to code 5 as long as the country has not changed
            // since. The product-line test is skipped when ProductLineCode is empty.
            if (!ProductConfig.IsValidCountryForOffers())
            {
                exitMethod = "Country: " + SystemInfo.CountryCode;
            }
            else if (!string.IsNullOrEmpty(CurrentProduct.ProductLineCode)
                && !WarrantyInfo.IsProductLineEligible(CurrentProduct.ProductLineCode, CurrentProduct.HardwareFamilyCode))
            {
                exitMethod = "Product line not eligible: " + CurrentProduct.ProductLineCode;
            }

            if (exitMethod == string.Empty)
            {
                // A valid serial with a Warranty object still needs a product number, except in
                // the MON group, which may continue without one. An invalid serial or a null
                // Warranty terminates with code 2, so Warranty is non-null from here on.
                if (CurrentProduct.IsValidSerial() && CurrentProduct.Warranty != null)
                {
                    if (CurrentProduct.ProductNumber == string.Empty && CurrentProduct.ProductLineGroup != "MON")
                    {
                        exitMethod = "invalid product#";
                    }
                }
                else
                {
                    exitMethod = "invalid serial#";
                }
            }

            if (exitMethod == string.Empty)
            {
                if (ProductConfig.IsValidCountryForOffers())
                {
                    // An attached device in a country that is not an R6 country returns with
                    // neither a task nor a termination. Startup then removes the backup task,
                    // which leaves this device with no task.
                    if (CurrentProduct.IsAttachedProduct)
                    {
                        if (!ProductConfig.IsCountryForR6())
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Not an R6 country, so its not applicable: " + SystemInfo.CountryCode);
                            }
                            return;
                        }
                    }
                    else if (CurrentProduct.ProductLineGroup == "NPC" || CurrentProduct.ProductLineGroup == "BNB")
                    {
                        // For the NPC and BNB product-line groups, the PC's product number must
                        // match the region. A mismatch postpones through SetFutureCampaignTask
                        // with code 15.
                        if (ComputerProductInst.IsProductValidForRegionCountry())
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Valid region code in product number");
                            }
                        }
                        else
                        {
                            SetFutureCampaignTask(CurrentProduct, "Region code mismatch");
                            exitMethod = "postpone";
                        }
                    }
                }

                if (exitMethod == string.Empty)
                {
                    // ESCount rises by one with each warranty query in QueryAndProcessTimingLogic.
                    // More than 30 queries, or more than 20 shown reminders, terminate the
                    // product. A change of campaign resets ReminderCount to 0, so the reminder
                    // limit counts per campaign.
                    if (CurrentProduct.ESCount > 30)
                    {
                        exitMethod = "Too many HPWSD calls";
                    }
                    else if (CurrentProduct.ReminderCount > 20)
                    {
                        exitMethod = "Too many reminders";
                    }
                }

                if (exitMethod == string.Empty && CurrentProduct.Warranty != null)
                {
                    // A detected care pack postpones with code 16. For a PC product, an unset
                    // WarrantyStartDate (year 1, the DateTime default) terminates with code 4
                    // instead.
                    if (CurrentProduct.Warranty.PostponeWithCarepackDetected)
                    {
                        SetFutureCampaignTask(CurrentProduct, "Care pack detected");
                        exitMethod = "postpone";
                    }
                    else if (CurrentProduct.IsPCProduct)
                    {
                        if (CurrentProduct.Warranty.WarrantyStartDate.Year == 1)
                        {
                            exitMethod = "invalid WSD/BOD";
                        }
                    }
                }

                // Warranty is non-null here, because a null Warranty already ended at the serial
                // check.
                if (exitMethod == string.Empty)
                {
                    // These products are postponed via SetFutureCampaignTask: obsolete products
                    // before EOS, products still in warranty that have no care pack link, and
                    // products with care packs disabled. A product with care packs enabled may
                    // still be postponed by a requested postpone date or by throttling, each of
                    // which sets its own shorter task.
                    if (DateTime.Now < CurrentProduct.EOSDate && CurrentProduct.IsObsolete)
                    {
                        SetFutureCampaignTask(CurrentProduct, "Product Obsolete");
                        exitMethod = "postpone";
                    }
                    else if (!CurrentProduct.Warranty.IsProductInOOW() && CurrentProduct.IsCarepackNotFound)
                    {
                        SetFutureCampaignTask(CurrentProduct, "No carepack link found");
                        exitMethod = "postpone";
                    }
                    else if (CurrentProduct.CarepackEnabled)
                    {
                        // CarepackPostponeDate counts only when it is set (year above 1) and has
                        // not passed; a run on that date itself still postpones.
                        if (CurrentProduct.CarepackPostponeDate.Year > 1 && DateTime.Today <= CurrentProduct.CarepackPostponeDate)
                        {
                            exitMethod = "postpone";
                            SetupCPLinkUnavailableTask();
                        }
                        else if (CurrentProduct.ThrottleEnable())
                        {
                            exitMethod = "postpone";
                            SetupCPThrottleTask();
                        }
                    }
                    else
                    {
                        SetFutureCampaignTask(CurrentProduct, "Carepack disabled");
                        exitMethod = "postpone";
                    }
                }
            }

            // Only termination reasons reach TerminateWarrantyForProduct. "postpone" simply
            // returns, because its task is already registered.
            if (exitMethod != string.Empty)
            {
                if (exitMethod != "postpone")
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage(exitMethod + ", terminating checker");
                    }
                    TerminateWarrantyForProduct(exitMethod, CurrentProduct);
                }
                return;
            }

            // A product past its eligibility period after expiry is postponed rather than
            // terminated, which leaves a future campaign task at least 30 days out.
            if (CurrentProduct.Warranty.IsPastEligibilityPeriod())
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Past expiry + " + CurrentProduct.Warranty.EligibilityPeriodDaysAfterExpiryForPW.ToString() + "days");
                }
                SetFutureCampaignTask(CurrentProduct, "Past grace period");
                return;
            }

            try
            {
                // Opt-in is read from the stored settings. Once today reaches EOSDate, the dialog
                // is skipped as though the user had opted in.
                bool optedIn = Common.OptedIn;
                if (DebugLog.IsDebug & optedIn)
                {
                    DebugLog.LogDebugMessage("Already opted in");
                }

                if (DateTime.Today >= CurrentProduct.EOSDate)
                {
                    optedIn = true;
                }

                if (optedIn)
                {
                    // In the opted-in path no window is created before the query. Without
                    // internet, the same task name is set to retry in one hour (TimeSpan(1, 0,
                    // 0)). A product still in warranty that needs a care pack link defers to
                    // SetupCPLinkUnavailableTask before any gating or query.
                    if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
                    {
                        if (!CurrentProduct.Warranty.IsProductInOOW() && CurrentProduct.NeedToPullCarepackLink(false))
                        {
                            SetupCPLinkUnavailableTask();
                            return;
                        }

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("internet connected");
                        }

                        // Gating runs with the final-offer flag, so during the final reminder
                        // period a running process of the checked name does not postpone the
                        // popup.
                        exitMethod = CheckGatingConditions(true);
                        if (exitMethod == string.Empty)
                        {
                            exitMethod = QueryAndProcessTimingLogic(false);
                        }
                    }
                    else
                    {
                        SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
                        return;
                    }
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Not opted in so far");
                    }

                    // Counts whole days since the warranty start, truncated by the int cast. A
                    // start at midnight on day 1 and a check at 18:00 on day 3 give 2.75 days,
                    // which becomes 2.
                    int daysAfterBOD = (int)(DateTime.Now - CurrentProduct.Warranty.WarrantyStartDate).TotalDays;
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("currentProduct.WarrantyInformation.warrantyStartDate = " + CurrentProduct.Warranty.WarrantyStartDate
                            + "; daysAfterBOD=" + daysAfterBOD.ToString());
                    }

                    // Until DaysAfterBODFor1stReminder days have passed nothing is shown, and a
                    // task named OptInTask is set for the start date plus that many days.
                    if (daysAfterBOD >= CurrentProduct.Warranty.DaysAfterBODFor1stReminder)
                    {
                        if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
                        {
                            if (!CurrentProduct.Warranty.IsProductInOOW() && CurrentProduct.NeedToPullCarepackLink(false))
                            {
                                SetupCPLinkUnavailableTask();
                                return;
                            }

                            // The status window exists before the opt-in dialog so that
                            // ExpireOnOptIn can set it to null on its no-internet branch. If the
                            // session ends during the modal dialog, the window is dropped and the
                            // method returns without scheduling anything.
                            StatusWindow = new ReminderStatus();
                            exitMethod = ExpireOnOptIn();
                            if (WindowsEnding)
                            {
                                StatusWindow = null;
                                return;
                            }

                            if (exitMethod == string.Empty)
                            {
                                dummy placeholderWindow = new dummy();
                                // The window first shows the WaitLoading view. DoEvents processes
                                // pending Windows messages before the query, which runs
                                // synchronously on this thread.
                                CurrentProduct.Warranty.CurrentUIType = StatusType.WaitLoading;
                                UpdateStatusWindow(true);
                                StatusWindow.Show();
                                WinForms.Application.DoEvents();

                                // Internet is checked again after the dialog. If the connection is
                                // gone, WaitForInternetAvailability polls for up to 60 minutes
                                // while showing the wait-for-internet view.
                                if (ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("internet connected");
                                    }
                                    exitMethod = QueryAndProcessTimingLogic(true);
                                }
                                else if (WaitForInternetAvailability())
                                {
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("internet connected");
                                    }
                                    exitMethod = QueryAndProcessTimingLogic(true);
                                }
                                else
                                {
                                    // If the wait failed and the session is ending, or the window
                                    // is no longer loaded, the method returns without a task.
                                    // Otherwise a one-day retry task (TimeSpan(1, 0, 0, 0)) is set
                                    // and the error view replaces the wait view.
                                    if (WindowsEnding)
                                    {
                                        return;
                                    }

                                    if (StatusWindow != null && !StatusWindow.IsLoaded)
                                    {
                                        return;
                                    }

                                    SetupInternetUnavailableTask(new TimeSpan(1, 0, 0, 0));
                                    exitMethod = "postpone";
                                    CurrentProduct.Warranty.CurrentUIType = StatusType.ErrorMessage;
                                    UpdateStatusWindow(true);
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("no internet");
                                    }
                                }

                                placeholderWindow.Close();
                                placeholderWindow = null;
                            }
                        }
                        else
                        {
                            SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
                            return;
                        }
                    }
                    else
                    {
                        SetReminderAfterBOD(CurrentProduct.Warranty.DaysAfterBODFor1stReminder, null, "OptInTask");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in main loop: " + ex.Message + ex.StackTrace);
                }
            }

            // On success, a care pack found by the query still turns into a future campaign task,
            // and the shown window stays open.
            if (exitMethod == string.Empty)
            {
                if (CurrentProduct.Warranty.PostponeWithCarepackDetected)
                {
                    SetFutureCampaignTask(CurrentProduct, "Care pack detected");
                }
            }
            else
            {
                // A window that never loaded is dropped, so the check in Application_Startup shuts
                // the process down.
                if (StatusWindow != null && !StatusWindow.IsLoaded)
                {
                    StatusWindow = null;
                }

                if (exitMethod == "postpone")
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Check has been postponed, exiting");
                    }
                }
                else
                {
                    TerminateWarrantyForProduct(exitMethod, CurrentProduct);
                }
            }
        }

        // device scan scenario, to ensure only eligible devices are scheduled
        private void PerformDeviceScanAndScheduleTasks()
        {
            // A new ComputerProduct is built for every scan. Only the weekly mode goes further,
            // and only while the scan is allowed: the kill switch removes the R6 tasks and stops,
            // the weekly task is registered, and then each eligible PRN device followed by each
            // eligible MON device gets one initial task at a spaced-out start date. A device is
            // initialised only when its task registers.
            ComputerProductInst = new ComputerProduct();

            if (ComputerProductInst.AttachedProducts == null)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("PerformDeviceScanAndScheduleTasks: No devices detected or error in detection");
                }
            }

            if ((CommandLineOptions.ExecutionMode == CommandLineOptions.ExecutionModeType.WeeklyScanForR6)
                && (Common.IsWeeklyScanAllowed()))
            {
                if (Common.KillR6Offers)
                {
                    Common.RemoveR6Tasks();
                    return;
                }

                if (Common.IsWeeklyScanAllowed())
                {
                    RegisterWeeklyDeviceScan();
                }

                if (ComputerProductInst.AttachedProducts.Count > 0)
                {
                    try
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Checking attached products and scheduling task where appropriate", DebugLog.IndentType.Indent);
                        }

                        // A Microsoft.VisualBasic.Collection keyed by serial. Adding the same
                        // serial twice throws, which ends that group's loop in its catch.
                        Collection legitimateProductsForOffer = new Collection();
                        AddGroupMatchingProductsToList(legitimateProductsForOffer, "PRN");
                        AddGroupMatchingProductsToList(legitimateProductsForOffer, "MON");

                        foreach (AttachedDevice legitimateProduct in legitimateProductsForOffer)
                        {
                            // The spacing for each device is computed against the next scheduled
                            // dates of the PC and of every attached device.
                            DateTime nextLegitDate = GetNextLegitimateDateTimeForProduct(legitimateProduct);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Next legitimate task date : " + nextLegitDate);
                            }
                            // Registered with a zero interval and the computed start date, under a
                            // task name and switch derived from the device.
                            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(legitimateProduct),
                                                            Common.AppProductName + ": Initial task",
                                                            Common.WarrantyTaskSwitch(legitimateProduct), new TimeSpan(), nextLegitDate))
                            {
                                legitimateProduct.Initialize();
                            }
                        }

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("End of legitimate products loop", DebugLog.IndentType.Outdent);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception in PerformDeviceScanAndScheduleTasks: " + ex.Message, DebugLog.IndentType.Outdent);
                        }
                    }

                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("No eligible products found for scheduling tasks");
                    }
                }
            }
        }

        /// <summary>
        /// Adds the devices of one product-line group to the list. A device that was terminated as
        /// not eligible for its product line but is eligible again has its termination reset first,
        /// so it can qualify in the same pass. Only eligible, non-terminated devices whose
        /// NextScheduledTaskDate is unset (year 1) are added, so devices that already have a task
        /// are skipped. An exception ends the loop for that group and is only logged.
        /// </summary>
        private void AddGroupMatchingProductsToList(Collection legitimateProductsForOffer, string group)
        {
            try
            {
                foreach (GenericProductBase product in ComputerProductInst.AttachedProducts)
                {
                    if (product.ProductLineGroup == group)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage(product.ProductType + "(" + product.ProductName + ":" + product.SerialNumber + "): IsObsolete = " + product.IsObsolete + "; IsTerminated = " + product.ToString() + "; CarepackLink = " + product.CarepackLink + "; CurrentScheduledTask = " + product.CurrentScheduledTask + "; ProductConfig.IsCountryForR6() = " + ProductConfig.IsCountryForR6());
                        }

                        if (product.IsTerminated && product.TerminationReason.StartsWith("Product line not eligible")
                            && product.IsEligbleForOffers())
                        {
                            product.ResetTermination();
                        }

                        if (product.IsEligbleForOffers())
                        {
                            if ((product.NextScheduledTaskDate.Year == 1) & !product.IsTerminated)
                            {
                                legitimateProductsForOffer.Add(product, product.SerialNumber);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in AddGroupMatchingProductsToList: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds fromProduct's next scheduled date when that date is set and either no preferred
        /// date is given or the date lies within forProduct's buffer on either side. With a 7-day
        /// buffer and a preferred day 12, a date on day 18 is 6 days off and is added, while one on
        /// day 20 is 8 days off and is left out. The long cast truncates toward zero, so 7.9 days
        /// counts as 7 and still falls inside.
        /// </summary>
        private void AddToListIfNextScheduledDateIfWithinBuffer(ref SortedList sortedListOfDates,
                                                                    GenericProductBase forProduct,
                                                                    DateTime preferredDate,
                                                                    GenericProductBase fromProduct)
        {
            if (fromProduct.NextScheduledTaskDate.Year != 1)
            {
                bool includeNSTD = false;

                if (preferredDate.Year == 1)
                {
                    includeNSTD = true;
                }
                else
                {
                    long diffInDays = (long)((preferredDate - fromProduct.NextScheduledTaskDate)).TotalDays;
                    if (diffInDays < 0)
                    {
                        diffInDays = 0 - diffInDays;
                    }

                    if (diffInDays <= GetBufferDaysFor(forProduct))
                    {
                        includeNSTD = true;
                    }
                }

                if (includeNSTD)
                {
                    Common.AddToSortedListBasedOnDates(ref sortedListOfDates, fromProduct.NextScheduledTaskDate, fromProduct.NextScheduledTaskDate);
                }
            }
        }

        // Send 30 minutes from now if no product has next scheduled date and if preferred date isn't set
        // Else return the preferred date, or the first date that keeps the buffer to the other scheduled dates
        private DateTime GetNextLegitimateDateTimeForProduct(GenericProductBase product, DateTime preferredEarliestDate = default(DateTime))
        {
            // Trace with a 7-day buffer, a preferred day 12 and listed dates on days 10 and 18.
            // Day 10 is 2 days before the preferred day and day 12 is 6 days before day 18, so
            // neither early return applies. The loop moves the candidate to day 17 (10 + 7); day
            // 18 is then 1 day away, so it moves to day 25, which is returned. The result is
            // compared only with the dates in this list.
            SortedList sortedListOfDates = new SortedList();
            Int32 bufferInDays = GetBufferDaysFor(product);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("GetNextLegitimateDateTimeForProduct: getting nearest next scheduled date for any product");
            }

            AddToListIfNextScheduledDateIfWithinBuffer(ref sortedListOfDates, product, preferredEarliestDate, ComputerProductInst);
            foreach (GenericProductBase attachedProduct in ComputerProductInst.AttachedProducts)
            {
                AddToListIfNextScheduledDateIfWithinBuffer(ref sortedListOfDates, product, preferredEarliestDate, attachedProduct);
            }

            // The code reads index 0 as the earliest date and this index as the latest.
            Int32 itemCount = sortedListOfDates.Count - 1;
            DateTime firstDate;
            TimeSpan span;

            if (sortedListOfDates.Count > 0)
            {
                if (preferredEarliestDate.Year == 1)
                {
                    // Without a preferred date the candidate is 30 minutes from now, the same
                    // value the empty-list branch returns.
                    preferredEarliestDate = DateTime.Now.Add(new TimeSpan(0, 30, 0));
                }

                // The preferred date is returned unchanged when the earliest listed date is at
                // least one full buffer after it.
                firstDate = (DateTime)sortedListOfDates.GetByIndex(0);
                span = firstDate - preferredEarliestDate;
                if (span.TotalDays >= bufferInDays)
                {
                    return preferredEarliestDate;
                }

                firstDate = (DateTime)sortedListOfDates.GetByIndex(itemCount);
                span = preferredEarliestDate - firstDate;
                // The preferred date is also kept when it is at least a full buffer after the
                // latest scheduled date.
                if (span.TotalDays >= bufferInDays)
                {
                    return preferredEarliestDate;
                }

                DateTime nextReqDate = preferredEarliestDate;
                // Each date that comes closer than the buffer, on either side, pushes the candidate
                // to that date plus the buffer. Dates further out leave it unchanged.
                foreach (DictionaryEntry currentEntry in sortedListOfDates)
                {
                    firstDate = (DateTime)currentEntry.Value;
                    span = firstDate - nextReqDate;
                    if (Math.Abs(span.TotalDays) < bufferInDays)
                    {
                        nextReqDate = firstDate.Add(new TimeSpan(bufferInDays, 0, 0, 0));
                    }
                }
                return nextReqDate;
            }
            else
            {
                if (preferredEarliestDate.Year == 1)
                {
                    return DateTime.Now.Add(new TimeSpan(0, 30, 0));
                }
                else
                {
                    return preferredEarliestDate;
                }
            }
        }

        /// <summary>
        /// Spacing between device tasks. It is 7 days while the warranty is missing, has no end
        /// date (year 1) or has not yet ended, and 30 days once the end date has passed.
        /// </summary>
        private Int32 GetBufferDaysFor(GenericProductBase product)
        {
            if (product.Warranty == null)
            {
                return 7;
            };

            if (product.Warranty.overallWarrantyEndDate.Year == 1 || DateTime.Now < product.Warranty.overallWarrantyEndDate)
            {
                // before expiry
                return 7;
            }
            else
            {
                // after expiry
                return 30;
            };
        }

        /// <summary>
        /// Blocks the caller while it polls connectivity every 500 ms through Common.yieldedDelay,
        /// showing the wait-for-internet view meanwhile. It returns false as soon as yieldedDelay
        /// reports false, or after 60 minutes, which is at most about 7200 polls. In every case the
        /// view is set back to WaitLoading before it returns.
        /// </summary>
        private bool WaitForInternetAvailability()
        {
            bool isInternetAvailable = true;

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In waitForInternetAvailability");
            }

            Stopwatch sw = new Stopwatch();
            sw.Start();

            CurrentProduct.Warranty.CurrentUIType = StatusType.WaitInternet;
            UpdateStatusWindow(true);
            while (!ConnectivityCheck.isInternetConnected(Common.WarrantyCheckerRegKey))
            {
                if (!Common.yieldedDelay(500))
                {
                    isInternetAvailable = false;
                    break;
                }
                else
                {
                    if (sw.Elapsed.TotalMinutes >= 60)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Timed out after " + sw.Elapsed.TotalSeconds.ToString() + " seconds");
                        }
                        isInternetAvailable = false;
                        break;
                    }
                }
            }

            CurrentProduct.Warranty.CurrentUIType = StatusType.WaitLoading;
            UpdateStatusWindow(true);
            sw.Stop();
            sw = null;

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Returning flag isInternetAvailable=" + isInternetAvailable.ToString());
            }

            return isInternetAvailable;
        }

        /// <summary>
        /// Returns "postpone" after registering a short retry task, or an empty string when the
        /// popup may appear now. While a process with the checked name runs, the popup is deferred
        /// by 30 minutes up to five runs in a row: the product's counter goes from 0 to 5 with a
        /// postpone each time, and when it is found at 5 it is reset to 0 and this check passes. A
        /// foreground application in full screen defers the popup by one hour, with no limit.
        /// </summary>
        private string CheckGatingConditions(bool checkForFinalOfferPeriod = false)
        {
            // Suppress warranty offers while HPSA is running
            if (Process.GetProcessesByName("HPSF").Length >= 1)
            {
                bool showMessageBox = true;
                if (checkForFinalOfferPeriod && CurrentProduct.Warranty != null && CurrentProduct.Warranty.IsFinalReminderPeriod())
                    showMessageBox = false;

                if (showMessageBox)
                { 
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("CurrentProduct.HPSAPostponeCount = " + CurrentProduct.HPSAPostponeCount);
                    }
                    if (CurrentProduct.HPSAPostponeCount >= 5)
                    {
                        CurrentProduct.HPSAPostponeCount = 0;
                    }
                    else
                    {
                        CurrentProduct.HPSAPostponeCount += 1;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("CurrentProduct.HPSAPostponeCount after incrementing = " + CurrentProduct.HPSAPostponeCount);
                        }
                        SetupHPSARunningTask();
                        return "postpone";
                    }
                }
            }

            if (Utils.FullScreenMode.CheckFullScreen())
            {
                SetupUserInFullScreenModeTask();
                return "postpone";
            }

            return string.Empty;
        }

        /// <summary>
        /// Shows the opt-in dialog modally and turns the user's answer into an exit string. It
        /// first applies the gating checks without the final-period exception and then requires
        /// internet; without internet it sets a one-hour retry and clears StatusWindow. The
        /// last-dialog record and the ShowOptIn tracking are written before the dialog appears.
        /// </summary>
        private string ExpireOnOptIn()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("In expireOnOptIn");
            }

            string exitMethod = CheckGatingConditions();
            if (exitMethod == string.Empty)
            {
                if (ConnectivityCheck.isInternetConnected())
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("internet connected");
                        DebugLog.LogDebugMessage("Showing optin dialog now");
                    }

                    OptInDialog = new Views.Optin();

                    SetLastDialog((int)StringDef.PopupCategory.OptIn);

                    CurrentWindow = OptInDialog; // windowType = 0;
                    UpdateOptinWindow();
                    MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ShowOptIn);
                    // ShowDialog blocks until the dialog closes; the checkboxes and userClosing
                    // are read afterwards.
                    OptInDialog.ShowDialog();

                    // "Don't send" wins over "always use". The permanent opt-in is stored only
                    // when the user confirmed through the dialog, which userClosing indicates.
                    if (OptInDialog.optDontSendData.IsChecked.Value)
                    {
                        SetFutureCampaignTask(CurrentProduct, "User opted out");
                        exitMethod = "postpone";
                    }
                    else
                        if (OptInDialog.chkAlwaysUse.IsChecked.Value && OptInDialog.userClosing)
                    {
                        Common.OptedIn = true;
                    }

                    // A dialog closed without userClosing set postpones even when the don't-send
                    // branch has already done so. The second SetFutureCampaignTask call registers
                    // the task again and its reason wins, so PostponeCode ends at 4 rather than 3.
                    if (!OptInDialog.userClosing)
                    {
                        SetFutureCampaignTask(CurrentProduct, "User closed optIn window");
                        exitMethod = "postpone";
                        MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ClickClose);
                    }

                    // The dialog is closed and released after each showing, and the next call
                    // builds a new one.
                    OptInDialog.Close();
                    OptInDialog = null;
                }
                else
                {
                    SetupInternetUnavailableTask(new TimeSpan(1, 0, 0));
                    exitMethod = "postpone";
                    StatusWindow = null;
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("returning " + exitMethod + " from expireOnOptIn");
            }
            return exitMethod;
        }

        /// <summary>
        /// Shows a window that was prepared earlier: 0 is the opt-in window and 1 the status
        /// window. Type 2 does nothing here, and a null field for the chosen type throws
        /// NullReferenceException.
        /// </summary>
        public void ShowWindow(int windowType)
        {
            switch (windowType)
            {
                case 0:
                    OptInDialog.Show();
                    break;
                case 1:
                    StatusWindow.Show();
                    break;
                case 2:
                    break;
            }
        }

        /// <summary>
        /// Hides the opt-in and status windows instead of closing them, so they can be shown again;
        /// a closed WPF window cannot be reopened. The video window is closed and released, so
        /// ShowVideoPlayer will build a new one.
        /// </summary>
        public void CloseUI(int windowType)
        {
            switch (windowType)
            {
                case 0:
                    OptInDialog.Hide();
                    break;
                case 1:
                    StatusWindow.Hide();
                    break;
                case 2:
                    if (VideoWindow != null)
                    {
                        VideoWindow.Close();
                        VideoWindow = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the warranty query for CurrentProduct and applies the timing rules. In R6 countries
        /// right after opt-in, the PC and eligible attached devices are queried in the same
        /// request. It then shows the status window when allowed. A true followingOptin means the
        /// user has just confirmed the dialog: errors are then shown instead of hidden, fewer
        /// rechecks are allowed, and the gating checks are not repeated.
        /// </summary>
        private string QueryAndProcessTimingLogic(bool followingOptin)
        {

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entetred QueryAndProcessTimingLogic", DebugLog.IndentType.Indent);
            }

            string exitMethod = string.Empty;

            // A missing product number triggers one lookup. If it is still empty afterwards, the
            // run ends with "ProductNumber not found" (code 25) and the error view.
            if (CurrentProduct.ProductNumber == string.Empty)
            {
                CurrentProduct.PerformProductIDLookup();
            }

            if (CurrentProduct.ProductNumber == string.Empty)
            {
                exitMethod = "ProductNumber not found";
                ShowErrorStatus = true;
            }

            string allAttachedSerials = string.Empty;
            bool postponeNextReminder = false;

            // A device joins the combined query only if it has no entitlement yet, is eligible and
            // is not terminated. Each such device adds a line made of its serial, a space and its
            // product number, ended by CR LF, such as "SN1 PN1\r\n".
            if (ProductConfig.IsCountryForR6() && followingOptin)
            {
                if (CurrentProduct.IsAttachedProduct)
                {
                    if ((ComputerProductInst.Warranty != null)
                        && (!ComputerProductInst.IsEntitlementAvailable)
                        && (ComputerProductInst.IsEligbleForOffers())
                        && (!ComputerProductInst.IsTerminated))
                    {
                        // When the current product is a device, the PC's own warranty also needs
                        // data. With UseOSWSD, the PC goes into the combined list with "_root"
                        // after its serial (a plain space for a simulated SKU); otherwise the PC
                        // is queried and parsed separately here.
                        ComputerProductInst.ESCount += 1;

                        if (Common.UseOSWSD)
                        {
                            allAttachedSerials = ComputerProductInst.SerialNumber + (ComputerProductInst.IsSimulatedSKU ? " " : "_root ") + ComputerProductInst.ProductNumber;
                        }
                        else
                        {
                            if ((!CurrentProduct.Warranty.IsValidEntitlement)
                                || (CurrentProduct.Warranty.CurrentUIType < StatusType.WarrantyInfoReceived)
                                || !CurrentProduct.Warranty.IsNotEWStatus)
                            {
                                ComputerProductInst.Warranty.RunESQuery(string.Empty);
                                ComputerProductInst.Warranty.parseEntitlement(string.Empty);
                            }
                        }
                    }
                }

                // The current product is skipped here because the main query covers it; the loop
                // visits all attached devices even when CurrentProduct is the PC.
                foreach (AttachedDevice attDev in ComputerProductInst.AttachedProducts)
                {
                    if ((!ReferenceEquals(attDev, CurrentProduct))
                        && (!attDev.IsEntitlementAvailable)
                        && (attDev.IsEligbleForOffers())
                        && (!attDev.IsTerminated))
                    {
                        allAttachedSerials = allAttachedSerials + (""
                            + attDev.SerialNumberForWarranty
                            + " " + attDev.ProductNumber + "\r\n");

                        // create a line item if full serial number is available
                        if (!Common.UseOSWSDFullSN && attDev.FullSerialNumber.Length > 10
                            && !attDev.FullSerialNumber.Equals(attDev.SerialNumberForWarranty))
                        {
                            // A full serial longer than 10 characters that differs from the
                            // warranty serial adds a second line and counts one more query for
                            // that device.
                            attDev.ESCount += 1;
                            allAttachedSerials = allAttachedSerials + (""
                                + attDev.FullSerialNumber
                                + " " + attDev.ProductNumber + "\r\n");
                        }
                    }
                }
            }

            // Once EOS has passed no query is made, and the timing rules run on the warranty data
            // already held.
            if (DateTime.Today >= CurrentProduct.EOSDate) // For expired date
            {
                postponeNextReminder = true;
            }

            if (postponeNextReminder == false)
            {
                // The query is repeated only when the entitlement is invalid, the warranty info
                // has not yet been received, or the status is EW; otherwise the previous result
                // stands.
                if ((!CurrentProduct.Warranty.IsValidEntitlement)
                    || (CurrentProduct.Warranty.CurrentUIType < StatusType.WarrantyInfoReceived)
                    || !CurrentProduct.Warranty.IsNotEWStatus)
                {
                    if ((allAttachedSerials != string.Empty) || (CurrentProduct.ProductNumber != string.Empty))
                    {
                        // ESCount counts queries for the current product, and MainLogic terminates
                        // the product above 30. The single request that follows covers the current
                        // product and every listed device, and each product then parses its own
                        // part with parseEntitlement.
                        CurrentProduct.ESCount += 1;

                        // single call for all devices
                        if (CurrentProduct.Warranty.RunESQuery(allAttachedSerials))
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("ES query success");
                            }

                            // With UseOSWSD the PC was part of the shared request, so its part of
                            // the reply is parsed here when the current product is a device.
                            if (Common.UseOSWSD)
                            {
                                if (CurrentProduct.IsAttachedProduct)
                                {
                                    if (ComputerProductInst.Warranty != null)
                                    {
                                        ComputerProductInst.Warranty.parseEntitlement(string.Empty);
                                    }
                                }
                            }
                            if (!string.Equals(allAttachedSerials, string.Empty))
                            {
                                // Each attached device other than the current one parses its part
                                // of the shared reply; devices without a Warranty object are
                                // skipped.
                                foreach (AttachedDevice ad in ComputerProductInst.AttachedProducts)
                                {
                                    if ((!ReferenceEquals(ad, CurrentProduct)
                                        && ad.Warranty != null))
                                    {
                                        ad.Warranty.parseEntitlement(string.Empty);
                                    }
                                }
                            }

                            if (CurrentProduct.Warranty.parseEntitlement(string.Empty))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("xml parsed successfully");
                                }
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("warrantyInfo:" + Environment.NewLine + CurrentProduct.Warranty.ToString());
                                }

                                // A reply that parses may still carry error states.
                                // PostponeOnWarrantyErrors chooses between a recheck task, a
                                // future campaign and continuing.
                                exitMethod = PostponeOnWarrantyErrors(followingOptin);
                                if (exitMethod != string.Empty)
                                {
                                    ShowErrorStatus = true;
                                }
                            }
                            else
                            {
                                // A reply that cannot be parsed is handled like a failed request:
                                // both force the recheck path.
                                ShowErrorStatus = true;
                                exitMethod = PostponeOnWarrantyErrors(followingOptin, true);
                            }
                        }
                        else
                        {
                            ShowErrorStatus = true;
                            exitMethod = PostponeOnWarrantyErrors(followingOptin, true);
                        }

                        // This block runs only when a query was made, so the failure text is
                        // posted only for runs that reached the query.
                        if (ShowErrorStatus)
                        {
                            PostESFailureInfoToIISLog(CurrentProduct, followingOptin);
                        }
                    }
                }
            }
            bool showStatusNow = true; 
            // apply business rules
            if (exitMethod == string.Empty)
            {
                // The timing rules run only when no error or postpone has been decided yet.
                exitMethod = ExpireOnTimingLogic(followingOptin, ref showStatusNow);
            }

            // lastPopup is the campaign of the current state, as UpdateStatusWindow stores it in
            // LastCampaign. Any other state gives 0.
            int lastPopup = 0;
            switch (CurrentProduct.Warranty.CurrentUIType)
            {
                case StatusType.InWarranty:
                case StatusType.InWarrantyStatusOnly:
                case StatusType.EWWarranty:
                case StatusType.EWWarrantyStatusOnly:
                    lastPopup = (int)CampaignType.BASE;
                    break;
                case StatusType.PostWarranty:
                case StatusType.PostWarrantyStatusOnly:
                    lastPopup = (int)CampaignType.AFTERBASE;
                    break;
                case StatusType.SecondCP:
                case StatusType.SecondCPStatusOnly:
                    lastPopup = (int)CampaignType.AFTERCARE;
                    break;
                case StatusType.OutOfWarranty:
                case StatusType.OOWStatusOnly:
                    lastPopup = (int)CampaignType.AFTERWARR;
                    break;
            }

            // A change of campaign resets ReminderCount, so MainLogic's limit of 20 applies to
            // each campaign separately. For example, InWarranty maps to BASE, so when LastCampaign
            // was AFTERBASE the count starts again from 0.
            if (CurrentProduct.LastCampaign != lastPopup)
            {
                // Different popups should be shown at least once
                CurrentProduct.ReminderCount = 0;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("currentUIType=" + CurrentProduct.Warranty.CurrentUIType.ToString() +
                    "; currentInWarrantyStatus=" + CurrentProduct.Warranty.CurrentInWarrantyStatus.ToString() +
                    "; currentPostWarrantyStatus=" + CurrentProduct.Warranty.CurrentPostWarrantyStatus.ToString());
            }

            // Outside the opt-in flow, a run that found a care pack shows nothing; the care pack
            // task is set at the end of this method.
            if (!followingOptin && CurrentProduct.Warranty.PostponeWithCarepackDetected)
            {
                showStatusNow = false;
            }

            // Errors are displayed only right after opt-in. Scheduled runs keep the error silent
            // and rely on the task that has already been set.
            if (ShowErrorStatus)
            {
                CurrentProduct.Warranty.CurrentUIType = StatusType.ErrorMessage;
                if (!followingOptin)
                {
                    showStatusNow = false;
                }
            }

            if (showStatusNow)
            {
                if (!followingOptin)
                {
                    // Scheduled runs repeat the gating checks, with the final-period flag, just
                    // before showing; a postpone at this point hides the window.
                    exitMethod = CheckGatingConditions(true);
                    if (exitMethod != string.Empty)
                    {
                        showStatusNow = false;
                    }
                }

                if (showStatusNow)
                {
                    // When UpdateDiscountIfNeeded reports a change and the PC takes upgrade
                    // offers, the timing rules run again with the new discount, which may turn
                    // showStatusNow off.
                    if (CurrentProduct.UpdateDiscountIfNeeded() && CurrentProduct.Warranty.IsPCForUpgradeOffers())
                    {
                        exitMethod = ExpireOnTimingLogic(followingOptin, ref showStatusNow);
                    }

                    // A CLM failure sets a one-day task. After opt-in the error view with retry
                    // text is shown; on a scheduled run nothing is shown.
                    if (CurrentProduct.CLMError == true)
                    {
                        SetupCLMFailTask();
                        exitMethod = "postpone";
                        if (followingOptin)
                        {
                            CurrentProduct.Warranty.CurrentUIType = StatusType.ErrorMessage;
                            ShowErrorStatus = true;
                            ShowRetryTomorrow = true;
                        }
                        else
                        {
                            ShowErrorStatus = false;
                            showStatusNow = false;
                        }
                    }

                    if (showStatusNow)
                    {
                        // UpdateStatusWindow fills the window and returns whether it should be
                        // shown. For example, it returns false for an error view on a window that
                        // is no longer loaded.
                        showStatusNow = UpdateStatusWindow(followingOptin);

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("QueryAndProcessTimingLogic showStatusNow value: " + showStatusNow.ToString());
                        }
                    }

                    if (showStatusNow)
                    {
                        // Show is not modal, so the call returns and the process stays up through
                        // the loaded window. DoEvents processes pending messages before the
                        // metrics are written.
                        StatusWindow.Show();
                        WinForms.Application.DoEvents();

                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("QueryAndProcessTimingLogic show status now");
                        }

                        try
                        {
                            // Tracking is written only for states at or above WaitLoading in
                            // StatusType order.
                            if (CurrentProduct.Warranty.CurrentUIType >= StatusType.WaitLoading)
                            {
                                int uiType = 0;
                                if (CurrentProduct.Warranty.CurrentUIType == StatusType.InWarranty
                                    || CurrentProduct.Warranty.CurrentUIType == StatusType.InWarrantyStatusOnly
                                    || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarranty
                                    || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarrantyStatusOnly)
                                {
                                    uiType = (int)CurrentProduct.Warranty.CurrentInWarrantyStatus;
                                }
                                else
                                {
                                    // Post-warranty statuses are reported 7 above their enum
                                    // value, so a CurrentPostWarrantyStatus of 2 gives uiType 9.
                                    // In-warranty and EW views use their in-warranty status value
                                    // unchanged.
                                    uiType = (int)CurrentProduct.Warranty.CurrentPostWarrantyStatus + 7;
                                }

                                int statusTypeCode = (int)CurrentProduct.Warranty.CurrentUIType;
                                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("statusTypeCode: " + statusTypeCode);

                                if (MetricsObj != null)
                                {
                                    MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex, statusTypeCode);

                                    // Offer states after ReminderDialog01 without EW status add a
                                    // state code only for SecondCP, OutOfWarranty and their
                                    // status-only forms. States up to ReminderDialog01, and EW
                                    // states, track their UI type value plus 1.
                                    if (CurrentProduct.Warranty.CurrentUIType > StatusType.ReminderDialog01
                                        && CurrentProduct.Warranty.IsNotEWStatus)
                                    {
                                        if (CurrentProduct.Warranty.CurrentUIType == StatusType.SecondCP
                                        || CurrentProduct.Warranty.CurrentUIType == StatusType.OutOfWarranty)
                                        {
                                            MetricsObj.AddTracking((int)StringDef.DiagnosticCode.StateOOW);
                                        }
                                        else if (CurrentProduct.Warranty.CurrentUIType == StatusType.SecondCPStatusOnly
                                            || CurrentProduct.Warranty.CurrentUIType == StatusType.OOWStatusOnly)
                                        {
                                            MetricsObj.AddTracking((int)StringDef.DiagnosticCode.StateOOWSO);
                                        }

                                    }
                                    else
                                    {
                                        MetricsObj.AddTracking((int)CurrentProduct.Warranty.CurrentUIType + 1);
                                    }

                                    MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 1, uiType);
                                    MetricsObj.AddTracking((int)StringDef.DiagnosticCode.StateIW_Day2AfterBOD + uiType);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Exception in queryAndProcessTimingLogic posting metrics : " + ex.Message);
                            }
                        }

                    }
                }
            }

            // A care pack found in this run overrides any other outcome with a future campaign
            // task at least 30 days out.
            if (CurrentProduct.Warranty.PostponeWithCarepackDetected)
            {
                SetFutureCampaignTask(CurrentProduct, "Care pack detected");
                exitMethod = "postpone";
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting QueryAndProcessTimingLogic returning:" + exitMethod, DebugLog.IndentType.Outdent);
            }
            return exitMethod;
        }

        /// <summary>
        /// Applies the timing rules to the warranty period states and schedules the next reminder
        /// or a future campaign. Period states are refreshed first; in R6 countries after opt-in
        /// this also covers the PC and the other devices. Only PC products, and attached devices in
        /// R6 countries, are checked; any other product returns an empty string. Scheduling a
        /// reminder hides the window only on scheduled runs. Exceptions are logged and the exit
        /// string reached so far is returned.
        /// </summary>
        private string ExpireOnTimingLogic(bool followingOptin, ref bool showStatusNow)
        {
            string exitMethod = string.Empty;
            try
            {
                CurrentProduct.Warranty.SetWarrantyPeriodStates();

                if (ProductConfig.IsCountryForR6() && followingOptin)
                {
                    if (CurrentProduct.IsAttachedProduct)
                    {
                        if (ComputerProductInst.Warranty != null)
                        {
                            ComputerProductInst.Warranty.SetWarrantyPeriodStates();
                        }
                    }

                    foreach (AttachedDevice ad in ComputerProductInst.AttachedProducts)
                    {
                        if ((!ReferenceEquals(ad, CurrentProduct)
                            && ad.Warranty != null))
                        {
                            ad.Warranty.SetWarrantyPeriodStates();
                        }
                    }
                }

                if (CurrentProduct.IsPCProduct
                    || ((CurrentProduct.IsAttachedProduct) && (ProductConfig.IsCountryForR6())))
                {
                    if (ProductConfig.IsValidCountryForOffers())
                    {
                        // On the day before the second day after the start date, scheduled runs
                        // only set the reminder at the start date plus DaysAfterBODFor1stReminder
                        // and show nothing; after opt-in the window is shown.
                        if (CurrentProduct.Warranty.CurrentUIType == StatusType.InWarranty
                            && CurrentProduct.Warranty.CurrentInWarrantyStatus == WarrantyInfo.InWarrantyStatus.DayBefore2ndAfterBOD)
                        {
                            if (!followingOptin)
                            {
                                // No action until BOD + 1 day
                                showStatusNow = false;
                                SetReminderAfterBOD(CurrentProduct.Warranty.DaysAfterBODFor1stReminder);
                            }
                        }
                        else
                        {
                            string postponeReason = "Unknown";
                            // InWarranty, EWWarranty and PostWarranty have no case here, so they
                            // leave exitMethod empty and the offer popup goes ahead. Status-only
                            // in-warranty views schedule the next check instead: at expiry when at
                            // Day15BeforeED, 60 days before expiry when at Day75BeforeED, and by
                            // country rules otherwise. Countries with in-warranty offers only, and
                            // excluded in-warranty offers, postpone.
                            switch (CurrentProduct.Warranty.CurrentUIType)
                            {
                                case StatusType.InWarrantyStatusOnly:
                                case StatusType.EWWarrantyStatusOnly:
                                    if (CurrentProduct.Warranty.CurrentInWarrantyStatus == WarrantyInfo.InWarrantyStatus.Day15BeforeED)
                                    {
                                        SetReminderOnExpiry(CurrentProduct, false);
                                        if (!followingOptin)
                                        {
                                            showStatusNow = false;
                                        }
                                    }
                                    else
                                    if (CurrentProduct.Warranty.CurrentInWarrantyStatus == WarrantyInfo.InWarrantyStatus.Day75BeforeED)
                                    {
                                        SetReminderBeforeExpiry(60, CurrentProduct);
                                        if (!followingOptin)
                                        {
                                            showStatusNow = false;
                                        }
                                    }
                                    else if (CurrentProduct.Warranty.IsInwarrantyOnlyCountry())
                                    {
                                        postponeReason = "Too close to expiry";
                                        exitMethod = "postpone";
                                    }
                                    else if (CurrentProduct.Warranty.IsPostWarrantyOnlyCountry())
                                    {
                                        SetReminderOnExpiry(CurrentProduct, false);
                                        if (!followingOptin)
                                        {
                                            showStatusNow = false;
                                        }
                                    }
                                    else if (CurrentProduct.Warranty.IsInwarrantyExcluded())
                                    {
                                        postponeReason = "No Iw offer available";
                                        exitMethod = "postpone";
                                    }
                                    else
                                    {
                                        SetReminderOnExpiry(CurrentProduct, false);
                                        if (!followingOptin)
                                        {
                                            showStatusNow = false;
                                        }
                                    }
                                    break;
                                case StatusType.PostWarrantyStatusOnly:
                                case StatusType.SecondCP:
                                case StatusType.OutOfWarranty:
                                case StatusType.SecondCPStatusOnly:
                                case StatusType.OOWStatusOnly:
                                    // Post-warranty and later states. A product in OOW continues
                                    // only inside its discount period. A product not in OOW is
                                    // postponed, with the reason taken from its exclusion or grace
                                    // state and left as "Unknown" otherwise, which matches no
                                    // PostponeCode.
                                    if (CurrentProduct.Warranty.IsProductInOOW())
                                    {
                                        if (!CurrentProduct.Warranty.WithinDiscountPeriod())
                                        {
                                            exitMethod = "postpone";
                                            postponeReason = "Campaign expired";
                                        }
                                    }
                                    else
                                    {
                                        exitMethod = "postpone";
                                        if (CurrentProduct.Warranty.IsPostwarrantyExcluded())
                                        {
                                            postponeReason = "Past expiry";
                                        }
                                        else if ((CurrentProduct.Warranty.CurrentPostWarrantyStatus == WarrantyInfo.PostWarrantyStatus.AfterGracePeriod)
                                            || (CurrentProduct.Warranty.CurrentSecondCPStatus == WarrantyInfo.SecondCPStatus.AfterGracePeriod)
                                            || (CurrentProduct.Warranty.CurrentOOWStatus == WarrantyInfo.OOWWStatus.AfterGracePeriod))
                                        {
                                            postponeReason = "Past grace period";
                                        }
                                    }
                                    break;
                            }

                            if (exitMethod == "postpone")
                            {
                                SetFutureCampaignTask(CurrentProduct, postponeReason);
                            }
                        }
                    }
                    else
                    {
                        // A country that is not valid for offers is a termination reason here, not
                        // a postpone.
                        exitMethod = "Country: " + SystemInfo.CountryCode;
                    }
                }

                if ((exitMethod != string.Empty) && !followingOptin)
                {
                    showStatusNow = false;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ExpireOnTimingLogic: " + ex.Message);
                }
            }

            return exitMethod;
        }

        /// <summary>
        /// When the weekly scan is already flagged as enabled, nothing is registered and only the
        /// other TaskCreator call runs. Otherwise the scan task is registered to repeat every 7
        /// days (TimeSpan(7, 0, 0, 0)) from DateTime.MinValue, with the same trailing flag as the
        /// RDP postponement. The enabled flag and task name are stored only when registration
        /// succeeds, so a failed registration is tried again on the next call.
        /// </summary>
        private void RegisterWeeklyDeviceScan()
        {

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered RegisterWeeklyDeviceScan", DebugLog.IndentType.Indent);
            }

            if (Common.IsWeeklyScanEnabled)
            {
                TaskCreator.FixDeviceScanBug();
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Scheduling weekly scan");
                }
                if (TaskCreator.RegisterTask(Common.DeviceScanTaskName,
                                                    Common.AppProductName + ": Weekly device scan",
                                                    Common.DeviceScanSwitch,
                                                    new TimeSpan(7, 0, 0, 0), DateTime.MinValue, true))
                {
                    Common.CurrentDeviceScanTask = "WeeklyDeviceScan";
                    Common.IsWeeklyScanEnabled = true;
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting RegisterWeeklyDeviceScan", DebugLog.IndentType.Outdent);
            }
        }

        /// <summary>
        /// Records the last dialog on the product. Index 0 keeps the previous date and any other
        /// index stores the current time; the app version is stored on every call.
        /// </summary>
        private void SetLastDialog(int dialogIndex)
        {
            CurrentProduct.LastDialog = dialogIndex;
            if (dialogIndex != 0)
            {
                CurrentProduct.LastDialogDate = DateTime.Now;
            }
            CurrentProduct.LastDialogVersion = Common.Version;
        }

        // Sets the schedule task for reminder
        private void SetReminderAfterBOD(int daysFromBOD,
                                            GenericProductBase productToSchedule = null,
                                            string taskName = "")
        {
            // Schedules a one-time task at the warranty start date plus daysFromBOD, at the
            // current time of day: a start at midnight on day 1, with 2 days and a run at 14:30,
            // gives day 3 at 14:30. Attached devices are moved away from other devices' tasks by
            // the buffer. Without a task name, "Reminder" plus the days plus "AfterBODTask" is
            // used, for example Reminder2AfterBODTask. CurrentScheduledTask is stored only on
            // successful registration.
            if (productToSchedule == null)
            {
                productToSchedule = CurrentProduct;
            }

            // set a 1st reminder based on BOD + N feature
            DateTime firstTriggerDateAfterBOD = productToSchedule.Warranty.WarrantyStartDate.AddDays(daysFromBOD);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("SetReminderAfterBOD: firstTriggerDateAfterBOD after adding " + daysFromBOD.ToString() + " to BOD of " + productToSchedule.Warranty.WarrantyStartDate.ToString() + " is " + firstTriggerDateAfterBOD.ToString());
            }

            firstTriggerDateAfterBOD = firstTriggerDateAfterBOD.Add(DateTime.Now.TimeOfDay);
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("SetReminderAfterBOD: firstTriggerDateAfterBOD after adding time fraction of " + DateTime.Now.TimeOfDay.ToString() + " is " + firstTriggerDateAfterBOD.ToString());
            }

            if (productToSchedule.IsAttachedProduct)
            {
                firstTriggerDateAfterBOD = GetNextLegitimateDateTimeForProduct(productToSchedule, firstTriggerDateAfterBOD);
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Setting up reminder task " +
                    productToSchedule.Warranty.DaysAfterBODFor1stReminder.ToString() +
                    " days from WSD to trigger on " +
                    firstTriggerDateAfterBOD);
            }

            if (taskName == string.Empty)
            {
                taskName = "Reminder" + daysFromBOD.ToString() + "AfterBODTask";
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule),
                                         Common.AppProductName + ": " + taskName,
                                         Common.WarrantyTaskSwitch(productToSchedule),
                                         new TimeSpan(), firstTriggerDateAfterBOD))
            {
                productToSchedule.CurrentScheduledTask = taskName;
            }
        }

        /// <summary>
        /// Schedules the product N days from now at the current time. In PostWarranty the task is
        /// marked as the last reminder when that date is at least
        /// LastReminderStartDayAfterExpiryForPW days past expiry. The task name is "Reminder" plus
        /// N plus "Task", for example Reminder10Task.
        /// </summary>
        private void SetNextReminder(int daysFromToday, GenericProductBase productToSchedule)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - scheduling checker for today+" + daysFromToday.ToString());
            }
            DateTime nextScheduledDate = DateTime.Now.AddDays(daysFromToday);
            bool isLastReminder = false;
            if ((productToSchedule.Warranty.CurrentUIType == StatusType.PostWarranty)
                    && ((productToSchedule.Warranty.GetDaysFromExpiryDate(nextScheduledDate))
                        >= productToSchedule.Warranty.LastReminderStartDayAfterExpiryForPW))
            {
                isLastReminder = true;
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule),
                                            Common.AppProductName + ": Reminder task",
                                            Common.WarrantyTaskSwitch(productToSchedule),
                                            new TimeSpan(), nextScheduledDate, false, isLastReminder))
            {
                productToSchedule.CurrentScheduledTask = "Reminder" + daysFromToday.ToString() + "Task";
            }

        }

        /// <summary>
        /// Schedules at the overall warranty end date minus the given days, at the current time of
        /// day; an end date on day 100 with 60 days gives day 40. Only a value of 30 marks the task
        /// as the last reminder. An example task name is Reminder60BeforeEDTask.
        /// </summary>
        private void SetReminderBeforeExpiry(int daysBeforeExpiry, GenericProductBase productToSchedule)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - scheduling checker for ED-" + daysBeforeExpiry.ToString());
            }
            DateTime nextScheduledDate = productToSchedule.Warranty.overallWarrantyEndDate.AddDays(0 - daysBeforeExpiry);

            nextScheduledDate = nextScheduledDate.Add(DateTime.Now.TimeOfDay);

            bool isLastReminder = false;
            if (daysBeforeExpiry == 30) // 30 days before expiry is the last day to see offer
            {
                isLastReminder = true;
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule),
                                            Common.AppProductName + ": Reminder task",
                                            Common.WarrantyTaskSwitch(productToSchedule),
                                            new TimeSpan(), nextScheduledDate, false, isLastReminder))
            {
                productToSchedule.CurrentScheduledTask = "Reminder" + daysBeforeExpiry.ToString() + "BeforeEDTask";
            }

        }

        /// <summary>
        /// Schedules the first reminder on the overall warranty end date, at the current time of
        /// day. Automatic schedules for attached devices are spaced from other devices' tasks,
        /// while a reminder the user chose keeps the exact date.
        /// </summary>
        private void SetReminderOnExpiry(GenericProductBase productToSchedule, bool isUserInitiated)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage(SystemInfo.CountryCode + " - scheduling checker for ED");
            }
            DateTime nextScheduledDate = productToSchedule.Warranty.overallWarrantyEndDate.Add(DateTime.Now.TimeOfDay);

            if (!isUserInitiated)
            {
                if (productToSchedule.IsAttachedProduct)
                {
                    nextScheduledDate = GetNextLegitimateDateTimeForProduct(productToSchedule, nextScheduledDate);
                }
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule),
                                            Common.AppProductName + ": 1st Reminder task upon expiry",
                                            Common.WarrantyTaskSwitch(productToSchedule),
                                            new TimeSpan(), nextScheduledDate))
            {
                productToSchedule.CurrentScheduledTask = "ReminderOnExpiryTask";
            }
        }

        /// <summary>
        /// Postpones the product to its next campaign: at least 30 days from now, and later when
        /// the warranty state points to a later campaign start. After successful registration it
        /// stores the task name, the reason, the postpone time and a numeric PostponeCode. Reasons
        /// that are not listed in the switch leave the previous PostponeCode, which PostMetrics
        /// then sends.
        /// </summary>
        internal void SetFutureCampaignTask(GenericProductBase productToSchedule, string postponeReason)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Scheduling checker for future campaign");
            }
            // This 30-day base can only be moved later by the state cases below; no case moves it
            // earlier.
            DateTime nextScheduledDate = DateTime.Now.Add(new TimeSpan(30, 0, 0, 0)); // 30 days from today
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("nextScheduleDate after adding 30 days to now is " + nextScheduledDate);
            }

            StatusType currentUIState = productToSchedule.Warranty.CurrentUIType;
            // Error, wait and undefined states carry no campaign, so BackupWarrantyType decides
            // the schedule for them.
            if (currentUIState == StatusType.ErrorMessage || currentUIState == StatusType.WaitLoading || currentUIState == StatusType.NotDefined)
            {
                currentUIState = productToSchedule.Warranty.BackupWarrantyType;
            }

            switch (currentUIState)
            {
                // offsetting EW 60d criterion
                case StatusType.InWarranty:
                case StatusType.InWarrantyStatusOnly:
                    // The end date minus 60 days, plus the current clock time, because
                    // TimeSpan(-60, h, m, s) is -60 days plus h:m:s. With the end date 200 days
                    // away, this lands 140 days out, which is later than the 30-day base and is
                    // used.
                    DateTime nextScheduledEWTime = productToSchedule.Warranty.overallWarrantyEndDate.Add(new TimeSpan(-60, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                    if (nextScheduledEWTime > nextScheduledDate)
                    {
                        nextScheduledDate = nextScheduledEWTime;
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("current state is IW, so scheduling future task to trigger on EW : " + nextScheduledDate);
                        }
                    }
                    break;
                case StatusType.EWWarranty:
                case StatusType.EWWarrantyStatusOnly:
                    // EW waits until the end date when that date is more than 30 days away.
                    if (productToSchedule.Warranty.overallWarrantyEndDate > nextScheduledDate)
                    {
                        nextScheduledDate = productToSchedule.Warranty.overallWarrantyEndDate
                                                                .Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("current state is EW, so scheduling future task to trigger on ED : " + nextScheduledDate);
                        }
                    }
                    break;
                case StatusType.PostWarranty:
                case StatusType.PostWarrantyStatusOnly:
                    // PW: after ED + EligibilityPeriodDaysAfterExpiryForPW days, but not before 30 days from today
                    if (DateTime.Now > productToSchedule.Warranty.overallWarrantyEndDate)
                    {
                        // After expiry, the check waits until the end date plus
                        // EligibilityPeriodDaysAfterExpiryForPW days when that is later than the
                        // 30-day base. A product that expired 10 days ago with a 90-day period is
                        // scheduled 80 days out.
                        DateTime nextScheduledPWTime = productToSchedule.Warranty.overallWarrantyEndDate
                                            .Add(new TimeSpan(productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForPW,
                                                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                        if (nextScheduledPWTime > nextScheduledDate)
                        {
                            nextScheduledDate = nextScheduledPWTime;
                        }
                    }
                    else
                    {
                        // PW @ ED
                        if (productToSchedule.Warranty.overallWarrantyEndDate > nextScheduledDate)
                        {
                            nextScheduledDate = productToSchedule.Warranty.overallWarrantyEndDate
                                                .Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("current state is PW, but still wihin ED, so scheduling future task to trigger on ED : " + nextScheduledDate);
                            }
                        }
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("current state is PW, so scheduling future task to trigger after pw period of " +
                                                    productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForPW.ToString() + " days: " +
                                                    nextScheduledDate);
                    }
                    break;
                case StatusType.SecondCP:
                case StatusType.SecondCPStatusOnly:
                    // SecondCP waits for EOSDate only for printers that take post-warranty offers;
                    // other products keep the 30-day base.
                    if (productToSchedule.Warranty.IsPrinterForPostWarranty())
                    {
                        DateTime nextScheduledEDTime = productToSchedule.EOSDate
                                                    .Add(new TimeSpan(DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));
                        if (nextScheduledEDTime > nextScheduledDate)
                        {
                            nextScheduledDate = nextScheduledEDTime;
                        }
                        if (DebugLog.IsDebug)
                            DebugLog.LogDebugMessage("current state is SecondCP, so scheduling future task to EOS date or 30d from today: " + nextScheduledDate);
                    }
                    break;
                case StatusType.OutOfWarranty:
                case StatusType.OOWStatusOnly:
                    // OOW waits until the end date plus EligibilityPeriodDaysAfterExpiryForOOW
                    // days for products with post-warranty, hardware upgrade or PC upgrade offers.
                    if (productToSchedule.Warranty.IsPrinterForPostWarranty()
                            || productToSchedule.Warranty.IsPrinterForHwUpgrade()
                            || productToSchedule.Warranty.IsPCForUpgradeOffers())
                    {
                        DateTime nextScheduledEDTime = productToSchedule.Warranty.overallWarrantyEndDate
                                            .Add(new TimeSpan(productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForOOW,
                                                    DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second));

                        if (nextScheduledEDTime > nextScheduledDate)
                        {
                            nextScheduledDate = nextScheduledEDTime;
                        }
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("current state is OOW, so scheduling future task to trigger after Eligibility period of " +
                                                        productToSchedule.Warranty.EligibilityPeriodDaysAfterExpiryForOOW.ToString() + " days: " +
                                                        nextScheduledDate);
                        }
                    }
                    break;
                default:
                    break;
            }

            // If registration fails nothing is recorded, so the reason and code keep their earlier
            // values.
            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(productToSchedule),
                                            Common.AppProductName + ": Future campaign task",
                                            Common.WarrantyTaskSwitch(productToSchedule),
                                            new TimeSpan(), nextScheduledDate))
            {
                productToSchedule.CurrentScheduledTask = "FutureCampaignTask";
                productToSchedule.PostponeReason = postponeReason;
                productToSchedule.PostponeDate = DateTime.Now.ToString();

                // Codes run from 1 to 18; "Care pack detected" stores 16, for example, while "ES
                // errors after 6 rechecks" has no case.
                switch (postponeReason)
                {
                    case "User chose no thanks":
                        productToSchedule.PostponeCode = 1;
                        break;
                    case "User hit Alt+F4":
                        productToSchedule.PostponeCode = 2;
                        break;
                    case "User opted out":
                        productToSchedule.PostponeCode = 3;
                        break;
                    case "User closed optIn window":
                        productToSchedule.PostponeCode = 4;
                        break;
                    case "Product Obsolete":
                        productToSchedule.PostponeCode = 5;
                        break;
                    case "No carepack link found":
                        productToSchedule.PostponeCode = 6;
                        break;
                    case "Campaign: SecondCP":
                        productToSchedule.PostponeCode = 7;
                        break;
                    case "Campaign: OutOfWarranty":
                        productToSchedule.PostponeCode = 8;
                        break;
                    case "Too close to expiry":
                        productToSchedule.PostponeCode = 9;
                        break;
                    case "No offer within 60d from expiry":
                        productToSchedule.PostponeCode = 10;
                        break;
                    case "Past expiry":
                        productToSchedule.PostponeCode = 11;
                        break;
                    case "Past grace period":
                        productToSchedule.PostponeCode = 12;
                        break;
                    case "Carepack disabled":
                        productToSchedule.PostponeCode = 13;
                        break;
                    case "Campaign expired":
                        productToSchedule.PostponeCode = 14;
                        break;
                    case "Region code mismatch":
                        productToSchedule.PostponeCode = 15;
                        break;
                    case "Care pack detected":
                        productToSchedule.PostponeCode = 16;
                        break;
                    case "PC Care pack detected":
                        productToSchedule.PostponeCode = 17;
                        break;
                    case "No Iw offer available":
                        productToSchedule.PostponeCode = 18;
                        break;
                }

            }
        }

        /// <summary>
        /// Hides the window, tracks the click, then takes the first choice whose name starts with
        /// RemindMe, or the NoThanksDontRemindMe choice, defaulting to no thanks. Choices
        /// RemindMeIn10 and NoThanksDontRemindMe give RemindMeIn10, which sets a task 10 days out.
        /// An error view with a retry pending sets nothing, which keeps the retry task. The window
        /// is only hidden here, not closed.
        /// </summary>
        public void HandleRemindMeLater()
        {
            try
            {
                StatusWindow.Hide();
                WinForms.Application.DoEvents();

                if (Common.AppInstance.MetricsObj != null)
                {
                    Common.AppInstance.MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ClickReminderXRemindLater);
                }

                if ((StatusWindow.cboChoices != null && StatusWindow.cboChoices.Count > 0)
                    || ((CurrentProduct.Warranty == null || CurrentProduct.Warranty.CurrentUIType == StatusType.ErrorMessage) && !ShowRetryTomorrow))
                {
                    WarrantyInfo.UserOptions userChoice = WarrantyInfo.UserOptions.NoThanksDontRemindMe;
                    // ToString on each UserOptions value gives its member name, which the prefix
                    // and name tests read; the first match wins.
                    for (int i = 0; i <= (StatusWindow.cboChoices.Count - 1); i++)
                    {
                        string currentStr = StatusWindow.cboChoices[i].ToString();
                        if (currentStr.StartsWith("RemindMe"))
                        {
                            userChoice = StatusWindow.cboChoices[i];
                            break;
                        }
                        else
                        if (String.Compare(currentStr, "NoThanksDontRemindMe", true) == 0)
                        {
                            userChoice = StatusWindow.cboChoices[i];
                            break;
                        }
                    }

                    // For the x button and remind me later we do not have to show the I no longer use this printer option, since the user hasn't exchanged the product yet
                    if (userChoice == WarrantyInfo.UserOptions.INoLongerUseThisPrinter)
                    {
                        userChoice = WarrantyInfo.UserOptions.NoThanksDontRemindMe;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("User choice after click remind me later: " + userChoice.ToString());
                    }
                    SetUserReminder(userChoice, CurrentProduct);
                }
            }
            catch (Exception handleCloseException)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleClose: " + handleCloseException.Message);
                }
            }
        }

        /// <summary>
        /// Uses the same choice logic as HandleRemindMeLater with the shorter prefix "Remind". It
        /// first writes LastAction to the PC key as a DWORD, 0 for the exit button and 1 otherwise,
        /// and the tracked click differs the same way.
        /// </summary>
        public void HandleClose(bool clickExitButton = true)
        {
            try
            {
                if (Common.PCRegKey != null)
                {
                    Common.PCRegKey.SetValue("LastAction", clickExitButton ? 0 : 1, RegistryValueKind.DWord);
                }

                StatusWindow.Hide();
                WinForms.Application.DoEvents();

                if (Common.AppInstance.MetricsObj != null)
                {
                    Common.AppInstance.MetricsObj.AddTracking((int)(clickExitButton
                                                                        ? StringDef.DiagnosticCode.ClickReminderclose
                                                                        : StringDef.DiagnosticCode.ClickReminderXNoThanksDontRemindMe));
                }

                if ((StatusWindow.cboChoices != null && StatusWindow.cboChoices.Count > 0)
                    || ((CurrentProduct.Warranty == null || CurrentProduct.Warranty.CurrentUIType == StatusType.ErrorMessage) && !ShowRetryTomorrow))
                {
                    WarrantyInfo.UserOptions userChoice = WarrantyInfo.UserOptions.NoThanksDontRemindMe;
                    for (int i = 0; i <= (StatusWindow.cboChoices.Count - 1); i++)
                    {
                        string currentStr = StatusWindow.cboChoices[i].ToString();
                        if (currentStr.StartsWith("Remind"))
                        {
                            userChoice = StatusWindow.cboChoices[i];
                            break;
                        }
                        else
                        if (String.Compare(currentStr, "NoThanksDontRemindMe", true) == 0)
                        {
                            userChoice = StatusWindow.cboChoices[i];
                            break;
                        }
                    }

                    // For the x button and remind me later we do not have to show the I no longer use this printer option, since the user hasn't exchanged the product yet
                    if (userChoice == WarrantyInfo.UserOptions.INoLongerUseThisPrinter)
                    {
                        userChoice = WarrantyInfo.UserOptions.NoThanksDontRemindMe;
                    }

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("User choice after click exit button: " + userChoice.ToString());
                    }
                    SetUserReminder(userChoice, CurrentProduct);
                }
            }
            catch (Exception handleCloseException)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in HandleClose: " + handleCloseException.Message);
                }
            }
        }

        /// <summary>
        /// Applies a reminder choice. Discarding the printer terminates the product with code 29.
        /// Any other choice first revives a terminated product with resurrection code Usr, which
        /// LaunchWarrantyExtensionURL appends to its context. No thanks sets a future campaign for
        /// CurrentProduct. The remind options set 10 or 30 days out, 105 or 60 days before expiry,
        /// or the expiry date, and all of them set IsUserScheduledReminder.
        /// </summary>
        public void SetUserReminder(WarrantyInfo.UserOptions userChoice, GenericProductBase productToSchedule)
        {
            // discard option
            if (userChoice == WarrantyInfo.UserOptions.INoLongerUseThisPrinter)
            {
                TerminateWarrantyForProduct("User discarded printer", productToSchedule);
            }
            else
            {
                if (productToSchedule.IsTerminated)
                {
                    ResetTermination(productToSchedule);
                    productToSchedule.ResurrectionCode = "Usr";
                }

                if (userChoice == WarrantyInfo.UserOptions.NoThanksDontRemindMe)
                {
                    SetFutureCampaignTask(CurrentProduct, "User chose no thanks");
                }
                else
                {
                    switch (userChoice)
                    {
                        case WarrantyInfo.UserOptions.RemindMeIn10:
                            SetNextReminder(10, productToSchedule);
                            break;
                        case WarrantyInfo.UserOptions.RemindMeIn30:
                            SetNextReminder(30, productToSchedule);
                            break;
                        case WarrantyInfo.UserOptions.RemindMe105BeforeED:
                            SetReminderBeforeExpiry(105, productToSchedule);
                            break;
                        case WarrantyInfo.UserOptions.RemindMeCloserToED:
                            SetReminderBeforeExpiry(60, productToSchedule);
                            break;
                        case WarrantyInfo.UserOptions.RemindMeAfterED:
                            SetReminderOnExpiry(productToSchedule, true);
                            break;
                    }
                    productToSchedule.IsUserScheduledReminder = true;
                }
            }
        }

        /// <summary>
        /// In the sample UI only the upgrade link opens. UpgradeOrExtend opens the offer link,
        /// keeps the window visible and returns. Discarding terminates the current product, and any
        /// other choice sets a future campaign with code 1. The last action 2 is then stored and
        /// the window is closed with UserClosingFromUI set. Each tracking code is the dropdown base
        /// plus the option's enum value.
        /// </summary>
        public void HandleUserOptions(WarrantyInfo.UserOptions userChoice)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("User chose: " + userChoice.ToString());
            }

            if (Common.IsSimulatedForSampleUI)
            {
                // upgrade or extend product promotions
                if (userChoice == WarrantyInfo.UserOptions.UpgradeOrExtend)
                {
                    LaunchWarrantyExtensionURL(2);
                }

                return;
            }

            if (userChoice != WarrantyInfo.UserOptions.UpgradeOrExtend)
            {
                StatusWindow.Hide();
            }
            WinForms.Application.DoEvents();

            switch (userChoice)
            {
                case WarrantyInfo.UserOptions.UpgradeOrExtend:
                    if (MetricsObj != null)
                    {
                        MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ClickWarrantyUpgradeExtendOrPcRNR);
                    }
                    LaunchWarrantyExtensionURL(2);
                    return;
                case WarrantyInfo.UserOptions.INoLongerUseThisPrinter:
                    if (MetricsObj != null)
                    {
                        MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ClickReminderDropdownUserOptions + (int)userChoice);
                    }
                    TerminateWarrantyForProduct("User discarded printer", CurrentProduct);
                    break;
                default:
                    if (MetricsObj != null)
                    {
                        MetricsObj.AddTracking((int)StringDef.DiagnosticCode.ClickReminderDropdownUserOptions + (int)userChoice);
                    }

                    SetFutureCampaignTask(CurrentProduct, "User chose no thanks");
                    break;
            }

            if (Common.PCRegKey != null)
            {
                Common.PCRegKey.SetValue("LastAction", 2, RegistryValueKind.DWord);
            }

            StatusWindow.UserClosingFromUI = true;
            StatusWindow.Close();
        }

        /// <summary>
        /// Registers the current product's backup task 30 minutes out. ResetTermination also calls
        /// this for the current product.
        /// </summary>
        private void SetupBackupTask()
        {
            if (TaskCreator.RegisterTask(Common.WarrantyBackupTaskName(CurrentProduct),
                                            Common.AppProductName + ": Backup task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(0, 30, 0)))
            {
                CurrentProduct.CurrentScheduledTask = "BackupTask";
            }
        }

        /// <summary>
        /// Postpones the device scan by one hour under the backup scan task name, which both scan
        /// modes remove when they next start. The remote-session error info (index 2, value "1")
        /// counts as posted only when MetricsObj.CIPSet is true; otherwise it is added again on the
        /// next postponement.
        /// </summary>
        private void SetupRDCSessionTask()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("RDC session detected, setting up a postpone task");
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("setting checker to trigger after 1 hour");
            }

            if (TaskCreator.RegisterTask(Common.DeviceScanBackupTaskName,
                                            Common.AppProductName + ": RDC session postpone",
                                            Common.DeviceScanSwitch, new TimeSpan(1, 0, 0), default(DateTime), true))
            {
                Common.CurrentDeviceScanTask = "RDCPostponeTask";

                if (!Common.IsRDCSessionCodePosted)
                {
                    #region Metrics
                    // Sending RDC session info
                    Common.AppInstance.MetricsObj.AddErrorInfo(2, "1");

                    if (Common.AppInstance.MetricsObj.CIPSet)
                    {
                        Common.IsRDCSessionCodePosted = true;
                    }
                    #endregion Metrics
                }
            }
        }

        /// <summary>
        /// Retries the current product after the given delay: one hour from most callers, and one
        /// day after WaitForInternetAvailability gave up. TempPostponeCode 1 is set even when
        /// registration fails.
        /// </summary>
        private void SetupInternetUnavailableTask(TimeSpan delay)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("no internet, setting up a postpone task");
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("setting checker to trigger after 1 hour");
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                            Common.AppProductName + ": Internet unavailable task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), delay))
            {
                CurrentProduct.CurrentScheduledTask = "InternetUnavailableTask";
            }

            CurrentProduct.TempPostponeCode = 1;
        }

        /// <summary>
        /// When a care pack postpone date is set (year above 1), the product is scheduled on that
        /// date, spaced from other devices if it is an attached product, with TempPostponeCode 2.
        /// Without that date it retries in one day with code 3. A CLM error changes either code to
        /// 4.
        /// </summary>
        private void SetupCPLinkUnavailableTask()
        {
            DateTime cpTriggerAfterDate = CurrentProduct.CarepackPostponeDate;
            if (cpTriggerAfterDate.Year > 1)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Carepack postpone date requested, setting up a postpone task");
                }

                DateTime scheduleDate = CurrentProduct.CarepackPostponeDate;
                if (CurrentProduct.IsAttachedProduct)
                {
                    scheduleDate = GetNextLegitimateDateTimeForProduct(CurrentProduct, CurrentProduct.CarepackPostponeDate);
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("setting checker to trigger on " + scheduleDate.ToShortDateString());
                }

                if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                                Common.AppProductName + ": Care pack postpone task",
                                                Common.WarrantyTaskSwitch(CurrentProduct),
                                                new TimeSpan(), scheduleDate))
                {
                    CurrentProduct.CurrentScheduledTask = "CPPostponeTask";
                }

                if (CurrentProduct.CLMError == false)
                {
                    CurrentProduct.TempPostponeCode = 2;
                }
                else
                {
                    CurrentProduct.TempPostponeCode = 4;
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("no CP link obtained, setting up a postpone task");
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("setting checker to trigger after 1 day");
                }

                if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                                Common.AppProductName + ": Care pack link unavailable task",
                                                Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(1, 0, 0, 0)))
                {
                    CurrentProduct.CurrentScheduledTask = "CPLinkUnavailableTask";
                }

                if (CurrentProduct.CLMError == false)
                {
                    CurrentProduct.TempPostponeCode = 3;
                }
                else
                {
                    CurrentProduct.TempPostponeCode = 4;
                }
            }
        }

        /// <summary>
        /// Retries in one day after a CLM failure, setting TempPostponeCode 4, the same code as the
        /// care pack cases with a CLM error.
        /// </summary>
        private void SetupCLMFailTask()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Call CLM web service fail, setting up a postpone task");
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("setting checker to trigger after 1 day");
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                            Common.AppProductName + ": CLM failure task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(1, 0, 0, 0)))
            {
                CurrentProduct.CurrentScheduledTask = "CLMFailTask";
            }
            CurrentProduct.TempPostponeCode = 4;
        }

        /// <summary>
        /// Postpones by ThrottlePeriod divided by 10 days, rounded with decimal Math.Round, which
        /// rounds halves to even. A period of 25 gives 2.5, so 2 days; 35 gives 4; 4 gives 0, which
        /// is raised to the minimum of 1. Sets TempPostponeCode 5.
        /// </summary>
        private void SetupCPThrottleTask()
        {

            int daysToPostpone = (int)Math.Round((decimal)CurrentProduct.ThrottlePeriod / 10);
            if (daysToPostpone == 0)
            {
                daysToPostpone = 1;
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Throttle enabled. Postponing by " + daysToPostpone.ToString() + " day(s)");
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                            Common.AppProductName + ": Popup throttled task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(daysToPostpone, 0, 0, 0)))
            {
                CurrentProduct.CurrentScheduledTask = "PopupThrottledTask";
            }
            CurrentProduct.TempPostponeCode = 5;
        }

        /// <summary>
        /// The 30-minute retry that CheckGatingConditions uses while the checked process is
        /// running; sets TempPostponeCode 6.
        /// </summary>
        private void SetupHPSARunningTask()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("HPSF is running, setting checker to trigger after 30 mins");
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                            Common.AppProductName + ": HPSA running check task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(0, 30, 0)))
            {
                CurrentProduct.CurrentScheduledTask = "HPSARunningTask";
            }
            CurrentProduct.TempPostponeCode = 6;
        }

        /// <summary>
        /// The one-hour retry for a full-screen foreground application; sets TempPostponeCode 7.
        /// </summary>
        private void SetupUserInFullScreenModeTask()
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("User is in full screen mode on currently active application, setting checker to trigger after 60 mins");
            }

            if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                            Common.AppProductName + ": Fullscreen check task",
                                            Common.WarrantyTaskSwitch(CurrentProduct), new TimeSpan(1, 0, 0)))
            {
                CurrentProduct.CurrentScheduledTask = "FullscreenCheckTask";
            }
            CurrentProduct.TempPostponeCode = 7;
        }

        /// <summary>
        /// Returns whether the caller should show the window. A closed WPF window cannot be shown
        /// again, so an unloaded window is recreated. A replaced window that was never shown is
        /// still in Application.Windows and would keep the process alive, so it is closed after
        /// its successor exists. An error view on a closed window returns false, except in the
        /// sample UI.
        /// </summary>
        public bool UpdateStatusWindow(bool followingOptin)
        {
            // A first window or a replacement window starts with showStatusNow true, while an
            // existing loaded window starts with false; followingOptin forces it to true. The
            // returned value also decides ReminderTobeIncremented below.
            bool showStatusNow = false;
            if (StatusWindow == null)
            {
                StatusWindow = new ReminderStatus();
                showStatusNow = true;
            }
            else if (!StatusWindow.IsLoaded && CurrentProduct.Warranty != null)
            {
                if (CurrentProduct.Warranty.CurrentUIType == StatusType.ErrorMessage)
                {
                    if (!Common.IsSimulatedForSampleUI) { return false; } // for simulate, we need to show the ErrorMessage
                }
                else
                {
                    ReminderStatus replacedWindow = StatusWindow;
                    StatusWindow = new ReminderStatus();
                    if (Windows.OfType<Window>().Contains(replacedWindow))
                    {
                        replacedWindow.Close();
                    }
                    showStatusNow = true;
                }
            }

            if (followingOptin)
            {
                showStatusNow = true;
            }

            // HideAllControls resets every section, so each call starts from a blank window and
            // the branches below only turn sections on.
            CurrentWindow = StatusWindow;
            HideAllControls();
            Localization.LocalizeUI(StatusWindow);

            StatusWindow.Topmost = true;
            StatusWindow.ShowInTaskbar = false;

            bool showStatusOnly = false;

            // A missing Warranty, or the error state, shows the product details and the error
            // text; outside the sample UI, POSTMAYDAY is recorded as the last dialog.
            if (CurrentProduct.Warranty == null || CurrentProduct.Warranty.CurrentUIType == StatusType.ErrorMessage)
            {
                showStatusOnly = true;
                Common.SetProductInfo(StatusWindow.productInfo, CurrentProduct);
                StatusWindow.productImageUC.Visibility = Visibility.Collapsed;
            }
            else
            {
                Common.SetProductImage(StatusWindow.productImageUC, CurrentProduct);
                StatusWindow.productInfo.Visibility = Visibility.Collapsed;
            }

            if (showStatusOnly)
            {
                if (ShowRetryTomorrow)
                {
                    StatusWindow.txtNoThanksClose.Visibility = Visibility.Collapsed;
                    StatusWindow.txtRetryTomorrow.Visibility = Visibility.Visible;
                }
                StatusWindow.txtErrorMsg.Visibility = Visibility.Visible;
                StatusWindow.WarrantyWindowInstance.ShowXButton = true;

                if ((!Common.IsSimulatedForSampleUI) && (Common.WarrantyCheckerRegKey != null))
                {
                    SetLastDialog((int)CampaignType.POSTMAYDAY);
                }
            }
            else if (CurrentProduct.Warranty.CurrentUIType == StatusType.WaitLoading || CurrentProduct.Warranty.CurrentUIType == StatusType.NotDefined)
            {
                // NotDefined is shown as a normal taskbar window with the wait-for-internet text,
                // while WaitLoading stays topmost with the default wait text.
                if (CurrentProduct.Warranty.CurrentUIType == StatusType.NotDefined)
                {
                    StatusWindow.Topmost = false;
                    StatusWindow.ShowInTaskbar = true;
                }

                StatusWindow.stpWait.Visibility = Visibility.Visible;
                if (CurrentProduct.Warranty.CurrentUIType == StatusType.NotDefined)
                {
                    StatusWindow.txtWaitMsg.Text = Localization.GetLocalizedEntry("txtWaitMsgForInternet", "", "");
                }
            }
            else
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("updating status window with ES info");
                }
                
                StatusWindow.productWarranty.Visibility = Visibility.Visible;
                Common.SetProductWarrantyStatus(StatusWindow.productWarranty, CurrentProduct);

                // Consumer products that are in IW/PW, or in a status-only warranty view, get the
                // dispute link, but only when the launcher is available.
                if (CurrentProduct.IsConsumerPC || CurrentProduct.IsConsumerPrinter)
                {
                    if (CurrentProduct.Warranty.IsProductInIwPw()
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.InWarrantyStatusOnly
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarrantyStatusOnly
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.PostWarrantyStatusOnly)
                    {
                        if (Common.IsHPSALauncherAvailable)
                        {
                            StatusWindow.additionalInfoPopup.txtLaunchDispute.Visibility = Visibility.Visible;
                        }
                    }
                }

                if (CurrentProduct.Warranty.IsProductInOOW() && SystemInfo.LanguageCode == "en")
                {
                    StatusWindow.additionalInfoPopup.txtDisclaimer.Visibility = Visibility.Collapsed;
                    StatusWindow.additionalInfoPopup.txtDisclaimerBold.Visibility = Visibility.Collapsed;
                    StatusWindow.additionalInfoPopup.txtDisclaimerEOL.Visibility = Visibility.Visible;
                }

                // With a care pack found, user options appear only in OOW or in campaign Cw.
                // Without a care pack they appear for in-warranty views in valid countries, and
                // for PostWarranty, printer second-care-pack or OOW states, and OOW products.
                if (CurrentProduct.Warranty.carePackFound)
                {
                    if ((CurrentProduct.Warranty.IsProductInOOW()) || (CurrentProduct.Warranty.CampaignCode == "Cw"))
                    {
                        InitUserOptions();
                    }
                }
                else
                {
                    // Commercial products without a care pack get the activation link when the
                    // launcher is available, in the NA and LA regions and in APJ regions other
                    // than JP.
                    if (CurrentProduct.IsCommercialPC || CurrentProduct.IsCommercialPrinter)
                    {
                        if (Common.IsHPSALauncherAvailable)
                        {
                            // Limiting CP launch
                            if (SystemInfo.Region == "NA" || SystemInfo.Region == "LA"
                                || (SystemInfo.Region.StartsWith("APJ") && SystemInfo.CountryCode != "JP"))
                            {
                                StatusWindow.additionalInfoPopup.txtLaunchCPActivate.Visibility = Visibility.Visible;
                            }
                        }
                    }

                    if (CurrentProduct.Warranty.CurrentUIType == StatusType.InWarranty
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.InWarrantyStatusOnly
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarranty
                        || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarrantyStatusOnly)
                    {
                        if (ProductConfig.IsValidCountryForOffers())
                        {
                            InitUserOptions();
                        }
                    }

                    if ((CurrentProduct.Warranty.CurrentUIType == StatusType.PostWarranty)
                        || (CurrentProduct.Warranty.IsPrinterInPw2ndCPOrOOW())
                        || (CurrentProduct.Warranty.IsProductInOOW()))
                    {
                        InitUserOptions();
                    }
                }

                StatusWindow.WarrantyWindowInstance.ShowXButton = true;

                // Outside the final reminder period the X button's tooltip offers remind-later; in
                // the final period it has no tooltip.
                if (!CurrentProduct.Warranty.IsFinalReminderPeriod())
                {
                    StatusWindow.WarrantyWindowInstance.XButtonToolTip = Localization.GetLocalizedEntry("txtRemindLater", "", "");
                }
                else
                {
                    StatusWindow.WarrantyWindowInstance.XButtonToolTip = null;
                }

                // Status-only views record STATUSONLY as the last dialog and show no offer. Other
                // views show the offer box and record POPUP.
                if ((CurrentProduct.Warranty.CurrentUIType == StatusType.InWarrantyStatusOnly
                    || CurrentProduct.Warranty.CurrentUIType == StatusType.EWWarrantyStatusOnly
                    || CurrentProduct.Warranty.CurrentUIType == StatusType.PostWarrantyStatusOnly
                    || CurrentProduct.Warranty.CurrentUIType == StatusType.SecondCPStatusOnly
                    || CurrentProduct.Warranty.CurrentUIType == StatusType.OOWStatusOnly))
                {
                    if ((!Common.IsSimulatedForSampleUI) && (Common.WarrantyCheckerRegKey != null))
                    {
                        SetLastDialog((int)CampaignType.STATUSONLY);
                    }
                }
                else
                {
                    StatusWindow.WarrantyWindowInstance.ShowSilverBox = Visibility.Visible;
                    StatusWindow.productOffer.Visibility = Visibility.Visible;
                    Common.SetProductOffer(StatusWindow.productOffer, CurrentProduct);

                    if ((!Common.IsSimulatedForSampleUI) && (Common.WarrantyCheckerRegKey != null))
                    {
                        SetLastDialog((int)CampaignType.POPUP);
                    }

                    StatusWindow.txtAdditionalInfo.Text = "*" + StatusWindow.txtAdditionalInfo.Text;
                    // Phone-only offers widen the offer box to at least 320; HideAllControls sets
                    // the minimum back to 0 on the next update.
                    if (CurrentProduct.Warranty.IsPhoneOfferOnly())
                    {
                        StatusWindow.grdOrangeBoxContents.MinWidth = 320;
                    }

                    if (!Common.IsSimulatedForSampleUI)
                    {
                        // Counted only on a real run that will show the popup; Application_Exit
                        // adds the reminder at exit.
                        if (showStatusNow)
                        {
                            ReminderTobeIncremented = true;
                        }

                        if (Common.WarrantyCheckerRegKey != null)
                        {
                            // LastCampaign is stored for the five offer states listed;
                            // QueryAndProcessTimingLogic compares against it to reset
                            // ReminderCount.
                            switch (CurrentProduct.Warranty.CurrentUIType)
                            {
                                case StatusType.ErrorMessage:
                                case StatusType.InWarrantyStatusOnly:
                                case StatusType.PostWarrantyStatusOnly:
                                    break;
                                case StatusType.InWarranty:
                                    CurrentProduct.LastCampaign = (int)CampaignType.BASE; 
                                    break;
                                case StatusType.EWWarranty:
                                    CurrentProduct.LastCampaign = (int)CampaignType.EXTEND;
                                    break;
                                case StatusType.PostWarranty:
                                    CurrentProduct.LastCampaign = (int)CampaignType.AFTERBASE;
                                    break;
                                case StatusType.SecondCP:
                                    CurrentProduct.LastCampaign = (int)CampaignType.AFTERCARE;
                                    break;
                                case StatusType.OutOfWarranty:
                                    CurrentProduct.LastCampaign = (int)CampaignType.AFTERWARR;
                                    break;
                            }
                        }
                    }
                }
            }

            return showStatusNow;
        }

        /// <summary>
        /// Fills the window's option list for CurrentProduct. A failure is only logged, so the
        /// window is still shown.
        /// </summary>
        private void InitUserOptions()
        {
            try
            {
                StatusWindow.InitUserOptions(CurrentProduct);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in InitUserOptions: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Localises the opt-in dialog, fills in the country name in the current language and the
        /// product details, hides the X button and shows both questions. OnCountryLocationChanged
        /// calls this again through UpdateCountryCodeInUI.
        /// </summary>
        public void UpdateOptinWindow()
        {
            Localization.LocalizeUI(OptInDialog);

            OptInDialog.productInfo.txtCountryCode.Text = LangCountry.GetLocalizedCountryName(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            Common.SetProductInfo(OptInDialog.productInfo, CurrentProduct);
            OptInDialog.WarrantyWindowInstance.ShowXButton = false;

            OptInDialog.questionAlwaysUse.Visibility = System.Windows.Visibility.Visible;
            OptInDialog.questionDontSend.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Collapses every optional section and resets the offer box and its minimum width.
        /// UpdateStatusWindow calls it before revealing the sections for the current state.
        /// </summary>
        private void HideAllControls()
        {
            Common.ResetProductOffer(StatusWindow.productOffer);

            StatusWindow.stpWait.Visibility = Visibility.Collapsed;
            StatusWindow.grdOrangeBoxContents.MinWidth = 0;

            StatusWindow.txtErrorMsg.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtLaunchCPActivate.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Collapsed;
            StatusWindow.additionalInfoPopup.txtLaunchDispute.Visibility = Visibility.Collapsed;

            StatusWindow.productWarranty.Visibility = Visibility.Collapsed;
            StatusWindow.WarrantyWindowInstance.ShowXButton = false;
            StatusWindow.HideControls();

            StatusWindow.productImageUC.Visibility = Visibility.Collapsed;
            StatusWindow.productInfo.Visibility = Visibility.Collapsed;
            StatusWindow.productOffer.Visibility = Visibility.Collapsed;
            StatusWindow.WarrantyWindowInstance.ShowSilverBox = Visibility.Collapsed;
            StatusWindow.productWarranty.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Maps the query reply state to an outcome, after first sending any error ids to metrics.
        /// A severe reply postpones to a future campaign. A recheck reply, or any forced case,
        /// schedules a recheck: up to 3 rechecks one day apart after opt-in, or up to 6 rechecks
        /// two days apart on scheduled runs. A scheduled run with RecheckCount 6 postpones at least
        /// 30 days and resets the count to 0. A successful reply also resets the count.
        /// </summary>
        private string PostponeOnWarrantyErrors(bool followingOptin, bool forcePostpone = false)
        {
            string exitMethod = string.Empty;

            if (CurrentProduct.Warranty.ErrorIds != string.Empty)
            {
                MetricsObj.AddErrorInfo(CurrentProduct.ProductBaseMetricsIndex, CurrentProduct.Warranty.ErrorIds);
            }

            if (CurrentProduct.Warranty.ESReplyState == WarrantyInfo.ESErrorType.Severe)
            {
                SetFutureCampaignTask(CurrentProduct, "ES error 416/418/214");
                exitMethod = "postpone";
            }
            else
            if (forcePostpone || CurrentProduct.Warranty.ESReplyState == WarrantyInfo.ESErrorType.Recheck)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error Ids: " + CurrentProduct.Warranty.ErrorIds);
                }

                int recheckCountToPostpone = (followingOptin ? 3 : 6);
                string reasonText = (followingOptin 
                                        ? "ES errors after 3 rechecks"
                                        : "ES errors after 6 rechecks");

                if (CurrentProduct.RecheckCount >= recheckCountToPostpone)
                {
                    SetFutureCampaignTask(CurrentProduct, reasonText);
                    ShowRetryTomorrow = false;
                    CurrentProduct.RecheckCount = 0;
                    exitMethod = "postpone";
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("scheduling recheck");
                    }
                    ShowRetryTomorrow = true;
                    CurrentProduct.RecheckCount += 1;
                    int retryCycle = followingOptin ? 1 : 2;
                    if (TaskCreator.RegisterTask(Common.WarrantyTaskName(CurrentProduct),
                                                    Common.AppProductName + ": Recheck task",
                                                    Common.WarrantyTaskSwitch(CurrentProduct),
                                                    new TimeSpan(retryCycle, 0, 0, 0)))
                    {
                        CurrentProduct.CurrentScheduledTask = "RecheckOnESErrorTask";
                    }
                    exitMethod = "postpone";
                    CurrentProduct.TempPostponeCode = 8;
                }
            }
            else
            if (CurrentProduct.Warranty.ESReplyState == WarrantyInfo.ESErrorType.Success)
            {
                CurrentProduct.RecheckCount = 0;
            }

            return exitMethod;
        }

        /// <summary>
        /// Nothing happens until ComputerProductInst exists. Language, country and localisation are
        /// reloaded, and warranty dates are recomputed for all products while a result is on
        /// screen, passing CurrentProduct only for the error view. The UI refresh is queued through
        /// Dispatcher.BeginInvoke, so it runs on the dispatcher thread whichever thread raised the
        /// event.
        /// </summary>
        public void OnCountryLocationChanged(Object sender, EventArgs e)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("OnCountryLocationChanged");
            }

            if (ComputerProductInst != null)
            {
                SystemInfo.UpdateLangCountry();
                Localization.UpdateLocalizationSource();

                if (CurrentProduct != null && CurrentProduct.Warranty != null && CurrentProduct.Warranty.CurrentUIType != StatusType.NotDefined && CurrentProduct.Warranty.CurrentUIType != StatusType.WaitLoading)
                {
                    ComputerProductInst.UpdateWarrantyDatesForAllProducts(CurrentProduct.Warranty.CurrentUIType == StatusType.ErrorMessage ? CurrentProduct : null);
                }

                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)UpdateCountryCodeInUI);
            }
        }

        // produce accurate screen showing based on country code
        private void UpdateCountryCodeInUI()
        {
            // The opt-in dialog is refreshed whenever it exists. A visible status window is
            // redrawn for the sample UI, for wait views and for result views. Result views other
            // than the error view first have any termination lifted and the timing rules run again
            // as after opt-in; if the rules still give a termination reason, the product is
            // terminated again.
            if (OptInDialog != null)
            {
                UpdateOptinWindow();
            }

            if (StatusWindow != null && StatusWindow.IsVisible)
            {
                bool updateWindow = false;
                if (Common.IsSimulatedForSampleUI)
                {
                    updateWindow = true;
                }
                else
                if (CurrentProduct.Warranty != null)
                {
                    if (CurrentProduct.Warranty.CurrentUIType == StatusType.NotDefined || CurrentProduct.Warranty.CurrentUIType == StatusType.WaitLoading)
                    {
                        updateWindow = true;
                    }
                    else
                    {
                        if (CurrentProduct.Warranty.CurrentUIType != StatusType.ErrorMessage)
                        {
                            if (CurrentProduct.IsTerminated)
                            {
                                ResetTermination(CurrentProduct);
                            }

                            bool showStatusNow = false;
                            CurrentProduct.ClearCLMCache();
                            CurrentProduct.UpdateDiscountIfNeeded();
                            string reasonForTermination = ExpireOnTimingLogic(true, ref showStatusNow);

                            if (reasonForTermination != string.Empty && reasonForTermination != "postpone")
                            {
                                // we need to show the appropriate message based on the current country
                                TerminateWarrantyForProduct(reasonForTermination, CurrentProduct);
                            }
                        }

                        updateWindow = true;
                    }
                }

                if (updateWindow)
                {
                    UpdateStatusWindow(true);
                }
            }
        }

        // Multiple instances check
        private bool PreInstanceCheck()
        {
            // GetProcessesByName includes this process, so only a count above 1 means another
            // instance. Any exception counts as no other instance, and startup continues.
            try
            {
                if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                {
                    return true;
                }

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the product's tasks and, when the registry key exists, marks the product
        /// terminated with the reason, a numeric code and the time. Fixed reasons are mapped
        /// through the switch; other reasons are compared with texts built from the current country
        /// code or product line, so "Product line not eligible: " plus ProductLineCode gives 26. A
        /// text that matches nothing keeps code 0, which PostMetrics does not send. Without the
        /// key, only the tasks are removed.
        /// </summary>
        private void TerminateWarrantyForProduct(string reasonText, GenericProductBase productToTerminate)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered TerminateWarrantyForProduct " + productToTerminate.ToString() + ": Reason: " + reasonText, DebugLog.IndentType.Indent);
            }

            productToTerminate.RemoveTasks();

            if (Common.WarrantyCheckerRegKey != null)
            {
                productToTerminate.IsTerminated = true;
                productToTerminate.TerminationReason = reasonText;

                productToTerminate.TerminationCode = 0;
                switch (reasonText)
                {
                    case "invalid serial#":
                        productToTerminate.TerminationCode = 2;
                        break;
                    case "invalid product#":
                        productToTerminate.TerminationCode = 3;
                        break;
                    case "invalid WSD/BOD":
                        productToTerminate.TerminationCode = 4;
                        break;
                    case "No internet connectivity for 60 mins":
                        productToTerminate.TerminationCode = 8;
                        break;
                    case "User opted out":
                        productToTerminate.TerminationCode = 9;
                        break;
                    case "User closed optIn window":
                        productToTerminate.TerminationCode = 10;
                        break;
                    case "User hit Alt+F4":
                        productToTerminate.TerminationCode = 11;
                        break;
                    case "Unknown category":
                        productToTerminate.TerminationCode = 12;
                        break;
                    case "HPWSD failure":
                        productToTerminate.TerminationCode = 13;
                        break;
                    case "ES error 416/418/214":
                        productToTerminate.TerminationCode = 14;
                        break;
                    case "ES error 214":
                        productToTerminate.TerminationCode = 15;
                        break;
                    case "ES errors after 3 rechecks":
                        productToTerminate.TerminationCode = 16;
                        break;
                    case "User chose no thanks":
                        productToTerminate.TerminationCode = 19;
                        break;
                    case "User chose no thanks for all":
                        productToTerminate.TerminationCode = 21;
                        break;
                    case "No carepack link found":
                        productToTerminate.TerminationCode = 24;
                        break;
                    case "ProductNumber not found":
                        productToTerminate.TerminationCode = 25;
                        break;
                    case "Opt out of service offers":
                        productToTerminate.TerminationCode = 27;
                        break;
                    case "Too many reminders":
                        productToTerminate.TerminationCode = 28;
                        break;
                    // I no longer use this printer feature
                    case "User discarded printer":
                        productToTerminate.TerminationCode = 29;
                        break;
                }

                // The country-based texts are compared using the current SystemInfo.CountryCode,
                // so a reason built under the same country matches: "Country: XX" gives 5 while
                // the country is XX.
                if (productToTerminate.TerminationCode == 0)
                {
                    if (reasonText == "Country: " + SystemInfo.CountryCode)
                    {
                        productToTerminate.TerminationCode = 5;
                    }
                    else
                        if (reasonText == SystemInfo.CountryCode + ": Past grace period")
                    {
                        productToTerminate.TerminationCode = 6;
                    }
                    else
                        if (reasonText == SystemInfo.CountryCode + ": Past " + productToTerminate.AssumedBaseWarrantyPeriod.ToString()
                        + "days + grace period")
                    {
                        productToTerminate.TerminationCode = 7;
                    }
                    else
                        if (reasonText == SystemInfo.CountryCode + ": Too close to expiry")
                    {
                        productToTerminate.TerminationCode = 17;
                    }
                    else
                        if (reasonText == SystemInfo.CountryCode + ": past expiry")
                    {
                        productToTerminate.TerminationCode = 18;
                    }
                    else
                        if (reasonText == SystemInfo.CountryCode + ": No offer within 60d from expiry")
                    {
                        productToTerminate.TerminationCode = 20;
                    }
                    else
                    if (reasonText == "Product line not eligible: " + productToTerminate.ProductLineCode)
                    {
                        productToTerminate.TerminationCode = 26;
                    }
                }

                // TerminationDate is stored as DateTime.ToString text in the current culture's
                // default format.
                productToTerminate.TerminationDate = DateTime.Now.ToString();
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Exiting TerminateWarrantyForProduct", DebugLog.IndentType.Outdent);
            }
        }

        /// <summary>
        /// Lifts termination only when the registry key exists. For the current product, the
        /// 30-minute backup task is registered again before the reset.
        /// </summary>
        public void ResetTermination(GenericProductBase forProduct)
        {
            if (Common.WarrantyCheckerRegKey != null)
            {
                if (ReferenceEquals(forProduct, CurrentProduct))
                {
                    SetupBackupTask();
                }

                forProduct.ResetTermination();
            }
        }

        /// <summary>
        /// Opens the Region control panel applet through control.exe at tab index 1; launch
        /// failures are ignored.
        /// </summary>
        public void LaunchCountrySettings()
        {
            try
            {
                // Country settings feature
                ProcessStartInfo startInfo = new ProcessStartInfo("control.exe");
                startInfo.Arguments = "intl.cpl,,1";
                Process.Start(startInfo);
            }
            catch { ; }
        }

        /// <summary>
        /// Builds the privacy page request from the product number, country, language, product
        /// line, source and serial. Only the product number and the serial pass through EncodeURL.
        /// The URL is started only when FieldValidator accepts it, and any failure is ignored.
        /// </summary>
        public void LaunchPrivacy()
        {
            try
            {
                String redirectorURL = "https://support-redirect.example/Common/npcRedirectorPage.asp";
                redirectorURL = redirectorURL + "?PNumber=" + EncodeURL(CurrentProduct.ProductNumber) +
                        "&PName=" +
                        "&Country=" + SystemInfo.CountryCode + "&Lang=" + SystemInfo.LanguageCode +
                        "&PL=" + CurrentProduct.ProductLineCode +
                        "&Source=" + MyHP.Source +
                        "&Context=hpprivacy" + "&SerialNumber="+ EncodeURL(CurrentProduct.SerialNumber);
                if (FieldValidator.IsValidURLWithQuery(redirectorURL))
                {
                    Process.Start(redirectorURL);
                }
            }
            catch { ; }
        }

        /// <summary>
        /// Uses the same request form, with the product name unencoded and a context fragment from
        /// the warranty placed before the serial.
        /// </summary>
        public string GetVideoURL()
        {
            String redirectorURL = "https://support-redirect.example/Common/npcRedirectorPage.asp";

            string contextInfo = CurrentProduct.Warranty.GetVideoContext();

            return redirectorURL + "?PNumber="+ EncodeURL(CurrentProduct.ProductNumber) + "&PName="+ CurrentProduct.ProductName + "&Country=" + SystemInfo.CountryCode + "&Lang=" + SystemInfo.LanguageCode +
                "&Source=" + MyHP.Source + "&PL=" + CurrentProduct.ProductLineCode + contextInfo + "&SerialNumber=" + EncodeURL(CurrentProduct.SerialNumber);
        }

        /// <summary>
        /// Uses the same request form with the DataRights context and no serial.
        /// </summary>
        public string GetDataRightsURL()
        {
            String redirectorURL = "https://support-redirect.example/Common/npcRedirectorPage.asp";

            string contextInfo = "&Context=DataRights";

            return redirectorURL + "?PNumber=" + EncodeURL(CurrentProduct.ProductNumber) + "&PName=" + CurrentProduct.ProductName + "&Country=" + SystemInfo.CountryCode
                + "&Source=" + MyHP.Source + "&Lang=" + SystemInfo.LanguageCode + "&PL=" + CurrentProduct.ProductLineCode + contextInfo;
        }

        // IE strips the '#' from url
        private string EncodeURL(string url) // ?,=,&,+,space,#
        {
            // Escapes six characters only: ?, =, &, +, space and #. "A B#1" becomes "A%20B%231", a
            // percent sign already in the input is left as it is, and a null input throws
            // NullReferenceException.
            url = url.Replace("?", "%3f");
            url = url.Replace("=", "%3d");
            url = url.Replace("&", "%26");
            url = url.Replace("+", "%2b");
            url = url.Replace(" ", "%20");
            url = url.Replace("#", "%23");
            return url;
        }

        private void LaunchRedirectURL(GenericProductBase forProduct, string contextInfo, string nextURL)
        {
            Version ver = new Version(Common.HPSAVersion);
            string hpsaVer = "HPSA" + (ver.Major) + "." + ver.Minor;
            string redirectURL = string.Empty;
            // An empty nextURL uses the server's care pack redirector page. Otherwise
            // Common.RedirectorURL is used and the encoded nextURL is appended at the end.
            string baseURL = (nextURL == string.Empty) ? (ProductQuery.HSCServerURL + "CarepackRedirector.aspx?") : Common.RedirectorURL;

            // Dates are written as yyyyMMdd. An unset WarrantyEndDate (MinValue) sends an empty
            // wed, and ced is added only when a contract end date exists.
            string warrantyEndDateQuery = "&wed=" + (forProduct.Warranty.WarrantyEndDate == DateTime.MinValue ? "" : forProduct.Warranty.WarrantyEndDate.ToString(@"yyyyMMdd"));

            if (forProduct.Warranty.ContractEndDate != DateTime.MinValue)
            {
                warrantyEndDateQuery += "&ced=" + forProduct.Warranty.ContractEndDate.ToString(@"yyyyMMdd");
            }

            // A printer-group product on a machine where the machine check fails sends a fixed GBU
            // value instead of its group. The serial and dates are sent only while the product is
            // in IW/PW.
            redirectURL = baseURL +
                            "GBU=" + ((forProduct.ProductLineGroup == "PRN") && (!ComputerProduct.IsHPMachine) ? "NHP" : forProduct.ProductLineGroup) +
                            "&ProductNumber=" + EncodeURL(forProduct.ProductNumber) +
                            (forProduct.Warranty.IsProductInIwPw() ?
                            "&SerialNumber=" + EncodeURL(forProduct.SerialNumberForWarranty) +
                            "&wsd=" + forProduct.Warranty.WarrantyStartDate.ToString(@"yyyyMMdd") + warrantyEndDateQuery
                            : string.Empty) +
                            "&Country=" + SystemInfo.CountryCode + "&Lang=" + SystemInfo.LanguageCode +
                            "&ContextInfo=" + contextInfo +
                            "&PL=" + forProduct.ProductLineCode + "&Source=" + hpsaVer +
                            (nextURL == string.Empty ? string.Empty : "&NextURL=" + EncodeURL(nextURL));
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Launching url: " + redirectURL);
            }

            // The status window leaves topmost and appears in the taskbar, so the browser can come
            // to the front.
            if (StatusWindow != null)
            {
                StatusWindow.Topmost = false;
                StatusWindow.NotTopMost = true;
                StatusWindow.ShowInTaskbar = true;
            }

            if (FieldValidator.IsValidURLWithQuery(redirectURL))
            {
                Process.Start(redirectURL);
            }
        }

        /// <summary>
        /// Builds the campaign context string and returns the UI type in campaignNum. Without
        /// warranty data it gives the app name, "_Un_C0_R" and the reminder count, with campaignNum
        /// -1. Otherwise it gives the app name, the campaign code and "_S" plus a sub-reason, with
        /// F added for a final reminder. In-warranty statuses DayBefore2ndAfterBOD to Day45BeforeED
        /// map to 0 to 5, PW and OOW use their reminder counts, and everything else gives -1, so
        /// Day60BeforeED in a final reminder gives "_S4F".
        /// </summary>
        public string GetContextInfo(GenericProductBase forProduct, out int campaignNum)
        {
            campaignNum = -1;

            if (forProduct.Warranty == null)
            {
                return Common.AppProductName + "_Un_C0_" + "R" + forProduct.ReminderCount.ToString();
            }

            campaignNum = (int)forProduct.Warranty.CurrentUIType;

            int subReasonLoop = -1;
            switch (forProduct.Warranty.CurrentUIType)
            {
                case StatusType.InWarranty:
                case StatusType.InWarrantyStatusOnly:
                case StatusType.EWWarranty:
                case StatusType.EWWarrantyStatusOnly:
                    switch (forProduct.Warranty.CurrentInWarrantyStatus)
                    {
                        case WarrantyInfo.InWarrantyStatus.DayBefore2ndAfterBOD:
                            subReasonLoop = 0;
                            break;
                        case WarrantyInfo.InWarrantyStatus.Day2AfterBOD:
                            subReasonLoop = 1;
                            break;
                        case WarrantyInfo.InWarrantyStatus.Day12AfterBOD:
                            subReasonLoop = 2;
                            break;
                        case WarrantyInfo.InWarrantyStatus.Day105BeforeED:
                            subReasonLoop = 3;
                            break;
                        case WarrantyInfo.InWarrantyStatus.Day60BeforeED:
                            subReasonLoop = 4;
                            break;
                        case WarrantyInfo.InWarrantyStatus.Day45BeforeED:
                            subReasonLoop = 5;
                            break;
                    }
                    break;
                case StatusType.PostWarranty:
                    switch (forProduct.Warranty.CurrentPostWarrantyStatus)
                    {
                        case WarrantyInfo.PostWarrantyStatus.AfterExpiry:
                            subReasonLoop = forProduct.Warranty.PWReminderCount;
                            break;
                        case WarrantyInfo.PostWarrantyStatus.AfterLastReminderDay:
                            subReasonLoop = forProduct.Warranty.PWReminderCount;
                            break;
                        case WarrantyInfo.PostWarrantyStatus.AfterGracePeriod:
                            subReasonLoop = -1;
                            break;
                    }
                    break;
                case StatusType.OutOfWarranty:
                    switch (forProduct.Warranty.CurrentOOWStatus)
                    {
                        case WarrantyInfo.OOWWStatus.AfterEOS:
                            subReasonLoop = forProduct.Warranty.OOWReminderCount;
                            break;
                        case WarrantyInfo.OOWWStatus.AfterLastReminderDay:
                            subReasonLoop = forProduct.Warranty.OOWReminderCount;
                            break;
                        case WarrantyInfo.OOWWStatus.AfterGracePeriod:
                            subReasonLoop = forProduct.Warranty.OOWReminderCount;
                            break;
                        default:
                            break;
                    }
                    break;
            }
            string subReason = subReasonLoop.ToString();

            return Common.AppProductName
                + "_" + forProduct.Warranty.CampaignCode
                + "_S" + subReason + (forProduct.IsFinalReminder ? "F" : string.Empty);
        }


        /// <summary>
        /// Opens the offer page for relatedProduct, which defaults to CurrentProduct. The context
        /// gets "_L" plus linkSource and, when present, the resurrection code, as in
        /// "..._S4_L2_Usr". Any failure, including version parsing, is logged.
        /// </summary>
        public void LaunchWarrantyExtensionURL(int linkSource, GenericProductBase relatedProduct = null)
        {
            if (relatedProduct == null)
            {
                relatedProduct = CurrentProduct;
            }

            try
            {
                int campaignNum;
                string contextInfo = GetContextInfo(relatedProduct, out campaignNum);
                contextInfo += "_L" + linkSource.ToString();

                if (!string.IsNullOrEmpty(relatedProduct.ResurrectionCode))
                {
                    contextInfo += "_" + relatedProduct.ResurrectionCode;
                }

                LaunchRedirectURL(relatedProduct, contextInfo, string.Empty);
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error launching url: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Opens the assist page for the current product's serial. When the newer-version flag is
        /// set it goes through the protocol handler; otherwise the executable is started only if it
        /// exists and passes the signature check, with the device argument added only when the
        /// version-8 flag is set. When neither applies, a localised message box is shown.
        /// </summary>
        public void LaunchGetAssist()
        {
            if (Common.IsHPSA9OrHigher)
            {
                try
                {
                    Process p = new Process();
                    ProcessStartInfo psi = new ProcessStartInfo();
                    psi.UseShellExecute = true;
                    psi.FileName = "HPSupportAssistant://GetAssist?Device=" + CurrentProduct.SerialNumber;
                    p.StartInfo = psi;
                    p.Start();
                }
                catch { ; }
            }
            else if (File.Exists(Common.HPSAPath + "\\HPSF.exe") && WinTrust.VerifyHPSignature(Common.HPSAPath + "\\HPSF.exe"))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Common.HPSAPath + "\\HPSF.exe") { Arguments = "/L GetAssist" + (Common.IsHPSA8 ? " /Device:" + CurrentProduct.SerialNumber : string.Empty) });
                }
                catch { ; }
            }
            else
            {
                Interaction.MsgBox(Localization.GetLocalizedEntry("txtHPSAUninstalledMsg", "", ""), MsgBoxStyle.Exclamation, Common.AppProductName);
            }
        }

        /// <summary>
        /// Opens the settings page in the same way as LaunchGetAssist, without a device argument.
        /// </summary>
        public void LaunchHPSASettings()
        {
            if (Common.IsHPSA9OrHigher)
            {
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.UseShellExecute = true;
                psi.FileName = "HPSupportAssistant://Settings";
                p.StartInfo = psi;
                p.Start();
                return;
            }

            if (File.Exists(Common.HPSAPath + "\\HPSF.exe") && WinTrust.VerifyHPSignature(Common.HPSAPath + "\\HPSF.exe"))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Common.HPSAPath + "\\HPSF.exe") { Arguments = "/L Settings" });
                }
                catch { ; }
            }
            else
            {
                Interaction.MsgBox(Localization.GetLocalizedEntry("txtHPSAUninstalledMsg", "", ""), MsgBoxStyle.Exclamation, Common.AppProductName);
            }
        }

        /// <summary>
        /// Starts the legal-guarantee page request with the product number, country, language and
        /// source; any failure is ignored.
        /// </summary>
        public void LaunchConsumerLegalGuarranty()
        {
            try
            {
                string redirectorURL = "https://support-redirect.example/Common/npcRedirectorPage.asp";
                string request = redirectorURL + "?PNumber=" + EncodeURL(CurrentProduct.ProductNumber) +
                                "&PName=" +
                                "&Country=" + SystemInfo.CountryCode + "&Lang=" + SystemInfo.LanguageCode +
                                "&Source=" + MyHP.Source +
                                "&Context=legalguarranty";

                Process.Start(request);
            }
            catch { ; };
        }

        /// <summary>
        /// The null-conditional operator makes the serial null, instead of throwing here, when
        /// CurrentProduct is null.
        /// </summary>
        public void LaunchCPActivationURL()
        {
            // RegisterCarepack activation
            Common.OpenHPSALauncher("RegisterCarepack", Common.AppInstance.CurrentProduct?.SerialNumber);
        }

        /// <summary>
        /// Lowers a visible status window from topmost so the video can appear above it. A new
        /// player is built when there is none or the old one is unloaded. An existing player is
        /// shown, focused and returned from early, so VideoPlayBack is tracked once per player, and
        /// never in sample UI runs.
        /// </summary>
        public void ShowVideoPlayer()
        {
            if (StatusWindow != null && StatusWindow.IsLoaded && StatusWindow.IsVisible)
            {
                StatusWindow.Topmost = false;
                StatusWindow.ShowInTaskbar = true;
            }

            if (VideoWindow == null || (!VideoWindow.IsLoaded))
            {
                VideoWindow = new VideoPlayer(Common.AppInstance.GetVideoURL());
                VideoWindow.Show();
            }
            else
            {
                VideoWindow.Show();
                VideoWindow.Focus();
                return;
            }

            if (!Common.IsSimulatedForSampleUI)
            {
                MetricsObj.AddTracking((int)StringDef.DiagnosticCode.VideoPlayBack);
            }
        }        
        
        /// <summary>
        /// Writes product fields at offsets from ProductBaseMetricsIndex, then sends everything
        /// under the app name. A termination adds the code, reminder count and query count at +3,
        /// +5 and +6, and TempPostponeCode goes to +9. The postpone code goes to (index + 10) * 10,
        /// so an index of 2 gives 120. The resurrection code goes to +4 only when it differs from
        /// the last one posted, which is then stored, so each change is sent once. Errors are only
        /// logged.
        /// </summary>
        private void PostMetrics()
        {

            try
            {
                if (MetricsObj == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("PostMetrics: MetricsObj is not initialized, not sending any data");
                    }
                }
                else
                {
                    #region ProductInfo
                    if (CurrentProduct != null)
                    {
                        if (CurrentProduct.TerminationCode != 0)
                        {
                            MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 3, CurrentProduct.TerminationCode);
                            MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 5, CurrentProduct.ReminderCount);
                            MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 6, CurrentProduct.ESCount);
                        }

                        // Postpone codes should only reflect latest postpone reason or zero
                        if (CurrentProduct.PostponeCode != 0)
                        {
                            MetricsObj.AddDiagnosticInfo((CurrentProduct.ProductBaseMetricsIndex + 10) * 10, CurrentProduct.PostponeCode);
                        }

                        if (CurrentProduct.TempPostponeCode != 0)
                        {
                            MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 9, CurrentProduct.TempPostponeCode);
                        }

                        if (CurrentProduct.ResurrectionCodeValue != 0 && Common.WarrantyCheckerRegKey != null)
                        {
                            if (CurrentProduct.LastPostedResurrectionCode == 0 ||
                                CurrentProduct.LastPostedResurrectionCode != CurrentProduct.ResurrectionCodeValue)
                            {
                                CurrentProduct.LastPostedResurrectionCode = CurrentProduct.ResurrectionCodeValue;
                                MetricsObj.AddDiagnosticInfo(CurrentProduct.ProductBaseMetricsIndex + 4, CurrentProduct.ResurrectionCodeValue);
                            }
                        }
                    }
                    #endregion ProductInfo

                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Sending metrics");
                    }

                    MetricsObj.SendData(Common.AppProductName);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in postMetrics: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Takes the first warning's text, cut to 120 characters so that a 300-character text keeps
        /// its first 120, and prefixes it with "&amp;ErrorText=" when it is not empty. It then runs
        /// a connectivity check; exceptions are logged.
        /// </summary>
        private void PostESFailureInfoToIISLog(GenericProductBase productToReport, bool show)
        {
            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Entered PostESFailureInfoToIISLog for " + productToReport.ToString());
            }

            int lengthToSend = 120;
            string errorText = string.Empty;

            try
            {
                if (productToReport.Warranty != null && productToReport.Warranty.Warnings.Count > 0)
                {
                    if (productToReport.Warranty.Warnings[0].errorText.Length > lengthToSend)
                    {
                        errorText = productToReport.Warranty.Warnings[0].errorText.Substring(0, lengthToSend);
                    }
                    else
                    {
                        errorText = productToReport.Warranty.Warnings[0].errorText;
                    }
                }

                if (errorText != string.Empty)
                {
                    errorText = "&ErrorText=" + errorText;
                }

                ConnectivityCheck.isInternetConnected();
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in PostESFailureInfoToIISLog: " + e.Message);
                }
            }
        }
    }
}
