using IXVEVO.SupportFramework.Common.Utilities;
using System;

namespace SydaRo.Utils
{
    /// <summary>
    /// Reads the switches the app was started with. The scheduled tasks of the app pass no switch
    /// for the PC, "/ForDevice:&lt;serial&gt;" for an attached device and "/DeviceScanR6" for the
    /// weekly device scan. The installer and the host start it with one of the other switches.
    /// Switches are matched without regard to case; arguments that are not switches of the app are
    /// ignored.
    /// </summary>
    public static class CommandLineOptions
    {
        /// <summary>
        /// What the current run does. Startup handles each value, and a run started without any
        /// switch is a scheduled check of the PC.
        /// </summary>
        public enum ExecutionModeType
        {
            OnScheduleForPC,
            OnScheduleForDevice,
            WeeklyScanForR6,
            PreInstall,
            InstallActivate,
            GetPCOIDForHPSA,
            GetWarrantyForHPSA,
            DeviceScanForHPSA
        }

        private const string ForDeviceSwitch = "/ForDevice:";

        public static ExecutionModeType ExecutionMode { get; private set; }

        /// <summary>
        /// The serial given with /ForDevice, or null when the run is not for a device.
        /// </summary>
        public static string DeviceSerial { get; private set; }

        /// <summary>
        /// True for the runs the host starts for its own use: the PC's product ID, the warranty
        /// data and the device scan.
        /// </summary>
        public static bool IsForHPSA
        {
            get
            {
                return ExecutionMode == ExecutionModeType.GetPCOIDForHPSA
                    || ExecutionMode == ExecutionModeType.GetWarrantyForHPSA
                    || ExecutionMode == ExecutionModeType.DeviceScanForHPSA;
            }
        }

        /// <summary>
        /// Sets ExecutionMode and DeviceSerial from the arguments. When several switches
        /// are given, the last one wins.
        /// </summary>
        public static void ParseCommandLine(string[] args)
        {
            ExecutionMode = ExecutionModeType.OnScheduleForPC;
            DeviceSerial = null;

            foreach (string arg in args)
            {
                if (arg.StartsWith(ForDeviceSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.OnScheduleForDevice;
                    DeviceSerial = arg.Substring(ForDeviceSwitch.Length);
                }
                // Common.DeviceScanSwitch is a constant, so it is compiled in here and Common
                // itself is not loaded.
                else if (string.Equals(arg, Common.DeviceScanSwitch, StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.WeeklyScanForR6;
                }
                else if (string.Equals(arg, "/PreInstall", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.PreInstall;
                }
                else if (string.Equals(arg, "/InstallActivate", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.InstallActivate;
                }
                else if (string.Equals(arg, "/GetPCOIDForHPSA", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.GetPCOIDForHPSA;
                }
                else if (string.Equals(arg, "/GetWarrantyForHPSA", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.GetWarrantyForHPSA;
                }
                else if (string.Equals(arg, "/DeviceScanForHPSA", StringComparison.OrdinalIgnoreCase))
                {
                    ExecutionMode = ExecutionModeType.DeviceScanForHPSA;
                }
                else
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Ignoring unknown argument: " + arg);
                    }
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("ExecutionMode=" + ExecutionMode + (DeviceSerial != null ? "; DeviceSerial=" + DeviceSerial : string.Empty));
            }
        }
    }
}
