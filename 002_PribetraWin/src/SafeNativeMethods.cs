using System;
using System.Drawing;

namespace Pribetra.Win
{
    /// <summary>
    /// Questions about the display. They are answered through System.Drawing, which works on
    /// Windows and under Mono alike.
    /// </summary>
    internal static class SafeNativeMethods
    {
        private static float screenDPI;

        /// <summary>
        /// Vertical resolution of the screen, read once. Glows are pre-rendered at it, and point
        /// font line metrics are measured at it. Without a display, 96 is assumed.
        /// </summary>
        internal static float ScreenDPI
        {
            get
            {
                if (screenDPI == 0)
                {
                    try
                    {
                        using (Graphics g = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            screenDPI = g.DpiY;
                        }
                    }
                    catch
                    {
                        screenDPI = 96f;
                    }
                }
                return screenDPI;
            }
        }
    }
}
