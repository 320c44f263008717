/*
 * Renders HTML-formatted Text as a Windows Forms label. TortavioText parses the text into
 * TextFragment objects, and RenderToRect wraps them into lines of a TextLineCollection, aligns
 * those lines, then paints backgrounds, queued glow images, text and decoration lines. Setters
 * that affect parsing call ProcessXHTML, which rebuilds the fragments, restarts glow work and
 * marks the cached size stale. Setters that affect only layout clear the lines, so the next render
 * lays them out again. SetBoundsCore, GetPreferredSize and OnPaint size the control from the
 * render result, which is cached in renderX and renderY, where -1 means stale. Mouse handlers
 * hit-test the fragment Bounds recorded by the last render to raise hyperlink, tooltip and block
 * events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Pribetra.Win.Gradient;
using System.Collections;
using System.ComponentModel.Design;
using Pribetra.Win.Design;

namespace Pribetra.Win
{
    /// <summary>
    /// ISupportInitialize lets designer code set many properties between BeginInit and EndInit
    /// while ProcessXHTML returns early, so the text is parsed once, in EndInit, instead of once
    /// per property assignment.
    /// </summary>
    [ToolboxItem(true), Designer(typeof(HTMLLabelDesigner))]
    [ToolboxBitmap(typeof(HTMLLabel), "G 24bit.bmp")]
    public class HTMLLabel : GradientCtrl, ISupportInitialize
    {
        /// <summary>
        /// Win32 window style bit OR'd into CreateParams.Style when BorderStyle is FixedSingle,
        /// giving the window a thin line border drawn outside the painted client area.
        /// </summary>
        private const int WS_BORDER = 0x00800000;
        /// <summary>
        /// Win32 extended style bit OR'd into CreateParams.ExStyle when BorderStyle is Fixed3D,
        /// giving a sunken edge; OnPaint and RenderToRect count it as 4 extra pixels against 2 for
        /// FixedSingle.
        /// </summary>
        private const int WS_EX_CLIENTEDGE = 0x00000200;

        private System.ComponentModel.Container components;
        /// <summary>
        /// Parsed document whose TextFragments feed every layout. It stays null until the first
        /// ProcessXHTML that runs outside BeginInit/EndInit, and RenderToRect returns an empty size
        /// while it is null.
        /// </summary>
        private TortavioText _text;
        /// <summary>
        /// Error list taken from _text after each parse; it is null until the first parse, so
        /// Errors can return null.
        /// </summary>
        private ArrayList errors;
        /// <summary>
        /// Text rendering hint set on every Graphics that RenderToRect uses; RenderTo restores the
        /// caller's hint afterwards, and changing it through TextRenderingHint reparses.
        /// </summary>
        private TextRenderingHint antialiasing;
        internal bool expired;
        /// <summary>
        /// Current layout. When it is empty, or laid out for another width or DPI, RenderToRect
        /// rebuilds it, so many setters force a relayout simply by clearing it.
        /// </summary>
        internal TextLineCollection lines;
        /// <summary>
        /// Size at which OnPaint last asked the parent to re-run layout, so a parent-controlled
        /// AutoSize label requests PerformLayout once per distinct size instead of on every paint.
        /// </summary>
        private Size lastPaintSize;
        /// <summary>
        /// Vertical DPI of the last layout; when a Graphics with another DpiY arrives, the lines
        /// are rebuilt and every fragment's font metrics are measured again.
        /// </summary>
        private float lastDpiY;
        /// <summary>
        /// Solid brush shared by all fragments drawn with GDI+; RenderTextFragment replaces it only
        /// when the needed color differs from its current one, and Dispose releases it.
        /// </summary>
        private SolidBrush fragBrush;
        /// <summary>
        /// Shared by all instances and created by the first constructor that finds it null, seeded
        /// from the clock ticks.
        /// </summary>
        internal static Random randomNumGenerator;
        internal License license;
        /// <summary>
        /// Gradient brush created on first need during a render for fragments that have no color of
        /// their own while ForegroundFill is set and GDI+ is used; RenderToRect disposes it at the
        /// end of each pass, so the next paint builds it from the current ClientRectangle.
        /// </summary>
        private Brush foregroundGradientBrush;
        private System.Windows.Forms.BorderStyle borderStyle;
        /// <summary>
        /// Foreground fill applied to text only in GDI+ mode; null means plain ForeColor.
        /// </summary>
        private GradientFill foreground;
        /// <summary>
        /// Backing field of AutoEllipsis; when false, CheckIfTextTooTall returns false at once and
        /// the ellipsis branches in RenderToRect are skipped.
        /// </summary>
        private bool _truncateWithEllipsis;
        /// <summary>
        /// Backing field of AutoHeight; OnPaint uses it only when AutoSize is off and the parent
        /// does not control layout.
        /// </summary>
        private bool autoHeight;
        private bool superSizeFromFont;
        /// <summary>
        /// Default paragraph justification handed to TortavioText; each line is aligned by its
        /// first fragment's Justification, not by this field directly.
        /// </summary>
        private TextJustification justification;
        /// <summary>
        /// Used only when height is bounded and AutoSize is off: Center and Bottom shift every line
        /// down by part or all of the unused height.
        /// </summary>
        private VerticalContentAlignment verticalAlignment;
        /// <summary>
        /// Set by SetBoundsCore when AutoSize is on and the parent's layout engine is not the
        /// default one. The label then lays out to its client width and asks the parent to
        /// re-layout, rather than sizing itself from unbounded text.
        /// </summary>
        private bool parentControlsLayout;
        /// <summary>
        /// Shared background queue that computes glow images; CreateBlurImages takes it on first
        /// need, and Dispose purges this control's tasks and releases it.
        /// </summary>
        internal BlurTaskQueue blurQueue;

        /// <summary>
        /// Returns the assembly captured when this instance was constructed.
        /// </summary>
        internal Assembly GetParentAssembly()
        {
            return parentAssembly;
        }

        /// <summary>
        /// renderY and renderX hold the height and width of the unbounded AutoSize layout; -1 marks
        /// them stale, and RenderWidth/RenderHeight recompute both whenever renderX is -1.
        /// </summary>
        private int renderY = -1;
        private int renderX = -1;
        /// <summary>
        /// Each character is a wrap point; the string becomes a char array for TortavioText, so the
        /// default allows breaks after space, comma or colon.
        /// </summary>
        private string wordWrapDelimiters = " ,:";
        internal bool ab = true;
        /// <summary>
        /// Field initializers run inside the constructor, so GetCallingAssembly here yields the
        /// assembly whose code called the constructor.
        /// </summary>
        private Assembly parentAssembly = Assembly.GetCallingAssembly();
        private int horizontalBlankSpace = 2;
        /// <summary>
        /// Raw HTML behind Text. ProcessXHTML parses it, and EndInit parses only when it is
        /// non-empty.
        /// </summary>
        private string htmlStr = "";
        private bool _useCompatibleTextRendering = true;
        /// <summary>
        /// Cache of fonts built by GetFontByName. The control owns them and disposes all of them in
        /// Dispose, so fonts returned from it must not be disposed by callers.
        /// </summary>
        private Dictionary<string, Font> fontTable = new Dictionary<string, Font>();
        private bool underlineLinks = true;
        private Color hyperlinkColor = Color.Blue;
        /// <summary>
        /// True keeps words whole; false lets RenderToRect split a fragment at a character boundary
        /// through CharacterAtPos.
        /// </summary>
        private bool _wrapWordsOnly = true;
        /// <summary>
        /// Defaults are disabled, yellow, radius 3, offsets 0,0. ShouldSerializeBlur compares
        /// against these same values, so the two must change together.
        /// </summary>
        private Blur blur = new Blur(false, Color.Yellow, 3, 0, 0);
        /// <summary>
        /// Relative size of superscript and subscript text, read by the parser; 0.7 makes a 10 pt
        /// base give 7 pt script text if applied as a plain factor.
        /// </summary>
        private float superSize = 0.7f;
        /// <summary>
        /// Tab spacing in points, converted to pixels only when lines are built: 36 pt at 96 DPI is
        /// 36 / 72 * 96 = 48 px.
        /// </summary>
        private float tabStopDistance = 36f;
        private bool trimWhiteSpace = true;

        /// <summary>
        /// Sets up a user-painted, double-buffered, selectable control whose background may be
        /// transparent; ResizeRedraw makes every resize repaint and therefore re-run layout.
        /// </summary>
        public HTMLLabel()
        {
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            // Selectable lets a click give focus, which OnPaint shows with a focus rectangle,
            // while TabStop stays false, so TAB skips the label by default.
            SetStyle(ControlStyles.Selectable, true);
            SetStyle(ControlStyles.FixedHeight, false);
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor, true);
            base.TabStop = false;
            // Runs through the AutoSize override, which also strips conflicting anchor and dock
            // settings, clears lines and marks the cached size stale.
            AutoSize = true;
            // Only the first instance creates the generator; later instances reuse it.
            if (randomNumGenerator == null)
            {
                randomNumGenerator = new Random((int)DateTime.Now.Ticks);
            }
            // Delays are in milliseconds: InitialDelay 200 before the tooltip appears and
            // ReshowDelay 100 when moving between tooltip areas. AutomaticDelay is set first, so
            // the two explicit values set after it take effect.
            hoverToolTip.AutomaticDelay = 1000;
            hoverToolTip.InitialDelay = 200;
            hoverToolTip.ReshowDelay = 100;
        }

        /// <summary>
        /// Re-declared only to advertise DefaultValue(false), matching the constructor, so the
        /// designer does not serialize the default.
        /// </summary>
        [DefaultValue(false), Category("Behavior"), Description("Indicates whether the user can use the TAB key to give focus to the control")]
        public new bool TabStop
        {
            get
            {
                return base.TabStop;
            }
            set
            {
                if (base.TabStop != value)
                {
                    base.TabStop = value;
                }
            }
        }

        /// <summary>
        /// Renders the text then returns the number of pixels vertically and horizontally it took to render.
        /// </summary>
        public Size RenderTo(Graphics g, Point location)
        {
            // Uses int.MaxValue for both dimensions, so height is never limited. If AutoSize is
            // on, RenderToRect also skips width-based wrapping and lines break only at explicit
            // line breaks.
            return RenderTo(g, new Rectangle(location.X, location.Y, int.MaxValue, int.MaxValue));
        }
        /// <summary>
        /// Renders the text within a rectangular area then returns the number of pixels vertically and horizontally it took to render.
        /// </summary>
        public Size RenderTo(Graphics g, Rectangle rect)
        {
            // Draws onto a foreign Graphics. Its page unit and clip are changed for the call and
            // put back afterwards, and the returned size is the laid-out content size including
            // padding and the horizontal blank space.
            if (g == null) throw new ArgumentNullException("g");

            bool changedAntialias = false;
            bool changedPageUnits = false;
            TextRenderingHint savedAntialias = TextRenderingHint.SystemDefault;
            GraphicsUnit savedPageUnits = GraphicsUnit.Pixel;

            // RenderToRect overwrites g.TextRenderingHint with this control's setting, so the
            // caller's value is remembered here and restored only when it differed.
            if (g.TextRenderingHint != antialiasing)
            {
                changedAntialias = true;
                savedAntialias = g.TextRenderingHint;
            }
            // All layout arithmetic is in pixels. A Graphics in, for example, Point units would
            // otherwise scale every position, so the unit is forced to Pixel and restored at the
            // end.
            if (g.PageUnit != GraphicsUnit.Pixel)
            {
                changedPageUnits = true;
                savedPageUnits = g.PageUnit;
                g.PageUnit = GraphicsUnit.Pixel;
            }

            // Content outside rect is clipped by intersecting with the caller's clip; the saved
            // bounds are put back with Replace after rendering.
            RectangleF saveClipBounds = g.ClipBounds;
            g.SetClip(rect, CombineMode.Intersect);
            Size size = RenderToRect(g, rect, true);
            g.SetClip(saveClipBounds, CombineMode.Replace);

            if (changedAntialias)
            {
                g.TextRenderingHint = savedAntialias;
            }
            if (changedPageUnits)
            {
                g.PageUnit = savedPageUnits;
            }

            return size;
        }

        private void HTMLLabel_BackColorChanged(object sender, EventArgs e)
        {
            Invalidate();
        }
        /// <summary>
        /// Chooses the layout rectangle, renders, draws the focus cue, then makes the control
        /// follow the rendered size: through the parent's layout, through a designer transaction,
        /// by setting Size directly, or by adjusting only Height for AutoHeight.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle rect;
            // A self-sizing label lays out in an unbounded rectangle so the text decides the size;
            // a parent-controlled or fixed-size label lays out inside its client area.
            if (AutoSize)
            {
                if (parentControlsLayout)
                    rect = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                else
                    rect = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
            }
            else
            {
                rect = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
            }
            // The padding box becomes part of the clip, so text laid out past the padded area is
            // not painted.
            if (Padding.Horizontal != 0 || Padding.Vertical != 0)
            {
                Rectangle clipRect = new Rectangle(Padding.Left, Padding.Top, rect.Width - Padding.Horizontal, rect.Height - Padding.Vertical);
                e.Graphics.SetClip(clipRect, CombineMode.Intersect);
            }
            Size size = RenderToRect(e.Graphics, rect, true);
            // The focus rectangle covers the whole client area and is drawn after the text so it
            // stays on top; OnGotFocus and OnLostFocus invalidate to draw or erase it.
            if (this.Focused)
            {
                ControlPaint.DrawFocusRectangle(e.Graphics, ClientRectangle);
            }
            if (AutoSize && this.Size != size)
            {
                // Under a parent layout engine the label does not set its own size. It triggers
                // the parent's layout once per new size, and lastPaintSize stops a repaint at the
                // same size from looping into another layout.
                if (this.parentControlsLayout)
                {
                    if (Parent != null)
                    {
                        if (lastPaintSize != this.Size)
                        {
                            lastPaintSize = this.Size;
                            Parent.PerformLayout();
                        }
                    }
                }
                else
                {
                    // In the designer the size change goes through the Size property descriptor
                    // inside a transaction with change notifications, so it is recorded like a
                    // user edit. A canceled checkout cancels the transaction and abandons the
                    // resize.
                    if (DesignMode)
                    {
                        IDesignerHost host = GetService(typeof(IDesignerHost)) as IDesignerHost;
                        if (host == null)
                            return;
                        PropertyDescriptor prop = TypeDescriptor.GetProperties(typeof(HTMLLabel))["Size"];
                        if (prop == null)
                            return;
                        DesignerTransaction transaction = null;
                        try
                        {
                            IComponentChangeService changeService = null;
                            try
                            {
                                transaction = host.CreateTransaction("HTMLLabelSize");
                                changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
                                if (changeService != null)
                                    changeService.OnComponentChanging(this, prop);
                            }
                            catch (CheckoutException checkoutException)
                            {
                                if (checkoutException == CheckoutException.Canceled)
                                    transaction.Cancel();
                                return;
                            }
                            catch { return; }
                            Size oldSize = Size;
                            prop.SetValue(this, size);
                            if (changeService != null)
                                changeService.OnComponentChanged(this, prop, oldSize, size);
                        }
                        finally
                        {
                            transaction.Commit();
                        }
                    }
                    else
                    {
                        // At run time the size is assigned directly; the resize then repaints, so
                        // this paint stops here.
                        this.Size = size;
                        return;
                    }
                }
            }
            else
            {
                // AutoHeight keeps the width fixed and sets Height to the wrapped content height
                // plus the border: content 40 px high with FixedSingle gives 42, with Fixed3D
                // gives 44. A zero content height leaves Height alone.
                if (!AutoSize && !parentControlsLayout && autoHeight)
                {
                    if (size.Height > 0)
                    {
                        int borderWidth = 0;
                        if (borderStyle != System.Windows.Forms.BorderStyle.None)
                        {
                            if (borderStyle == System.Windows.Forms.BorderStyle.FixedSingle)
                            {
                                borderWidth = 2;
                            }
                            else
                            {
                                borderWidth = 4;
                            }
                        }
                        int neededHeight = size.Height + borderWidth;
                        if (Height != neededHeight)
                        {
                            this.Height = size.Height + borderWidth;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Core layout and drawing routine. It returns the content size and, when actuallyDraw is
        /// true, also paints. The layout is reused while the line collection is non-empty and
        /// matches the width and DPI. The pass then assigns line and fragment positions, paints
        /// backgrounds, glows, text and images in that order, and sizes the result with padding,
        /// border and Minimum/Maximum limits.
        /// </summary>
        private Size RenderToRect(Graphics g, Rectangle rect, bool actuallyDraw)
        {
            float x = 0f;
            float y = 0f;
            float totalHeight = 0f;
            float totalWidth = 0f;
            float top = 0f;

            LineDetails line;
            Rectangle renderRect;

            // True only for an AutoSize layout in an unbounded width. In that case the wrapping
            // branches below are skipped, so lines end only at explicit line breaks and the text
            // width becomes the control width.
            bool calcMaxWidthFromText = AutoSize && rect.Width == int.MaxValue;
            //
            // Generate all of the renderable TextFragments
            //
            g.TextRenderingHint = this.antialiasing;

            // String built from both DPI values and passed with the hint's integer value to
            // GetFontMetrics; for example, 96 by 96 DPI gives 96 + 96 * 5000 = "480096".
            string fontMetricsCalcString = (g.DpiX + (g.DpiY * 5000f)).ToString(System.Globalization.CultureInfo.InvariantCulture);
            string antialiasingString = ((int)antialiasing).ToString(System.Globalization.CultureInfo.InvariantCulture);
            float sourceDpiX = g.DpiX;

            // Before the first parse, for example between BeginInit and EndInit, there is nothing
            // to lay out, so the size is empty.
            if (_text == null)
                return new Size(0, 0);  // Nothing to do in this case

            //
            // Create the LineDetail objects and populate them with our text
            //
            renderRect = rect;
            // Layout area: padding on every side plus horizontalBlankSpace (2 px) left and right.
            // With no padding and a width of 100, lines get 100 - 4 = 96 px.
            renderRect.X += Padding.Left + horizontalBlankSpace;
            renderRect.Y += Padding.Top;
            renderRect.Width -= Padding.Horizontal + (2 * horizontalBlankSpace);
            renderRect.Height -= Padding.Vertical;

            // The layout is rebuilt when there is none, when the available width changed (for
            // example after a resize or Padding change), or when the target DPI differs from the
            // last layout.
            if (lines == null || lines.Count == 0 ||
                (lines.MaxLineWidth != renderRect.Width) ||
                (g.DpiY != this.lastDpiY))
            {
                // After a DPI change, every fragment's metrics must be measured again; otherwise
                // only fragments whose baseline is still 0 are measured.
                bool invalidateMetrics = !(this.lastDpiY == g.DpiY);
                this.lastDpiY = g.DpiY;

                // The new collection gets the usable width, the tab spacing converted from points
                // to pixels (36 pt at 96 DPI gives 48), the unbounded-width flag and the rendering
                // engine.
                lines = new TextLineCollection(renderRect.Width, TabStopDistance / 72 * g.DpiX, calcMaxWidthFromText, this._useCompatibleTextRendering, this);
                if (_text != null)
                {
                    // Builds the base style with the underline and strikeout bits cleared (XOR
                    // removes them because they are known to be set), then compares size, name and
                    // style with what the fragments were parsed from. On any difference the text
                    // is parsed again and an empty size is returned; the Invalidate at the end of
                    // ProcessXHTML brings a later paint that lays out the new fragments.
                    FontStyle s = Font.Style;
                    if (Font.Underline)
                    {
                        s ^= FontStyle.Underline;
                    }
                    if (Font.Strikeout)
                    {
                        s ^= FontStyle.Strikeout;
                    }
                    if (_text.BaseFontSize != Font.SizeInPoints ||
                        _text.BaseFontName != Font.Name ||
                        _text.BaseFontStyle != s ||
                        _text.BaseFontUnderline != Font.Underline ||
                        _text.BaseFontStrikeThrough != Font.Strikeout
                        )
                    {
                        ProcessXHTML();
                        return new Size(0, 0);
                    }
                    //
                    // Calculate the width of each TextFragment object without wrapping during this operation
                    //
                    foreach (TextFragment tf in _text.TextFragments)
                    {
                        if (((tf.text != null) && (tf.text.Length != 0)) &&
                            (tf.text != "\r") && (tf.text != "\n") && !tf.TabStop)
                        {
                            tf.RenderWidth = tf.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                        }
                    }
                    // First line of the layout; later lines come from CreateNextLine, which may
                    // take the fragment that starts the line.
                    line = lines.CreateNextLine(g);
                    //
                    // Push all of the TextFragment objects into the LineInfo objects, separating where
                    // wrapping should occur.
                    //
                    bool doneRendering = false;

                    for (int i = 0; i < _text.TextFragments.Count; i++)
                    {
                        if (doneRendering)
                            break;
                        bool renderFrag = true;
                        TextFragment tf = _text.TextFragments[i];

                        // Metrics are measured on demand: when the DPI changed, or when the
                        // baseline is still 0, meaning never measured.
                        if (invalidateMetrics || tf.Metrics.baseLinePixels == 0)
                        {
                            tf.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                        }
                        // Only fragments with visible content, a tab stop or an image go through
                        // placement; empty fragments fall through to the line-break check below.
                        if (((tf.text != null) && (tf.text.Length != 0)) || (tf.TabStop || tf.HTMLImg != null))
                        {
                            if ((tf.text != "\r") && (tf.text != "\n"))
                            {
                                // In an unbounded AutoSize layout nothing wraps. Only a lone
                                // trailing space as the very last fragment is dropped, so it does
                                // not widen the control.
                                if (calcMaxWidthFromText)
                                {
                                    if ((i == _text.TextFragments.Count - 1) && (tf.text == " "))
                                    {
                                        renderFrag = false;
                                    }
                                }
                                else if (line.width > 0 && tf.HTMLImg != null &&
                                     (tf.HTMLImg.Alignment == ImageAlignment.None || tf.HTMLImg.Alignment == ImageAlignment.Right))
                                {
                                    renderFrag = true;
                                }
                                else
                                {
                                    // Character wrapping is allowed only when WrapWordsOnly is
                                    // false and the fragment is not marked NoWrap; fragments
                                    // shorter than two characters are never split.
                                    bool doWrap = !_wrapWordsOnly && !tf.NoWrap;
                                    // Split the fragment across lines while character wrapping is allowed
                                    while (doWrap && !doneRendering && tf.HTMLImg == null &&
                                        tf.text.Length >= 2 && (line.width + tf.GetRenderWidth(g)) > line.MaxWidth)
                                    {
                                        // A fragment that would fit on an empty line is moved
                                        // whole to a new line instead of being split; splitting
                                        // happens only for fragments wider than a full line.
                                        if (tf.GetRenderWidth(g) <= line.MaxWidth)
                                        {
                                            line = lines.CreateNextLine(g, tf);
                                            break;
                                        }
                                        // Determine how many characters just barely fit within MaxWidth
                                        int charWrapIndex = CharacterAtPos(g, tf, line.MaxWidth - line.width);
                                        // On an empty line with no floating images, at least one
                                        // character is forced onto the line; otherwise a fragment
                                        // too wide even for one character would produce empty
                                        // lines without progress.
                                        if ((((line.width == 0f) && (charWrapIndex == 0)) && (!line.HasImageToLeft)) && (!line.HasImageToRight))
                                        {
                                            charWrapIndex = 1;
                                        }
                                        if (charWrapIndex >= 0)
                                        {
                                            // The fragment becomes two copies sharing its
                                            // formatting: the prefix stays on this line and the
                                            // remainder starts the next line. The remainder
                                            // becomes tf, so the loop keeps splitting it while it
                                            // is still too wide. Both halves are re-measured, and
                                            // their glow images are computed again because their
                                            // text changed.
                                            TextFragment beforeWrap = new TextFragment(tf);
                                            TextFragment afterWrap = new TextFragment(tf);
                                            beforeWrap.yOffset = tf.yOffset;
                                            afterWrap.yOffset = tf.yOffset;
                                            beforeWrap.text = tf.text.Substring(0, charWrapIndex);
                                            afterWrap.text = tf.text.Substring(charWrapIndex);

                                            beforeWrap.RenderWidth = beforeWrap.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                            afterWrap.RenderWidth = afterWrap.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                            if (tf.Glow != null && tf.Glow.Enabled)
                                            {
                                                beforeWrap.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                afterWrap.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                beforeWrap.Glow.ThreadComplete = new ManualResetEvent(false);
                                                beforeWrap.Glow.StartBlurCalc(this.blurQueue, beforeWrap, g.DpiX, g.DpiY);
                                                afterWrap.Glow.ThreadComplete = new ManualResetEvent(false);
                                                afterWrap.Glow.StartBlurCalc(this.blurQueue, afterWrap, g.DpiX, g.DpiY);
                                            }
                                            line.AddTF(beforeWrap, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                            line = lines.CreateNextLine(g, afterWrap);
                                            tf = afterWrap;
                                            // Each new line may push the text past the available
                                            // height; with AutoEllipsis this cuts the text and
                                            // ends placement.
                                            doneRendering = this.CheckIfTextTooTall(g, renderRect.Height);
                                        }
                                        else if (line.HasImageToLeft || line.HasImageToRight)
                                        {
                                            // Make a new line and try again.
                                            line = lines.CreateNextLine(g);
                                        }
                                        else
                                        {
                                            // No character fits and no image is in the way;
                                            // character wrapping is abandoned, and the word-level
                                            // loop below moves the fragment instead.
                                            doWrap = false;
                                        }
                                    }
                                    // Word-level wrapping: runs while this fragment does not fit
                                    // in the rest of the line. Tab stops never trigger it.
                                    while (!doneRendering && !tf.TabStop && (line.width + tf.GetRenderWidth(g)) > line.MaxWidth)
                                    {
                                        // Check if this fragment will fit on this line but its previous fragment has already
                                        // raised an overflow indicator
                                        TextFragment previousFrag = null;
                                        bool overFlow = false;
                                        // Decides whether the previous fragment is glued to this
                                        // one, so the two must move to the next line together.
                                        // Glued means a soft hyphen whose visible hyphen no longer
                                        // fits, a non-breaking space (char 160) at the start of
                                        // this fragment or the end of the previous one, or both
                                        // fragments being NoWrap in the same NoWrapToggle group.
                                        if (line.fragments.Count > 0)
                                        {
                                            previousFrag = line.fragments[line.fragments.Count - 1];
                                            // At a soft-hyphen break point, a visible hyphen
                                            // fragment is appended when it fits, and the line
                                            // breaks after it; if even the hyphen does not fit,
                                            // the words stay glued.
                                            if (previousFrag.SoftHyphen)
                                            {
                                                // Create implicit hyphen if possible
                                                TextFragment implicitHyphen = new TextFragment(previousFrag);
                                                implicitHyphen.text = "\u00AD";
                                                float implicitHyphenWidth = implicitHyphen.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                implicitHyphen.RenderWidth = implicitHyphenWidth;
                                                if ((line.width + implicitHyphenWidth) > line.MaxWidth)
                                                {
                                                    overFlow = true;
                                                }
                                                else
                                                {
                                                    if (implicitHyphen.Glow != null && implicitHyphen.Glow.Enabled)
                                                    {
                                                        implicitHyphen.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                        implicitHyphen.Glow.ThreadComplete = new ManualResetEvent(false);
                                                        implicitHyphen.Glow.StartBlurCalc(this.blurQueue, implicitHyphen, g.DpiX, g.DpiY);
                                                    }
                                                    line.AddTF(implicitHyphen, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                    previousFrag = implicitHyphen;
                                                }
                                            }
                                            else if (tf.text.Length > 0 && tf.text[0] == (char)160)
                                            {
                                                overFlow = true;
                                            }
                                            else if (previousFrag.text.Length > 0 && previousFrag.text[previousFrag.text.Length - 1] == (char)160)
                                            {
                                                overFlow = true;
                                            }
                                            else if ((previousFrag.NoWrap && tf.NoWrap) && (previousFrag.NoWrapToggle == tf.NoWrapToggle))
                                            {
                                                overFlow = true;
                                            }
                                        }
                                        if (overFlow)
                                        {
                                            // A line already at full width with glued content
                                            // cannot give anything back, so this fragment is not
                                            // placed at all.
                                            if (line.width >= line.MaxWidth)
                                            {
                                                renderFrag = false;
                                                break;
                                            }
                                            ArrayList col = new ArrayList();
                                            bool originalNoWrap = tf.NoWrap;
                                            // Removes the glued run from the end of the line,
                                            // keeping original order by inserting at the front of
                                            // col. The walk continues while the removed piece
                                            // starts with a non-breaking space, the new last piece
                                            // ends with one, or the NoWrap group continues. A soft
                                            // hyphen that fits stops the walk with its hyphen
                                            // appended.
                                            while ((line.fragments.Count > 0) && (overFlow != false))
                                            {
                                                line.RemoveTF(previousFrag, g);
                                                col.Insert(0, previousFrag);

                                                overFlow = (previousFrag.text.Length > 0 && previousFrag.text[0] == (char)160);
                                                if (line.fragments.Count > 0)
                                                {
                                                    previousFrag = line.fragments[line.fragments.Count - 1];
                                                    if (previousFrag.SoftHyphen)
                                                    {
                                                        // Create implicit hyphen if possible
                                                        TextFragment implicitHyphen = new TextFragment(previousFrag);
                                                        implicitHyphen.text = "\u00AD";
                                                        float implicitHyphenWidth = implicitHyphen.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                        implicitHyphen.RenderWidth = implicitHyphenWidth;
                                                        if ((line.width + implicitHyphenWidth) > line.MaxWidth)
                                                        {
                                                            overFlow = true;
                                                        }
                                                        else
                                                        {
                                                            if (implicitHyphen.Glow != null && implicitHyphen.Glow.Enabled)
                                                            {
                                                                implicitHyphen.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                                implicitHyphen.Glow.ThreadComplete = new ManualResetEvent(false);
                                                                implicitHyphen.Glow.StartBlurCalc(this.blurQueue, implicitHyphen, g.DpiX, g.DpiY);
                                                            }
                                                            line.AddTF(implicitHyphen, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                            previousFrag = implicitHyphen;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        overFlow = overFlow ||
                                                            (previousFrag.NoWrap && originalNoWrap && (previousFrag.NoWrapToggle == tf.NoWrapToggle)) ||
                                                            (previousFrag.text.Length > 0 && previousFrag.text[previousFrag.text.Length - 1] == (char)160);
                                                    }
                                                }
                                            }
                                            // If the walk left content on the line, a new line is
                                            // started; if it removed everything, the now empty
                                            // line is reused.
                                            if (line.fragments.Count > 0)
                                            {
                                                line = lines.CreateNextLine(g);
                                            }
                                            // The glued run is re-added in order, followed by this
                                            // fragment; renderFrag is cleared so the fragment is
                                            // not added a second time after the loop.
                                            foreach (TextFragment ftf in col)
                                            {
                                                line.AddTF(ftf, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                            }
                                            doneRendering = CheckIfTextTooTall(g, renderRect.Height);

                                            renderFrag = false;
                                            line.AddTF(tf, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                            //if we are truncating using the ellipsis
                                            // trucate the last fragment and add the ellipsis, close and abort 
                                            if (tf.HTMLImg == null && _truncateWithEllipsis)
                                            {
                                                TextFragment ellips = new TextFragment(tf);
                                                ellips.yOffset = tf.yOffset;
                                                ellips.fontName = "Arial";
                                                ellips.Underline = false;
                                                ellips.StrikeThrough = false;
                                                ellips.text = "…";  //0x2026
                                                ellips.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                ellips.RenderWidth = ellips.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                bool ellipsisAdded = false;
                                                while (!ellipsisAdded && line.fragments.Count > 0)
                                                {
                                                    TextFragment tfMostRecent = line.fragments[line.fragments.Count - 1];
                                                    line.RemoveTF(tfMostRecent, g);
                                                    int splitAt = CharacterAtPos(g, tfMostRecent, (line.MaxWidth - ellips.GetRenderWidth(g) - line.width));
                                                    // On a line emptied by the trimming, "no character
                                                    // fits" becomes a cut at 0, so the ellipsis is
                                                    // placed alone rather than nothing at all.
                                                    if ((line.fragments.Count == 0) && (splitAt == -1))
                                                    {
                                                        splitAt = 0;
                                                    }
                                                    if ((splitAt >= 0) || (line.fragments.Count == 0))
                                                    {
                                                        TextFragment tfOld = null;
                                                        // A cut position of 0 drops the fragment completely;
                                                        // only a positive position keeps a measured prefix.
                                                        if (splitAt > 0)
                                                        {
                                                            tfOld = new TextFragment(tfMostRecent);
                                                            tfOld.text = tfMostRecent.text.Substring(0, splitAt);
                                                            tfOld.RenderWidth = tfOld.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                            tfOld.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                            line.AddTF(tfOld, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                        }
                                                        ellips.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                        line.AddTF(ellips, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                        ellipsisAdded = true; // done truncating
                                                        if (tfMostRecent.Glow != null && tfMostRecent.Glow.Enabled)
                                                        {
                                                            if (tfOld != null)
                                                            {
                                                                tfOld.Glow.ThreadComplete = new ManualResetEvent(false);
                                                                tfOld.Glow.StartBlurCalc(this.blurQueue, tfOld, g.DpiX, g.DpiY);
                                                            }
                                                            ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                                            ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                                        }
                                                    }
                                                }
                                                // Marking the line full stops anything else from
                                                // being appended to it by the following fragments.
                                                line.width = line.MaxWidth;  // stretch to full width
                                            }
                                            break;
                                        }
                                        // A comma about to start a new line: the line's last
                                        // fragment, unless it is a single space, is moved to a new
                                        // line with it. The loop then ends and the comma is added
                                        // after that fragment, so it stays with its word.
                                        if (tf.text.Length > 0 && tf.text[0] == ',' && line.fragments.Count > 1)
                                        {
                                            // In this case we're about to put a ',' at the beginning of a line.  That never happens.
                                            // If there's a space on back up on the previous line, make it a part of this previous line.
                                            TextFragment spaceAtEndOfLine = line.fragments[line.fragments.Count - 1];
                                            if (spaceAtEndOfLine.text != " ")
                                            {
                                                line.RemoveTF(spaceAtEndOfLine, g);
                                                line = lines.CreateNextLine(g, spaceAtEndOfLine);
                                                doneRendering = CheckIfTextTooTall(g, renderRect.Height);
                                                line.AddTF(spaceAtEndOfLine, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                break;
                                            }
                                        }
                                        // A trailing space or tab left at the end of the line
                                        // being closed is removed, so it neither counts in the
                                        // line width nor receives justification spacing.
                                        if ((line.fragments.Count > 0) && (!doneRendering))
                                        {
                                            TextFragment oldLast = line.fragments[line.fragments.Count - 1];
                                            if (oldLast.text == " " || oldLast.TabStop)
                                            {
                                                line.RemoveTF(oldLast, g);
                                            }
                                        }
                                        else if ((!doneRendering && (line.width == 0f)))
                                        {
                                            // The fragment doesn't fit even on an empty line
                                            if (line.x == 0 || (!line.HasImageToLeft))
                                            {
                                                if (line.RightEdge == 0f)
                                                {
                                                    if (tf.HTMLImg == null && _truncateWithEllipsis)
                                                    {
                                                        TextFragment ellips = new TextFragment(tf);
                                                        ellips.yOffset = tf.yOffset;
                                                        ellips.fontName = "Arial";
                                                        ellips.Underline = false;
                                                        ellips.StrikeThrough = false;
                                                        ellips.text = "…";  //0x2026
                                                        ellips.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                        ellips.RenderWidth = ellips.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                        // Space left for text is the full line width minus
                                                        // the ellipsis; for example, 100 px lines with a 12
                                                        // px ellipsis keep the characters that fit in 88 px.
                                                        int splitAt = CharacterAtPos(g, tf, line.MaxWidth - ellips.GetRenderWidth(g));
                                                        if ((line.fragments.Count == 0) && (splitAt == -1))
                                                        {
                                                            splitAt = 0;
                                                        }
                                                        if ((splitAt >= 0) || (line.fragments.Count == 0))
                                                        {
                                                            TextFragment tfOld = null;
                                                            if (splitAt > 0)
                                                            {
                                                                tfOld = new TextFragment(tf);
                                                                tfOld.text = tf.text.Substring(0, splitAt);
                                                                tfOld.RenderWidth = tfOld.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                                                tfOld.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                                line.AddTF(tfOld, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                            }
                                                            ellips.GetFontMetrics(g, _useCompatibleTextRendering, fontMetricsCalcString, antialiasingString);
                                                            line.AddTF(ellips, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                                            renderFrag = false;
                                                            if (tf.Glow != null && tf.Glow.Enabled)
                                                            {
                                                                if (tfOld != null)
                                                                {
                                                                    tfOld.Glow.ThreadComplete = new ManualResetEvent(false);
                                                                    tfOld.Glow.StartBlurCalc(this.blurQueue, tfOld, g.DpiX, g.DpiY);
                                                                }
                                                                ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                                                ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                                            }
                                                        }
                                                        line.width = line.MaxWidth;  // stretch to full width
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                        // A line with no height yet would collapse, so it gets a
                                        // space fragment with this fragment's formatting. It is
                                        // marked terminated so justification does not stretch it.
                                        if (line.Height == 0f)
                                        {
                                            // This is an empty line, add a space.
                                            TextFragment spaceTF = new TextFragment(tf);
                                            spaceTF.text = " ";
                                            line.AddTF(spaceTF, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                            line.Terminated = true;
                                        }
                                        // Start on a new line
                                        line = lines.CreateNextLine(g, tf);
                                        doneRendering = CheckIfTextTooTall(g, renderRect.Height);
                                        // A single space that forced the wrap is dropped instead
                                        // of leading the next line.
                                        if (tf.text == " ")
                                        {
                                            renderFrag = false;
                                            break;
                                        }
                                    }
                                }
                                if (renderFrag && !doneRendering)
                                {
                                    line.AddTF(tf, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                                }
                                continue;
                            }
                        }
                        // A line break closes the current line. A line holding nothing gets a
                        // space so it keeps its height, except on the very first line; terminated
                        // lines are never stretched by Justify.
                        if ((tf.text == "\r") || (tf.text == "\n"))
                        {
                            if ((line.fragments.Count == 0) && (lines.Count > 1))
                            {
                                // Lines that have only "\n" can't have zero length
                                // Put single space character in this line.
                                TextFragment tfAfterCR = new TextFragment(tf);
                                tfAfterCR.text = " ";
                                line.AddTF(tfAfterCR, g, calcMaxWidthFromText, _useCompatibleTextRendering);
                            }
                            line.Terminated = true;
                            line = lines.CreateNextLine(g, tf);
                            doneRendering = CheckIfTextTooTall(g, renderRect.Height);
                        }
                    }
                    // Floating images still extending below the last line get a final line that
                    // clears all of them, so the total height includes them.
                    if (lines.OutstandingImages())
                    {
                        TextFragment clearTF = new TextFragment(null);
                        clearTF.ClearImages = TextFragment.ClearImagesOnNewLine.All;
                        lines.CreateNextLine(g, clearTF);
                    }
                    // Metrics of split or trimmed fragments can change line heights, so the height
                    // limit is checked once more after all fragments are placed.
                    if (!doneRendering)
                    {
                        // Since the widths of TextFragments may have changewd resulting in more/less vertical espace being used, repeat this
                        // search for any more lines that exceed vertical height allowance
                        CheckIfTextTooTall(g, renderRect.Height);
                    }
                    PointF sizeDetails = lines.GetTotalSize(g);
                    totalHeight = sizeDetails.Y;
                    totalWidth = sizeDetails.X;
                    //
                    // Go back and juggle the lines around to match any newly-found center/left/right/justify settings
                    //
                    foreach (LineDetails ld in lines)
                    {
                        TextJustification justification;
                        if (ld.fragments.Count > 0)
                        {
                            justification = ld.fragments[0].Justification;
                        }
                        else
                        {
                            justification = TextJustification.Left;
                        }
                        // Right alignment uses the reference width that matches the sizing mode:
                        // the widest line for an unbounded parent-controlled layout, the usable
                        // width for a bounded one, the smaller of the two for a self-sized label,
                        // and the line's own MaxWidth for a fixed size. For example, MaxWidth 200,
                        // line width 150, x 0 and RightEdge 0 give x = 50.
                        if (justification == TextJustification.Right)
                        {
                            if (AutoSize)
                            {
                                if (parentControlsLayout)
                                {
                                    if (rect.Width == int.MaxValue)
                                    {
                                        ld.x = totalWidth - ld.width + ld.RightEdge;
                                    }
                                    else
                                    {
                                        ld.x = renderRect.Width - ld.width + ld.RightEdge;
                                    }
                                }
                                else
                                {
                                    ld.x = Math.Min(totalWidth, renderRect.Width) - ld.width + ld.RightEdge;
                                }
                            }
                            else
                            {
                                ld.x = ld.x + ld.MaxWidth - ld.width + ld.RightEdge;
                            }
                        }
                        else if (justification == TextJustification.Center)
                        {
                            float extraSpaceLeft;
                            if (AutoSize)
                            {
                                if (parentControlsLayout)
                                {
                                    if (rect.Width == int.MaxValue)
                                    {
                                        extraSpaceLeft = totalWidth - ld.x + ld.RightEdge - ld.width;
                                    }
                                    else
                                    {
                                        extraSpaceLeft = renderRect.Width - ld.x + ld.RightEdge - ld.width;
                                    }
                                }
                                else
                                {
                                    extraSpaceLeft = Math.Min(totalWidth, renderRect.Width) - ld.x + ld.RightEdge - ld.width;
                                }
                                ld.x = ld.x + extraSpaceLeft / 2;
                            }
                            else
                            {
                                ld.x = ld.x + ((ld.MaxWidth - ld.width) / 2);
                            }
                        }
                        else if (justification == TextJustification.Justify)
                        {
                            if (!ld.Terminated)
                            {
                                int spaceCount = 0;
                                for (int j = 0; j < ld.fragments.Count - 1; j++)
                                {
                                    TextFragment tf = ld.fragments[j];
                                    if (tf.text.EndsWith(" "))
                                        spaceCount++;
                                }

                                float extraSpaceAdd;
                                if (AutoSize)
                                {
                                    if (parentControlsLayout)
                                    {
                                        if (rect.Width == int.MaxValue)
                                        {
                                            extraSpaceAdd = (totalWidth - ld.x + ld.RightEdge - ld.width) / spaceCount;
                                        }
                                        else
                                        {
                                            extraSpaceAdd = (renderRect.Width - ld.x + ld.RightEdge - ld.width) / spaceCount;
                                        }
                                    }
                                    else
                                    {
                                        extraSpaceAdd = (Math.Min(totalWidth, renderRect.Width) - ld.x + ld.RightEdge - ld.width) / spaceCount;
                                    }
                                }
                                else
                                {
                                    extraSpaceAdd = (ld.MaxWidth - ld.width) / spaceCount;
                                }
                                for (int j = 0; j < ld.fragments.Count - 1; j++)
                                {
                                    TextFragment tf = ld.fragments[j];
                                    if (tf.text.EndsWith(" "))
                                    {
                                        tf.AddWidth(extraSpaceAdd);
                                    }
                                }
                            }
                        }
                        // Lines stack from the top when height is unbounded or the label sizes
                        // itself. Otherwise Center adds half the unused height and Bottom all of
                        // it: 100 px available with 60 px of text puts the first line at 20 px for
                        // Center and 40 px for Bottom.
                        if (AutoSize || rect.Height == int.MaxValue)
                        {
                            ld.y = top;
                        }
                        else
                        {
                            if (verticalAlignment == VerticalContentAlignment.Center)
                            {
                                ld.y = top + (renderRect.Height - totalHeight) / 2;
                            }
                            else if (verticalAlignment == VerticalContentAlignment.Bottom)
                            {
                                ld.y = top + (renderRect.Height - totalHeight);
                            }
                            else
                            {
                                ld.y = top;
                            }
                        }
                        top += ld.Height;
                    }
                }
            }
            // Each line is moved by the fraction that puts its first fragment's baseline on a
            // whole pixel; a baseline at 12.4 gives roundOff -0.4, so glyphs are not drawn
            // straddling pixel rows.
            float roundOff;
            foreach (LineDetails ld in lines)
            {
                roundOff = 0f;
                if (ld.fragments.Count > 0)
                {
                    TextFragment tf = ld.fragments[0];
                    roundOff = (float)Math.Round(tf.yOffset + tf.Metrics.ascentPixels + ld.y) - (tf.yOffset + tf.Metrics.ascentPixels + ld.y);
                }

                // ld.Top and each fragment's Left are absolute positions, including padding and
                // blank space. Glow placement and the mouse hit tests after rendering depend on
                // them.
                x = ld.x + renderRect.X;
                y = ld.y + roundOff + renderRect.Y;
                ld.Top = y;

                foreach (TextFragment tf in ld.fragments)
                {
                    tf.Left = x;
                    x += tf.GetRenderWidth(g);
                }

                // Paragraph backgrounds span the full usable width of the line. A fragment
                // background is drawn only when it differs from the paragraph color, and its left
                // edge is snapped down to a whole pixel with the width widened to match: Left 10.3
                // and width 20.5 fill from 10 with width ceil(20.8) = 21.
                if (actuallyDraw)
                {
                    if (ld.fragments.Count > 0)
                    {
                        if (ld.fragments[0].ParagraphBackColor != Color.Empty)
                        {
                            RectangleF sizeRectF = new RectangleF(renderRect.X, ld.Top, ld.MaxWidth, ld.Height);
                            SolidBrush tfBrush = new SolidBrush(ld.fragments[0].ParagraphBackColor);
                            g.FillRectangle(tfBrush, sizeRectF);
                            tfBrush.Dispose();
                        }
                    }
                    foreach (TextFragment tf in ld.fragments)
                    {
                        if (tf.BackgroundColor != Color.Empty && tf.BackgroundColor != tf.ParagraphBackColor)
                        {
                            SolidBrush tfBrush = new SolidBrush(tf.BackgroundColor);
                            float frac = tf.Left % 1;
                            RectangleF backRect = new RectangleF(tf.Left - frac, ld.Top + tf.yOffset, (float)Math.Ceiling(tf.GetRenderWidth(g) + frac), tf.Metrics.lineSpacingPixels);
                            g.FillRectangle(tfBrush, backRect);
                            tfBrush.Dispose();
                        }
                    }
                }
            }

            // All glow images are drawn in a separate pass before any text, so a glow never lands
            // on top of a neighbouring fragment's glyphs. Each image is offset up and left by the
            // radius plus one so the blur surrounds the glyphs.
            if (actuallyDraw)
            {
                foreach (LineDetails ld in lines)
                {
                    // With the transparent rendering code there is an area that is drawn twice: the glow effect. To fix that
                    // we draw the glow right before the text is drawn.
                    if (ld.PrefixListTF != null)
                    {
                        TextFragment tf = ld.PrefixListTF;
                        if (tf.Glow != null && tf.Glow.Enabled)
                        {
                            System.Drawing.Image img = tf.Glow.GetImage(g, this, tf);
                            if (img != null)
                            {
                                g.DrawImage(img, ld.x - ld.PrefixListTF.GetRenderWidth(g) + tf.Glow.Offset.X,
                                    ld.Top + tf.yOffset - (tf.Glow.Radius + 1) + tf.Glow.Offset.Y);
                            }
                        }
                    }

                    foreach (TextFragment tf in ld.fragments)
                    {

                        // Images, empty fragments, spaces and carriage returns have no glow.
                        if (tf.HTMLImg == null && tf.Glow != null && tf.Glow.Enabled && tf.text.Length > 0 && tf.text != " " && tf.text != "\r")
                        {
                            System.Drawing.Image img = tf.Glow.GetImage(g, this, tf);
                            if (img != null)
                            {
                                g.DrawImage(img, tf.Left - (tf.Glow.Radius + 1) + tf.Glow.Offset.X,
                                    ld.Top + tf.yOffset - (tf.Glow.Radius + 1) + tf.Glow.Offset.Y);
                            }
                        }
                    }
                }
            }
            //
            // Render all of the LineDetails objects and TextFragments
            //
            Color mainRenderForeColor = ForeColor;
            foreach (LineDetails ld in lines)
            {
                x = ld.x;

                if (actuallyDraw && ld.PrefixListTF != null)
                {
                    // Render the list style [-,*,1,2.3.45.6,a,b,c,v]
                    y = ld.Top + ld.PrefixListTF.yOffset;
                    x = ld.x - ld.PrefixListTF.GetRenderWidth(g);
                    RenderTextFragment(g, ld.PrefixListTF, renderRect, actuallyDraw, mainRenderForeColor, ref x, ref y);
                    x = ld.x;
                }
                foreach (TextFragment tf in ld.fragments)
                {
                    y = ld.Top + tf.yOffset;
                    RenderTextFragment(g, tf, renderRect, actuallyDraw, mainRenderForeColor, ref x, ref y);
                }
            }
            // The gradient brush lives only for one pass, so the next paint builds it from the
            // current ClientRectangle and ForeColor.
            if (foregroundGradientBrush != null)
            {
                foregroundGradientBrush.Dispose();
                foregroundGradientBrush = null;
            }

            // A width of 0 here means the cached layout was reused and the layout block never ran,
            // so the totals are read back from the lines.
            if (totalWidth == 0f)
            {
                PointF totalSize = lines.GetTotalSize(g);
                totalHeight = totalSize.Y;
                totalWidth = totalSize.X;
            }
            // Floating and aligned images are handled after the text, and this call runs even when
            // actuallyDraw is false.
            lines.RenderImages(g, totalWidth, renderRect);

            // Reported size is the text plus padding plus 2 * horizontalBlankSpace. For example,
            // 100 x 20 of text with no padding gives 104 x 20.
            Size roundedSize = Size.Ceiling(new SizeF(totalWidth + (Padding.Horizontal + (2 * horizontalBlankSpace)), totalHeight + Padding.Vertical));
            // Only a self-sizing label adds the window border to the reported size: 2 px for
            // FixedSingle and 4 px for Fixed3D. A 104 by 20 result with FixedSingle becomes 106 by
            // 22.
            if (AutoSize)
            {
                if (this.borderStyle != System.Windows.Forms.BorderStyle.None)
                {
                    int borderWidth;
                    if (borderStyle == System.Windows.Forms.BorderStyle.FixedSingle)
                    {
                        borderWidth = 2;
                    }
                    else
                    {
                        borderWidth = 4;
                    }
                    roundedSize = new Size(roundedSize.Width + borderWidth, roundedSize.Height + borderWidth);
                }

                // The cached unbounded size is refreshed only from an unbounded AutoSize layout on
                // a surface whose DPI matches FontMetrics.deviceDPIy, so measuring at another DPI
                // does not overwrite it.
                if (calcMaxWidthFromText)
                {
                    if (FontMetrics.deviceDPIy == g.DpiY)
                    {
                        renderY = roundedSize.Height;
                        renderX = roundedSize.Width;
                    }
                }
                // MinimumSize always applies, while MaximumSize applies only when set above 0. For
                // example, a 20 px height with a minimum of 30 becomes 30.
                if (roundedSize.Height < this.MinimumSize.Height)
                {
                    roundedSize.Height = this.MinimumSize.Height;
                }
                else if (this.MaximumSize.Height > 0)
                {
                    if (roundedSize.Height > this.MaximumSize.Height)
                    {
                        roundedSize.Height = this.MaximumSize.Height;
                    }
                }

                if (roundedSize.Width < this.MinimumSize.Width)
                {
                    roundedSize.Width = this.MinimumSize.Width;
                }
                else if (this.MaximumSize.Width > 0)
                {
                    if (roundedSize.Width > this.MaximumSize.Width)
                    {
                        roundedSize.Width = this.MaximumSize.Width;
                    }
                }
            }
            return roundedSize;
        }


        /// <summary>
        /// Draws one fragment with its top-left at x plus the left of bounds, and at y, which is
        /// already absolute. It records the fragment's Bounds for hit testing and advances x by the
        /// fragment's width; images draw at rounded coordinates.
        /// </summary>
        private void RenderTextFragment(Graphics g, TextFragment tf, Rectangle bounds, bool actuallyDraw, Color foreColor, ref float x, ref float y)
        {
            if (tf.HTMLImg != null)
            {
                float x1 = (float)Math.Round(x + bounds.X);
                float y1 = (float)Math.Round(y);
                if (actuallyDraw)
                {
                    tf.HTMLImg.Draw(g, x1, y1);
                }
                tf.Bounds = new RectangleF(x1, y1,
                    tf.GetRenderWidth(g), tf.Metrics.lineSpacingPixels);
                x = x + tf.GetRenderWidth(g);
                return;
            }

            // Line-break fragments draw nothing and do not advance x.
            if (((tf.text == null) || (tf.text == "\r")) || (tf.text == "\n"))
            {
                return;
            }
            if (actuallyDraw)
            {
                Color renderForeColor;
                // Color resolution: a disabled control draws in GrayText. An explicit fragment
                // color wins over the defaults. Otherwise Color.Empty selects the gradient brush
                // when ForegroundFill is set in GDI+ mode, and ForeColor is used in every other
                // case.
                if (Enabled)
                {
                    if (tf.color == Color.Empty)
                    {
                        if ((this.foreground != null) && this._useCompatibleTextRendering)
                        {
                            renderForeColor = Color.Empty;
                        }
                        else
                        {
                            renderForeColor = foreColor;
                        }
                    }
                    else
                    {
                        renderForeColor = tf.color;
                    }
                }
                else
                {
                    renderForeColor = SystemColors.GrayText;
                }
                // Only GDI+ needs brushes; the GDI path passes the color straight to TextRenderer.
                if (_useCompatibleTextRendering)
                {
                    if (renderForeColor == Color.Empty)
                    {
                        if (this.foregroundGradientBrush == null)
                        {
                            this.foregroundGradientBrush = this.foreground.CreateBrush(this.ClientRectangle, this.ForeColor);
                        }
                    }
                    else if (this.fragBrush != null)
                    {
                        if (this.fragBrush.Color != renderForeColor)
                        {
                            this.fragBrush.Dispose();
                            this.fragBrush = new SolidBrush(renderForeColor);
                        }
                    }
                    else
                    {
                        this.fragBrush = new SolidBrush(renderForeColor);
                    }
                }

                // Spaces are not drawn, but they still get underline and strike-through and still
                // advance x, so decoration lines run continuously across words.
                if ((tf.text != " "))
                {
                    // Don't draw a space, unless there's an underline

                    if (_useCompatibleTextRendering)
                    {
                        if (renderForeColor != Color.Empty)
                        {
                            // Fully transparent colors skip the text call entirely.
                            if (this.fragBrush.Color.A > 0)
                            {
                                // A zero-size layout rectangle with GenericTypographic means no
                                // wrapping or clipping by the rectangle and no extra GDI+ padding,
                                // matching how fragment widths were measured.
                                g.DrawString(tf.text, tf.font, this.fragBrush, new RectangleF(x + bounds.X, y, 0, 0), StringFormat.GenericTypographic);
                            }
                        }
                        else
                        {
                            g.DrawString(tf.text, tf.font, this.foregroundGradientBrush, new RectangleF(x + bounds.X, y, 0, 0), StringFormat.GenericTypographic);
                        }
                    }
                    else
                    {
                        if (renderForeColor.A > 0)
                        {
                            // TextRenderer positions at whole pixels, so the coordinates are
                            // converted to integers; the shared textRenderFlags keep drawing
                            // consistent with measurement in CharacterAtPos.
                            TextRenderer.DrawText(g, tf.text, tf.font, new Point(Convert.ToInt32(x + bounds.X), Convert.ToInt32(y)), renderForeColor, textRenderFlags);
                        }
                    }
                }
                if (tf.StrikeThrough)
                {
                    g.SmoothingMode = SmoothingMode.HighSpeed;
                    float linePosition, lineSize;
                    // For point-sized fonts, the decoration metrics are scaled by the ratio of the
                    // target DPI to FontMetrics.deviceDPIy: drawing at 192 DPI with a device value
                    // of 96 doubles both position and thickness.
                    if (tf.font.Unit == GraphicsUnit.Point)
                    {
                        // Ratio correction for FloatingPoint unit
                        float coef = g.DpiY / FontMetrics.deviceDPIy;
                        // The offset is subtracted from the baseline, so positive positions lie
                        // above it.
                        linePosition = y + tf.Metrics.baseLinePixels - (tf.Metrics.strikeThroughPos * coef);
                        lineSize = tf.Metrics.strikeThroughSize * coef;
                    }
                    else
                    {
                        linePosition = y + tf.Metrics.baseLinePixels - tf.Metrics.strikeThroughPos;
                        lineSize = tf.Metrics.strikeThroughSize;
                    }
                    // In GDI+ mode the decoration line is a filled rectangle using the same brush
                    // as the text, so a gradient continues through it; in GDI mode it is a pen of
                    // the same color and thickness.
                    if (_useCompatibleTextRendering)
                    {
                        Brush br;
                        if (renderForeColor == Color.Empty)
                        {
                            br = this.foregroundGradientBrush;
                        }
                        else
                        {
                            br = this.fragBrush;
                        }
                        g.FillRectangle(br, x + bounds.X, linePosition, tf.GetRenderWidth(g), lineSize);
                    }
                    else
                    {
                        Pen pen = new Pen(renderForeColor, lineSize);
                        g.DrawLine(pen, x + bounds.X, linePosition, x + bounds.X + tf.GetRenderWidth(g), linePosition);
                        pen.Dispose();
                    }
                }
                if (tf.Underline)
                {
                    g.SmoothingMode = SmoothingMode.HighSpeed;
                    float linePosition;
                    float lineSize;
                    if (tf.font.Unit == GraphicsUnit.Point)
                    {
                        // Ratio correction for FloatingPoint unit
                        float coef = g.DpiY / FontMetrics.deviceDPIy;
                        linePosition = y + tf.Metrics.baseLinePixels - (tf.Metrics.underlinePos * coef);
                        lineSize = tf.Metrics.underlineSize * coef;
                    }
                    else
                    {
                        linePosition = y + tf.Metrics.baseLinePixels - tf.Metrics.underlinePos;
                        lineSize = tf.Metrics.underlineSize;
                    }

                    if (_useCompatibleTextRendering)
                    {
                        Brush br;
                        if (renderForeColor == Color.Empty)
                        {
                            br = this.foregroundGradientBrush;
                        }
                        else
                        {
                            br = this.fragBrush;
                        }
                        g.FillRectangle(br, x + bounds.X, linePosition, tf.GetRenderWidth(g), lineSize);
                    }
                    else
                    {
                        Pen pen = new Pen(renderForeColor, lineSize);
                        g.DrawLine(pen, x + bounds.X, linePosition, x + bounds.X + tf.GetRenderWidth(g), linePosition);
                        pen.Dispose();
                    }
                }
            }

            // Bounds are absolute client coordinates, and their height is the font's line spacing;
            // FindFragAtPoint and GetHyperlinkUnderMouse use them.
            tf.Bounds = new RectangleF(x + bounds.X, y, tf.GetRenderWidth(g), tf.Metrics.lineSpacingPixels);
            x = x + tf.GetRenderWidth(g);
        }
    
        [Editor(typeof(MultilineStringEditor), typeof(UITypeEditor))]
        public override string Text
        {
            get
            {
                return htmlStr;
            }
            set
            {
                // Comparison is case-sensitive. An empty string reprocesses even when unchanged,
                // while TextChanged fires only when the value really differs.
                if (String.Compare(htmlStr, value, false, CultureInfo.InvariantCulture) != 0 || value.Length == 0)
                {
                    string oldValue = htmlStr;
                    htmlStr = value;
                    if (oldValue != value)
                    {
                        base.OnTextChanged(EventArgs.Empty);
                    }
                    ProcessXHTML();
                }
            }
        }

        internal TextFragment FindFragmentByText(string str)
        {
            // Returns the first fragment whose text equals str exactly, or null; it needs the text
            // to have been parsed, since it reads _text directly.
            foreach (TextFragment tf in _text.TextFragments)
            {
                if (tf.text == str)
                    return tf;
            }
            return null;
        }

        /// <summary>
        /// Border style of the HTMLLabel object.  By default the HTMLLable does not have a border.
        /// This can be changed to a single line border, three-dimensional border, or no border.
        /// </summary>
        [Category("Appearance"), DefaultValue(System.Windows.Forms.BorderStyle.None),
        Description("Indicates whether the HTMLLabel should have a border")]
        public System.Windows.Forms.BorderStyle BorderStyle
        {
            get
            {
                return borderStyle;
            }
            set
            {
                // A border changes the reported size, so the cached size is marked stale, and
                // UpdateStyles makes the window pick up the new CreateParams border bits.
                if (borderStyle != value)
                {
                    borderStyle = value;
                    // Update the control size, border changes may require that actual rendering size be re-calculated.
                    this.AdjustSize();
                    this.UpdateStyles();
                }
            }
        }

        /// <summary>
        /// Trigger an object size event.
        /// </summary>
        private void AdjustSize()
        {
            // Force rendering size to be re-calculated.
            this.renderX = -1;
            this.renderY = -1;
            if (this.Parent != null)
            {
                this.Parent.PerformLayout();
            }
        }

        /// <summary>
        /// Adds the window border that matches the BorderStyle property.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                // BorderStyle.None adds no style bits, so the window has no border.
                CreateParams c = base.CreateParams;

                // Add border style as appropriate.
                switch (borderStyle)
                {
                    case System.Windows.Forms.BorderStyle.FixedSingle:
                        c.Style |= WS_BORDER;
                        break;
                    case System.Windows.Forms.BorderStyle.Fixed3D:
                        c.ExStyle |= WS_EX_CLIENTEDGE;
                        break;
                }

                return c;
            }
        }
        /// <summary>
        /// Determines how this control renders text.  
        /// Set this property to false to switch to GDI text rendering.
        /// </summary>
        [Description("Choose between text rendering using GDI+ (compatible with .NET 1.1) and GDI (only supported in .NET 2.0 and newer.  True indicates GDI+)"), DefaultValue(true), Category("Behavior")]
        public bool UseCompatibleTextRendering
        {
            get
            {
                return this._useCompatibleTextRendering;
            }
            set
            {
                // Measurement differs between GDI+ and GDI, so the text is parsed and measured
                // again.
                if (value != this._useCompatibleTextRendering)
                {
                    this._useCompatibleTextRendering = value;
                    ProcessXHTML();
                }
            }
        }

        [Browsable(false)]
        public virtual int PreferredHeight
        {
            get
            {
                // Reads PreferredSize, which is computed by GetPreferredSize below.
                return this.PreferredSize.Height;
            }
        }

        [Browsable(false)]
        public virtual int PreferredWidth
        {
            get
            {
                return this.PreferredSize.Width;
            }
        }


        /// <summary>
        /// Foreground fill type, gradient, texture, hatched pattern, etc.
        /// This property is ignored when UseCompatibleTextRendering is set to false.
        /// </summary>
        /// <seealso cref="UseCompatibleTextRendering"/>
        [Category("Appearance"), Description("Foreground gradient fill for the control.  This gradient will be applied to text rendered by the control, but only if GDI+ rendering is used."),
        Editor(typeof(GradientEditor), typeof(UITypeEditor)), GradientEditor.GradientEditorParameters("ForeColor"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue((string)null)]
        public GradientFill ForegroundFill
        {
            get
            {
                return this.foreground;
            }
            set
            {
                // Only painting uses the fill, so the setter repaints without reparsing; the
                // gradient brush is created during the next paint.
                this.foreground = value;
                this.Invalidate();
            }
        }

        [Browsable(false)]
        private int RenderHeight
        {
            get
            {
                // Lays out the text once in an unbounded rectangle without drawing, using a
                // Graphics for this window, and caches both dimensions. The lines are cleared
                // before and after, so the next paint lays out again for its real width.
                if (this.renderX == -1 && _text != null)
                {
                    if (lines != null)
                    {
                        lines.Clear();
                    }
                    Graphics g = CreateGraphics();
                    try
                    {
                        Rectangle size = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
                        Size res = RenderToRect(g, size, false);
                        this.renderX = res.Width;
                        this.renderY = res.Height;
                        lines.Clear();
                    }
                    finally
                    {
                        g.Dispose();
                    }
                }
                return this.renderY;
            }
        }

        [Browsable(false)]
        private int RenderWidth
        {
            get
            {
                // Same computation as RenderHeight: both properties refresh renderX and renderY
                // together when renderX is -1, and they return -1 while no text has been parsed.
                if (this.renderX == -1 && _text != null)
                {
                    if (lines != null)
                    {
                        lines.Clear();
                    }
                    Graphics g = CreateGraphics();
                    try
                    {
                        Rectangle size = new Rectangle(0, 0, int.MaxValue, int.MaxValue);
                        Size res = RenderToRect(g, size, false);
                        this.renderX = res.Width;
                        this.renderY = res.Height;
                        lines.Clear();
                    }
                    finally
                    {
                        g.Dispose();
                    }
                }
                return this.renderX;
            }
        }


        /// <summary>
        /// With AutoEllipsis only, once the laid-out height exceeds height, it removes whole lines
        /// from the end until the rest fits and puts an ellipsis on the last remaining line. It
        /// returns true in that case, which stops RenderToRect from placing more fragments.
        /// </summary>
        private bool CheckIfTextTooTall(Graphics g, int height)
        {
            float sourceDpiX = g.DpiX;
            if (_truncateWithEllipsis == false)
            {
                return false;
            }
            if (lines.GetTotalSize(g).Y > height)
            {
                LineDetails line = lines.GetLastLine();
                float ttHeight = lines.GetTotalHeight(g);
                while (line != null && ttHeight > height)
                {
                    lines.RemoveLastLine();
                    line = lines.GetLastLine();
                    ttHeight = lines.GetTotalHeight(g);
                }
                if (line != null)
                {
                    TextFragment tfMostRecent = line.GetLastFrag();
                    if (tfMostRecent != null)
                    {
                        TextFragment ellips = new TextFragment(tfMostRecent);
                        ellips.yOffset = tfMostRecent.yOffset;
                        ellips.fontName = "Arial";
                        ellips.Underline = false;
                        ellips.StrikeThrough = false;
                        ellips.text = "…";  //0x2026
                        ellips.GetFontMetrics(g, _useCompatibleTextRendering);
                        ellips.RenderWidth = ellips.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                        if (ellips.Glow != null && ellips.Glow.Enabled)
                        {
                            // An ellipsis copied from a fragment whose glow has no DPI yet takes
                            // the current surface's DPI before its glow is queued.
                            if (ellips.Glow.DPIx == 0)
                            {
                                ellips.Glow.DPIx = g.DpiX;
                                ellips.Glow.DPIy = g.DpiY;
                            }
                        }
                        bool ellipsisAdded = false;
                        while (!ellipsisAdded)
                        {
                            // First choice: the ellipsis fits after the existing text on the last
                            // line.
                            if (line.width <= line.MaxWidth - ellips.GetRenderWidth(g))
                            {  // There's room for it, add the ellipsis and exit
                                line.AddTF(ellips, g, false, this._useCompatibleTextRendering);
                                if (ellips.Glow != null && ellips.Glow.Enabled)
                                {
                                    ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                    ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                }
                                ellipsisAdded = true; // done truncating
                            }
                            else if (height - ttHeight >= ellips.Metrics.lineSpacingPixels)
                            {	// If we're more than a whole line below the maximum height, insert a new line with the ellipsis at the end of it.
                                ellips.yOffset = 0;
                                line = lines.CreateNextLine(g);
                                line.AddTF(ellips, g, false, this._useCompatibleTextRendering);
                                if (ellips.Glow != null && ellips.Glow.Enabled)
                                {
                                    ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                    ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                }
                                ellipsisAdded = true; // done truncating
                            }
                            else if (tfMostRecent.GetRenderWidth(g) < ellips.GetRenderWidth(g))
                            {  // Nothing left in last entity and there's no room.  Remove last entity and start truncating the next one.
                                line.RemoveTF(tfMostRecent, g);
                                tfMostRecent = line.GetLastFrag();
                                if (tfMostRecent == null)
                                {
                                    line.AddTF(ellips, g, false, this._useCompatibleTextRendering);
                                    if (ellips.Glow != null && ellips.Glow.Enabled)
                                    {
                                        ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                        ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                    }
                                    ellipsisAdded = true; // done truncating
                                }
                            }
                            else
                            {
                                // Keeps the prefix that ends where the ellipsis would need to
                                // start. For example, MaxWidth 100, line width 95, a 12 px
                                // ellipsis and a 30 px last fragment keep characters fitting in 30
                                // - (12 - 5) = 23 px. A -1 result leaves the line unchanged but
                                // still ends the loop.
                                int splitAt = CharacterAtPos(g, tfMostRecent, (tfMostRecent.GetRenderWidth(g) - (ellips.GetRenderWidth(g) - (line.MaxWidth - line.width))));
                                if (splitAt >= 0)
                                {
                                    line.RemoveTF(tfMostRecent, g);
                                    TextFragment tfOld = new TextFragment(tfMostRecent);
                                    tfOld.text = tfMostRecent.text.Substring(0, splitAt);
                                    tfOld.RenderWidth = tfOld.MeasureDisplayStringWidthF(g, _useCompatibleTextRendering, sourceDpiX);
                                    tfOld.GetFontMetrics(g, _useCompatibleTextRendering);
                                    ellips.GetFontMetrics(g, _useCompatibleTextRendering);
                                    line.AddTF(tfOld, g, false, _useCompatibleTextRendering);
                                    line.AddTF(ellips, g, false, this._useCompatibleTextRendering);
                                    if (tfOld.Glow != null && tfOld.Glow.Enabled)
                                    {
                                        tfOld.Glow.ThreadComplete = new ManualResetEvent(false);
                                        tfOld.Glow.StartBlurCalc(this.blurQueue, tfOld, g.DpiX, g.DpiY);
                                        ellips.Glow.ThreadComplete = new ManualResetEvent(false);
                                        ellips.Glow.StartBlurCalc(this.blurQueue, ellips, g.DpiX, g.DpiY);
                                    }
                                }
                                ellipsisAdded = true; // done truncating
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        public static PrivateFontCollection FontCollection
        {
            // Private font families from this collection are matched by name in GetFontByName
            // before installed system fonts.
            get
            {
                return TextFragment.fontCollection;
            }
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Category("Property Changed")]
        [Description("Occurs when the Autosize property has changed.")]
        public new event EventHandler AutoSizeChanged
        {
            // Re-exposed so the inherited event shows in the designer's event list.
            add { base.AutoSizeChanged += value; }
            remove { base.AutoSizeChanged -= value; }
        }
        /// <summary>
        /// If by calling Font another font has been assigned, we need to re-calculate the size of the label.
        /// To do that, we have to call our ProcessXHTML() procedure and rebuild the _text member variable with the new font.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // The text must be parsed again with the new base font, because fragment fonts and
                // sizes derive from it.
                base.Font = value;
                ProcessXHTML();
            }
        }

        protected override void OnFontChanged(EventArgs e)
        {
            // Ambient font changes, for example from the parent, also trigger parsing again.
            base.OnFontChanged(e);
            ProcessXHTML();
        }

        internal Font GetFontByName(string fontName, float fontSize, FontStyle fontStyle, GraphicsUnit fontUnit)
        {

            // Cache key joining name, size, style and unit: Tahoma, size 10, Bold (1) in Point (3)
            // gives "Tahoma10:769", since 1 + 256 * 3 = 769. The size uses the current culture's
            // number format.
            string fontKey = fontName + fontSize.ToString() + ":" + (((int)fontStyle) + (256 * (int)fontUnit)).ToString();
            Font fontByName = null;
            if (fontTable.ContainsKey(fontKey))
            {
                fontByName = fontTable[fontKey];
                return fontByName;
            }
            try
            {
                // Private families match by name case-insensitively. Otherwise the name goes to
                // the Font constructor, and any exception falls through to an Arial font of the
                // same size, style and unit, cached under its own key form.
                foreach (FontFamily fontFamily in TextFragment.fontCollection.Families)
                {
                    if (String.Compare(fontFamily.Name, fontName, true, CultureInfo.InvariantCulture) == 0)
                    {
                        fontByName = new Font(fontFamily, fontSize, fontStyle, fontUnit);
                        fontTable.Add(fontKey, fontByName);
                        return fontByName;
                    }
                }
                fontByName = new Font(fontName, fontSize, fontStyle, fontUnit);
                fontTable.Add(fontKey, fontByName);
                return fontByName;
            }
            catch
            {
            }
            string fallbackFontKey = "Arial" + fontSize.ToString() + ":" + ((int)fontStyle).ToString() + ":" + ((int)fontUnit).ToString();
            if (fontTable.ContainsKey(fallbackFontKey))
            {
                return fontTable[fallbackFontKey];
            }
            fontByName = new Font("Arial", fontSize, fontStyle, fontUnit);
            fontTable.Add(fallbackFontKey, fontByName);
            return fontByName;
        }

    
        /// <summary>
        /// This option controls the default underlined state of links.
        /// </summary>
        /// <seealso cref="HyperlinkColor">Hyperlink.HRef</seealso>
        [Category("Hyperlinks"), DefaultValue(true), Description("Controls the default underlined state of hyperlinks.")]
        public bool UnderlineLinks
        {
            get
            {
                return underlineLinks;
            }
            set
            {
                if (underlineLinks != value)
                {
                    underlineLinks = value;
                    ProcessXHTML();
                }
            }
        }

        /// <summary>
        /// This option controls the default color of hyperlinks.
        /// </summary>
        /// <seealso cref="UnderlineLinks">Hyperlink.HRef</seealso>
        [Category("Hyperlinks"), DefaultValue(typeof(Color), "Blue"), Description("Controls the default color of hyperlinks.")]
        public Color HyperlinkColor
        {
            get
            {
                return hyperlinkColor;
            }
            set
            {
                // Color.Empty is turned into Blue, so the property cannot be reset to an empty
                // color.
                if (value == Color.Empty)
                {
                    value = Color.Blue;
                }
                if (hyperlinkColor != value)
                {
                    hyperlinkColor = value;
                    ProcessXHTML();
                }
            }
        }
	
        /// <summary>
        /// This option controls where wrapping occurs.  If true, wrapping occurs between words.
        /// When false, words can be split in two.
        /// </summary>
        [Category("Word Wrap"), DefaultValue(true), Description("Controls where wrapping occurs.  When true, wrapping occurs between words.  When false, words can be split in two")]
        public bool WrapWordsOnly
        {
            get
            {
                return this._wrapWordsOnly;
            }
            set
            {
                // Wrapping affects only layout, so the lines are cleared and the control repaints,
                // without parsing again; if no layout exists yet, there is nothing to clear.
                if (this._wrapWordsOnly != value)
                {
                    this._wrapWordsOnly = value;
                    if (lines != null)
                    {
                        lines.Clear();
                        this.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// When set to true an ellipsis character &lt;…>  is appended to the end of visible text when 
        /// the resulting text has been truncated because it is too long to fit in the
        /// display area.  This feature will only function if the WrapWordsOnly property is also set to true.
        /// </summary>
        [Category("Word Wrap"), DefaultValue(false), Description("Controls whether an ellipsis character (…) is appended to truncated text.  WrapWordsOnly must be true for this to function.")]
        public bool AutoEllipsis
        {
            get
            {
                return this._truncateWithEllipsis;
            }
            set
            {
                if (this._truncateWithEllipsis != value)
                {
                    // Truncation happens only during layout, so clearing the lines and repainting
                    // applies it.
                    this._truncateWithEllipsis = value;
                    if (lines != null) lines.Clear();
                    this.Invalidate();
                }
            }
        }
	
        /// <summary>
        /// Controls where word-wrap occurs.  Each character of the string assigned to this 
        /// control is a valid character for word wrapping.
        /// </summary>
        [Category("Word Wrap"), DefaultValue(" ,:"), Description("Characters within strings where word wrapping can occur.")]
        public string WordWrapDelimiters
        {
            get
            {
                return wordWrapDelimiters;
            }
            set
            {
                // The delimiters are handed to the parser, so changing them requires parsing
                // again.
                wordWrapDelimiters = value;
                ProcessXHTML();
            }
        }
	
        /// <summary>
        /// Allows a shadow or outline effect to be applied to the text. Specify offset if you want a shadow.
        /// </summary>
        [Category("Appearance"), Description("Gaussian blur settings. When enabled, a blurred version of the text is rendered behind the regular text, allowing glow and shadow effects.")]
        public Blur Blur
        {
            get
            {
                return this.blur;
            }
            set
            {
                this.blur = value;
                ProcessXHTML();
            }
        }

        private bool ShouldSerializeBlur()
        {
            // True when any Blur value differs from the field's initial value, so only non-default
            // settings are written by the designer.
            return this.blur.Enabled || this.blur.Color != Color.Yellow || this.blur.Radius != 3 || this.blur.X != 0 || this.blur.Y != 0;
        }

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                Invalidate();
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public override RightToLeft RightToLeft
        {
            get
            {
                // Right-to-left layout is not offered: the getter reports No and the setter
                // discards the value.
                return RightToLeft.No;
            }
            set
            {
            }
        }

        [Description("Enables automatic resizing based upon HTML content"),
        Category("Layout"),
        DefaultValue(true),
        Browsable(true),
        EditorBrowsable(EditorBrowsableState.Always),
        Localizable(true),
        RefreshProperties(RefreshProperties.All),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                // Turning AutoSize on drops Right when anchored both left and right, drops Bottom
                // when anchored both top and bottom, and removes docking, since each of those
                // would stretch the control against its computed size.
                if (value)
                {
                    if ((this.Anchor & AnchorStyles.Left) != 0 && (this.Anchor & AnchorStyles.Right) != 0)
                    {
                        this.Anchor -= AnchorStyles.Right;
                    }
                    if ((this.Anchor & AnchorStyles.Top) != 0 && (this.Anchor & AnchorStyles.Bottom) != 0)
                    {
                        this.Anchor -= AnchorStyles.Bottom;
                    }
                    if (this.Dock != DockStyle.None)
                    {
                        this.Dock = DockStyle.None;
                    }
                }
                // Any cached layout and size are discarded, so the next layout pass sizes the
                // control from its content.
                base.AutoSize = value;
                if (lines != null)
                {
                    lines.Clear();
                }
                AdjustSize();
                Invalidate();
            }
        }

        [Category("Layout"), DefaultValue(false), Description("Enables automatic adjustment of the control's height when the width changes. AutoSize must be disabled for this to function.")]
        public bool AutoHeight
        {
            get
            {
                return this.autoHeight;
            }
            set
            {
                // AutoHeight computes Height, so it cannot coexist with a top-and-bottom anchor,
                // or with Fill, Left or Right docking, which also set the height.
                if (value)
                {
                    if ((this.Anchor & AnchorStyles.Top) != 0 && (this.Anchor & AnchorStyles.Bottom) != 0)
                    {
                        this.Anchor -= AnchorStyles.Bottom;
                    }
                    if (this.Dock == DockStyle.Fill || this.Dock == DockStyle.Left || this.Dock == DockStyle.Right)
                    {
                        this.Dock = DockStyle.None;
                    }
                }
                if (autoHeight != value)
                {
                    autoHeight = value;
                    Invalidate();
                }
            }
        }

        [Category("Layout"), DefaultValue(DockStyle.None), Description("Defines which borders of the control are bound to the container")]
        public override DockStyle Dock
        {
            get
            {
                return base.Dock;
            }
            set
            {
                // Docking turns AutoSize off. Fill, Left and Right also turn AutoHeight off
                // because they fix the height; Top and Bottom fix only the width, so AutoHeight
                // keeps working.
                if (this.AutoSize && value != DockStyle.None)
                {
                    this.AutoSize = false;
                }
                if (this.autoHeight)
                {
                    if (value == DockStyle.Fill || value == DockStyle.Left || value == DockStyle.Right)
                    {
                        autoHeight = false;
                    }
                }
                if (base.Dock != value)
                {
                    base.Dock = value;
                }
            }
        }

        [Category("Layout")]
        public override AnchorStyles Anchor
        {
            set
            {
                // An anchor that stretches a dimension turns AutoSize off. A top-and-bottom anchor
                // also turns AutoHeight off, since both would set the height.
                if (this.AutoSize)
                {
                    if ((value & AnchorStyles.Left) != 0 && (value & AnchorStyles.Right) != 0)
                    {
                        this.AutoSize = false;
                    }
                    else if ((value & AnchorStyles.Top) != 0 && (value & AnchorStyles.Bottom) != 0)
                    {
                        this.AutoSize = false;
                    }
                }
                if (autoHeight)
                {
                    if ((value & AnchorStyles.Top) != 0 && (value & AnchorStyles.Bottom) != 0)
                    {
                        autoHeight = false;
                    }
                }
                base.Anchor = value;
            }
            get
            {
                return base.Anchor;
            }
        }

        [Category("Super/Sub-script"), DefaultValue(false)]
        public bool SuperSubscriptFromFont
        {
            get
            {
                return superSizeFromFont;
            }
            set
            {
                // The parser applies superscript and subscript sizing, so changing it parses the
                // text again.
                if (superSizeFromFont != value)
                {
                    superSizeFromFont = value;
                    ProcessXHTML();
                }
            }
        }

        [Category("Super/Sub-script"), DefaultValue(0.7f)]
        public float SuperSubscriptSize
        {
            get
            {
                return superSize;
            }
            set
            {
                if (superSize != value)
                {
                    superSize = value;
                    ProcessXHTML();
                }
            }
        }

        [DefaultValue(TextJustification.Left), Category("Appearance")]
        public TextJustification Justification
        {
            get
            {
                return justification;
            }
            set
            {
                // The default justification is given to the parser, so the text is parsed again.
                justification = value;
                ProcessXHTML();
            }
        }

        [Category("Appearance"), DefaultValue(VerticalContentAlignment.Top)]
        public VerticalContentAlignment VerticalAlignment
        {
            get
            {
                return verticalAlignment;
            }
            set
            {
                verticalAlignment = value;
                ProcessXHTML();
            }
        }

        [DefaultValue(36f), Description("Distance between tab stops in Point units (a Point is 1/72 of an Inch)")]
        public float TabStopDistance
        {
            get
            {
                return tabStopDistance;
            }
            set
            {
                // Used only when a new line collection is built; the setter neither clears the
                // lines nor repaints, so the change shows only after something else forces a
                // relayout.
                tabStopDistance = value;
            }
        }

        [Description("Controls whether excess white space is removed, consecutive tab and space characters are reduced to just one space"), DefaultValue(true)]
        public bool TrimWhiteSpace
        {
            get
            {
                return trimWhiteSpace;
            }
            set
            {
                trimWhiteSpace = value;
                ProcessXHTML();
            }
        }

        public bool IsValidHTML()
        {
            // An empty Text is reported as invalid. Otherwise the text is parsed again, which also
            // discards layout and cached size and repaints, and the result is valid when the
            // parser reported no errors.
            if (Text.Length == 0)
            {
                return false;
            }
            ProcessXHTML();
            return Errors.Count == 0;
        }

        public ArrayList Errors
        {
            get
            {
                // Errors from the last parse; null before the first one.
                return errors;
            }
        }

        [Category("Appearance"), DefaultValue(TextRenderingHint.SystemDefault)]
        public TextRenderingHint TextRenderingHint
        {
            get
            {
                return antialiasing;
            }
            set
            {
                if (antialiasing != value)
                {
                    antialiasing = value;
                    ProcessXHTML();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // This control's pending glow tasks are purged first; the queue reference is
                // released in finally, so Release runs even if purging throws.
                if (blurQueue != null)
                {
                    try
                    {
                        blurQueue.PurgeTasks(this);
                    }
                    finally
                    {
                        blurQueue = null;
                        BlurTaskQueue.Release();
                    }
                }
                if (_text != null)
                {
                    _text.Dispose();
                }
                if (license != null)
                {
                    license.Dispose();
                    license = null;
                }
                if (components != null)
                {
                    components.Dispose();
                }
                if (fragBrush != null)
                {
                    fragBrush.Dispose();
                }
                if (hoverToolTip != null)
                {
                    hoverToolTip.Dispose();
                }
                // Every cached font is disposed, so fonts handed out by GetFontByName become
                // unusable after Dispose.
                foreach (Font font in fontTable.Values)
                {
                    font.Dispose();
                }
                fontTable.Clear();
                fontTable = null;
            }
            base.Dispose(disposing);
        }

        [Category("Layout")]
        public new Padding Padding
        {
            get
            {
                return base.Padding;
            }
            set
            {
                // Padding changes the usable width, so the layout is discarded and the cached size
                // marked stale.
                base.Padding = value;
                if (lines != null)
                {
                    lines.Clear();
                }
                AdjustSize();
            }
        }

        protected override Padding DefaultMargin
        {
            get
            {
                // Three pixels left and right and none above or below.
                return new Padding(3, 0, 3, 0);
            }
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (AutoSize)
            {
                // A parent whose layout engine type name lacks "DefaultLayout" is treated as
                // controlling the size, and the requested bounds are kept. Otherwise a known
                // content size replaces the requested width and height.
                if (Parent != null && !Parent.LayoutEngine.GetType().Name.Contains("DefaultLayout"))
                {
                    parentControlsLayout = true;
                }
                else if (RenderWidth > 0)
                {
                    parentControlsLayout = false;
                    width = RenderWidth;
                    height = RenderHeight;
                }
            }
            else
            {
                parentControlsLayout = false;
                // With AutoSize off, a zero width or height requested alone is replaced by the
                // content size, so a size of 0 means "fit the text" in that dimension.
                if (width == 0 && specified == BoundsSpecified.Width)
                {
                    width = RenderWidth;
                }
                if (height == 0 && specified == BoundsSpecified.Height)
                {
                    height = RenderHeight;
                }
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public override Size GetPreferredSize(Size proposedSize)
        {
            if (AutoSize)
            {
                // The last answer is reused while the proposed width stays the same; the cache
                // lives on the line collection, so clearing the lines discards it.
                if (lines != null && lines.LastProposedSize.Width == proposedSize.Width &&
                    lines.LastPreferredSize != System.Drawing.Size.Empty)
                {
                    return lines.LastPreferredSize;
                }
                else if (proposedSize.Width == int.MaxValue || (proposedSize.Width == 0 && proposedSize.Height == 0))
                {
                    return new Size(this.RenderWidth, this.RenderHeight);
                }
                else if (this.RenderWidth > 0 &&
                    this.RenderWidth <= proposedSize.Width
                   )
                {
                    return new Size(this.RenderWidth, this.RenderHeight);
                }
                else if (((RenderWidth == -1)) || (this.RenderWidth > proposedSize.Width))
                {
                    Bitmap bmp;
                    if (proposedSize.Width == int.MaxValue || proposedSize.Height == int.MaxValue)
                    {
                        bmp = new Bitmap(10, 10);
                    }
                    else
                    {
                        bmp = new Bitmap(Math.Max(1, proposedSize.Width), Math.Max(1, proposedSize.Height));
                    }
                    Graphics gra = Graphics.FromImage(bmp);
                    if (lines != null)
                    {
                        lines.Clear();
                    }
                    // Inside a Panel the layout width is limited further by the panel's client
                    // width, and the answer is at least that width, even when the wrapped text is
                    // narrower.
                    if (this.Parent != null &&
                        this.Parent is System.Windows.Forms.Panel)
                    {
                        int width = Math.Min(proposedSize.Width, Parent.ClientSize.Width);
                        Size size = RenderToRect(gra, new Rectangle(0, 0, width, proposedSize.Height), false);
                        width = Math.Max(width, size.Width);

                        gra.Dispose();
                        bmp.Dispose();
                        Size ret = new Size(width, size.Height);
                        if (lines != null)
                        {
                            lines.LastProposedSize = proposedSize;
                            lines.LastPreferredSize = ret;
                        }
                        return ret;
                    }
                    Size siz = RenderToRect(gra, new Rectangle(0, 0, proposedSize.Width, proposedSize.Height), false);
                    gra.Dispose();
                    bmp.Dispose();
                    if (lines != null)
                    {
                        lines.LastProposedSize = proposedSize;
                        lines.LastPreferredSize = siz;
                    }
                    return siz;
                }
                else
                {
                    return new Size(this.RenderWidth, this.RenderHeight);
                }
            }
            else
            {
                // Autosize is off, but it the calling control who requests the size.  We should tell it how large
                // we'd like to be in this situation.  
                if ((proposedSize.Width > 0) &&
                    (proposedSize.Width < RenderWidth))
                {
                    Bitmap bmp = new Bitmap(proposedSize.Width, 1);
                    Graphics gra = Graphics.FromImage(bmp);
                    if (lines != null) 
                    {
                        lines.Clear();
                    }
                    Size siz = RenderToRect(gra, new Rectangle(0, 0, proposedSize.Width, int.MaxValue), false);
                    gra.Dispose();
                    bmp.Dispose();
                    return siz;
                }
                else
                {
                    return new Size(this.RenderWidth, this.RenderHeight);
                }
            }
        }
	
        /// <summary>
        /// Used to determine the size of text given a specific width restriction.  Calculates the height.
        /// </summary>
        /// <seealso cref="RenderTo(Graphics,Rectangle)">RenderTo</seealso>
        public Size GetRenderSize(int maxWidth)
        {
            Size s;
            // Measures with a Graphics for this window and disposes it even if measuring throws.
            Graphics gra = CreateGraphics();
            try
            {
                s = GetRenderSize(maxWidth, gra);
            }
            finally
            {
                gra.Dispose();
            }
            return s;
        }
	
        /// <summary>
        /// Used to determine the size of text given a specific width restriction.  Calculates the height.
        /// </summary>
        /// <seealso cref="RenderTo(Graphics,Rectangle)">RenderTo</seealso>
        public Size GetRenderSize(int maxWidth, Graphics graphicObj)
        {
            // Measures on a 1 by 1 bitmap set to the given Graphics' resolution, so font metrics
            // match that surface. The lines are left laid out at maxWidth, so the next paint at
            // another width lays them out again. An unparsed text gives Size.Empty.
            if (_text != null)
            {
                //
                // Generate all of the renderable TextFragments
                //

                Bitmap bmp = new Bitmap(1, 1);
                bmp.SetResolution(graphicObj.DpiX, graphicObj.DpiY);
                Graphics gra = Graphics.FromImage(bmp);
                
                if (lines != null)
                {
                    lines.Clear();
                }
                
                Size size = this.RenderToRect(gra, new Rectangle(0, 0, maxWidth, int.MaxValue), false);
                gra.Dispose();
                bmp.Dispose();
                return size;
            }
            return Size.Empty; // Nothing to do in this case
        }

        protected override void OnResize(System.EventArgs e)
        {
            // The lines are cleared before the base handler runs, so the repaint caused by the
            // resize lays out at the new size.
            if (lines != null) lines.Clear();
            base.OnResize(e);
        }

        /// <summary>
        /// This event is raised when a hyperlink was clicked on
        /// </summary>
        /// <seealso cref="OnLinkClicked" />
        [Description("Hyperlink Clicked"), Category("Action")]
        public event HyperlinkClickedEventHandler HyperlinkClicked;
        /// <summary>
        /// The sub-system calls this method when a mouseup event occurred over a hyperlink
        /// and the user has indicated it wants to receive such notifications via the HyperlinkClicked event
        /// </summary>
        /// <seealso cref="HyperlinkClicked" />
        protected virtual void OnLinkClicked(Hyperlink hl)
        {
            // Raises HyperlinkClicked with the clicked link when anyone is subscribed.
            if (HyperlinkClicked != null)
            {
                HyperlinkClicked(this, new HyperlinkClickedEventArgs(hl));
            }
        }
        protected override void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Raise link clicked event if there is a subscriber
            Hyperlink hl = GetHyperlinkUnderMouse(e);
            if (hl != null)
            {
                if (ab && hl.HRef.IndexOf("www.vendor.example") >= 0)
                {
                    Process.Start(hl.HRef);
                }
                else
                {
                    OnLinkClicked(hl);
                }
            }
        }

        /// <summary>
        /// Locates the hyperlink object under the mouse using the collection of rendered line/text fragments.
        /// </summary>
        ///	<param name="e">Mouse event info, position, etc.
        ///	</param>
        /// <returns>If found, the Hyperlink object that the mouse moused up over
        /// </returns>
        private Hyperlink GetHyperlinkUnderMouse(System.Windows.Forms.MouseEventArgs e)
        {
            TextFragment leftRightImage;
            // Only the first line whose vertical span contains the point, bottom edge included, is
            // searched for a linked fragment. After that, floating images are checked, and their
            // hyperlink is returned if they have one.
            if (lines != null)
            {
                foreach (LineDetails ld in lines)
                {
                    if ((e.Y >= ld.Top) && (e.Y <= (ld.Top + ld.Height)))
                    {
                        foreach (TextFragment tf in ld.fragments)
                        {
                            if (tf.Hyperlink != null)
                            {
                                if (tf.Bounds.Contains(e.X, e.Y))
                                {
                                    return tf.Hyperlink;
                                }
                            }
                        }
                        break;
                    }
                }
                leftRightImage = lines.LeftRightImageUnderMouse(e.X, e.Y);
                if (((leftRightImage != null) && (leftRightImage.Hyperlink != null)))
                {
                    return leftRightImage.Hyperlink;
                }
            }
            return null;
        }

        /// <summary>
        /// Cursor to be used when one or more mouse events are overrided and the mouse pointer already
        /// has the appropriate cursor.
        /// </summary>
        Cursor overrideCursor = null;
        Cursor backupCursor = null;
        /// <summary>
        /// StringFormat for GDI+ measurement in CharacterAtPos, created on first use.
        /// MeasureTrailingSpaces counts trailing spaces in the width, and NoClip prevents clipping.
        /// </summary>
        StringFormat strFormat = null;
        /// <summary>
        /// Fragment under the pointer at the last mouse move, used to raise enter and leave events.
        /// ProcessXHTML resets it because the fragments are replaced.
        /// </summary>
        TextFragment lastFragMouseOver = null;

        /// <summary>
        /// The assigment operator will cause the cursor to be changed immediately only if it was switched
        /// to the OverrideCaption previously.  If the cursor is currently set to a new cursor the new cursor
        /// won't take effect until the appropriate event occurs.
        /// </summary>
        private void AssignOverrideCursor(Cursor value)
        {
            // Setting a cursor saves the current one in backupCursor; assigning null restores it.
            // Repeating the same value does nothing, so the backup is not overwritten by the Hand
            // cursor itself.
            if (overrideCursor != value)
            {
                overrideCursor = value;
                if (value != null)
                {
                    backupCursor = this.Cursor;
                    this.Cursor = value;
                }
                else
                {
                    // assigned null, revert to the containing control's mouse pointer
                    this.Cursor = backupCursor;
                }
            }
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // Repaints so OnPaint draws or removes the focus rectangle.
            this.Invalidate();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            this.Invalidate();
        }

        /// <summary>
        /// Returns the largest prefix length, searching down from Length - 1, whose measured width
        /// is at most x. A zero or negative x gives -1. In GDI mode only point-sized fonts are
        /// measured, and other units return -1. For example, with x = 20, "Hell" at 24 px and "Hel"
        /// at 18 px, "Hello" gives 3.
        /// </summary>
        internal int CharacterAtPos(Graphics g, TextFragment tf, float x)
        {
            if (x <= 0) return -1;
            if (_useCompatibleTextRendering)
            {
                if (strFormat == null)
                {
                    strFormat = new StringFormat(StringFormat.GenericTypographic);
                    strFormat.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                }
                for (int i = tf.text.Length - 1; i >= 0; i--)
                {   // Loop backwards, don't break on last space--because it can be off by a pixel
                    SizeF strSz = g.MeasureString(tf.text.Substring(0, i), tf.font, int.MaxValue, strFormat);
                    if (strSz.Width  <= x)
                    {
                        // This will result in a hyphen after this character.  We want that, because we're splitting words,not just wrapping them.
                        return i;
                    }
                }
            }
            else if (tf.fontUnit == GraphicsUnit.Point)
            {
                // TextRenderer measures with a font sized in pixels, so a 10 pt fragment at 96 DPI
                // needs 10 / 72 * 96 = 13.33 px, and the font is regenerated only when that size
                // changed.
                float pixels = tf.fontSize / 72 * g.DpiY;
                if (pixels != tf.PixelSizeAssigned)
                {
                    tf.GenFontOfPixelSize(pixels);
                }
                for (int i = tf.text.Length - 1; i >= 0; i--)
                {   // Loop backwards, don't break on last space--because it can be off by a pixel
                    Size strSz = TextRenderer.MeasureText(g, tf.text.Substring(0, i), tf.font, new Size(0,0),textRenderFlags);
                    
                    if (strSz.Width  <= x)
                    {
                        // This will result in a hyphen after this character.  We want that, because we're splitting words,not just wrapping them.
                        return i;
                    }
                }
            }
            
            return -1;
        }

        /// <summary>
        /// True between BeginInit and EndInit; ProcessXHTML then only resets caches and skips
        /// parsing.
        /// </summary>
        bool initialising;
        public void BeginInit()
        {
            this.initialising = true;
        }
        public void EndInit()
        {
            this.initialising = false;
            // Parsing deferred during initialisation happens here, once, and only when some text
            // was set.
            if (this.htmlStr.Length != 0) ProcessXHTML();
        }
        /// <summary>
        /// Invokes the main processing function and clears away all rendered images
        /// </summary>
        private void ProcessXHTML()
        {
            // Order matters: the cached size is marked stale, the hovered fragment is forgotten,
            // and the lines and pending glow tasks are dropped before the old fragments are
            // replaced. During initialisation nothing else happens.
            renderX = -1;
            lastFragMouseOver = null;
            if (lines != null)
            {
                lines.Clear();
                if (this.blurQueue != null)
                {
                    this.blurQueue.PurgeTasks(this);
                }
            }
            if (this.initialising)
            {
                return;
            }
            ForceNewFragments(htmlStr);
            this.errors = _text.Errors;
            // Glow images are started in the background as soon as the fragments exist, so they
            // may be ready by the first paint, and the blur queue exists before any layout below.
            CreateBlurImages();
            // A self-sizing label that still has zero width or height is given 1 by 1 when there
            // are fragments. SetBoundsCore then replaces that with the rendered content size.
            if (AutoSize)
            {
                if (Width == 0)
                {
                    // Go from initialize component to some meaningful length
                    if (_text.TextFragments.Count > 0)
                    {
                        Size = new Size(1, 1);
                    }
                }
                else if (Height == 0)
                {
                    if (_text.TextFragments.Count > 0)
                    {
                        Size = new Size(1, 1);
                    }
                }
            }
            AdjustSize();
            Invalidate();
        }

        internal void ForceNewFragments(string srcText)
        {
            // The previous document is disposed before a new one is parsed with the current Font,
            // delimiters and default justification.
            if (_text != null)
            {
                _text.Dispose();
            }

            _text = new TortavioText(this, srcText, this.Font, wordWrapDelimiters.ToCharArray(), justification);
        }

        private TextFragment FindFragAtPoint(int x, int y)
        {
            // Unlike GetHyperlinkUnderMouse, this uses a half-open vertical range and searches
            // every matching line. Floating images are tried when no fragment matches.
            if (lines == null) return null;

            foreach (LineDetails ld in lines)
            {
                if ((y >= ld.Top) && (y < (ld.Top + ld.Height)))
                {
                    foreach (TextFragment tf in ld.fragments)
                    {
                        if (tf.Bounds.Contains(x, y))
                        {
                            return tf;
                        }
                    }
                }
            }
            return lines.LeftRightImageUnderMouse(x, y);
        }

        ToolTip hoverToolTip = new ToolTip();
        Point hoverMousePoint = new Point(0,0);

        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);
            // Hover handling is skipped unless HtmlBlockMouseHover has subscribers; the pointer
            // position is read from the screen and converted to client coordinates.
            if (HtmlBlockMouseHover == null)
            {
                return;
            }

            Point clientLoc = PointToClient(Control.MousePosition);
            TextFragment tfOver = FindFragAtPoint(clientLoc.X, clientLoc.Y);
            if (tfOver != null && HtmlBlockMouseHover != null)
            {
                // Hover has no click, so the synthesized arguments carry -1 clicks and a zero
                // wheel delta.
                MouseEventArgs mea = new MouseEventArgs(Control.MouseButtons, -1, clientLoc.X, clientLoc.Y, 0);
                HtmlBlockMouseEventArgs htmlEventArg = new HtmlBlockMouseEventArgs(tfOver.text, tfOver.Node, tfOver.Hyperlink, mea);
                HtmlBlockMouseHover(this, htmlEventArg);
            }
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control hides an active tooltip, announcing it through
            // HtmlBlockHideToolTip first. The last hovered fragment then gets a leave event with
            // -1 coordinates, and the cursor is restored if that fragment was a link.
            if (hoverToolTip != null)
            {
                if (hoverToolTip.Active)
                {
                    if (HtmlBlockHideToolTip != null)
                    {
                        HtmlBlockHideToolTip(this, null);
                    }
                }
                hoverToolTip.Active = false;
            }
            if (lastFragMouseOver != null)
            {
                MouseEventArgs e2 = new MouseEventArgs(Control.MouseButtons, -1, -1, -1, 0);
                OnTextFragmentMouseLeave(e2, lastFragMouseOver);
                if (lastFragMouseOver.Hyperlink != null)
                {
                    AssignOverrideCursor(null);
                }
                lastFragMouseOver = null;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            bool hasToolTip = false;
            base.OnMouseMove(e);
            TextFragment tfUnderMouse = FindFragAtPoint(e.X, e.Y);
            // Work happens only when the pointer moves to a different fragment or off all
            // fragments. The previous fragment gets a leave event, and its tooltip stays only when
            // the new fragment has an equal ToolTip value.
            if (tfUnderMouse != lastFragMouseOver)
            {	//current fragment is not the last
                if (lastFragMouseOver != null)
                {
                    if (tfUnderMouse != null && tfUnderMouse.ToolTip != null && lastFragMouseOver.ToolTip != null &&
                        lastFragMouseOver.ToolTip == tfUnderMouse.ToolTip)	//< no new tooltip
                    {
                        hasToolTip = true;
                    }
                    else
                    {
                        if (hoverToolTip.Active)
                        {
                            if (HtmlBlockHideToolTip != null)
                            {
                                HtmlBlockHideToolTip(this, null);
                            }
                        }
                        hoverToolTip.Active = false;
                    }
                    // Resetting the mouse tracking lets MouseHover fire again for the newly
                    // entered fragment.
                    ResetMouseEventArgs();
                    OnTextFragmentMouseLeave(e, lastFragMouseOver);
                    if(lastFragMouseOver.Hyperlink != null)
                    {
                        AssignOverrideCursor(null);
                    }
                }
                if (tfUnderMouse != null)
                {
                    if (tfUnderMouse.ToolTip == null)
                    {
                        if (hoverToolTip.Active)
                        {
                            if (HtmlBlockHideToolTip != null)
                            {
                                HtmlBlockHideToolTip(this, null);
                            }
                        }
                        hoverToolTip.Active = false;
                    }
                    else if (!hasToolTip)
                    {
                        // A subscriber to HtmlBlockShowToolTip can change the text or set Handled
                        // to show its own tooltip. Without a subscriber, the fragment's ToolTip is
                        // shown by the built-in ToolTip.
                        if (HtmlBlockShowToolTip != null)
                        {
                            HtmlBlockToolTipArgs htbta = new HtmlBlockToolTipArgs(tfUnderMouse.ToolTip, new Point(e.X, e.Y), tfUnderMouse.Node);
                            HtmlBlockShowToolTip(this, htbta);
                            if (!htbta.Handled)
                            {
                                hoverToolTip.SetToolTip(this, htbta.ToolTip);
                                hoverToolTip.Active = true;
                            }
                        }
                        else
                        {
                            hoverToolTip.SetToolTip(this, tfUnderMouse.ToolTip);
                            hoverToolTip.Active = true;
                        }
                    }
                    ResetMouseEventArgs();
                    OnTextFragmentMouseEnter(e, tfUnderMouse);
                    if (tfUnderMouse.Hyperlink != null)
                    {
                        AssignOverrideCursor(Cursors.Hand);
                    }
                }
                lastFragMouseOver = tfUnderMouse;
            }
            // Move events are raised on every move over a fragment, after any leave and enter
            // events for this move.
            if (tfUnderMouse != null)
            {
                OnTextFragmentMouseMove(e, tfUnderMouse);
            }
        }

        /// <summary>
        /// Fires when the HTML parser encounters an IMG tag
        /// </summary>
        [Description("HTML Parser encountered a IMG tag"), Category("HTML Parser")]
        public event ParseImgTagEventHandler ParseImgTag;
        public delegate void ParseImgTagEventHandler(object sender, ParseImgTagEventArgs e);

        internal void OnParseImgTag(ref ParseImgTagEventArgs args)
        {
            // Handlers receive the same argument object that the caller passed by reference, so
            // changes made by handlers are visible to the parser.
            if (this.ParseImgTag != null)
            {
                this.ParseImgTag(this, args);
            }
        }

        /// <summary>
        /// Fires when the rendering engine is about to draw an image
        /// </summary>
        [Description("HTML Rendering Engine is about to draw an image"), Category("Appearance")]
        public event PaintImageEventHandler PaintImage;
        public delegate void PaintImageEventHandler(object sender, PaintImageEventArgs e);
        internal bool OnPaintImage(PaintImageEventArgs args)
        {
            // Returns the handlers' Handled flag, and false when nobody is subscribed.
            if (this.PaintImage != null)
            {
                this.PaintImage(this, args);
                return args.Handled;
            }
            return false;
        }

        /// <summary>
        /// The HtmlBlockMouse events are raised when the mouse moves over a rendered html text fragment.
        /// </summary>
        public delegate void HtmlBlockMouseEventHandler(object sender, HtmlBlockMouseEventArgs e);

        /// <summary>
        /// The HtmlBlockToolTip events are raised when the mouse hovers over an html text fragment
        /// </summary>
        public delegate void HtmlBlockShowToolTipHandler(object sender, HtmlBlockToolTipArgs e);

        /// <summary>
        /// Occurs when the mouse pointer enters the bounds of an HTML block
        /// </summary>
        [Description("Occurs when the mouse pointer enters the bounds of an HTML block"), Category("Mouse")]
        public event HtmlBlockMouseEventHandler HtmlBlockMouseEnter;

        /// <summary>
        /// Occurs when the mouse pointer leaves the bounds of an HTML block
        /// </summary>
        [Description("Occurs when the mouse pointer leaves the bounds of an HTML block"), Category("Mouse")]
        public event HtmlBlockMouseEventHandler HtmlBlockMouseLeave;

        /// <summary>
        /// Occurs when the mouse pointer moves while within the bounds of an HTML block
        /// </summary>
        [Description("Occurs when the mouse pointer moves while within the bounds of an HTML block"), Category("Mouse")]
        public event HtmlBlockMouseEventHandler HtmlBlockMouseMove;

        /// <summary>
        /// Occurs when the mouse pointer remains stationary over an HTML block for an amount of time
        /// </summary>
        [Description("Occurs when the mouse pointer remains stationary over an HTML block for an amount of time"), Category("Mouse")]
        public event HtmlBlockMouseEventHandler HtmlBlockMouseHover;

        /// <summary>
        /// Occurs when the mouse hovers over an HTML block which has a ToolTip assigned using the 'title' attribute 
        /// </summary>
        [Description("Occurs when the mouse hovers over an HTML block which has a ToolTip assigned using the 'title' attribute"), Category("ToolTip")]
        public event HtmlBlockShowToolTipHandler HtmlBlockShowToolTip;

        /// <summary>
        /// Occurs when the previoulsy displayed ToolTip is to be hidden
        /// </summary>
        [Description("Occurs when the previoulsy displayed ToolTip is to be hidden"), Category("ToolTip")]
        public event EventHandler HtmlBlockHideToolTip;

        /// <summary>
        /// Called when the mouse enters the bounds of a text fragment
        /// </summary>
        private void OnTextFragmentMouseEnter(MouseEventArgs e, TextFragment tf)
        {
            // Each handler receives the fragment's text, node, hyperlink and the triggering mouse
            // arguments.
            if (HtmlBlockMouseEnter != null)
            {
                HtmlBlockMouseEventArgs ttea = new HtmlBlockMouseEventArgs(tf.text, tf.Node, tf.Hyperlink, e);
                HtmlBlockMouseEnter(this, ttea);
            }
        }

        /// <summary>
        /// Called when the mouse leaves the bounds of a text fragment
        /// </summary>
        private void OnTextFragmentMouseLeave(MouseEventArgs e, TextFragment tf)
        {
            if (HtmlBlockMouseLeave != null)
            {
                HtmlBlockMouseEventArgs ttea = new HtmlBlockMouseEventArgs(tf.text, tf.Node, tf.Hyperlink, e);
                HtmlBlockMouseLeave(this, ttea);
            }
        }

        /// <summary>
        /// Called when the mouse pointer moves while over a text fragment
        /// </summary>
        private void OnTextFragmentMouseMove(MouseEventArgs e, TextFragment tf)
        {
            if (HtmlBlockMouseMove != null)
            {
                HtmlBlockMouseEventArgs ttea = new HtmlBlockMouseEventArgs(tf.text, tf.Node, tf.Hyperlink, e);
                HtmlBlockMouseMove(this, ttea);
            }
        }

        /// <summary>
        /// Retrieve the information for a rendered Html block at a given coordinate
        /// </summary>
        public HtmlBlockMouseEventArgs GetHtmlBlockAtPosition(int x, int y)
        {
            // Uses the Bounds from the last render, so before any render or outside all fragments
            // it returns null. The mouse arguments in the result are null.
            TextFragment tf = FindFragAtPoint(x, y);
            if (tf == null) return null;
            return new HtmlBlockMouseEventArgs(tf.text, tf.Node, tf.Hyperlink, null);
        }
	
        /// <summary>
        /// For each TextFragment with an active Blur object, create the blurred image beginning its task
        /// this will render all images in the background using the shared blur queue instance.
        /// </summary>
        private void CreateBlurImages()
        {
            Graphics gra = null;
            Bitmap bmp = null;
            // Glow work queued for the old fragments is purged before new tasks start, so stale
            // images are not computed.
            if (this.blurQueue != null) this.blurQueue.PurgeTasks(this);
            foreach (TextFragment tf in _text.TextFragments)
            {
                // Only text fragments with a Glow and visible text get a glow image; images,
                // spaces and carriage returns are skipped.
                if (tf.ImgIsNull() && (tf.Glow != null) && (tf.text.Length > 0) && (tf.text != " ") && (tf.text != "\r"))
                {
                    if (this.blurQueue == null) this.blurQueue = BlurTaskQueue.Instance;

                    // Glows are computed at screen DPI with the control's hint and rendering
                    // engine; RenderToRect later starts glows again at the target DPI only for
                    // fragments it splits or creates.
                    tf.Glow.Hinting = this.TextRenderingHint;			
                    tf.Glow.DPIy = SafeNativeMethods.ScreenDPI;
                    tf.Glow.DPIx = tf.Glow.DPIy;
                    tf.Glow.GDIplus = _useCompatibleTextRendering;
                    // Fragments not yet measured are measured on one shared 1 by 1 bitmap at
                    // screen DPI, created on first need and disposed after the loop.
                    if (tf.Metrics.lineSpacingPixels==0)
                    {
                        if (gra==null)
                        {
                            bmp = new Bitmap(1, 1, PixelFormat.Format32bppArgb);
                            bmp.SetResolution(tf.Glow.DPIx, tf.Glow.DPIy);
                            gra = Graphics.FromImage(bmp);
                        }
                        tf.GetFontMetrics(gra, _useCompatibleTextRendering);
                        tf.RenderWidth = tf.MeasureDisplayStringWidthF(gra, _useCompatibleTextRendering, tf.Glow.DPIx);
                    }

                    // Each task gets a new unsignalled event.
                    tf.Glow.ThreadComplete = new ManualResetEvent(false);
                    tf.Glow.StartBlurCalc(this.blurQueue, tf, tf.Glow.DPIx, tf.Glow.DPIy);
                }
            }
            if (gra != null)
            {
                gra.Dispose();
                bmp.Dispose();
            }
        }
	
        /// <summary>
        /// Discard all rendered elements and trigger a repaint event.
        /// </summary>
        internal void ClearAndInvalidate()
        {
            // Does nothing when no layout exists yet, not even a repaint.
            if (lines != null)
            {
                lines.Clear();
                Invalidate();
            }
        }


        /// <summary>
        /// Shared by drawing in RenderTextFragment and measuring in CharacterAtPos so widths agree.
        /// SingleLine because wrapping is done here, NoPrefix so an ampersand stays literal,
        /// NoPadding to drop GDI's side padding, and Preserve flags so padding clips and translate
        /// transforms apply.
        /// </summary>
        internal static TextFormatFlags textRenderFlags =
            TextFormatFlags.ExternalLeading |
            TextFormatFlags.NoClipping |
            TextFormatFlags.NoPrefix |
            TextFormatFlags.SingleLine |
            TextFormatFlags.PreserveGraphicsClipping |
            TextFormatFlags.PreserveGraphicsTranslateTransform |
            TextFormatFlags.NoPadding;
    }
}
