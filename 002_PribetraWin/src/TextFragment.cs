using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Pribetra.Win
{
    /// <summary>
    /// One renderable piece of the parsed text: a word, a delimiter, a space, a "\r" or "\n"
    /// break, a tab, an inline image, a list marker, an inserted hyphen or an ellipsis. It holds
    /// the style given by the markup and the results of layout. Lines and lists find fragments by
    /// identity, so two fragments are never equal unless they are the same object.
    /// </summary>
    internal class TextFragment : IDisposable
    {
        internal enum SymbolDepth
        {
            Normal,
            Superscript,
            Subscript
        }

        /// <summary>
        /// Which floating images a line starting with this fragment must move below.
        /// </summary>
        internal enum ClearImagesOnNewLine
        {
            None,
            Left,
            Right,
            All
        }

        internal enum HTMLListType
        {
            None,
            Ordererd,
            Unordered
        }

        internal enum HTMLListRenderType
        {
            Numeric,
            UpperRoman,
            LowerRoman,
            UpperAlpha,
            LowerAlpha,
            Circle,
            Disc,
            Square
        }

        /// <summary>
        /// Fonts added here are found by name before the installed ones.
        /// </summary>
        internal static PrivateFontCollection fontCollection = new PrivateFontCollection();

        /// <summary>
        /// Measured metrics by font and surface, shared by all labels.
        /// </summary>
        private static Dictionary<string, FontMetrics> metricsCache = new Dictionary<string, FontMetrics>();
        private static object metricsLock = new object();

        internal string text = "";
        internal int ID;
        internal XmlNode Node;
        internal TextFragment ParentFragment;

        internal string fontName;
        internal float fontSize;
        internal GraphicsUnit fontUnit;
        /// <summary>
        /// Underline and strike-through are kept apart in Underline and StrikeThrough, and drawn
        /// by the label itself.
        /// </summary>
        internal FontStyle fontStyle;
        internal bool Underline;
        internal bool StrikeThrough;

        internal Color color = Color.Empty;
        internal Color BackgroundColor = Color.Empty;
        internal Color ParagraphBackColor = Color.Empty;
        internal TextJustification Justification;
        internal Hyperlink Hyperlink;
        internal string ToolTip;
        internal BlurParams Glow;
        internal HTMLImage HTMLImg;

        internal bool TabStop;
        internal bool NoWrap;
        internal bool NoWrapToggle;
        internal bool SoftHyphen;
        internal bool FirstLineInList;
        internal ClearImagesOnNewLine ClearImages;

        /// <summary>
        /// Indent of the list this fragment belongs to, in points.
        /// </summary>
        internal float ListIndent;
        internal int ListIndex;
        internal HTMLListType ListType;
        internal HTMLListRenderType ListRenderType;

        internal SymbolDepth level;
        internal int LevelID;
        internal float SuperAscentRatio;
        internal float SubAscentRatio;

        // Layout results, in pixels.
        internal float LevelDisplacement;
        internal float yOffset;
        internal float Left;
        internal RectangleF Bounds;
        internal FontMetrics Metrics;

        private HTMLLabel ctrl;
        private float renderWidth;
        /// <summary>
        /// Space added by justification; cleared whenever RenderWidth is set again.
        /// </summary>
        private float justifyExtra;
        private float pixelSizeAssigned;

        internal TextFragment(HTMLLabel ctrl, float size, GraphicsUnit unit, string fontName, FontStyle style, bool underline, bool strikeThrough, XmlNode node)
        {
            this.ctrl = ctrl;
            this.fontSize = size;
            this.fontUnit = unit;
            this.fontName = fontName;
            this.fontStyle = style;
            this.Underline = underline;
            this.StrikeThrough = strikeThrough;
            this.Node = node;
        }

        /// <summary>
        /// Copies the style, links, list state and metrics of src; text and layout results start
        /// empty. The glow is cloned so that each copy caches its own blurred image, and the image
        /// of an img fragment stays with the original. A null src gives an empty fragment.
        /// </summary>
        internal TextFragment(TextFragment src)
        {
            if (src == null)
            {
                return;
            }
            this.ctrl = src.ctrl;
            this.ID = src.ID;
            this.Node = src.Node;
            this.ParentFragment = src.ParentFragment;
            this.fontName = src.fontName;
            this.fontSize = src.fontSize;
            this.fontUnit = src.fontUnit;
            this.fontStyle = src.fontStyle;
            this.pixelSizeAssigned = src.pixelSizeAssigned;
            this.Underline = src.Underline;
            this.StrikeThrough = src.StrikeThrough;
            this.color = src.color;
            this.BackgroundColor = src.BackgroundColor;
            this.ParagraphBackColor = src.ParagraphBackColor;
            this.Justification = src.Justification;
            this.Hyperlink = src.Hyperlink;
            this.ToolTip = src.ToolTip;
            if (src.Glow != null)
            {
                this.Glow = src.Glow.Clone();
            }
            this.NoWrap = src.NoWrap;
            this.NoWrapToggle = src.NoWrapToggle;
            this.ListIndent = src.ListIndent;
            this.ListIndex = src.ListIndex;
            this.ListType = src.ListType;
            this.ListRenderType = src.ListRenderType;
            this.level = src.level;
            this.LevelID = src.LevelID;
            this.SuperAscentRatio = src.SuperAscentRatio;
            this.SubAscentRatio = src.SubAscentRatio;
            this.Metrics = src.Metrics;
        }

        /// <summary>
        /// The font for the current name, size, style and unit, from the label's font cache,
        /// which owns it. After GenFontOfPixelSize a point-sized fragment uses that pixel size.
        /// </summary>
        internal Font font
        {
            get
            {
                if (pixelSizeAssigned > 0 && fontUnit == GraphicsUnit.Point)
                {
                    return ctrl.GetFontByName(fontName, pixelSizeAssigned, fontStyle, GraphicsUnit.Pixel);
                }
                return ctrl.GetFontByName(fontName, fontSize, fontStyle, fontUnit);
            }
        }

        internal float PixelSizeAssigned
        {
            get { return pixelSizeAssigned; }
        }

        /// <summary>
        /// Makes the font the same size in pixels, for GDI drawing on a surface whose DPI the
        /// point size was not made for. For example 12 pt on a 192 DPI printer is 32 px.
        /// </summary>
        internal void GenFontOfPixelSize(float px)
        {
            pixelSizeAssigned = px;
        }

        /// <summary>
        /// Measured width of the text; setting it drops any space justification added.
        /// </summary>
        internal float RenderWidth
        {
            get { return renderWidth; }
            set
            {
                renderWidth = value;
                justifyExtra = 0f;
            }
        }

        internal void AddWidth(float width)
        {
            justifyExtra += width;
        }

        internal bool ImgIsNull()
        {
            return HTMLImg == null;
        }

        /// <summary>
        /// How far this fragment advances its line: an image's width, nothing for a line break,
        /// otherwise the measured width plus any justification space.
        /// </summary>
        internal float GetRenderWidth(Graphics g)
        {
            if (HTMLImg != null)
            {
                return HTMLImg.GetWidth(g);
            }
            if (text == "\r" || text == "\n")
            {
                return 0f;
            }
            return renderWidth + justifyExtra;
        }

        /// <summary>
        /// The measured width of the text alone.
        /// </summary>
        internal float GetTextWidth()
        {
            return renderWidth;
        }

        /// <summary>
        /// Width of the text in pixels at dpiX, trailing spaces included. GDI+ measures with the
        /// typographic format used for drawing; GDI measures with the label's text flags and a
        /// font made at the surface's pixel size, as CharacterAtPos does.
        /// </summary>
        internal float MeasureDisplayStringWidthF(Graphics g, bool gdiPlus, float dpiX)
        {
            if (text.Length == 0)
            {
                return 0f;
            }
            float width;
            if (gdiPlus)
            {
                using (StringFormat fmt = new StringFormat(StringFormat.GenericTypographic))
                {
                    fmt.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoClip;
                    width = g.MeasureString(text, font, int.MaxValue, fmt).Width;
                }
            }
            else
            {
                if (fontUnit == GraphicsUnit.Point)
                {
                    float pixels = fontSize / 72 * g.DpiY;
                    if (pixels != pixelSizeAssigned)
                    {
                        GenFontOfPixelSize(pixels);
                    }
                }
                width = TextRenderer.MeasureText(g, text, font, new Size(0, 0), HTMLLabel.textRenderFlags).Width;
            }
            return width * dpiX / g.DpiX;
        }

        internal void GetFontMetrics(Graphics g, bool gdiPlus)
        {
            GetFontMetrics(g, gdiPlus,
                (g.DpiX + (g.DpiY * 5000f)).ToString(CultureInfo.InvariantCulture),
                ((int)g.TextRenderingHint).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Fills Metrics for the font (not the text) on g. The keys name the surface's DPI and
        /// text rendering, so a font is measured once per kind of surface. The values come from
        /// the font family's design metrics: ascent, descent and line spacing scaled to the em
        /// size in pixels.
        /// </summary>
        internal void GetFontMetrics(Graphics g, bool gdiPlus, string dpiKey, string antialiasKey)
        {
            Font f = font;
            FontMetrics.deviceDPIy = SafeNativeMethods.ScreenDPI;
            string key = f.Name + ":" + f.Size.ToString(CultureInfo.InvariantCulture) + ":" + ((int)f.Style).ToString(CultureInfo.InvariantCulture) + ":" +
                ((int)f.Unit).ToString(CultureInfo.InvariantCulture) + ":" + dpiKey + ":" + antialiasKey + ":" + gdiPlus.ToString();
            lock (metricsLock)
            {
                if (metricsCache.TryGetValue(key, out Metrics))
                {
                    return;
                }
            }

            FontFamily family = f.FontFamily;
            FontStyle style = f.Style;
            float em = family.GetEmHeight(style);
            float emPixels = EmPixels(f, g.DpiY);
            float ascent = family.GetCellAscent(style) * emPixels / em;
            float descent = family.GetCellDescent(style) * emPixels / em;
            float spacing = family.GetLineSpacing(style) * emPixels / em;

            FontMetrics m = new FontMetrics();
            m.ascentPixels = ascent;
            m.baseLinePixels = Math.Max(1, (int)Math.Ceiling(ascent));
            m.lineSpacingPixels = Math.Max(1, (int)Math.Ceiling(Math.Max(spacing, ascent + descent)));

            // Line positions of point fonts are taken at the screen's DPI; the drawing code
            // scales them to the surface. The underline sits half the descent below the baseline
            // and the strike-through through the middle of the lower-case letters, both about a
            // fourteenth of the em thick.
            float lineEm = f.Unit == GraphicsUnit.Point ? EmPixels(f, FontMetrics.deviceDPIy) : emPixels;
            float lineDescent = family.GetCellDescent(style) * lineEm / em;
            m.underlineSize = Math.Max(1f, (float)Math.Round(lineEm / 14f));
            m.underlinePos = -Math.Max(1f, (float)Math.Round(lineDescent / 2f));
            m.strikeThroughSize = m.underlineSize;
            m.strikeThroughPos = Math.Max(1f, (float)Math.Round(lineEm * 0.26f));

            // System.Drawing exposes no script metrics, so the usual proportions of text fonts
            // are used: scripts at 70% of the em, raised 48% or lowered 14% of it.
            m.superSizePX = emPixels * 0.7f;
            m.subSizePX = emPixels * 0.7f;
            m.superOffset = emPixels * 0.48f;
            m.subOffset = emPixels * 0.14f;

            Metrics = m;
            lock (metricsLock)
            {
                metricsCache[key] = m;
            }
        }

        /// <summary>
        /// The em size of f in pixels at dpiY; pixel fonts are already in pixels.
        /// </summary>
        private static float EmPixels(Font f, float dpiY)
        {
            if (f.Unit == GraphicsUnit.Pixel)
            {
                return f.Size;
            }
            return f.SizeInPoints / 72f * dpiY;
        }

        /// <summary>
        /// An inline image is as tall as the picture with its border and spacing. Its baseline is
        /// at the bottom, or in the middle for align="middle", so it lines up with the text
        /// around it.
        /// </summary>
        internal void GetImageMetrics(Graphics g)
        {
            int height = HTMLImg.GetHeight(g);
            Metrics.lineSpacingPixels = height;
            if (HTMLImg.Alignment == ImageAlignment.Middle)
            {
                Metrics.baseLinePixels = Math.Max(1, height / 2);
            }
            else
            {
                Metrics.baseLinePixels = Math.Max(1, height);
            }
            Metrics.ascentPixels = Metrics.baseLinePixels;
        }

        /// <summary>
        /// Releases the glow images and the picture. The fonts belong to the label, and Metrics
        /// stay readable.
        /// </summary>
        public void Dispose()
        {
            if (Glow != null)
            {
                Glow.Dispose();
            }
            if (HTMLImg != null)
            {
                HTMLImg.Dispose();
            }
        }
    }
}
