// Stand-in for GradientControls.ColorTrackBar (an outside control library no registry serves):
// a track bar drawn in the given colours whose Scroll event fires when the user clicks or
// drags it, not when code sets Value. Only the members and enum values frmEIS uses.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GradientControls
{
    /// <summary>
    /// Keeps an integer Value clamped to Minimum..Maximum, clamping it again whenever either limit
    /// moves. A left-button press or drag becomes a value by mapping the mouse x over the width
    /// less the tracker size, and Scroll is raised after each such change. Painting draws a bar a
    /// third of the client height high and a full-height tracker placed by the same mapping, grey
    /// while disabled. The orientation, corner and pole settings are stored but never change the
    /// drawing.
    /// </summary>
    public enum Orientations { Horizontal }

    public enum CornerStyles { Square }

    /// <summary>
    /// The end of the bar that stands for Maximum: Cathode is the right-hand end.
    /// </summary>
    public enum Poles { Cathode }

    public class ColorTrackBar : Control
    {
        public delegate void ScrollEventHandler(object sender, EventArgs e);

        public event ScrollEventHandler Scroll;

        private Color barBorderColor = Color.Silver;
        private Color barColor = Color.AliceBlue;
        private Color trackerBorderColor = Color.CornflowerBlue;
        private Color trackerColor = Color.CornflowerBlue;
        private Orientations barOrientation = Orientations.Horizontal;
        private CornerStyles controlCornerStyle = CornerStyles.Square;
        private Poles maximumValueSide = Poles.Cathode;
        private int minimum = 0;
        private int maximum = 100;
        private int trackerSize = 10;
        private int value = 0;
        private bool dragging;

        public ColorTrackBar()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
        }

        public Color BarBorderColor
        {
            get { return barBorderColor; }
            set { barBorderColor = value; Invalidate(); }
        }

        public Color BarColor
        {
            get { return barColor; }
            set { barColor = value; Invalidate(); }
        }

        public Color TrackerBorderColor
        {
            get { return trackerBorderColor; }
            set { trackerBorderColor = value; Invalidate(); }
        }

        public Color TrackerColor
        {
            get { return trackerColor; }
            set { trackerColor = value; Invalidate(); }
        }

        public Orientations BarOrientation
        {
            get { return barOrientation; }
            set { barOrientation = value; Invalidate(); }
        }

        public CornerStyles ControlCornerStyle
        {
            get { return controlCornerStyle; }
            set { controlCornerStyle = value; Invalidate(); }
        }

        public Poles MaximumValueSide
        {
            get { return maximumValueSide; }
            set { maximumValueSide = value; Invalidate(); }
        }

        /// <summary>
        /// Value is kept within Minimum..Maximum when either limit changes.
        /// </summary>
        public int Minimum
        {
            get { return minimum; }
            set
            {
                minimum = value;
                if (maximum < minimum)
                {
                    maximum = minimum;
                }
                Value = this.value;
            }
        }

        public int Maximum
        {
            get { return maximum; }
            set
            {
                maximum = value;
                if (minimum > maximum)
                {
                    minimum = maximum;
                }
                Value = this.value;
            }
        }

        public int TrackerSize
        {
            get { return trackerSize; }
            set { trackerSize = value; Invalidate(); }
        }

        public int Value
        {
            get { return value; }
            set
            {
                this.value = Math.Max(minimum, Math.Min(maximum, value));
                Invalidate();
            }
        }

        /// <summary>
        /// The left edge of the tracker for the current value; the tracker moves over the width
        /// less its own size.
        /// </summary>
        private int TrackerLeft()
        {
            int travel = Math.Max(0, ClientSize.Width - trackerSize);
            if (maximum == minimum)
            {
                return 0;
            }
            return (int)((long)(value - minimum) * travel / (maximum - minimum));
        }

        private void SetValueFromMouse(int x)
        {
            int travel = Math.Max(1, ClientSize.Width - trackerSize);
            int newValue = minimum + (int)Math.Round((double)(x - trackerSize / 2) * (maximum - minimum) / travel);
            Value = newValue;
            if (Scroll != null)
            {
                Scroll(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                SetValueFromMouse(e.X);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (dragging)
            {
                SetValueFromMouse(e.X);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            dragging = false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int barHeight = Math.Max(2, ClientSize.Height / 3);
            Rectangle bar = new Rectangle(0, (ClientSize.Height - barHeight) / 2, ClientSize.Width - 1, barHeight);
            using (SolidBrush b = new SolidBrush(barColor))
            {
                g.FillRectangle(b, bar);
            }
            using (Pen p = new Pen(barBorderColor))
            {
                g.DrawRectangle(p, bar);
            }
            Rectangle tracker = new Rectangle(TrackerLeft(), 0, Math.Min(trackerSize, ClientSize.Width) - 1, ClientSize.Height - 1);
            using (SolidBrush b = new SolidBrush(Enabled ? trackerColor : SystemColors.ControlDark))
            {
                g.FillRectangle(b, tracker);
            }
            using (Pen p = new Pen(trackerBorderColor))
            {
                g.DrawRectangle(p, tracker);
            }
            base.OnPaint(e);
        }
    }
}
