using System.Drawing;

namespace DorteLix.Properties
{
    /// <summary>
    /// The tray icon's art: blank placeholders.
    /// </summary>
    internal class Resources
    {
        internal static readonly Bitmap logout = new Bitmap(16, 16);

        internal static readonly Icon ico = Icon.FromHandle(new Bitmap(16, 16).GetHicon());
    }
}
