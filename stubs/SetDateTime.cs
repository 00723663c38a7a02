// Replacement for the outside support-framework library (IXVEVO.SupportFramework), which is not
// in this repository: only the members that SydaRo calls, written from its callers.
using System;
using System.Runtime.InteropServices;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    public static class SetDateTime
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SYSTEMTIME time);

        /// <summary>
        /// Sets the system clock to the given local time; false when the OS refuses (the
        /// process lacks the system-time privilege).
        /// </summary>
        public static bool UpdateSystemTime(DateTime localTime)
        {
            SYSTEMTIME time = new SYSTEMTIME
            {
                wYear = (ushort)localTime.Year,
                wMonth = (ushort)localTime.Month,
                wDayOfWeek = (ushort)localTime.DayOfWeek,
                wDay = (ushort)localTime.Day,
                wHour = (ushort)localTime.Hour,
                wMinute = (ushort)localTime.Minute,
                wSecond = (ushort)localTime.Second,
                wMilliseconds = (ushort)localTime.Millisecond
            };
            return SetLocalTime(ref time);
        }
    }
}
