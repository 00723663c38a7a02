using System.Runtime.InteropServices;

namespace SydaRo.Utils
{
    /// <summary>
    /// The Win32 RECT: a rectangle by its upper-left and lower-right corners, as user32 fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
