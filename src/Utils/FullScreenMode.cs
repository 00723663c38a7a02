using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using System.Windows.Interop;
using IXVEVO.SupportFramework.Common.Utilities;


namespace SydaRo.Utils
{
    /// <summary>
    /// Detects whether the foreground window covers its whole monitor, so that callers can tell
    /// when a video, presentation or game is running.
    /// </summary>
    class FullScreenMode
    {
        /// <summary>
        /// Both the foreground window handle and the window rectangle come from user32. A failed
        /// GetWindowRect leaves appBounds at zero, which never matches a real monitor size.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        static extern IntPtr GetDesktopWindow();

        // The window handle for the desktop shell. 
        [DllImport("user32.dll")]
        static extern IntPtr GetShellWindow();

        // RECT is a standard Win32 structure that defines a rectangle by the coordinates of its upper-left and lower-right corners.
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowRect(IntPtr hwnd, ref RECT rc);
        #region Modern app declarations

        // hresult values. Success values have the high bit clear, failure values have the high bit set; S=0 F=1.
        public enum HRESULT : long
        {
            /// <summary>
            /// Each of these is compared against HRESULTs returned through the IAppVisibility
            /// vtable. Only S_OK is treated as success by the callback.
            /// </summary>
            S_FALSE = 0x0001,
            S_OK = 0x0000,
            E_INVALIDARG = 0x80070057,
            E_OUTOFMEMORY = 0x8007000E
        }

        // The MONITOR_APP_VISIBILITY enumeration represents the visibility state of a Windows Store app with respect to the display monitor
        public enum MONITOR_APP_VISIBILITY
        {
            MAV_UNKNOWN = 0,    // The app's visibility state is unknown.
            MAV_NO_APP_VISIBLE, // The app isn't visible on the monitor.
            MAV_APP_VISIBLE     // The app is visible on the monitor
        }

        // The interface type must be IUnknown because Windows Store uses its own proxy.

