using System;
using System.Drawing;

namespace Pribetra.Win
{
    /// <summary>
    /// Raised before an image is drawn. A handler that draws it itself sets Handled, and the
    /// label then skips its own drawing (the border is still drawn).
    /// </summary>
    public class PaintImageEventArgs : EventArgs
    {
        private Graphics graphics;
        private Image image;
        private string fileName;
        private RectangleF destination;
        private bool handled;

        public PaintImageEventArgs(Graphics g, Image image, string fileName, RectangleF destination)
        {
            this.graphics = g;
            this.image = image;
            this.fileName = fileName;
            this.destination = destination;
        }

        public Graphics Graphics
        {
            get { return graphics; }
        }

        public Image Image
        {
            get { return image; }
        }

        /// <summary>
        /// The src attribute of the img tag.
        /// </summary>
        public string FileName
        {
            get { return fileName; }
        }

        /// <summary>
        /// Where the label would draw the picture, inside any border and spacing.
        /// </summary>
        public RectangleF Destination
        {
            get { return destination; }
        }

        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }
}
