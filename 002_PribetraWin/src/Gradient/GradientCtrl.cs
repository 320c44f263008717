using System.Windows.Forms;

namespace Pribetra.Win.Gradient {
  /// <summary>
  /// Base of the controls that draw only their foreground in OnPaint. The background (BackColor,
  /// or the parent showing through a transparent BackColor) is painted here, in
  /// OnPaintBackground, before each paint.
  /// </summary>
  public class GradientCtrl : Control
  {
    public GradientCtrl()
    {
    }
  }
}