        [ComImport, Guid("2246EA2D-CAEA-4444-A3C4-6DE827E44313"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAppVisibility
        {
            /// <summary>
            /// Method order must match the native interface's vtable. Reordering or inserting
            /// members breaks every call through this interface.
            /// </summary>
            HRESULT GetAppVisibilityOnMonitor(IntPtr hMonitor, ref FullScreenMode.MONITOR_APP_VISIBILITY pMode);

            HRESULT IsLauncherVisible(ref bool pfVisible);

            HRESULT Advise(FullScreenMode.IAppVisibilityEvents pCallback, ref int pdwCookie);

            HRESULT Unadvise(int dwCookie);
        }

        // IAppVisibilityEvents interface notifies you of visibility changes for the app's monitors and for the Launcher.

        [ComImport, Guid("6584CE6B-7D82-49C2-89C9-C6BC02BA8C38"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IAppVisibilityEvents
        {
            /// <summary>
            /// Vtable order matters here as well; members bind by position, not by name.
            /// </summary>
            HRESULT AppVisibilityOnMonitorChanged(IntPtr hMonitor, FullScreenMode.MONITOR_APP_VISIBILITY previousMode, FullScreenMode.MONITOR_APP_VISIBILITY currentMode);

            HRESULT LauncherVisibilityChange(bool currentVisibleState);
        }

        // we'll need this delegate when enumerating monitors
        public delegate bool EnumMonitorsDelegate(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData);

        // we'll need this flag to check if there is a Win8 Modern App (Windows Store app) visible
        private static bool isMetroAppVisible = false;

        // we'll need this to enumerate monitors
        [DllImport("user32.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        extern static bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, EnumMonitorsDelegate lpfnEnum, IntPtr dwData);

        // The callback function: The system calls this function once for each display monitor that is found.
        // this callback function is intented to be used with EnumDisplayMonitors function, that enumerates display
        // monitors (including invisible pseudo-monitors associated with the mirroring drivers) that intersect a
        // region formed by the intersection of a specified clipping rectangle and the visible region of a device context.
        // EnumDisplayMonitors calls this function once for each monitor that is enumerated.
        // Note that GetSystemMetrics (SM_CMONITORS) counts only the display monitors.

        private static bool EnumMonitorsCallBack(IntPtr hMonitor, IntPtr hdcMonitor, ref RECT lprcMonitor, IntPtr dwData)
        {
            // get the custom interface from COM object that was passed to EnumDisplayMonitors function
            IAppVisibility pAppVisibility = (IAppVisibility)Marshal.GetObjectForIUnknown(dwData);

            // if we have custom interface
            if (pAppVisibility != null)
            {
                // The visibility flag is started at unknown so that a failed call can't leave a
                // stale visible state.
                FullScreenMode.MONITOR_APP_VISIBILITY pMode = FullScreenMode.MONITOR_APP_VISIBILITY.MAV_UNKNOWN;

                // check for Modern app visibility
                if (pAppVisibility.GetAppVisibilityOnMonitor(hMonitor, ref pMode) == FullScreenMode.HRESULT.S_OK)
                {
                    // get visibility state
                    if (pMode == FullScreenMode.MONITOR_APP_VISIBILITY.MAV_APP_VISIBLE)
                    {
                        // we have visible modern app
                        isMetroAppVisible = true;
                    }
                }
            }

            // we need to return true to continue the enumeration
            return true;
        }
        #endregion

        /// <summary>
        /// Check if a window is in full-screen mode (video, presentation, gaming)
        /// </summary>
        public static bool CheckFullScreen()
        {
            // Stays false unless the size comparison below matches. Any exception therefore
            // reports "not full screen".
            bool result = false;
            try
            {
                // get the desktop window 
                IntPtr desktopHandle = GetDesktopWindow();
                // get the shell window 
                IntPtr shellHandle = GetShellWindow();

                RECT appBounds = new RECT();
                Rectangle screenBounds = new System.Drawing.Rectangle();
                IntPtr hwnd = new IntPtr();

                //Modern App Declarations - need to wrap in OS version check as they throw exceptions on Windows 7
                if (Environment.OSVersion.Version >= new Version("6.2.0.0"))
                {
                    // A failure of the COM query is only logged. The window-size check still runs,
                    // with isMetroAppVisible left at whatever it held before.
                    try
                    {

                        // Get the IAppVisibility, it tells you whether the Modern UI apps are visible
                        IAppVisibility pAppVisibility = (IAppVisibility)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514")));

                        // enumerate the monitors. Below calls "callOutEnum" function for each display.
                        EnumMonitorsDelegate callOutEnum = new EnumMonitorsDelegate(EnumMonitorsCallBack);

                        // clear the flag
                        isMetroAppVisible = false;

                        //function call to "EnumMonitorsCallBack"; the interface pointer and the object are released after it
                        IntPtr pAppVisibilityInterface = Marshal.GetComInterfaceForObject(pAppVisibility, typeof(IAppVisibility));
                        EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callOutEnum, pAppVisibilityInterface);
                        Marshal.Release(pAppVisibilityInterface);
                        Marshal.FinalReleaseComObject(pAppVisibility);
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Exception calling EnumDisplayMonitors: " + ex.Message);
                        }
                    }
                }

                // get handle to window that has focus
                hwnd = GetForegroundWindow();
                // A zero handle means no window has focus, for example during a desktop switch, so
                // the result stays false.
                if (!hwnd.Equals(IntPtr.Zero))
                {
                    int pid = 0;
                    // A zero pid from a failed lookup makes GetProcessById throw, and the outer
                    // catch then returns false.
                    GetWindowThreadProcessId(hwnd, ref pid);

                    // if this has focus
                    Process focusProcess = Process.GetProcessById(pid);
                    // Process names are read only for logging and for the explorer exclusion
                    // below.
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("dt=" + desktopHandle.ToString() + "; sh=" + shellHandle.ToString() + "; hwnd=" + hwnd.ToString() + "; proc=" +
                                          focusProcess.ProcessName + "\r\n");
                    }

                    // if the current app is neither the desktop, the shell, nor the task bar, nor Modern app
                    if (!hwnd.Equals(desktopHandle) && !hwnd.Equals(shellHandle) && focusProcess.ProcessName != "explorer" && !isMetroAppVisible)
                    {
                        // get the dimensions of the current app 
                        GetWindowRect(hwnd, ref appBounds);

                        // check if the current app occupies the display monitor
                        screenBounds = System.Windows.Forms.Screen.FromHandle(hwnd).Bounds;

                        // check if the game covers the entire screen
                        if ((appBounds.Bottom - appBounds.Top == screenBounds.Height) && (appBounds.Right - appBounds.Left == screenBounds.Width))
                        {
                            // The match must be exact in both dimensions. A window one pixel short
                            // of the monitor, or a maximised window that has a visible taskbar, is
                            // not counted as full screen.
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("current app is in full screen mode");
                            }
                            // Once set, the result is not changed by anything later in the method.
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in CheckFullScreen: " + ex.Message);
                }
            }
            // Every path ends here, including exceptions, so callers never see an exception from
            // this method.
            return result;
        }

        /// <summary>
        /// Returns the thread id and fills lpdwProcessId with the owning process id. It is left at
        /// 0 when the handle is invalid.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern int GetWindowThreadProcessId(IntPtr hwnd, ref int lpdwProcessId);
    }
}
