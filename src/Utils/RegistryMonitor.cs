using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace SydaRo.Utils
{
    /// <summary>
    /// Watches one registry key and raises RegChanged whenever a value of the key is set or
    /// deleted. The event is raised on the monitor's own background thread, so handlers that
    /// touch the UI must go through the dispatcher. The thread never keeps the process alive.
    /// </summary>
    public class RegistryMonitor
    {
        // Notify the caller if a value of the key is added, deleted or changed.
        private const int REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;

        [DllImport("advapi32.dll")]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree, int dwNotifyFilter, IntPtr hEvent, bool fAsynchronous);

        private readonly RegistryHive m_Hive;
        private readonly string m_SubKey;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive hive, string subKey)
        {
            m_Hive = hive;
            m_SubKey = subKey;
        }

        /// <summary>
        /// Opens the key on the calling thread, so that a missing key or a refused access is
        /// thrown to the caller, and then starts watching it.
        /// </summary>
        public void Start()
        {
            RegistryKey key;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(m_Hive, RegistryView.Default))
            {
                key = baseKey.OpenSubKey(m_SubKey, false);
            }
            if (key == null)
            {
                throw new ArgumentException("Registry key not found: " + m_Hive + "\\" + m_SubKey);
            }

            Thread monitorThread = new Thread(() => MonitorKey(key));
            monitorThread.IsBackground = true;
            monitorThread.Name = "RegistryMonitor";
            monitorThread.Start();
        }

        /// <summary>
        /// Each call to RegNotifyChangeKeyValue blocks until the next change, so every change
        /// raises the event once. A failing handler is logged and the watch goes on.
        /// </summary>
        private void MonitorKey(RegistryKey key)
        {
            using (key)
            {
                while (true)
                {
                    int result = RegNotifyChangeKeyValue(key.Handle, false, REG_NOTIFY_CHANGE_LAST_SET, IntPtr.Zero, false);
                    if (result != 0)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("RegistryMonitor: RegNotifyChangeKeyValue failed with error " + result + ", stopping the watch of " + m_SubKey);
                        }
                        break;
                    }

                    try
                    {
                        EventHandler handler = RegChanged;
                        if (handler != null)
                        {
                            handler(this, EventArgs.Empty);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("RegistryMonitor: exception in RegChanged handler: " + ex.Message);
                        }
                    }
                }
            }
        }
    }
}
