// Stand-in for AxShockwaveFlashObjects.AxShockwaveFlash, the Flash Player ActiveX control (a
// renderer no registry serves). It plays nothing: it paints as text the movie it was given and
// the frame it was last sent to, so a screenshot shows what the program asked for.
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public class AxShockwaveFlash : Control
    {
        private string movie = "";
        private int frameNum;

        public AxShockwaveFlash()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// The path of the movie to play.
        /// </summary>
        public string Movie
        {
            get { return movie; }
            set { movie = value; Invalidate(); }
        }

        /// <summary>
        /// Shows the given frame of the movie (frames count from 0).
        /// </summary>
        public void GotoFrame(int FrameNum)
        {
            frameNum = FrameNum;
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            TextRenderer.DrawText(e.Graphics, "Movie: " + Path.GetFileName(movie) + "\nFrame: " + frameNum, Font, ClientRectangle, ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
        }
    }
}
