/*
 * Holds one fragment's glow settings and caches the blurred images made from them, keyed by the
 * rendering DPI as "DpiY,DpiX" in whole numbers. StartBlurCalc draws the text into a padded source
 * bitmap on the calling thread and hands it to the shared blur queue. The queue's worker blurs it,
 * stores it through AddImage and sets ThreadComplete. GetImage waits for that work when the DPI
 * matches, then reads the cache; on a miss it draws and blurs on its own thread. Dispose frees
 * every cached image and leaves the cache null.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Drawing.Text;

namespace Pribetra.Win
{
	internal class BlurParams : IDisposable
	{
		public bool Enabled;
		public Color BlurColor;
		public int Radius;
		public Point Offset = Point.Empty;
		public bool GDIplus;
        public float DPIx;
        public float DPIy;
        public TextRenderingHint Hinting;
		/// <summary>
		/// Set by the queue worker when its blur has been stored; GetImage blocks on it unless the
		/// DPI differs and the queue was paused.
		/// </summary>
		public ManualResetEvent ThreadComplete;
		
		/// <summary>
		/// Blurred images by DPI key. Every access goes through hashLock because queue workers add
		/// to it from other threads.
		/// </summary>
		Dictionary<string, Image> images = new Dictionary<string, Image>();
		object hashLock = new object(); 

        public BlurParams()
        {
        }
        /// <summary>
        /// Copies the settings only. The clone has an empty cache of its own and no ThreadComplete
        /// event, so GetImage on it never waits.
        /// </summary>
        public BlurParams Clone()
        {
            BlurParams bp = new BlurParams();
            bp.Enabled = this.Enabled;
            bp.BlurColor = this.BlurColor;
            bp.Radius = this.Radius;
            bp.Offset = this.Offset;
            bp.GDIplus = this.GDIplus;
            bp.DPIx = this.DPIx;
            bp.DPIy = this.DPIy;
            bp.Hinting = this.Hinting;
            return bp;
        }
        public Image GetImage(Graphics g, HTMLLabel label, TextFragment tf)
        {
		    Image retVal = null;
            bool queuePaused = false;

            // A Graphics whose whole-number DPI differs from the stored DPIx/DPIy gets its image
            // from this call rather than from background work. The shared queue is paused so
            // workers take no new items meanwhile, and the wait below is skipped.
            if ((int)g.DpiX != this.DPIx || (int)g.DpiY != this.DPIy)
            {
                if (label.blurQueue != null)
                {
                    queuePaused = true;
                    label.blurQueue.Pause();
                }
            }

            try
            {
                // Blocks until the worker has set ThreadComplete, so the cache is read only after
                // the background result has been added.
                if (!queuePaused && ThreadComplete != null)
                {
                     ThreadComplete.WaitOne();
                }

                // A null cache means Dispose has already run.
                if (images == null)
                    return null;

                // Same key format as StartBlurCalc; e.g. 96 DPI both ways gives "96,96".
                string key = ((int)g.DpiY).ToString() + "," + ((int)g.DpiX).ToString();

                lock (hashLock)
                {
                    if (images.ContainsKey(key))
                    {
                        retVal = images[key];
                    }
                }
                // On a cache miss the image is blurred on this thread and cached. The source
                // bitmap is disposed either way, and the blurred one stays in the cache, which
                // Dispose frees.
                if (retVal == null)
                {
                    Bitmap srcBMP = null;
                    srcBMP = this.GetSrcImage(tf, g.DpiX, g.DpiY);

                    try
                    {
                        GaussianBlur gb = new GaussianBlur(Radius);
                        Bitmap bmpDest = gb.ProcessImageSingleColor(srcBMP, this.BlurColor);
                        this.AddImage(bmpDest, key);
                        retVal = bmpDest;
                    }
                    finally
                    {
                        srcBMP.Dispose();
                    }
                }
            }
            finally
            {
                // Resumes only if this call paused the queue, even when the blur threw.
                if (queuePaused)
                {
                    label.blurQueue.Resume();
                }
            }


            return retVal;
        }

        /// <summary>
        /// Replaces any image under the same key. Stores nothing once Dispose has set the cache to
        /// null.
        /// </summary>
        internal void AddImage(Bitmap bmp, string key)
        {
			lock (hashLock)
			{
				if (images != null)
				{
					if (images.ContainsKey(key))
					{
						images.Remove(key);
					}
					images.Add(key, bmp);
				}
			}
		}

        /// <summary>
        /// Draws the source bitmap now, on the caller's thread, and queues it. The worker blurs it
        /// with tf.Glow's settings, stores the result in tf.Glow's cache under the DPI key, sets
        /// tf.Glow.ThreadComplete, and disposes the source bitmap.
        /// </summary>
        internal void StartBlurCalc(BlurTaskQueue queue, TextFragment tf, float DPIx, float DPIy)
        {
            Bitmap srcBMP = this.GetSrcImage(tf, DPIx, DPIy);

            BlurQueueItem bqi = new BlurQueueItem();

            bqi.srcBMP = srcBMP;
            bqi.blur = tf.Glow;
            bqi.key = ((int)DPIy).ToString() + "," + ((int)DPIx).ToString();

		    queue.EnqueueTask(bqi);
	    }

        internal Bitmap GetSrcImage(TextFragment tf, float DPIx, float DPIy)
        {
            // The text size is padded by Radius + 1 pixels on every side so the blur can spread
            // without being clipped. For example, width 40.2 and radius 3 give 41 + 8 = 49 pixels,
            // and line spacing 16 gives 24. The caller owns the returned bitmap.
            Bitmap srcBMP = new Bitmap((int)(Math.Ceiling(tf.GetTextWidth()) + 2 * (this.Radius + 1)), (tf.Metrics.lineSpacingPixels + 2 * (this.Radius + 1)), PixelFormat.Format32bppArgb);
            // Gives the bitmap the target DPI so the font is drawn at the size it will have there.
            srcBMP.SetResolution(DPIx, DPIy);
            Graphics gSrc = Graphics.FromImage(srcBMP);
            try
            {
                gSrc.Clear(Color.Transparent);
                gSrc.TextRenderingHint = this.Hinting;
                // The GDIplus flag picks between DrawString and TextRenderer. Both draw in
                // BlurColor at the Radius + 1 margin on the transparent background.
                if (this.GDIplus)
                {
                    using (SolidBrush cbrush = new SolidBrush(this.BlurColor))
                    {
                        RectangleF rect = new RectangleF((Radius + 1), (Radius + 1), 0f, 0f);
                        gSrc.DrawString(tf.text, tf.font, cbrush, rect, StringFormat.GenericTypographic);
                    }
                }
                else
                {
                    TextRenderer.DrawText(gSrc, tf.text, tf.font, new Point(this.Radius + 1, this.Radius + 1), this.BlurColor, HTMLLabel.textRenderFlags);
                }

                if (tf.StrikeThrough)
                {
                    gSrc.SmoothingMode = SmoothingMode.HighSpeed;
                    float strikeThroughPos;
                    float strikeThroughLineWidth;
                    // For point-sized fonts the metric offsets are scaled by the bitmap's DPI over
                    // FontMetrics.deviceDPIy, or over the stored DPIy when that is zero; e.g. 144
                    // / 96 gives 1.5.
                    if (tf.font.Unit == GraphicsUnit.Point)
                    {
                        float ratio; 
                        if (FontMetrics.deviceDPIy == 0)
                        {
                            ratio = gSrc.DpiY / this.DPIy;
                        }
                        else
                        {
                            ratio = gSrc.DpiY / FontMetrics.deviceDPIy;
                        }
                        // The strike-through offset is subtracted from the baseline, so it counts
                        // upward from it. The Radius + 1 margin is added to match the text origin.
                        strikeThroughPos = Radius + 1 + (float)tf.Metrics.baseLinePixels - tf.Metrics.strikeThroughPos * ratio;
                        strikeThroughLineWidth = tf.Metrics.strikeThroughSize * ratio;
                    }
                    else
                    {
                        strikeThroughPos = Radius + 1 + (float)tf.Metrics.baseLinePixels - tf.Metrics.strikeThroughPos;
                        strikeThroughLineWidth = tf.Metrics.strikeThroughSize;
                    }

                    // GDI+ fills a rectangle of the line's thickness starting at the position,
                    // while the other path draws a pen line of that width centred on it.
                    if (this.GDIplus)
                    {
                        using (Brush boldBrush = new SolidBrush(this.BlurColor))
                        {
                            gSrc.FillRectangle(boldBrush, (float)(Radius + 1), strikeThroughPos, tf.GetTextWidth(), strikeThroughLineWidth);
                        }
                    }
                    else
                    {
                        using (Pen boldPen = new Pen(this.BlurColor, strikeThroughLineWidth))
                        {
                            gSrc.DrawLine(boldPen, (float)(Radius + 1), strikeThroughPos, Radius + 1 + tf.GetTextWidth(), strikeThroughPos);
                        }
                    }
                }
                // Same steps as the strike-through, using the underline metrics.
                if (tf.Underline)
                {
                    gSrc.SmoothingMode = SmoothingMode.HighSpeed;

                    float underlinePos;
                    float underlineWidth;
                    if (tf.font.Unit == GraphicsUnit.Point)
                    {
                        float ratio;
                        if (FontMetrics.deviceDPIy == 0)
                        {
                            ratio = gSrc.DpiY / this.DPIy;
                        }
                        else
                        {
                            ratio = gSrc.DpiY / FontMetrics.deviceDPIy;
                        }
                        underlinePos = Radius + 1 + tf.Metrics.baseLinePixels - tf.Metrics.underlinePos * ratio;
                        underlineWidth = tf.Metrics.underlineSize * ratio;
                    }
                    else
                    {
                        underlinePos = (float)(Radius + 1) + (float)tf.Metrics.baseLinePixels - tf.Metrics.underlinePos;
                        underlineWidth = tf.Metrics.underlineSize;
                    }
                    if (GDIplus)
                    {
                        using (Brush boldBrush = new SolidBrush(this.BlurColor))
                        {
                            gSrc.FillRectangle(boldBrush, (float)(Radius + 1), underlinePos, tf.GetTextWidth(), underlineWidth);
                        }
                    }
                    else
                    {
                        using (Pen boldPen = new Pen(this.BlurColor, underlineWidth))
                        {
                            gSrc.DrawLine(boldPen, (float)(Radius + 1), underlinePos, Radius + 1 + tf.GetTextWidth(), underlinePos);
                        }
                    }
                }
                return srcBMP; 
            }
            finally
            {
                gSrc.Dispose();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Frees every cached image under the lock so a worker cannot add one midway. The null
        /// cache makes later AddImage calls store nothing and GetImage return null.
        /// </summary>
        public void Dispose()
        {
            lock (hashLock)
            {
                if (this.images != null)
                {
                    foreach (Image img in images.Values) img.Dispose();
                    this.images.Clear();
                    this.images = null;
                }
            }
        }

        #endregion
    }
}
