using System;
using System.Runtime.InteropServices;

namespace YAWD.Utils
{
    /// <summary>
    /// Tells how long the user has left the keyboard and mouse alone.
    /// </summary>
    public static class IdleTimeFinder
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LastInputInfo
        {
            public uint cbSize;
            public uint dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LastInputInfo plii);

        /// <summary>
        /// Seconds since the last keyboard or mouse input.
        /// </summary>
        public static uint GetLastInputTime()
        {
            var lastInputInfo = new LastInputInfo();
            lastInputInfo.cbSize = (uint)Marshal.SizeOf(lastInputInfo);
            if (!GetLastInputInfo(ref lastInputInfo)) return 0;
            // Both tick counts wrap together, so the unsigned difference stays right.
            return ((uint)Environment.TickCount - lastInputInfo.dwTime) / 1000;
        }
    }
}
