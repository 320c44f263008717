using System;
using System.Windows.Forms;
using System.Xml;

namespace Pribetra.Win
{
    /// <summary>
    /// Describes the rendered piece of text under the mouse: its text, the markup element it came
    /// from, its link (null outside links) and the mouse event (null when the block was looked up
    /// by position rather than by a mouse event).
    /// </summary>
    public class HtmlBlockMouseEventArgs : EventArgs
    {
        private string text;
        private XmlNode node;
        private Hyperlink hyperlink;
        private MouseEventArgs mouseEventArgs;

        public HtmlBlockMouseEventArgs(string text, XmlNode node, Hyperlink link, MouseEventArgs mouse)
        {
            this.text = text;
            this.node = node;
            this.hyperlink = link;
            this.mouseEventArgs = mouse;
        }

        public string Text
        {
            get { return text; }
        }

        public XmlNode Node
        {
            get { return node; }
        }

        public Hyperlink Hyperlink
        {
            get { return hyperlink; }
        }

        public MouseEventArgs MouseEventArgs
        {
            get { return mouseEventArgs; }
        }
    }
}
