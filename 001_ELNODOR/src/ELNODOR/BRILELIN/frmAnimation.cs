using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// The engine animation window. Each movie has framesInAnimation frames a revolution: the
    /// two-stroke movie one revolution, the four-stroke movie two. The main window sends the frame
    /// that matches the player's position.
    /// </summary>
    public partial class frmAnimation : Form
    {
        private Flash flash;

        /// <summary>
        /// Opens at the bounds the window had when it was last closed.
        /// </summary>
        public frmAnimation(Point pos, Size size, int framesInAnimation, EngineType engType)
            : this(framesInAnimation, engType)
        {
            this.StartPosition = FormStartPosition.Manual;
            this.Location = pos;
            this.Size = size;
        }

        public frmAnimation(int framesInAnimation, EngineType engType)
        {
            InitializeComponent();
            if (engType == EngineType.twoStroke)
            {
                flash.Movie = Path.Combine(Application.StartupPath, "2 Stroke Engine " + framesInAnimation + " frames.swf");
            }
            else
            {
                flash.Movie = Path.Combine(Application.StartupPath, "4 Stroke Engine " + framesInAnimation * 2 + " frames.swf");
            }
        }

        public void PlayAnimationFrame(int frame)
        {
            flash.GotoFrame(frame);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.flash = new ELNODOR.BRILELIN.Flash();
            this.SuspendLayout();
            // 
            // flash
            // 
            this.flash.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flash.Location = new System.Drawing.Point(0, 0);
            this.flash.Name = "flash";
            this.flash.Size = new System.Drawing.Size(272, 346);
            this.flash.TabIndex = 0;
            // 
            // frmAnimation
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(272, 346);
            this.Controls.Add(this.flash);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Name = "frmAnimation";
            this.ShowInTaskbar = false;
            this.Text = "Engine Animation";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
