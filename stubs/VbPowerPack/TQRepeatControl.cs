// Stand-in for VbPowerPack.TQRepeatControl (an outside control library no registry serves):
// a control that, while held down with the left button, repeats its Click, first after
// InitialRepeatDelay ms, then every RepeatDelay ms, when RepeatClick is set.
using System;
using System.Windows.Forms;

namespace VbPowerPack
{
    public class TQRepeatControl : Control
    {
        private Timer repeatTimer = new Timer();
        private int initialRepeatDelay = 500;
        private int repeatDelay = 50;
        private bool repeatClick;
        private bool repeated;

        public TQRepeatControl()
        {
            repeatTimer.Tick += new EventHandler(repeatTimer_Tick);
        }

        public int InitialRepeatDelay
        {
            get { return initialRepeatDelay; }
            set { initialRepeatDelay = value; }
        }

        public int RepeatDelay
        {
            get { return repeatDelay; }
            set { repeatDelay = value; }
        }

        public bool RepeatClick
        {
            get { return repeatClick; }
            set { repeatClick = value; }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            repeated = false;
            base.OnMouseDown(e);
            if (repeatClick && e.Button == MouseButtons.Left && Enabled)
            {
                repeatTimer.Interval = Math.Max(1, initialRepeatDelay);
                repeatTimer.Start();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            repeatTimer.Stop();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            repeatTimer.Stop();
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// The click that ends a press is dropped when the press has already repeated, so a held
        /// button gives only the repeated clicks.
        /// </summary>
        protected override void OnClick(EventArgs e)
        {
            if (repeated)
            {
                repeated = false;
                return;
            }
            base.OnClick(e);
        }

        private void repeatTimer_Tick(object sender, EventArgs e)
        {
            repeatTimer.Interval = Math.Max(1, repeatDelay);
            repeated = false;
            OnClick(EventArgs.Empty);
            repeated = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                repeatTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
