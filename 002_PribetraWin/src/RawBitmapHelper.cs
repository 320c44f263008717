/*
 * Locks a bitmap's whole area as 32-bit ARGB for reading and writing through raw pointers until
 * Dispose unlocks it. The bitmap must not be used any other way while locked.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Pribetra.Win
{
    internal unsafe class RawBitmapHelper : IDisposable
    {
        Bitmap _originBitmap;
        BitmapData _bitmapData;
        byte* _begin;

        public RawBitmapHelper(Bitmap originBitmap)
        {
            _originBitmap = originBitmap;
            _bitmapData = _originBitmap.LockBits(new Rectangle(0, 0, _originBitmap.Width, _originBitmap.Height),
							 ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            _begin = (byte*)(void*)_bitmapData.Scan0;
        }

        public void Dispose()
        {
            _originBitmap.UnlockBits(_bitmapData);
        }

        public byte* Begin 
        {
            get
            {
                return this._begin;
            }
        }

        public byte* this[int x, int y]
        {
	        get
	        {
		        // Each pixel is 4 bytes and each row Stride bytes. For example, Stride 400 puts
		        // pixel (2, 1) at byte 400 + 8 = 408.
		        return _begin + y * this._bitmapData.Stride + x * 4; 
	        }
        }

        public byte* this[int x, int y, int offset]
        {
	        get
	        {
		        // offset picks a byte within the pixel, stored in the order blue, green, red,
		        // alpha for this format.
		        return _begin + y * this._bitmapData.Stride + x * 4 + offset; 
	        }
        }

        public int Stride
        {
	        get
	        {
		        return this._bitmapData.Stride;
	        }
        }

        public int Width
        {
	        get
	        {
		        return this._bitmapData.Width;
	        }
        }

        public int Height
        {
	        get
	        {
		        return this._bitmapData.Height;
	        }
        }

        /// <summary>
        /// Padding bytes after each row's pixels; adding them after a row's last pixel reaches the
        /// next row's first.
        /// </summary>
        public int GetOffset()
        {
            return this._bitmapData.Stride - this._bitmapData.Width * 4;
        }

        public Bitmap OriginBitmap
        {
            get
            {
                return _originBitmap;
            }
        }
        
    }
}
