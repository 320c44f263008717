/*
 * A PictureBox that accepts ISupportInitialize BeginInit and EndInit calls, both of which do
 * nothing.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace Pribetra.Win.Gradient {
  internal class PictureBox11 : PictureBox, ISupportInitialize
  {
    public PictureBox11()
    {
    }
    public void BeginInit() {
    }
    public void EndInit() {
    }
  }
}
