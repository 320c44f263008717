/*
 * Each test sets markup on an HTMLLabel, renders it into a white 500 by 300 bitmap through
 * PribetraWinDraw, and checks pixels inside the bounds of laid-out fragments found by their exact
 * text. Fragments are read from the label's lines, so a test must render or lay out the label
 * before asking for bounds. MouseLabel calls the protected mouse handlers directly, so link
 * clicks, block entry and tool tips are tested without moving a real mouse. Colour checks use
 * loose channel thresholds because anti-aliased edges blend with the white background.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Pribetra.Win;
using Pribetra.Win.Gradient;
using Xunit;

// The jobs of the HTML label, used as a program uses it: markup in, pixels, sizes and events out.
public class PribetraWinLabelTests
{
    [Fact]
    public void RenderDrawsColourUnderlineLinkAndBackground()
    {
        using (HTMLLabel label = new HTMLLabel())
        {
            label.Text = "plain <font color=\"#FF0000\">red</font> <u>under</u> <a href=\"http://a/\">link</a> <font bgcolor=\"#00FF00\">back</font> <s>gone</s> <font color=\"#00F\">blue</font>";
            using (Bitmap bmp = PribetraWinDraw.Render(label))
            {
                // Red is looked for only inside each fragment's bounds; the zero count for "plain"
                // shows that the colour ends with its font tag and does not reach the text before
                // it.
                Assert.True(PribetraWinDraw.Count(bmp, PribetraWinDraw.Bounds(label, "red"), c => c.R > 200 && c.G < 90 && c.B < 90) > 5);
                Assert.Equal(0, PribetraWinDraw.Count(bmp, PribetraWinDraw.Bounds(label, "plain"), c => c.R > 200 && c.G < 90 && c.B < 90));
                // HasLine looks for a dark row spanning the whole fragment, so it finds the
                // underline of "under", the strike-through of "gone" and the link's underline
                // alike, while the letters of "plain" leave gaps in every row.
                Assert.True(PribetraWinDraw.HasLine(bmp, PribetraWinDraw.Bounds(label, "under")));
                Assert.False(PribetraWinDraw.HasLine(bmp, PribetraWinDraw.Bounds(label, "plain")));
                Assert.True(PribetraWinDraw.HasLine(bmp, PribetraWinDraw.Bounds(label, "gone")));
                // The link text is expected to be drawn blue as well as underlined.
                Assert.True(PribetraWinDraw.Count(bmp, PribetraWinDraw.Bounds(label, "link"), c => c.B > 200 && c.R < 90 && c.G < 90) > 5);
                Assert.True(PribetraWinDraw.HasLine(bmp, PribetraWinDraw.Bounds(label, "link")));
                // "#RGB" is short for "#RRGGBB".
                Assert.True(PribetraWinDraw.Count(bmp, PribetraWinDraw.Bounds(label, "blue"), c => c.B > 200 && c.R < 90 && c.G < 90) > 5);
                RectangleF back = PribetraWinDraw.Bounds(label, "back");
                // Lime must fill more than half of the fragment's box, so bgcolor paints behind
                // the whole fragment and not only under the glyph strokes.
                Assert.True(PribetraWinDraw.Count(bmp, back, c => c.ToArgb() == Color.Lime.ToArgb()) > back.Width * back.Height / 2);
            }
        }
    }

    [Fact]
    public void RenderDrawsImagesFromFileAndResource()
    {
        // The same folder under the temp path is reused between runs; CreateDirectory does nothing
        // when it already exists.
        string folder = Path.Combine(Path.GetTempPath(), "PribetraWinTests");
        Directory.CreateDirectory(folder);
        using (Bitmap lime = new Bitmap(12, 12))
        {
            // The image is saved at 96 DPI, and the bounds check below expects its 12 by 12 pixel
            // size.
            lime.SetResolution(96f, 96f);
            using (Graphics g = Graphics.FromImage(lime))
            {
                g.Clear(Color.Lime);
            }
            lime.Save(Path.Combine(folder, "lime.png"));
        }
        string saved = Directory.GetCurrentDirectory();
        using (HTMLLabel label = new HTMLLabel())
        {
            // File names are taken relative to the current folder.
            Directory.SetCurrentDirectory(folder);
            try
            {
                // Images are loaded while Text is parsed, so the current folder only has to change
                // around this assignment; the finally block restores it even if parsing throws.
                label.Text = "<img src=\"lime.png\"/> and <img src=\"resource:Tests.dll.PribetraWinPicture.png\"/>";
            }
            finally
            {
                Directory.SetCurrentDirectory(saved);
            }
            using (Bitmap bmp = PribetraWinDraw.Render(label))
            {
                List<TextFragment> images = PribetraWinDraw.Fragments(label).FindAll(tf => tf.HTMLImg != null);
                Assert.Equal(2, images.Count);
                // The file image keeps its pixel size, and at least 100 of its 144 pixels must
                // still be lime after rendering.
                Assert.Equal(new SizeF(12, 12), images[0].Bounds.Size);
                Assert.True(PribetraWinDraw.Count(bmp, images[0].Bounds, c => c.ToArgb() == Color.Lime.ToArgb()) >= 100);
                // The resource picture is expected to be 32 pixels wide and mostly blue.
                Assert.Equal(32f, images[1].Bounds.Width);
                Assert.True(PribetraWinDraw.Count(bmp, images[1].Bounds, c => c.B > 150 && c.R < 80) > 200);
            }
        }
    }

    [Fact]
    public void RenderDrawsGlowAroundTextOnlyWhenBlurIsEnabled()
    {
        // Each pass builds a fresh form and label, so the only difference between the two passes
        // is whether the glow is enabled.
        foreach (bool enabled in new bool[] { true, false })
        {
            using (Form form = new Form())
            using (HTMLLabel label = new HTMLLabel())
            {
                form.Controls.Add(label);
                label.Font = new Font(FontFamily.GenericSansSerif, 14f, FontStyle.Bold);
                label.Blur = new Blur(enabled, Color.Yellow, 4, 0, 0);
                // List markers glow too, and are laid out as soon as the form sizes the label.
                label.Text = "HHHH<ul><li>item</li></ul>";
                // Drawing at (10, 10) leaves room to the left of the text, so a glow there still
                // lands inside the bitmap.
                using (Bitmap bmp = PribetraWinDraw.Render(label, new Point(10, 10)))
                {
                    RectangleF text = PribetraWinDraw.Bounds(label, "HHHH");
                    // A band just left of the first stroke, outside the text.
                    RectangleF left = new RectangleF(text.Left - 3, text.Top, 4, text.Height);
                    // Requiring B below 235 excludes the white background, whose channels are all
                    // 255, so only yellow-tinted pixels count.
                    int yellow = PribetraWinDraw.Count(bmp, left, c => c.R > 200 && c.G > 200 && c.B < 235);
                    Assert.Equal(enabled, yellow > 0);
                    // No dark pixel in the band means it misses the glyph strokes, so any yellow
                    // found there is glow and not text.
                    Assert.Equal(0, PribetraWinDraw.Count(bmp, left, c => c.R < 100));
                }
            }
        }
    }

    [Fact]
    public void AutoSizeTakesTheSizeOfTheText()
    {
        using (Form form = new Form())
        using (HTMLLabel label = new HTMLLabel())
        {
            // On a form, AutoSize resizes the label as Text changes, and Size is read right after
            // each assignment.
            form.Controls.Add(label);
            label.Text = "short";
            Size small = label.Size;
            label.Text = "a <b>longer</b> text<br/>on two lines";
            Size size = label.Size;
            Assert.True(size.Width > small.Width && size.Height > small.Height);
            // Every route must give the same size: measuring with no width limit, the preferred
            // width and height, and the size RenderTo returns.
            Assert.Equal(size, label.GetRenderSize(int.MaxValue));
            Assert.Equal(size.Width, label.PreferredWidth);
            Assert.Equal(size.Height, label.PreferredHeight);
            using (Bitmap bmp = new Bitmap(300, 100))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                Assert.Equal(size, label.RenderTo(g, new Point(0, 0)));
            }
        }
    }

    [Fact]
    public void RenderToDrawsIntoTheRectangleOfAnyGraphicsAndReturnsTheSize()
    {
        using (HTMLLabel label = new HTMLLabel())
        {
            label.Text = "<b>Printed</b> text";
            Size atOrigin;
            using (Bitmap bmp = new Bitmap(200, 100))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Rendering at a point sets no width limit, which gives the one-line height to
                // compare against.
                atOrigin = label.RenderTo(g, new Point(0, 0));
            }
            using (Bitmap bmp = new Bitmap(200, 100))
            {
                Size size;
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    // Given a rectangle, the text is laid out within its 60 pixel width and drawn
                    // at offset (50, 30).
                    size = label.RenderTo(g, new Rectangle(50, 30, 60, 60));
                }
                // Too narrow for one line: the words wrap and everything stays inside.
                Assert.True(size.Width <= 60 && size.Height > atOrigin.Height);
                Rectangle rect = new Rectangle(50, 30, 60, 60);
                Assert.True(PribetraWinDraw.Count(bmp, rect, c => c.R < 100) > 20);
                // The dark-pixel count over the whole bitmap must equal the count inside the
                // rectangle, which shows nothing is drawn outside it.
                Assert.Equal(PribetraWinDraw.Count(bmp, new Rectangle(0, 0, 200, 100), c => c.R < 100), PribetraWinDraw.Count(bmp, rect, c => c.R < 100));
            }
        }
    }

    [Fact]
    public void BadMarkupIsReportedInErrors()
    {
        using (HTMLLabel label = new HTMLLabel())
        {
            // Crossed closing tags stop the document tree from being built. Each Text assignment
            // replaces the errors of the one before, as the empty list at the end shows.
            label.Text = "<b>bold <i>crossed</b></i>";
            Assert.False(label.IsValidHTML());
            Assert.Contains("Error creating DOM", (string)label.Errors[0]);
            // An unknown colour name is well-formed markup but is still reported, with its own
            // message.
            label.Text = "<font color=\"nosuchcolour\">x</font>";
            Assert.False(label.IsValidHTML());
            Assert.Contains("Invalid color", (string)label.Errors[0]);
            label.Text = "<b>bold <i>nested</i></b>";
            Assert.True(label.IsValidHTML());
            Assert.Empty(label.Errors);
        }
    }

    [Fact]
    public void MouseEventsReportTheLinkAndTheBlockUnderTheMouse()
    {
        using (MouseLabel label = new MouseLabel())
        {
            List<string> clicked = new List<string>();
            List<string> entered = new List<string>();
            List<string> tips = new List<string>();
            label.HyperlinkClicked += (s, e) => clicked.Add(e.Hyperlink.HRef);
            label.HtmlBlockMouseEnter += (s, e) => entered.Add(e.Text + "|" + (e.Hyperlink == null ? "" : e.Hyperlink.HRef));
            label.HtmlBlockShowToolTip += (s, e) => tips.Add(e.ToolTip);
            label.Text = "plain <a href=\"http://one/\">first link</a> <font title=\"a tip\">titled</font>";
            // Rendering lays out the fragments that Centre needs; the bitmap itself is not
            // inspected.
            PribetraWinDraw.Render(label).Dispose();

            PointF link = PribetraWinDraw.Centre(label, "link");
            PointF plain = PribetraWinDraw.Centre(label, "plain");
            // A mouse-up over plain text raises no click; over the link it reports the href
            // exactly once.
            label.Up(plain);
            Assert.Empty(clicked);
            label.Up(link);
            Assert.Equal(new string[] { "http://one/" }, clicked);

            // Each move into a new block reports that block's text and href, and only the block
            // with a title attribute raises a tool-tip event.
            label.MoveMouseTo(link);
            label.MoveMouseTo(PribetraWinDraw.Centre(label, "titled"));
            Assert.Equal(new string[] { "link|http://one/", "titled|" }, entered);
            Assert.Equal(new string[] { "a tip" }, tips);
            // GetHtmlBlockAtPosition finds the same link block from integer coordinates, without
            // any mouse event.
            Assert.Equal("http://one/", label.GetHtmlBlockAtPosition((int)link.X, (int)link.Y).Hyperlink.HRef);
        }
    }

    [Fact]
    public void TheProgramCanSupplyAndPaintImages()
    {
        using (HTMLLabel label = new HTMLLabel())
        {
            List<string> sources = new List<string>();
            // ParseImgTag fires once per img tag, in source order, while Text is parsed. The image
            // set on the event is drawn in place of loading Source.
            label.ParseImgTag += (s, e) =>
            {
                sources.Add(e.Source);
                Bitmap red = new Bitmap(10, 10);
                red.SetResolution(96f, 96f);
                using (Graphics g = Graphics.FromImage(red))
                {
                    g.Clear(Color.Red);
                }
                e.Image = red;
            };
            // Setting Handled after filling the destination keeps the label's own drawing of this
            // image from running, so its box ends up all blue instead of showing the red bitmap
            // supplied for it.
            label.PaintImage += (s, e) =>
            {
                if (e.FileName == "painted")
                {
                    e.Graphics.FillRectangle(Brushes.Blue, e.Destination);
                    e.Handled = true;
                }
            };
            label.Text = "<img src=\"supplied\"/> <img src=\"painted\"/>";
            Assert.Equal(new string[] { "supplied", "painted" }, sources);
            using (Bitmap bmp = PribetraWinDraw.Render(label))
            {
                List<TextFragment> images = PribetraWinDraw.Fragments(label).FindAll(tf => tf.HTMLImg != null);
                // Exactly 100 pixels of each colour means each image covers a whole-pixel 10 by 10
                // box.
                Assert.Equal(100, PribetraWinDraw.Count(bmp, images[0].Bounds, c => c.ToArgb() == Color.Red.ToArgb()));
                Assert.Equal(100, PribetraWinDraw.Count(bmp, images[1].Bounds, c => c.ToArgb() == Color.Blue.ToArgb()));
            }
        }
    }

    [Fact]
    public void ForegroundFillPaintsTextWithTheGradient()
    {
        using (HTMLLabel label = new HTMLLabel())
        {
            label.Font = new Font(FontFamily.GenericSansSerif, 20f, FontStyle.Bold);
            label.ForeColor = Color.Red;
            // With ForeColor red and a blue GradientFill, the left quarter of the text must show
            // red and no blue, and the right quarter blue and no red.
            label.ForegroundFill = new GradientFill(Color.Blue, 0f);
            label.Text = "MMMMMMMMMM";
            using (Bitmap bmp = PribetraWinDraw.Render(label))
            {
                RectangleF text = PribetraWinDraw.Bounds(label, "MMMMMMMMMM");
                RectangleF left = new RectangleF(text.Left, text.Top, text.Width / 4, text.Height);
                RectangleF right = new RectangleF(text.Right - text.Width / 4, text.Top, text.Width / 4, text.Height);
                Assert.True(PribetraWinDraw.Count(bmp, left, c => c.R > 150 && c.B < 100) > 20);
                Assert.Equal(0, PribetraWinDraw.Count(bmp, left, c => c.B > 150 && c.R < 100));
                Assert.True(PribetraWinDraw.Count(bmp, right, c => c.B > 150 && c.R < 100) > 20);
                Assert.Equal(0, PribetraWinDraw.Count(bmp, right, c => c.R > 150 && c.B < 100));
            }
        }
    }

    /// <summary>
    /// A label a test can send mouse events to, as the window system does.
    /// </summary>
    private class MouseLabel : HTMLLabel
    {
        /// <summary>
        /// Sends a left-button release with a click count of one; the point is truncated to
        /// integers.
        /// </summary>
        internal void Up(PointF p)
        {
            OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, (int)p.X, (int)p.Y, 0));
        }

        internal void MoveMouseTo(PointF p)
        {
            // Moves carry no button, as hovering does.
            OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, (int)p.X, (int)p.Y, 0));
        }
    }
}

/// <summary>
/// Drawing a label into a bitmap and looking at the result.
/// </summary>
internal static class PribetraWinDraw
{
    internal static Bitmap Render(HTMLLabel label)
    {
        return Render(label, Point.Empty);
    }

    /// <summary>
    /// Draws on a white 500 by 300 bitmap so colour checks can tell ink from background; the caller
    /// owns and disposes the returned bitmap.
    /// </summary>
    internal static Bitmap Render(HTMLLabel label, Point at)
    {
        Bitmap bmp = new Bitmap(500, 300);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.White);
            label.RenderTo(g, at);
        }
        return bmp;
    }

    /// <summary>
    /// The laid-out fragments, line by line.
    /// </summary>
    internal static List<TextFragment> Fragments(HTMLLabel label)
    {
        List<TextFragment> all = new List<TextFragment>();
        // Adding the lines in order keeps the fragments in reading order, so Find in Bounds picks
        // the first match on the page.
        foreach (LineDetails line in label.lines)
        {
            all.AddRange(line.fragments);
        }
        return all;
    }

    internal static RectangleF Bounds(HTMLLabel label, string text)
    {
        // Matches the whole fragment text, so a single word such as "link" inside "first link" is
        // found only because each word is its own fragment; for a repeated word, the first one
        // wins.
        return Fragments(label).Find(tf => tf.text == text).Bounds;
    }

    internal static PointF Centre(HTMLLabel label, string text)
    {
        RectangleF r = Bounds(label, text);
        return new PointF(r.X + r.Width / 2, r.Y + r.Height / 2);
    }

    internal static int Count(Bitmap bmp, RectangleF area, Func<Color, bool> match)
    {
        int count = 0;
        // Left and top are truncated, right and bottom rounded up, and all four edges clamped to
        // the bitmap. For a rectangle at (2.5, 3.2) of size 4 by 2, the code reads columns 2 to 6
        // and rows 3 to 5, which is 15 pixels.
        for (int y = Math.Max(0, (int)area.Top); y < Math.Min(bmp.Height, (int)Math.Ceiling(area.Bottom)); y++)
        {
            for (int x = Math.Max(0, (int)area.Left); x < Math.Min(bmp.Width, (int)Math.Ceiling(area.Right)); x++)
            {
                if (match(bmp.GetPixel(x, y)))
                {
                    count++;
                }
            }
        }
        return count;
    }

    /// <summary>
    /// True when some row inside the area is drawn all the way across, as an underline is.
    /// </summary>
    internal static bool HasLine(Bitmap bmp, RectangleF area)
    {
        // The scan goes two rows past the bottom, since an underline may sit just below the
        // fragment's box.
        for (int y = (int)area.Top; y < (int)Math.Ceiling(area.Bottom) + 2; y++)
        {
            // Each row drops one pixel at each end, where anti-aliasing can leave lighter pixels.
            RectangleF row = new RectangleF(area.Left + 1, y, area.Width - 2, 1);
            // A pixel counts as ink when its channels sum below 500 out of 765, and the row is a
            // line when ink covers at least its truncated width.
            if (Count(bmp, row, c => c.R + c.G + c.B < 500) >= (int)row.Width)
            {
                return true;
            }
        }
        return false;
    }
}
