// Stand-in for VbPowerPack.BlendPanel (an outside control library no registry serves):
// a Panel that paints a blended (gradient) background. Only what frmEIS uses.
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VbPowerPack
{
    /// <summary>
    /// Panel whose background is a vertical blend from white to a light steel blue.
    /// </summary>
    public class BlendPanel : Panel
    {
        public BlendPanel()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // An empty client area has no brush rectangle.
            if (ClientRectangle.Width == 0 || ClientRectangle.Height == 0)
            {
                return;
            }
            using (LinearGradientBrush b = new LinearGradientBrush(ClientRectangle, Color.White, Color.LightSteelBlue, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(b, ClientRectangle);
            }
        }
    }
}
