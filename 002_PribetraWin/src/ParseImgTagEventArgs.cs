using System;
using System.Drawing;
using System.Drawing.Printing;

namespace Pribetra.Win
{
    /// <summary>
    /// Describes an img tag before its picture is loaded. The handler may change any value; the
    /// parser reads them all back. Setting Image supplies the picture, and nothing is then loaded
    /// from Source. A zero width or height in ImageSize means the tag gave none.
    /// </summary>
    public class ParseImgTagEventArgs : EventArgs
    {
        private string source = "";
        private ImageAlignment alignment = ImageAlignment.Bottom;
        private SizeF imageSize = SizeF.Empty;
        private int borderWidth;
        private Margins space = new Margins(0, 0, 0, 0);
        private Image image;
        private bool disposeImageWhenDone = true;

        public ParseImgTagEventArgs()
        {
        }

        /// <summary>
        /// A file relative to the current folder, or "resource:Assembly.exe.Resource.Name".
        /// </summary>
        public string Source
        {
            get { return source; }
            set { source = value; }
        }

        public ImageAlignment Alignment
        {
            get { return alignment; }
            set { alignment = value; }
        }

        public SizeF ImageSize
        {
            get { return imageSize; }
            set { imageSize = value; }
        }

        public int BorderWidth
        {
            get { return borderWidth; }
            set { borderWidth = value; }
        }

        public Margins Space
        {
            get { return space; }
            set { space = value; }
        }

        public Image Image
        {
            get { return image; }
            set { image = value; }
        }

        /// <summary>
        /// When true (the default) the label disposes a supplied Image together with the parsed
        /// text; set it to false to keep an image that is shared or reused.
        /// </summary>
        public bool DisposeImageWhenDone
        {
            get { return disposeImageWhenDone; }
            set { disposeImageWhenDone = value; }
        }
    }
}
