/*
 * Holds one inline image of an HTMLLabel together with its layout data: explicit size, border,
 * spacing margins, alignment, and the line and x-position that the label's layout assigns.
 * GetWidth and GetHeight report the space the image takes, including border and margins, scaled
 * from the image's own resolution to the Graphics DPI. Draw paints the image at a given origin.
 * Before drawing, it offers the image to the owning control's OnPaintImage, and it outlines a
 * missing image with a placeholder box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;

namespace Pribetra.Win
{
	internal class HTMLImage : IDisposable
	{
    private Image _image;
    private LineDetails _line;
    private float _position;
    private float _remainder;
    private ImageAlignment _alignment = ImageAlignment.Bottom;
    /// <summary>
    /// -1 marks no explicit width, so GetWidth and Draw fall back to the image size, or to 50 when
    /// there is no image.
    /// </summary>
    private float _specifiedWidth = -1;
    private float _specifiedHeight = -1;
    /// <summary>
    /// Int32.MaxValue marks a border that was never set. The Border getter reports it as 0, but
    /// Draw still tells it apart from an explicit border.
    /// </summary>
    private int _border = Int32.MaxValue;
    private Margins _space = new Margins(0, 0, 0, 0);
    private HTMLLabel _ctrl;
    private string _fileName;
    /// <summary>
    /// When false, Dispose only drops the reference and leaves the Image to be disposed by whoever
    /// else holds it.
    /// </summary>
    private bool _disposeImageWhenDone = true;

    internal HTMLImage(HTMLLabel ctrl)
    {
      _ctrl = ctrl;
    }

    internal string FileName {
      get { return _fileName; }
      set { _fileName = value; }
    }

    internal bool DisposeImageWhenDone {
      get { return _disposeImageWhenDone; }
      set { _disposeImageWhenDone = value; }
    }

    public void Dispose() {
      if (_image != null) 
      {
        if (_disposeImageWhenDone) 
        {
          _image.Dispose();
        }
        Image = null;
      }
    }

    internal float Remainder 
    {
      get { return _remainder; }
      set { _remainder = value; }
    }

    internal float XPosition 
    {
      get { return _position; }
      set { _position = value; }
    }

    internal float Width 
    {
      set { _specifiedWidth = value; }
    }

    internal int GetWidth(Graphics g) 
    {
      if (_specifiedWidth != -1)
      {
        return (int) Math.Ceiling(_specifiedWidth + (2 * Border) + _space.Left + _space.Right);
      }

      if (_image != null) 
      {
        float rawwidth = _image.Size.Width + (2 * Border) + _space.Left + _space.Right;
        // Example: a 100-pixel-wide image with Border 2 and HSpace 5 gives 100 + 4 + 10 = 114.
        // Drawn at 96 DPI from a 72 DPI image, that becomes 114 * 96 / 72 = 152.
        return (int) Math.Ceiling(rawwidth * (g.DpiX / _image.HorizontalResolution));
      }

      return 50;
    }

    internal float Height 
    {
      set { _specifiedHeight = value; }
    }

    internal int GetHeight(Graphics g) 
    {
      if (_specifiedHeight != -1) 
      {
        return (int) Math.Ceiling(_specifiedHeight + (2 * Border) + _space.Top + _space.Bottom);
      }

      if (_image != null) 
      {
        float rawheight = _image.Size.Height + (2 * Border) + _space.Top + _space.Bottom;
        return (int) Math.Ceiling(rawheight * (g.DpiY / _image.VerticalResolution));
      }

      return 50;
    }

    internal int Border 
    {
      get 
      { 
        if (_border == Int32.MaxValue) { return 0; }
        return _border; 
      }
      set { _border = value; }
    }

    internal int HSpace 
    {
      // HSpace and VSpace set both sides at once, while the single-side setters below change just
      // one side of the same Margins.
      set { _space.Left = value; _space.Right = value; }
    }

    internal int VSpace 
    {
      set { _space.Top = value; _space.Bottom = value; }
    }

    internal Margins Space 
    {
      get { return _space; }
      set { _space = value; }
    }

    internal int TSpace 
    {
      set { _space.Top = value; }
    }

    internal int BSpace 
    {
      set { _space.Bottom = value; }
    }

    internal int LSpace 
    {
      set { _space.Left = value; }
    }

    internal int RSpace 
    {
      set { _space.Right = value; }
    }

    internal LineDetails Line 
    {
      get { return _line; }
      set { _line = value; }
    }

    internal ImageAlignment Alignment 
    {
      get { return _alignment; }
      set { _alignment = value; }
    }

    internal Image Image 
    {
      get { return _image; }
      set { _image = value; }
    }

    internal void Draw(Graphics g, float x, float y) 
    {
      float w, h, fx, fy, scaleX, scaleY;
      if (_image != null) 
      {
        scaleX = (g.DpiX / _image.HorizontalResolution);
        scaleY = (g.DpiY / _image.VerticalResolution);
      } else { 
        scaleX = 1;
        scaleY = 1;
      }

      if (_specifiedWidth != -1) 
      {
        w = _specifiedWidth * scaleX;
      } else if (_image != null) 
      {
        w = _image.Size.Width * scaleX;
      } else 
      {
        w = 50;
      }
    
      if (_specifiedHeight != -1) 
      {
        h = _specifiedHeight * scaleY;
      } else if (_image != null) 
      {
        h = _image.Size.Height * scaleY;
      } else 
      {
        h = 50;
      }

      // The picture starts inside the border and the left or top margin, converted by the same DPI
      // ratio as its size.
      fx = x + (Border + _space.Left) * scaleX;
      fy = y + (Border + _space.Top) * scaleY;
      if (_image != null) 
      {
        System.Drawing.RectangleF dest = new RectangleF(fx, fy, w, h);
        PaintImageEventArgs e =
          new PaintImageEventArgs(g, _image, _fileName, dest);
        // A handler that returns true has painted the image itself, so the default DrawImage is
        // skipped.
        if (!_ctrl.OnPaintImage(e))
        {
          g.DrawImage(_image, fx, fy, w, h);
        }
      }
      // With an image and an unset border, _border is still positive but Border is 0, so the pen
      // gets width 0 and no outline is drawn. With no image, an unset border yields a 1-pixel
      // placeholder box.
      if (_border > 0 || Image == null) 
      {
        Pen p = new Pen(Color.Black);
        p.Alignment = PenAlignment.Center;
        if (_image == null) 
        {
          if (_border == Int32.MaxValue) 
          {
            p.Width = 1;
          } else 
          {
            p.Width = _border;
          }
        } else 
        {
          p.Width = (Border * ((scaleX + scaleY)/2));
        }
        if (p.Width > 0) 
        {
          if (p.Width < 1.1)
          {
            // A thin pen outlines from one unit above and left of the picture to its right and
            // bottom edges.
            g.DrawRectangle(p, fx - 1, fy - 1, w + 1, h + 1);
          } else 
          {
            // Because the pen is centred on the path, offsetting by half its width puts the stroke
            // just outside the picture. For width 4, the rectangle starts 2 units out and is w + 4
            // wide.
            float penhalfwidth = (p.Width / 2);
            g.DrawRectangle(p, fx - penhalfwidth, fy - penhalfwidth, w + p.Width, h + p.Width);
          }
        }
        p.Dispose();
      }
    }
  }
}
