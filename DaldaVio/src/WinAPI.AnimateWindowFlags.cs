namespace DaldaVio
{
    public partial class WinAPI
    {
        // Activate window from left to right
        public const int AW_HOR_POSITIVE = 0X00000001;

        // Activate window from right to left
        public const int AW_HOR_NEGATIVE = 0x00000002;

        // Activate window from top to bottom
        public const int AW_VER_POSITIVE = 0x00000004;

        // Activate window from bottom to top
        public const int AW_VER_NEGATIVE = 0x00000008;

        // Make window appears to collapse inward if AW_HIDE used or expand outward
        // if the AW_HIDE is not used
        public const int AW_CENTER = 0x00000010;

        // Hides the window. By default, the window is shown. 
        public const int AW_HIDE = 0x00010000;

        // Activates the window. Do not use this value with AW_HIDE.
        public const int AW_ACTIVATE = 0x00020000;

        // Uses slide animation if AW_CENTER is not used, otherwise it uses rollanimation
        public const int AW_SLIDE = 0x00040000;

        // Uses fade animation, which is valid only if combined with AW_CENTER.
        public const int AW_BLEND = 0x00080000;

    }
}
