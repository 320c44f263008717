using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Runtime.InteropServices;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// Label that draws its text centred in the embedded "ELNODOR LCD" font at 18 points, in
    /// black.
    /// </summary>
    public class LCDLabel : System.Windows.Forms.Label
    {
        private static PrivateFontCollection pfc;
        private FontFamily fontfamily;
        private Font font;

        static LCDLabel()
        {
            pfc = new PrivateFontCollection();
            System.Reflection.Assembly a = System.Reflection.Assembly.GetExecutingAssembly();
            foreach (string s in a.GetManifestResourceNames())
            {
                // Any manifest resource whose name ends in "ttf" is loaded as a font.
                if (s.ToLower(System.Globalization.CultureInfo.InvariantCulture).EndsWith("ttf"))
                {
                    System.IO.Stream str = a.GetManifestResourceStream(s);

                    byte[] m = new byte[str.Length];

                    // A single Read is relied on to fill the whole buffer.
                    str.Read(m, 0, (int)str.Length);

                    // AddMemoryFont takes unmanaged memory, so the bytes are copied into a
                    // CoTaskMem block first. The collection reads the block as long as it draws
                    // the font, so it is kept for the life of the program.
                    IntPtr pnt = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(m.Length);

                    System.Runtime.InteropServices.Marshal.Copy(m, 0, pnt, m.Length);

                    pfc.AddMemoryFont(pnt, m.Length);
                    str.Close();
                }
            }


        }
        /// <summary>
        /// If no loaded family is named "ELNODOR LCD", font stays null and the base font is left
        /// unchanged.
        /// </summary>
        public LCDLabel()
        {
            foreach (System.Drawing.FontFamily c in pfc.Families)
            {
                if (string.Compare(c.Name, "ELNODOR LCD", true, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    fontfamily = c;
                    font = new Font(c,18,FontStyle.Regular);
                    base.Font = font;  
                    return;
                }
            }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

            using Brush b = new SolidBrush(Color.Black);
            using StringFormat s = new StringFormat();
            s.Alignment = StringAlignment.Center;
            s.LineAlignment = StringAlignment.Center;
            // Uses the private font field rather than base.Font, since the Font property is
            // hidden.
            e.Graphics.DrawString(this.Text, font, b, this.ClientRectangle, s);
            
        }
        /// <summary>
        /// Hides Font from the designer and code, which always sees null, so the LCD font cannot be
        /// replaced.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(null)]
        public new Font Font
        {

            get { return null; }
            set { }
        }
    }

}
