/*
 * One background blur job: source bitmap, settings, cache key, owning label.
 */
using System.Drawing;

namespace Pribetra.Win
{
    internal class BlurQueueItem
    {
        public Bitmap srcBMP;
        public BlurParams blur;
        public string key;
        public HTMLLabel ctrl;
    }
}
