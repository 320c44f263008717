// Stand-in for VbPowerPack.ImageButton (an outside control library no registry serves):
// a button drawn with NormalImage, HoverImage, PressedImage or DisabledImage by its state
// (a missing one falls back to NormalImage), on a back colour that may be Transparent.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VbPowerPack
{
    /// <summary>
    /// The image to paint is chosen by state: disabled first, then pressed, then hover, else
    /// normal. When that image is null and NormalImage is null too, no image is drawn, and a focus
    /// rectangle inset 2 pixels is added while focused. Releasing Space or Enter raises a click. A
    /// click on a modal form sets the form's DialogResult before Click fires, and repeated clicks
    /// from the base class pass through the same override.
    /// </summary>
    public class ImageButton : TQRepeatControl
    {
        private Image normalImage;
        private Image hoverImage;
        private Image pressedImage;
        private Image disabledImage;
        private bool showFocusRect = true;
        private DialogResult dialogResult = DialogResult.None;
        private bool hover;
        private bool pressed;

        public ImageButton()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
        }

        public Image NormalImage
        {
            get { return normalImage; }
            set { normalImage = value; Invalidate(); }
        }

        public Image HoverImage
        {
            get { return hoverImage; }
            set { hoverImage = value; Invalidate(); }
        }

        public Image PressedImage
        {
            get { return pressedImage; }
            set { pressedImage = value; Invalidate(); }
        }

        public Image DisabledImage
        {
            get { return disabledImage; }
            set { disabledImage = value; Invalidate(); }
        }

        public bool ShowFocusRect
        {
            get { return showFocusRect; }
            set { showFocusRect = value; Invalidate(); }
        }

        /// <summary>
        /// As with a Button, a click hands this result to a form shown as a dialog.
        /// </summary>
        public DialogResult DialogResult
        {
            get { return dialogResult; }
            set { dialogResult = value; }
        }

        protected override void OnClick(EventArgs e)
        {
            Form form = FindForm();
            if (form != null && form.Modal && dialogResult != DialogResult.None)
            {
                form.DialogResult = dialogResult;
            }
            base.OnClick(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
            {
                OnClick(EventArgs.Empty);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            hover = true;
            Invalidate();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            hover = false;
            pressed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                pressed = true;
                Focus();
                Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            pressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            Invalidate();
            base.OnEnabledChanged(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            Invalidate();
            base.OnGotFocus(e);
        }

        protected override void OnLostFocus(EventArgs e)
        {
            Invalidate();
            base.OnLostFocus(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image image;
            if (!Enabled)
            {
                image = disabledImage;
            }
            else if (pressed)
            {
                image = pressedImage;
            }
            else if (hover)
            {
                image = hoverImage;
            }
            else
            {
                image = normalImage;
            }
            if (image == null)
            {
                image = normalImage;
            }
            if (image != null)
            {
                e.Graphics.DrawImage(image, ClientRectangle);
            }
            if (showFocusRect && Focused)
            {
                Rectangle r = ClientRectangle;
                r.Inflate(-2, -2);
                ControlPaint.DrawFocusRectangle(e.Graphics, r);
            }
            base.OnPaint(e);
        }
    }
}
