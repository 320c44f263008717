using System;
using System.IO;
using System.Windows.Forms;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// The splash shown over the main window at start: the splash movie, closed by a click on it
    /// or after three seconds.
    /// </summary>
    public partial class frmSplash : Form
    {
        private System.ComponentModel.IContainer components;
        private Flash flash;
        private Timer timerClose;

        public frmSplash()
        {
            InitializeComponent();
            // The movie is looked up next to the executable, not in the current directory.
            flash.Movie = Path.Combine(Application.StartupPath, "Splash.swf");
            // Flash hides Control.MouseClick and passes button presses on through its own event.
            flash.MouseClick += new EventHandler(flash_MouseClick);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the close timer, so disposing it also disposes the timer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.flash = new ELNODOR.BRILELIN.Flash();
            this.timerClose = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // flash
            // 
            this.flash.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flash.Location = new System.Drawing.Point(0, 0);
            this.flash.Name = "flash";
            this.flash.Size = new System.Drawing.Size(400, 300);
            this.flash.TabIndex = 0;
            // 
            // timerClose
            // 
            this.timerClose.Enabled = true;
            this.timerClose.Interval = 3000;
            this.timerClose.Tick += new System.EventHandler(this.timerClose_Tick);
            // 
            // frmSplash
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.Controls.Add(this.flash);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "frmSplash";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Engine Cycle Analyser (ECA100)";
            this.ResumeLayout(false);

        }
        #endregion

        private void timerClose_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before Close so that no later tick calls Close again on a
            // closing form.
            timerClose.Stop();
            Close();
        }

        private void flash_MouseClick(object sender, EventArgs e)
        {
            Close();
        }
    }
}
