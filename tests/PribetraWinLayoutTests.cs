/*
 * Lays an HTMLLabel out in a fixed box through RenderTo, then reads the resulting lines and
 * fragments to check wrapping, alignment, list markers, baselines, tab stops and ellipsis
 * truncation by position and width. LayOut turns AutoSize off first so the box keeps the size
 * given. It also returns the Graphics it drew with, so tests can measure fragment widths, and each
 * caller disposes that Graphics. Positions are compared after subtracting 2, the horizontal offset
 * at which these layouts start text. The last test drives the shared BlurTaskQueue and
 * GaussianBlur directly, checking that glow jobs finish and how far coverage spreads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading;
using Pribetra.Win;
using Xunit;

// The layout rules the label's jobs rest on, and the queue that computes glows.
public class PribetraWinLayoutTests
{
    /// <summary>
    /// Lays the label out in a box of the given size, as a paint of a fixed-size label does.
    /// </summary>
    private static Graphics LayOut(HTMLLabel label, int width, int height, Bitmap bmp)
    {
        // With AutoSize on, the Size set next could be replaced by the size of the text.
        label.AutoSize = false;
        label.Size = new Size(width, height);
        Graphics g = Graphics.FromImage(bmp);
        // Rendering into the rectangle is what fills label.lines; the bitmap only provides a
        // drawing surface.
        label.RenderTo(g, new Rectangle(0, 0, width, height));
        return g;
    }

    private static List<LineDetails> Lines(HTMLLabel label)
    {
        // Copies the lines into a list so tests can index them and run queries over them.
        return label.lines.Cast<LineDetails>().ToList();
    }

    private static string Words(IEnumerable<TextFragment> fragments)
    {
        return string.Join("", fragments.Select(tf => tf.text).ToArray());
    }

    [Fact]
    public void WordsWrapWithinTheWidthAndLongWordsSplitOnlyWhenAllowed()
    {
        const string text = "one two three four five six seven eight nine ten eleven twelve";
        using (HTMLLabel label = new HTMLLabel())
        using (Bitmap bmp = new Bitmap(200, 200))
        {
            label.Text = text;
            using (Graphics g = LayOut(label, 100, 200, bmp))
            {
                List<LineDetails> lines = Lines(label);
                // At 100 pixels the twelve words need more than two lines, and no line may exceed
                // its MaxWidth or begin with a space fragment.
                Assert.True(lines.Count > 2);
                Assert.All(lines, ld => Assert.True(ld.width <= ld.MaxWidth && ld.fragments[0].text != " "));
                // Ignoring spaces, the words come back whole and in order, and the number of
                // non-space fragments equals the 12 words, so no word was split.
                Assert.Equal(text.Replace(" ", ""), Words(lines.SelectMany(ld => ld.fragments)).Replace(" ", ""));
                Assert.Equal(text.Split(' ').Length, lines.SelectMany(ld => ld.fragments).Count(tf => tf.text != " "));
            }

            // With WrapWordsOnly off, a word wider than 60 pixels is broken across lines, and
            // joining the pieces gives back the word unchanged.
            label.WrapWordsOnly = false;
            label.Text = "Supercalifragilisticexpialidocious";
            using (Graphics g = LayOut(label, 60, 200, bmp))
            {
                List<LineDetails> lines = Lines(label);
                Assert.True(lines.Count > 2);
                Assert.All(lines, ld => Assert.True(ld.width <= ld.MaxWidth));
                Assert.Equal("Supercalifragilisticexpialidocious", Words(lines.SelectMany(ld => ld.fragments)));
            }

            // Preformatted text keeps its lines, the last one too when a break ends it.
            label.Text = "<xmp>one two\r\nthree\r\n</xmp>";
            using (Graphics g = LayOut(label, 200, 200, bmp))
            {
                // The trailing CRLF produces a third, empty line.
                Assert.Equal(new string[] { "one two", "three", "" }, Lines(label).Select(ld => Words(ld.fragments)).ToArray());
            }
        }
    }

    [Fact]
    public void JustifiedLinesReachTheRightEdgeExceptTheLast()
    {
        using (HTMLLabel label = new HTMLLabel())
        using (Bitmap bmp = new Bitmap(300, 300))
        {
            label.Text = "<p align=\"justify\">Justified text stretches the spaces of every wrapped line so both edges are straight.</p>" +
                "<p align=\"right\">right</p><p align=\"center\">centre</p>";
            using (Graphics g = LayOut(label, 150, 300, bmp))
            {
                // Lines that are empty or start with a space fragment are left out, so every line
                // checked below holds text.
                List<LineDetails> lines = Lines(label).Where(ld => ld.fragments.Count > 0 && ld.fragments[0].text != " ").ToList();
                Func<LineDetails, float> rightEdge = ld => ld.fragments.Last().Left + ld.fragments.Last().GetRenderWidth(g);
                // Text starts at x = 2, so a full line ends at 2 plus MaxWidth.
                float edge = 2 + lines[0].MaxWidth;
                List<LineDetails> justified = lines.Where(ld => ld.fragments[0].Justification == TextJustification.Justify).ToList();
                Assert.True(justified.Count > 2);
                // Every justified line but the last must end within a pixel of the edge; the last
                // keeps natural spacing and must stop more than 10 pixels short.
                Assert.All(justified.Take(justified.Count - 1), ld => Assert.InRange(rightEdge(ld), edge - 1, edge + 1));
                Assert.True(rightEdge(justified.Last()) < edge - 10);

                LineDetails right = lines.Single(ld => ld.fragments[0].text == "right");
                Assert.InRange(rightEdge(right), edge - 1, edge + 1);
                LineDetails centre = lines.Single(ld => ld.fragments[0].text == "centre");
                // A centred line has equal gaps: the space before it (Left minus 2) must match the
                // space after it (edge minus its right end) within 1.5 pixels.
                Assert.InRange(centre.fragments[0].Left - 2 - (edge - rightEdge(centre)), -1.5f, 1.5f);
            }
        }
    }

    [Fact]
    public void ListItemsAreNumberedAndBulletedByTypeStartAndNesting()
    {
        using (HTMLLabel label = new HTMLLabel())
        using (Bitmap bmp = new Bitmap(300, 400))
        {
            // The value attribute sets one item's number, start sets the first number of a list,
            // and type sets the style; with type "A", counting past 26 gives "AA".
            label.Text = "<ol><li>a</li><li value=\"10\">b</li></ol><ol type=\"i\" start=\"3\"><li>c</li><li>d</li></ol>" +
                "<ol type=\"A\" start=\"26\"><li>e</li><li>f</li></ol>" +
                "<ul><li>g<ul><li>h<ul><li>i</li></ul></li></ul></li></ul>";
            using (Graphics g = LayOut(label, 300, 400, bmp))
            {
                List<LineDetails> items = Lines(label).Where(ld => ld.PrefixListTF != null).ToList();
                // Ordered markers end with a dot and a space, while unordered ones change symbol
                // at each nesting level.
                Assert.Equal(new string[] { "1. ", "10. ", "iii. ", "iv. ", "Z. ", "AA. ", "• ", "◦ ", "▪ " },
                    items.Select(ld => ld.PrefixListTF.text).ToArray());
                Assert.Equal(new string[] { "a", "b", "c", "d", "e", "f", "g", "h", "i" },
                    items.Select(ld => ld.fragments[0].text).ToArray());
                // Each nesting level is indented further, and markers end where the text starts.
                Assert.True(items[6].x < items[7].x && items[7].x < items[8].x);
                Assert.All(items, ld => Assert.InRange(ld.PrefixListTF.Bounds.Right, ld.x + 1, ld.x + 3));
            }
        }
    }

    [Fact]
    public void SuperscriptsAreRaisedAndSubscriptsLoweredFromTheBaseline()
    {
        // Both ways of placing superscripts and subscripts must fall within the same bounds.
        foreach (bool fromFont in new bool[] { false, true })
        {
            using (HTMLLabel label = new HTMLLabel())
            using (Bitmap bmp = new Bitmap(300, 100))
            {
                label.SuperSubscriptFromFont = fromFont;
                label.Font = new Font(FontFamily.GenericSansSerif, 16f);
                label.Text = "x<sup>2</sup>y<sub>3</sub>z";
                using (Graphics g = LayOut(label, 300, 100, bmp))
                {
                    List<TextFragment> frags = Lines(label)[0].fragments;
                    Func<string, TextFragment> f = s => frags.Single(tf => tf.text == s);
                    // A fragment's baseline is its vertical offset plus the baseline height from
                    // its font metrics, so fragments in different fonts can be compared on one
                    // scale.
                    Func<string, float> baseline = s => f(s).yOffset + f(s).Metrics.baseLinePixels;
                    Assert.Equal(baseline("x"), baseline("z"));
                    // At 16 points the superscript's baseline must sit 5 to 11 pixels higher and
                    // the subscript's 1.5 to 4 pixels lower, and both must use a smaller font.
                    Assert.InRange(baseline("x") - baseline("2"), 5f, 11f);
                    Assert.InRange(baseline("3") - baseline("x"), 1.5f, 4f);
                    Assert.True(f("2").font.Size < f("x").font.Size && f("3").font.Size < f("x").font.Size);
                }
            }
        }
    }

    [Fact]
    public void TabsAdvanceToTheNextStop()
    {
        using (HTMLLabel label = new HTMLLabel())
        using (Bitmap bmp = new Bitmap(400, 100))
        {
            label.Text = "a<tab/>b<tab/>c and some wider words<tab/>d";
            using (Graphics g = LayOut(label, 400, 100, bmp))
            {
                List<TextFragment> frags = Lines(label)[0].fragments;
                // Subtracting 2 measures each position from the start of the text.
                Func<string, float> at = s => frags.Single(tf => tf.text == s).Left - 2;
                // 36 points at 96 DPI is 48 pixels.
                Assert.Equal(48f, at("b"), 3);
                Assert.Equal(96f, at("c"), 3);
                // "d" follows words that run past the second stop, so it moves on to a later
                // multiple of 48 rather than back over the text.
                Assert.Equal(0.0, Math.Round(at("d")) % 48);
                Assert.True(at("d") > at("words"));
            }
            // 18 points at 96 DPI is 18 × 96 / 72 = 24 pixels.
            label.TabStopDistance = 18f;
            label.Text = "a<tab/>b";
            using (Graphics g = LayOut(label, 400, 100, bmp))
            {
                Assert.Equal(24f, Lines(label)[0].fragments.Single(tf => tf.text == "b").Left - 2, 3);
            }
        }
    }

    [Fact]
    public void TruncatedTextEndsWithAnEllipsisInsideTheBox()
    {
        using (HTMLLabel label = new HTMLLabel())
        using (Bitmap bmp = new Bitmap(300, 100))
        {
            label.AutoEllipsis = true;
            label.Text = "This sentence is far too long to fit into the two lines that the box offers to it.";
            // A box 30 pixels high holds only the first lines. The text that doesn't fit is
            // replaced by one ellipsis at the end of the last line, and every line still ends
            // within the 150 pixel width.
            using (Graphics g = LayOut(label, 150, 30, bmp))
            {
                List<LineDetails> lines = Lines(label).Where(ld => ld.fragments.Count > 0).ToList();
                Assert.Equal("…", lines.Last().fragments.Last().text);
                Assert.True(lines.Sum(ld => ld.Height) <= 30);
                Assert.All(lines, ld => Assert.True(ld.fragments.Last().Left + ld.fragments.Last().GetRenderWidth(g) <= 150));
                Assert.Equal(1, lines.SelectMany(ld => ld.fragments).Count(tf => tf.text == "…"));
            }

            // A single word wider than the box is cut where it stops fitting.
            label.Text = "Incomprehensibilities";
            using (Graphics g = LayOut(label, 80, 30, bmp))
            {
                List<TextFragment> frags = Lines(label)[0].fragments;
                // The line must hold the cut word followed by a single ellipsis fragment.
                // StartsWith checks that the cut text is a prefix of the whole word, and the
                // ellipsis must end by x = 78, the box width less the 2 pixel offset.
                Assert.Equal(new string[] { "…" }, frags.Skip(1).Select(tf => tf.text).ToArray());
                Assert.StartsWith(frags[0].text, "Incomprehensibilities");
                Assert.True(frags[1].Left + frags[1].GetRenderWidth(g) <= 78);
            }

            label.AutoEllipsis = false;
            label.Text = "This sentence is far too long to fit into the two lines that the box offers to it.";
            using (Graphics g = LayOut(label, 150, 30, bmp))
            {
                // With AutoEllipsis off, the same overflowing text gets no ellipsis.
                Assert.DoesNotContain(Lines(label).SelectMany(ld => ld.fragments), tf => tf.text == "…");
            }
        }
    }

    [Fact]
    public void TheBlurQueueBlursEveryJobAndAlwaysCompletes()
    {
        // The last release ends the workers even while the queue is paused.
        BlurTaskQueue paused = BlurTaskQueue.Instance;
        // Release runs on its own thread with a 5 second limit, so a release that blocks on the
        // paused queue fails the test instead of hanging it; Resume then lets that thread finish.
        paused.Pause();
        Thread releasing = new Thread(BlurTaskQueue.Release) { IsBackground = true };
        releasing.Start();
        bool released = releasing.Join(5000);
        if (!released)
        {
            paused.Resume();
        }
        Assert.True(released);

        // The queue is fetched again after the release above rather than reusing the paused
        // reference.
        BlurTaskQueue queue = BlurTaskQueue.Instance;
        try
        {
            List<BlurParams> jobs = new List<BlurParams>();
            for (int i = 0; i < 6; i++)
            {
                BlurParams bp = new BlurParams();
                bp.Radius = 3;
                bp.BlurColor = Color.Red;
                bp.DPIx = 96;
                bp.DPIy = 96;
                // Each job signals its ThreadComplete event when it finishes, and the wait below
                // collects all seven.
                bp.ThreadComplete = new ManualResetEvent(false);
                BlurQueueItem item = new BlurQueueItem();
                // The source is 20 by 20 and transparent, with opaque pixels from 8 to 11 in each
                // direction.
                item.srcBMP = Square(20, 8, 4);
                item.blur = bp;
                item.key = "96,96";
                queue.EnqueueTask(item);
                jobs.Add(bp);
            }
            // A job whose source is unusable still completes, with an empty glow.
            BlurParams broken = new BlurParams();
            broken.Radius = 3;
            broken.ThreadComplete = new ManualResetEvent(false);
            BlurQueueItem bad = new BlurQueueItem();
            bad.srcBMP = Square(20, 8, 4);
            bad.srcBMP.Dispose();
            bad.blur = broken;
            bad.key = "96,96";
            queue.EnqueueTask(bad);

            // All seven handles get 20 seconds in total, so a worker that never signals fails the
            // test here.
            Assert.True(WaitHandle.WaitAll(jobs.Concat(new BlurParams[] { broken }).Select(bp => (WaitHandle)bp.ThreadComplete).ToArray(), 20000));
            using (Bitmap screen = new Bitmap(1, 1))
            using (Graphics g = Graphics.FromImage(screen))
            {
                foreach (BlurParams bp in jobs)
                {
                    Bitmap glow = (Bitmap)bp.GetImage(g, null, null);
                    Assert.Equal(new Size(20, 20), glow.Size);
                    // Only RGB is compared, with alpha masked off, because the blur sets the
                    // alpha.
                    Assert.Equal(Color.Red.ToArgb() & 0xFFFFFF, glow.GetPixel(10, 10).ToArgb() & 0xFFFFFF);
                    // Coverage spreads out to the radius, evenly on both sides, and no further.
                    Assert.True(glow.GetPixel(9, 10).A > glow.GetPixel(6, 10).A && glow.GetPixel(6, 10).A > 0);
                    Assert.Equal(glow.GetPixel(6, 10).A, glow.GetPixel(10, 6).A);
                    // The square spans 8 to 11, so (5, 9) and (14, 10) both lie 3 pixels outside
                    // it on opposite sides. (4, 10) and (10, 15) lie 4 outside, beyond radius 3,
                    // and must be fully transparent.
                    Assert.Equal(glow.GetPixel(5, 9).A, glow.GetPixel(14, 10).A);
                    Assert.Equal(glow.GetPixel(10, 5).A, glow.GetPixel(9, 14).A);
                    Assert.Equal(0, glow.GetPixel(4, 10).A);
                    Assert.Equal(0, glow.GetPixel(10, 15).A);
                }
            }
        }
        finally
        {
            // Releasing in finally ends the workers even when an assertion above fails, so no
            // queue is left running for later tests.
            BlurTaskQueue.Release();
        }

        // Radius 0 keeps the coverage as it is.
        using (Bitmap src = Square(10, 3, 4))
        using (Bitmap same = new GaussianBlur(0).ProcessImageSingleColor(src, Color.Blue))
        {
            Assert.Equal(255, same.GetPixel(3, 3).A);
            Assert.Equal(0, same.GetPixel(2, 3).A);
            Assert.Equal(Color.Blue.ToArgb(), same.GetPixel(6, 6).ToArgb());
            Assert.Equal(0, same.GetPixel(7, 7).A);
        }
    }

    /// <summary>
    /// A transparent square bitmap with an opaque square of the given side at (at, at).
    /// </summary>
    private static Bitmap Square(int size, int at, int side)
    {
        // The bitmap is 32-bit ARGB, so the cleared background has zero alpha and the square full
        // alpha, which is the coverage the blur checks look at.
        Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb);
        bmp.SetResolution(96f, 96f);
        using (Graphics g = Graphics.FromImage(bmp))
        {
            g.Clear(Color.Transparent);
            g.FillRectangle(Brushes.Red, at, at, side, side);
        }
        return bmp;
    }
}
