/*
 * Turns the label's markup into a list of TextFragment objects through WRSXmlParser. The label
 * font's name, point size, style and underline and strikeout flags are kept as the defaults that
 * new fragments start from. Parser errors are kept in Errors. AddFragment can collapse repeated
 * single spaces, and Dispose disposes every fragment.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Pribetra.Win
{
    internal class TortavioText : IDisposable
    {
        List<TextFragment> _textFragments = new List<TextFragment>();
        float _baseFontSize;
        string _defaultFontName;
        FontStyle _defaultStyle;
        bool _defaultUnderline;
        bool _defaultStrikeThrough;
        char[] _wordWrapDelimiters = new char[] { };

        internal char[] WordWrapDelimiters
        {
            get { return this._wordWrapDelimiters; }
        }
        
        internal string BaseFontName
        {
            get
            {
                return this._defaultFontName;
            }
        }

        internal FontStyle BaseFontStyle
        {
            get
            {
                return this._defaultStyle;
            }
        }

        internal bool BaseFontUnderline
        {
            get
            {
                return this._defaultUnderline;
            }
        }

        internal bool BaseFontStrikeThrough
        {
            get
            {
                return this._defaultStrikeThrough;
            }
        }

        internal float BaseFontSize
        {
            get
            {
                return this._baseFontSize;
            }
        }
        
        Color _foreColor;
        TextJustification _justification;
        private HTMLLabel _thisCtrl;

        internal List<TextFragment> TextFragments
        {
            get
            {
                return this._textFragments;
            }
        }

        /// <summary>
        /// Filled from the parser at the end of the constructor.
        /// </summary>
        internal ArrayList Errors;

        internal HTMLLabel HTMLLabelCtrl
        {
            get
            {
                return this._thisCtrl;
            }
        }

        internal TortavioText(HTMLLabel ctrl, string xhtml, Font f, char[] delimiters, TextJustification justification)
        {
            this._thisCtrl = ctrl;
            this._defaultFontName = f.Name;
            this._baseFontSize = f.SizeInPoints;
            this._defaultStyle = f.Style;

            // Underline and strikeout are moved out of the style flags into their own booleans.
            // XOR clears each flag here because it is known to be set.
            if (f.Underline)
            {
                this._defaultStyle = this._defaultStyle ^ FontStyle.Underline;
                this._defaultUnderline = true;
            }

            if (f.Strikeout)
            {
                this._defaultStyle = this._defaultStyle ^ FontStyle.Strikeout;
                this._defaultStrikeThrough = true;
            }
            this._wordWrapDelimiters = delimiters;
            this._foreColor = Color.Empty;
            this._justification = justification;

            // The defaults above are all set before the parser, which is handed this object, runs.
            WRSXmlParser p = new WRSXmlParser(xhtml, this, HTMLLabelCtrl);
            p.ToTextFragments();
            this.Errors = p.Errors;
        }


        /// <summary>
        /// Each fragment starts from the base font in points, the label's justification and
        /// Color.Empty as its color. When the label's Blur is enabled it also gets its own
        /// BlurParams with the label's color, radius and offset. GDIplus, DPI and hinting are left
        /// at their defaults here.
        /// </summary>
        internal TextFragment CreateDefaultFragment(XmlNode node)
        {
            TextFragment tf = new TextFragment(this._thisCtrl, _baseFontSize, GraphicsUnit.Point, _defaultFontName, _defaultStyle, _defaultUnderline, _defaultStrikeThrough, node);
            tf.color = this._foreColor;
            tf.Justification = this._justification;
            
            Blur blur = _thisCtrl.Blur;
            if (blur.Enabled)
            {
                tf.Glow = new BlurParams();
                tf.Glow.BlurColor = _thisCtrl.Blur.Color;
                tf.Glow.Radius = _thisCtrl.Blur.Radius;
                tf.Glow.Offset = new Point(_thisCtrl.Blur.X, _thisCtrl.Blur.Y);
                tf.Glow.Enabled = true;
            }

            return tf;
        }

        internal TextFragment AddFragment(TextFragment tf)
        {
            TextFragments.Add(tf);
            return tf;
        }

        internal void AddFragment(TextFragment tf, bool RemoveWhiteSpace)
        {
            int fcount = this.TextFragments.Count;
            // With the label's TrimWhiteSpace on, a single-space fragment right after another is
            // dropped, so runs of spaces collapse. For example, "a", " ", " " keeps only the first
            // space. The first fragment in the list is always added.
            if (RemoveWhiteSpace && HTMLLabelCtrl.TrimWhiteSpace && fcount > 0)
            {
                if (tf.text == " ")
                {
                    TextFragment lastFrag = TextFragments[fcount - 1];
                    if (lastFrag.text == " ")
                    {
                        return;
                    }
                }
            }

            TextFragments.Add(tf);
            
        }

        /// <summary>
        /// Each fragment is disposed before the list is emptied.
        /// </summary>
        public void Dispose()
        {
            foreach (TextFragment tf in TextFragments)
            {
                tf.Dispose();
            }
            TextFragments.Clear();
        }
    }
}
