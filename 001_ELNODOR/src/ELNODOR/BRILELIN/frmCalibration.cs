/*
 * Copies the auxiliary-input settings of a shared EngineData into the controls at construction,
 * and back only in the OK button's Click handler, which runs before the form closes with
 * DialogResult.OK. The caller's input range bounds only the offset spin box and labels the dialog;
 * the other spin boxes keep their fixed limits of plus or minus one million.
 */
using System;
using System.Windows.Forms;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// The auxiliary input: whether it is sampled, what it measures and in which units, the
    /// multiplier and offset that scale its volts, and the Y2 axis range. OK writes them to the
    /// engine data; Cancel leaves it unchanged.
    /// </summary>
    public partial class frmCalibration : Form
    {
        /// <summary>
        /// This is the caller's object, not a copy, so OK writes straight into it.
        /// </summary>
        private EngineData engData;
        private CheckBox chkSample;
        private Label labelDesc;
        private TextBox txtDesc;
        private Label labelUnits;
        private TextBox txtUnits;
        private Label labelMultiplier;
        private NumericUpDown numMultiplier;
        private Label labelOffset;
        private NumericUpDown numOffset;
        private Label labelMax;
        private NumericUpDown numMax;
        private Label labelMin;
        private NumericUpDown numMin;
        private Label lblRange;
        private Button btnOK;
        private Button btnCancel;

        /// <summary>
        /// max and min are the input's range in volts; the offset stays within it.
        /// </summary>
        public frmCalibration(EngineData engData, int max, int min)
        {
            InitializeComponent();
            this.engData = engData;
            // With min -10 and max 10 this reads "Input range -10 V to 10 V".
            lblRange.Text = "Input range " + min + " V to " + max + " V";
            // Must come before the Value assignments below, because a Value outside
            // Minimum..Maximum throws ArgumentOutOfRangeException. A stored offset outside the
            // input range, or any stored value beyond one million, stops construction.
            numOffset.Maximum = max;
            numOffset.Minimum = min;
            chkSample.Checked = engData.SampleSecondaryInput;
            txtDesc.Text = engData.SecondaryDesc;
            txtUnits.Text = engData.SecondaryUnits;
            numMultiplier.Value = (decimal)engData.SecondaryMultiplier;
            numOffset.Value = (decimal)engData.SecondaryOffset;
            numMax.Value = (decimal)engData.SecondaryMax;
            numMin.Value = (decimal)engData.SecondaryMin;
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.chkSample = new System.Windows.Forms.CheckBox();
            this.labelDesc = new System.Windows.Forms.Label();
            this.txtDesc = new System.Windows.Forms.TextBox();
            this.labelUnits = new System.Windows.Forms.Label();
            this.txtUnits = new System.Windows.Forms.TextBox();
            this.labelMultiplier = new System.Windows.Forms.Label();
            this.numMultiplier = new System.Windows.Forms.NumericUpDown();
            this.labelOffset = new System.Windows.Forms.Label();
            this.numOffset = new System.Windows.Forms.NumericUpDown();
            this.labelMax = new System.Windows.Forms.Label();
            this.numMax = new System.Windows.Forms.NumericUpDown();
            this.labelMin = new System.Windows.Forms.Label();
            this.numMin = new System.Windows.Forms.NumericUpDown();
            this.lblRange = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numMultiplier)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMax)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).BeginInit();
            this.SuspendLayout();
            // 
            // chkSample
            // 
            this.chkSample.Location = new System.Drawing.Point(12, 12);
            this.chkSample.Name = "chkSample";
            this.chkSample.Size = new System.Drawing.Size(300, 20);
            this.chkSample.TabIndex = 0;
            this.chkSample.Text = "Sample the auxiliary input";
            // 
            // labelDesc
            // 
            this.labelDesc.Location = new System.Drawing.Point(12, 45);
            this.labelDesc.Name = "labelDesc";
            this.labelDesc.Size = new System.Drawing.Size(140, 20);
            this.labelDesc.TabIndex = 1;
            this.labelDesc.Text = "Description";
            // 
            // txtDesc
            // 
            this.txtDesc.Location = new System.Drawing.Point(156, 42);
            this.txtDesc.Name = "txtDesc";
            this.txtDesc.Size = new System.Drawing.Size(156, 20);
            this.txtDesc.TabIndex = 2;
            // 
            // labelUnits
            // 
            this.labelUnits.Location = new System.Drawing.Point(12, 73);
            this.labelUnits.Name = "labelUnits";
            this.labelUnits.Size = new System.Drawing.Size(140, 20);
            this.labelUnits.TabIndex = 3;
            this.labelUnits.Text = "Units";
            // 
            // txtUnits
            // 
            this.txtUnits.Location = new System.Drawing.Point(156, 70);
            this.txtUnits.Name = "txtUnits";
            this.txtUnits.Size = new System.Drawing.Size(156, 20);
            this.txtUnits.TabIndex = 4;
            // 
            // labelMultiplier
            // 
            this.labelMultiplier.Location = new System.Drawing.Point(12, 101);
            this.labelMultiplier.Name = "labelMultiplier";
            this.labelMultiplier.Size = new System.Drawing.Size(140, 20);
            this.labelMultiplier.TabIndex = 5;
            this.labelMultiplier.Text = "Multiplier";
            // 
            // numMultiplier
            // 
            this.numMultiplier.DecimalPlaces = 3;
            this.numMultiplier.Location = new System.Drawing.Point(156, 98);
            this.numMultiplier.Maximum = new decimal(1000000);
            this.numMultiplier.Minimum = new decimal(-1000000);
            this.numMultiplier.Name = "numMultiplier";
            this.numMultiplier.Size = new System.Drawing.Size(156, 20);
            this.numMultiplier.TabIndex = 6;
            // 
            // labelOffset
            // 
            this.labelOffset.Location = new System.Drawing.Point(12, 129);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(140, 20);
            this.labelOffset.TabIndex = 7;
            this.labelOffset.Text = "Offset (V)";
            // 
            // numOffset
            // 
            this.numOffset.DecimalPlaces = 3;
            this.numOffset.Location = new System.Drawing.Point(156, 126);
            this.numOffset.Maximum = new decimal(1000000);
            this.numOffset.Minimum = new decimal(-1000000);
            this.numOffset.Name = "numOffset";
            this.numOffset.Size = new System.Drawing.Size(156, 20);
            this.numOffset.TabIndex = 8;
            // 
            // labelMax
            // 
            this.labelMax.Location = new System.Drawing.Point(12, 157);
            this.labelMax.Name = "labelMax";
            this.labelMax.Size = new System.Drawing.Size(140, 20);
            this.labelMax.TabIndex = 9;
            this.labelMax.Text = "Y2 axis maximum";
            // 
            // numMax
            // 
            this.numMax.DecimalPlaces = 3;
            this.numMax.Location = new System.Drawing.Point(156, 154);
            this.numMax.Maximum = new decimal(1000000);
            this.numMax.Minimum = new decimal(-1000000);
            this.numMax.Name = "numMax";
            this.numMax.Size = new System.Drawing.Size(156, 20);
            this.numMax.TabIndex = 10;
            // 
            // labelMin
            // 
            this.labelMin.Location = new System.Drawing.Point(12, 185);
            this.labelMin.Name = "labelMin";
            this.labelMin.Size = new System.Drawing.Size(140, 20);
            this.labelMin.TabIndex = 11;
            this.labelMin.Text = "Y2 axis minimum";
            // 
            // numMin
            // 
            this.numMin.DecimalPlaces = 3;
            this.numMin.Location = new System.Drawing.Point(156, 182);
            this.numMin.Maximum = new decimal(1000000);
            this.numMin.Minimum = new decimal(-1000000);
            this.numMin.Name = "numMin";
            this.numMin.Size = new System.Drawing.Size(156, 20);
            this.numMin.TabIndex = 12;
            // 
            // lblRange
            // 
            this.lblRange.Location = new System.Drawing.Point(12, 213);
            this.lblRange.Name = "lblRange";
            this.lblRange.Size = new System.Drawing.Size(300, 20);
            this.lblRange.TabIndex = 13;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 242);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 24);
            this.btnOK.TabIndex = 14;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(236, 242);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 24);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            // 
            // frmCalibration
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(324, 278);
            this.Controls.Add(this.chkSample);
            this.Controls.Add(this.labelDesc);
            this.Controls.Add(this.txtDesc);
            this.Controls.Add(this.labelUnits);
            this.Controls.Add(this.txtUnits);
            this.Controls.Add(this.labelMultiplier);
            this.Controls.Add(this.numMultiplier);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.numOffset);
            this.Controls.Add(this.labelMax);
            this.Controls.Add(this.numMax);
            this.Controls.Add(this.labelMin);
            this.Controls.Add(this.numMin);
            this.Controls.Add(this.lblRange);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCalibration";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Auxiliary Input";
            ((System.ComponentModel.ISupportInitialize)(this.numMultiplier)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numOffset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMax)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMin)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private void btnOK_Click(object sender, EventArgs e)
        {
            engData.SampleSecondaryInput = chkSample.Checked;
            engData.SecondaryDesc = txtDesc.Text;
            engData.SecondaryUnits = txtUnits.Text;
            engData.SecondaryMultiplier = (float)numMultiplier.Value;
            engData.SecondaryOffset = (float)numOffset.Value;
            engData.SecondaryMax = (float)numMax.Value;
            engData.SecondaryMin = (float)numMin.Value;
        }
    }
}
