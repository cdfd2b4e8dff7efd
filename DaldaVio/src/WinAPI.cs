using System;
using System.Runtime.InteropServices;

namespace DaldaVio
{
    public class WinAPI
    {
        [DllImport("user32.dll", EntryPoint = "AnimateWindow", CharSet = CharSet.Auto)]
        public static extern int AnimateWindow(IntPtr hwand, int dwTime, int dwFlags);

        public static int BottomToTop = 0x00060008;
        public static int TopToBottom = 0x00000004;
        public static int AnimateFast = 2000;
        public static int AnimateMedium = 1500;
        public static int AnimateSlow = 1000;
    }
}
