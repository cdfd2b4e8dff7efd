/*
 * Imports the user32 AnimateWindow function and keeps flag combinations and durations to pass to
 * it.
 */
using System;
using System.Runtime.InteropServices;

namespace DaldaVio
{
    public partial class WinAPI
    {
        [DllImport("user32.dll", EntryPoint = "AnimateWindow", CharSet = CharSet.Auto)]
        public static extern int AnimateWindow(IntPtr hwand, int dwTime, int dwFlags);

        /// <summary>
        /// Three flags are joined with bitwise OR into one dwFlags value.
        /// </summary>
        public static int BottomToTop = AW_SLIDE | AW_ACTIVATE | AW_VER_NEGATIVE;
        public static int TopToBottom = AW_VER_POSITIVE;
        /// <summary>
        /// These values are passed as dwTime, in milliseconds.
        /// </summary>
        public static int AnimateFast = 2000;
        public static int AnimateMedium = 1500;
        public static int AnimateSlow = 1000;
    }
}
