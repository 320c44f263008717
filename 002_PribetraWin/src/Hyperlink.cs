namespace Pribetra.Win
{
    /// <summary>
    /// The target of one &lt;a href&gt; element. Every fragment inside the element shares the same
    /// instance, so a click anywhere on the link reports this object.
    /// </summary>
    public class Hyperlink
    {
        private string href = "";

        public Hyperlink()
        {
        }

        /// <summary>
        /// The href attribute exactly as written in the markup.
        /// </summary>
        public string HRef
        {
            get { return href; }
            set { href = value; }
        }
    }
}
