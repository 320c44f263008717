/*
 * Builds one form holding three HTMLLabel controls and runs it until the window is closed. The
 * body label gets two handlers. SupplyImage draws the one picture whose src is not a file, and
 * PrintLink writes the target of each clicked link to the console. Main changes the current folder
 * before it creates any label, so that file paths in the markup resolve next to the program.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Pribetra.Win;
using Pribetra.Win.Gradient;

namespace PribetraWinExample
{
    /// <summary>
    /// A window with three HTML labels: a glowing gradient title, the markup the label
    /// understands, and a box too small for its text. Each clicked link is written to the console.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Uses every tag the body label is shown with. The second img names an embedded resource
        /// by its full manifest name. src="swatch" names no file or resource and is drawn by
        /// SupplyImage instead.
        /// </summary>
        private const string Markup =
            "<p><b>Bold</b>, <i>italic</i>, <u>underlined</u>, <s>struck</s>, <font face=\"Courier New\">Courier</font>, " +
            "<font size=\"5\">large</font>, <font color=\"#C00000\">red</font>, <font bgcolor=\"yellow\">marked</font>, " +
            "H<sub>2</sub>O and E=mc<sup>2</sup>.</p>" +
            "<p bgcolor=\"#E8F0FF\">Links: <a href=\"https://example.org/docs\">documentation</a> and " +
            "<a href=\"https://example.org/download\" title=\"Get the latest version\">download page</a>.</p>" +
            "<ol><li>First step</li><li>Second step</li></ol>" +
            "<ul><li>A point<ul><li>a detail</li></ul></li><li>Another point</li></ul>" +
            "Name<tab/>Value<br/>Width<tab/>120 px" +
            "<p align=\"center\">Centred</p><p align=\"right\">Right-aligned</p>" +
            "<p align=\"justify\">Justified text stretches the spaces of every wrapped line so that both edges " +
            "of the paragraph are straight, while the last line keeps its natural spacing.</p>" +
            "<p>Pictures: <img src=\"pribetra.png\"/> from a file, " +
            "<img src=\"resource:PribetraWinExample.exe.pribetra.png\"/> from a resource and " +
            "<img src=\"swatch\"/> supplied by the program. <blur color=\"gold\" radius=\"4\"><b>Glowing words</b></blur></p>";

        [STAThread]
        private static void Main()
        {
            // Image files in the markup are looked up in the current folder, where the build
            // puts the picture next to the program.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            // Visual styles must be enabled before the first control is created, so this comes
            // before the form is built.
            Application.EnableVisualStyles();

            Form form = new Form();
            form.Text = "HTMLLabel example";
            form.BackColor = Color.White;
            form.ClientSize = new Size(640, 520);

            HTMLLabel title = new HTMLLabel();
            title.Location = new Point(12, 10);
            title.Font = new Font("DejaVu Sans", 22f, FontStyle.Bold);
            title.ForeColor = Color.Navy;
            // The title's fill is given DarkOrchid as its end colour at angle 0, the same two
            // values that GradientEditor's dialog edits.
            title.ForegroundFill = new GradientFill(Color.DarkOrchid, 0f);
            // Puts a gold glow behind the title, much as the blur tag does inside the body markup.
            title.Blur = new Blur(true, Color.Gold, 5, 0, 0);
            title.Text = "HTMLLabel example";

            HTMLLabel body = new HTMLLabel();
            // Turning AutoSize off keeps the fixed Size set below; with AutoSize on, the designer
            // would treat the label as sizing itself.
            body.AutoSize = false;
            body.Location = new Point(12, 60);
            body.Size = new Size(616, 390);
            // Both handlers are attached before Text is assigned below.
            body.ParseImgTag += new HTMLLabel.ParseImgTagEventHandler(SupplyImage);
            body.HyperlinkClicked += new HyperlinkClickedEventHandler(PrintLink);
            body.Text = Markup;

            HTMLLabel truncated = new HTMLLabel();
            truncated.AutoSize = false;
            // The box is 300 by 40 pixels with a border, so the long sentence is cut to fit and
            // its last visible line ends with an ellipsis.
            truncated.AutoEllipsis = true;
            truncated.BorderStyle = BorderStyle.FixedSingle;
            truncated.Location = new Point(12, 460);
            truncated.Size = new Size(300, 40);
            truncated.Text = "AutoEllipsis: this sentence is much longer than the two lines that the box has room for, so the label cuts it short and ends the last line with an ellipsis.";

            // The controls are added in this order, and Application.Run then shows the form and
            // blocks until it closes.
            form.Controls.Add(title);
            form.Controls.Add(body);
            form.Controls.Add(truncated);
            Application.Run(form);
        }

        /// <summary>
        /// Draws the picture for src="swatch" instead of loading it.
        /// </summary>
        private static void SupplyImage(object sender, ParseImgTagEventArgs e)
        {
            // Any other src leaves e.Image as it was.
            if (e.Source == "swatch")
            {
                // A 32 by 32 square: sea-green, with an orange circle 20 pixels across inset 6
                // pixels from each edge.
                Bitmap swatch = new Bitmap(32, 32);
                // The label scales pictures by their resolution, which a new bitmap lacks under Mono.
                swatch.SetResolution(96f, 96f);
                using (Graphics g = Graphics.FromImage(swatch))
                {
                    g.Clear(Color.SeaGreen);
                    g.FillEllipse(Brushes.Orange, 6, 6, 20, 20);
                }
                // The bitmap is not disposed here, because it is handed to the label through
                // e.Image.
                e.Image = swatch;
            }
        }

        private static void PrintLink(object sender, HyperlinkClickedEventArgs e)
        {
            // HRef is the href attribute of the link that was clicked.
            Console.WriteLine("Link clicked: " + e.Hyperlink.HRef);
        }
    }
}
