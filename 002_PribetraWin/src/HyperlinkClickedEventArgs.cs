using System;

namespace Pribetra.Win
{
    /// <summary>
    /// Raised with the link the mouse button was released over.
    /// </summary>
    public class HyperlinkClickedEventArgs : EventArgs
    {
        private Hyperlink hyperlink;

        public HyperlinkClickedEventArgs(Hyperlink hyperlink)
        {
            this.hyperlink = hyperlink;
        }

        public Hyperlink Hyperlink
        {
            get { return hyperlink; }
        }
    }
}
