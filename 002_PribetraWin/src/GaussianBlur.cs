using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Pribetra.Win
{
    /// <summary>
    /// Gaussian blur of a bitmap's coverage, run as two one-dimensional passes. An instance holds
    /// only its kernel, so several worker threads may each use their own at the same time.
    /// </summary>
    internal unsafe class GaussianBlur
    {
        private int radius;
        /// <summary>
        /// Weights for offsets -radius..radius, scaled to integers; kernelSum is their total.
        /// </summary>
        private int[] kernel;
        private int kernelSum;

        /// <summary>
        /// The kernel spans radius pixels on each side with a standard deviation of half the
        /// radius. Radius 0 leaves the coverage as it is.
        /// </summary>
        internal GaussianBlur(int radius)
        {
            this.radius = Math.Abs(radius);
            kernel = new int[2 * this.radius + 1];
            double sigma = Math.Max(this.radius / 2.0, 0.5);
            for (int i = -this.radius; i <= this.radius; i++)
            {
                int weight = (int)Math.Round(1024.0 * Math.Exp(-(i * i) / (2.0 * sigma * sigma)));
                kernel[i + this.radius] = weight;
                kernelSum += weight;
            }
        }

        /// <summary>
        /// Returns a new bitmap of src's size and resolution, every pixel in color, with the
        /// blurred alpha of src as its alpha. src is text drawn in color on transparency, so its
        /// alpha already carries color's own alpha. src is only read. This never throws: on any
        /// failure the result is a transparent bitmap, so a worker thread always completes.
        /// </summary>
        internal Bitmap ProcessImageSingleColor(Bitmap src, Color color)
        {
            int width = 1;
            int height = 1;
            Bitmap dest = null;
            try
            {
                width = src.Width;
                height = src.Height;
                byte[] alpha = new byte[width * height];
                using (RawBitmapHelper source = new RawBitmapHelper(src))
                {
                    for (int y = 0; y < height; y++)
                    {
                        byte* p = source[0, y, 3];
                        for (int x = 0; x < width; x++, p += 4)
                        {
                            alpha[y * width + x] = *p;
                        }
                    }
                }

                // Horizontal pass into sums, then the vertical pass back to bytes.
                int[] rows = new int[width * height];
                for (int y = 0; y < height; y++)
                {
                    int line = y * width;
                    for (int x = 0; x < width; x++)
                    {
                        int sum = 0;
                        for (int k = -radius; k <= radius; k++)
                        {
                            int xs = x + k;
                            if (xs >= 0 && xs < width)
                            {
                                sum += alpha[line + xs] * kernel[k + radius];
                            }
                        }
                        rows[line + x] = sum;
                    }
                }

                dest = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                dest.SetResolution(src.HorizontalResolution, src.VerticalResolution);
                long total = (long)kernelSum * kernelSum;
                using (RawBitmapHelper target = new RawBitmapHelper(dest))
                {
                    for (int y = 0; y < height; y++)
                    {
                        byte* p = target[0, y];
                        for (int x = 0; x < width; x++, p += 4)
                        {
                            long sum = 0;
                            for (int k = -radius; k <= radius; k++)
                            {
                                int ys = y + k;
                                if (ys >= 0 && ys < height)
                                {
                                    sum += (long)rows[ys * width + x] * kernel[k + radius];
                                }
                            }
                            // Bytes are in B, G, R, A order.
                            p[0] = color.B;
                            p[1] = color.G;
                            p[2] = color.R;
                            p[3] = (byte)Math.Min(255L, (sum + total / 2) / total);
                        }
                    }
                }
                return dest;
            }
            catch
            {
                if (dest != null)
                {
                    dest.Dispose();
                }
                try
                {
                    return new Bitmap(width, height, PixelFormat.Format32bppArgb);
                }
                catch
                {
                    return new Bitmap(1, 1, PixelFormat.Format32bppArgb);
                }
            }
        }
    }
}
