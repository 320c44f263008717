/*
 * Edits GradientFill properties in a property grid. Because the edit style is Modal, the grid
 * shows a button that calls EditValue. EditValue opens GradientDialog on a copy of the current
 * fill and returns the dialog's fill when it closes with OK. PaintValue draws the grid's swatch
 * with the fill's own brush. Both take their base colour from GetBaseColor, which reads the
 * attribute on the edited property and then the property of the instance that the attribute names.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Pribetra.Win.Gradient {
  /// <summary>
  /// Property grid editor for a GradientFill: a swatch in the grid and a dialog with a preview.
  /// The base colour comes from the property named by GradientEditorParameters on the edited
  /// property, for example the control's ForeColor.
  /// </summary>
  public class GradientEditor : UITypeEditor
  {
    /// <summary>
    /// Names the property of the edited object that holds the gradient's base colour.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class GradientEditorParametersAttribute : Attribute
    {
      /// <summary>
      /// The name is kept as given and is only checked when GetBaseColor looks it up.
      /// </summary>
      private string baseColorProperty;

      public GradientEditorParametersAttribute(string baseColorProperty)
      {
        this.baseColorProperty = baseColorProperty;
      }

      public string BaseColorProperty {
        get { return baseColorProperty; }
      }
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
    {
      // Modal makes the grid show an ellipsis button that opens the dialog through EditValue.
      return UITypeEditorEditStyle.Modal;
    }

    /// <summary>
    /// Returns the fill chosen in the dialog, null when it was removed, or the old value when
    /// the dialog was cancelled.
    /// </summary>
    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      // With no provider, or no editor service (for example outside a designer), the value is
      // returned unchanged.
      IWindowsFormsEditorService service = null;
      if (provider != null) {
        service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
      }
      if (service == null) {
        return value;
      }
      // A value that is not a GradientFill arrives as null, and the dialog then starts from a new
      // default fill.
      using (GradientDialog dialog = new GradientDialog(GetBaseColor(context), value as GradientFill)) {
        // The None button also closes with OK, after setting the fill to null, so null is returned
        // and the fill is removed. Cancel or closing the window returns the old value.
        if (service.ShowDialog(dialog) == DialogResult.OK) {
          return dialog.Fill;
        }
      }
      return value;
    }

    public override bool GetPaintValueSupported(ITypeDescriptorContext context)
    {
      // Returning true makes the grid reserve a swatch box and call PaintValue for it.
      return true;
    }

    public override void PaintValue(PaintValueEventArgs e)
    {
      // A null fill paints nothing, so the swatch stays blank.
      GradientFill fill = e.Value as GradientFill;
      if (fill != null) {
        using (Brush brush = fill.CreateBrush(e.Bounds, GetBaseColor(e.Context))) {
          e.Graphics.FillRectangle(brush, e.Bounds);
        }
      }
    }

    /// <summary>
    /// The current value of the property the attribute names, or black when there is none.
    /// </summary>
    private static Color GetBaseColor(ITypeDescriptorContext context)
    {
      // The context, its instance or its property descriptor can each be missing, for example when
      // the grid paints a swatch outside an edit.
      if (context != null && context.Instance != null && context.PropertyDescriptor != null) {
        GradientEditorParametersAttribute parameters =
          context.PropertyDescriptor.Attributes[typeof(GradientEditorParametersAttribute)] as GradientEditorParametersAttribute;
        if (parameters != null) {
          // A missing name, or a property that is not of type Color (such as a string), falls
          // through to black.
          PropertyDescriptor baseColor = TypeDescriptor.GetProperties(context.Instance)[parameters.BaseColorProperty];
          if (baseColor != null && baseColor.PropertyType == typeof(Color)) {
            return (Color)baseColor.GetValue(context.Instance);
          }
        }
      }
      return Color.Black;
    }

    /// <summary>
    /// Picks the end colour and angle, previewing the gradient from the base colour.
    /// </summary>
    private class GradientDialog : Form
    {
      private Color baseColor;
      /// <summary>
      /// This is the dialog's working copy. It becomes null once None is pressed.
      /// </summary>
      private GradientFill fill;
      private PictureBox11 preview;
      private NumericUpDown angle;
      private Button endColor;
      private Button none;
      private Button ok;
      private Button cancel;

      internal GradientDialog(Color baseColor, GradientFill fill)
      {
        this.baseColor = baseColor;
        // Copying means changes made in the dialog never touch the object the grid holds, so
        // Cancel leaves that object exactly as it was.
        this.fill = fill == null ? new GradientFill() : new GradientFill(fill.EndColor, fill.Angle);

        preview = new PictureBox11();
        angle = new NumericUpDown();
        endColor = new Button();
        none = new Button();
        ok = new Button();
        cancel = new Button();
        ((ISupportInitialize)preview).BeginInit();
        ((ISupportInitialize)angle).BeginInit();
        SuspendLayout();

        preview.Location = new Point(12, 12);
        preview.Size = new Size(260, 60);
        preview.BorderStyle = BorderStyle.FixedSingle;
        preview.Paint += new PaintEventHandler(PreviewPaint);

        endColor.Location = new Point(12, 84);
        endColor.Size = new Size(100, 23);
        endColor.Text = "End colour...";
        endColor.Click += new EventHandler(EndColorClick);

        angle.Location = new Point(124, 86);
        angle.Size = new Size(60, 20);
        angle.Minimum = -360;
        angle.Maximum = 360;
        // NumericUpDown.Value throws outside Minimum..Maximum, so the angle is clamped first. For
        // example, 450 degrees opens as 360.
        angle.Value = Math.Max(angle.Minimum, Math.Min(angle.Maximum, (decimal)this.fill.Angle));
        angle.ValueChanged += new EventHandler(AngleChanged);

        none.Location = new Point(12, 119);
        none.Size = new Size(75, 23);
        none.Text = "None";
        // Click runs NoneClick, and the OK result then closes the dialog, so EditValue returns
        // null.
        none.DialogResult = DialogResult.OK;
        none.Click += new EventHandler(NoneClick);

        ok.Location = new Point(116, 119);
        ok.Size = new Size(75, 23);
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;

        cancel.Location = new Point(197, 119);
        cancel.Size = new Size(75, 23);
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;

        // Enter confirms and Escape cancels.
        AcceptButton = ok;
        CancelButton = cancel;
        ClientSize = new Size(284, 154);
        Controls.AddRange(new Control[] { preview, endColor, angle, none, ok, cancel });
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Gradient";
        ((ISupportInitialize)preview).EndInit();
        ((ISupportInitialize)angle).EndInit();
        ResumeLayout(false);
      }

      internal GradientFill Fill {
        get { return fill; }
      }

      private void PreviewPaint(object sender, PaintEventArgs e)
      {
        // After None the fill is null and the preview stays empty.
        if (fill != null) {
          using (Brush brush = fill.CreateBrush(preview.ClientRectangle, baseColor)) {
            e.Graphics.FillRectangle(brush, preview.ClientRectangle);
          }
        }
      }

      private void EndColorClick(object sender, EventArgs e)
      {
        using (ColorDialog colors = new ColorDialog()) {
          colors.Color = fill.EndColor;
          if (colors.ShowDialog(this) == DialogResult.OK) {
            fill.EndColor = colors.Color;
            preview.Invalidate();
          }
        }
      }

      private void AngleChanged(object sender, EventArgs e)
      {
        // The decimal from the spinner is narrowed to float, and the preview is redrawn with the
        // new angle.
        fill.Angle = (float)angle.Value;
        preview.Invalidate();
      }

      private void NoneClick(object sender, EventArgs e)
      {
        fill = null;
      }
    }
  }
}
