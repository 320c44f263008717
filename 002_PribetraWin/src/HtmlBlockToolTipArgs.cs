using System;
using System.Drawing;
using System.Xml;

namespace Pribetra.Win
{
    /// <summary>
    /// Raised when the mouse enters text that has a title. The handler may change ToolTip, or show
    /// its own tip and set Handled so the label shows none.
    /// </summary>
    public class HtmlBlockToolTipArgs : EventArgs
    {
        private string toolTip;
        private Point location;
        private XmlNode node;
        private bool handled;

        public HtmlBlockToolTipArgs(string toolTip, Point location, XmlNode node)
        {
            this.toolTip = toolTip;
            this.location = location;
            this.node = node;
        }

        public string ToolTip
        {
            get { return toolTip; }
            set { toolTip = value; }
        }

        /// <summary>
        /// The mouse position in client coordinates.
        /// </summary>
        public Point Location
        {
            get { return location; }
        }

        public XmlNode Node
        {
            get { return node; }
        }

        public bool Handled
        {
            get { return handled; }
            set { handled = value; }
        }
    }
}
