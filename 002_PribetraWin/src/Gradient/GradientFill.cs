using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Pribetra.Win.Gradient {
  /// <summary>
  /// A linear gradient from a base colour to EndColor, running at Angle degrees (0 is left to
  /// right, 90 top to bottom). The base colour is not stored: the control passes its own, for
  /// text its ForeColor. Serializable so the designer can keep a value set in the property grid.
  /// </summary>
  [Serializable, TypeConverter(typeof(ExpandableObjectConverter))]
  public class GradientFill
  {
    private Color endColor = Color.White;
    private float angle;

    public GradientFill()
    {
    }

    public GradientFill(Color endColor, float angle)
    {
      this.endColor = endColor;
      this.angle = angle;
    }

    [Description("Colour the gradient runs to, from the base colour."), DefaultValue(typeof(Color), "White")]
    public Color EndColor {
      get { return endColor; }
      set { endColor = value; }
    }

    [Description("Direction of the gradient in degrees, clockwise from left to right."), DefaultValue(0f)]
    public float Angle {
      get { return angle; }
      set { angle = value; }
    }

    /// <summary>
    /// A new brush spanning bounds; the caller disposes it. An empty rectangle is widened to
    /// one pixel, since a gradient needs some extent.
    /// </summary>
    public Brush CreateBrush(Rectangle bounds, Color baseColor)
    {
      Rectangle area = new Rectangle(bounds.X, bounds.Y, Math.Max(1, bounds.Width), Math.Max(1, bounds.Height));
      return new LinearGradientBrush(area, baseColor, endColor, angle);
    }
  }
}
