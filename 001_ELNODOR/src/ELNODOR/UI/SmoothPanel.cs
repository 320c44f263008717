using System.Windows.Forms;

namespace ELNODOR.UI
{
    /// <summary>
    /// Panel that paints through a back buffer, so redrawing its contents does not flicker.
    /// </summary>
    public class SmoothPanel : Panel
    {
        public SmoothPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
        }
    }
}
