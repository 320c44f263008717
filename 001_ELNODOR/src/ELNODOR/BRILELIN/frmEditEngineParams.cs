/*
 * Edits an EngineParams in place: the constructor copies each field into a control, and the
 * charge-amplifier labels are recalculated whenever peak pressure or sensitivity changes. One
 * Click handler copies every control back for both OK and Save. Both buttons carry a DialogResult,
 * so the form closes right after that handler, and the caller tells Save from OK by the result.
 */
using System;
using System.Windows.Forms;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// "Edit equipment configuration": OK applies the values to the engine parameters, Save
    /// (DialogResult.Yes) applies them and has the caller save them to a file, Cancel leaves the
    /// parameters unchanged.
    /// </summary>
    public partial class frmEditEngineParams : Form
    {
        private EngineParams engineParams;
        private Label labelDescription;
        private TextBox txtDescription;
        private Label labelEngType;
        private ComboBox cmbEngType;
        private Label labelCrankArmRadius;
        private NumericUpDown numCrankArmRadius;
        private Label labelConRodLength;
        private NumericUpDown numConRodLength;
        private Label labelCompressionRatio;
        private NumericUpDown numCompressionRatio;
        private Label labelEngineBore;
        private NumericUpDown numEngineBore;
        private Label labelPeakCylinderPressure;
        private NumericUpDown numPeakCylinderPressure;
        private Label labelSensitivity;
        private NumericUpDown numSensitivity;
        private GroupBox groupAmp;
        private Label labelHundreds;
        private Label lblHundreds;
        private Label labelTens;
        private Label lblTens;
        private Label labelOnes;
        private Label lblOnes;
        private Label labelMultiplier;
        private Label lblMultiplier;
        private Button btnOK;
        private Button btnSave;
        private Button btnCancel;

        public frmEditEngineParams(EngineParams engineParams)
        {
            InitializeComponent();
            // Must be set before the spin boxes below are loaded, because setting their values can
            // fire AmpSettings_ValueChanged, which calls into engineParams.
            this.engineParams = engineParams;
            txtDescription.Text = engineParams.Description;
            // The combo index is the enum's numeric value, so this relies on the item order
            // matching EngineType; an index outside 0 to 2 throws ArgumentOutOfRangeException.
            cmbEngType.SelectedIndex = (int)engineParams.EngType;
            numCrankArmRadius.Value = (decimal)engineParams.CrankArmRadius;
            numConRodLength.Value = (decimal)engineParams.ConRodLength;
            numCompressionRatio.Value = (decimal)engineParams.CompressionRatio;
            numEngineBore.Value = (decimal)engineParams.EngineBore;
            numPeakCylinderPressure.Value = engineParams.PeakCylinderPressure;
            numSensitivity.Value = (decimal)engineParams.Sensitivity;
            // ValueChanged fires only when a value actually changes, and the pressure assignment
            // may fire it while sensitivity still holds its starting value. This call fills the
            // labels from both loaded values in every case.
            AmpSettings_ValueChanged(null, null);
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.labelDescription = new System.Windows.Forms.Label();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.labelEngType = new System.Windows.Forms.Label();
            this.cmbEngType = new System.Windows.Forms.ComboBox();
            this.labelCrankArmRadius = new System.Windows.Forms.Label();
            this.numCrankArmRadius = new System.Windows.Forms.NumericUpDown();
            this.labelConRodLength = new System.Windows.Forms.Label();
            this.numConRodLength = new System.Windows.Forms.NumericUpDown();
            this.labelCompressionRatio = new System.Windows.Forms.Label();
            this.numCompressionRatio = new System.Windows.Forms.NumericUpDown();
            this.labelEngineBore = new System.Windows.Forms.Label();
            this.numEngineBore = new System.Windows.Forms.NumericUpDown();
            this.labelPeakCylinderPressure = new System.Windows.Forms.Label();
            this.numPeakCylinderPressure = new System.Windows.Forms.NumericUpDown();
            this.labelSensitivity = new System.Windows.Forms.Label();
            this.numSensitivity = new System.Windows.Forms.NumericUpDown();
            this.groupAmp = new System.Windows.Forms.GroupBox();
            this.labelHundreds = new System.Windows.Forms.Label();
            this.lblHundreds = new System.Windows.Forms.Label();
            this.labelTens = new System.Windows.Forms.Label();
            this.lblTens = new System.Windows.Forms.Label();
            this.labelOnes = new System.Windows.Forms.Label();
            this.lblOnes = new System.Windows.Forms.Label();
            this.labelMultiplier = new System.Windows.Forms.Label();
            this.lblMultiplier = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupAmp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.numCrankArmRadius)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numConRodLength)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCompressionRatio)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numEngineBore)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPeakCylinderPressure)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSensitivity)).BeginInit();
            this.SuspendLayout();
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(12, 15);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(170, 20);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(186, 12);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(180, 20);
            this.txtDescription.TabIndex = 1;
            // 
            // labelEngType
            // 
            this.labelEngType.Location = new System.Drawing.Point(12, 43);
            this.labelEngType.Name = "labelEngType";
            this.labelEngType.Size = new System.Drawing.Size(170, 20);
            this.labelEngType.TabIndex = 2;
            this.labelEngType.Text = "Engine type";
            // 
            // cmbEngType
            // 
            this.cmbEngType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEngType.Items.AddRange(new object[] {
            "4 Stroke",
            "2 Stroke",
            "Diesel"});
            this.cmbEngType.Location = new System.Drawing.Point(186, 40);
            this.cmbEngType.Name = "cmbEngType";
            this.cmbEngType.Size = new System.Drawing.Size(180, 21);
            this.cmbEngType.TabIndex = 3;
            // 
            // labelCrankArmRadius
            // 
            this.labelCrankArmRadius.Location = new System.Drawing.Point(12, 71);
            this.labelCrankArmRadius.Name = "labelCrankArmRadius";
            this.labelCrankArmRadius.Size = new System.Drawing.Size(170, 20);
            this.labelCrankArmRadius.TabIndex = 4;
            this.labelCrankArmRadius.Text = "Crank arm radius (mm)";
            // 
            // numCrankArmRadius
            // 
            this.numCrankArmRadius.DecimalPlaces = 1;
            this.numCrankArmRadius.Location = new System.Drawing.Point(186, 68);
            this.numCrankArmRadius.Maximum = new decimal(500);
            this.numCrankArmRadius.Minimum = new decimal(1);
            this.numCrankArmRadius.Name = "numCrankArmRadius";
            this.numCrankArmRadius.Size = new System.Drawing.Size(180, 20);
            this.numCrankArmRadius.TabIndex = 5;
            // 
            // labelConRodLength
            // 
            this.labelConRodLength.Location = new System.Drawing.Point(12, 99);
            this.labelConRodLength.Name = "labelConRodLength";
            this.labelConRodLength.Size = new System.Drawing.Size(170, 20);
            this.labelConRodLength.TabIndex = 6;
            this.labelConRodLength.Text = "Con rod length (mm)";
            // 
            // numConRodLength
            // 
            this.numConRodLength.DecimalPlaces = 1;
            this.numConRodLength.Location = new System.Drawing.Point(186, 96);
            this.numConRodLength.Maximum = new decimal(2000);
            this.numConRodLength.Minimum = new decimal(1);
            this.numConRodLength.Name = "numConRodLength";
            this.numConRodLength.Size = new System.Drawing.Size(180, 20);
            this.numConRodLength.TabIndex = 7;
            // 
            // labelCompressionRatio
            // 
            this.labelCompressionRatio.Location = new System.Drawing.Point(12, 127);
            this.labelCompressionRatio.Name = "labelCompressionRatio";
            this.labelCompressionRatio.Size = new System.Drawing.Size(170, 20);
            this.labelCompressionRatio.TabIndex = 8;
            this.labelCompressionRatio.Text = "Compression ratio";
            // 
            // numCompressionRatio
            // 
            this.numCompressionRatio.DecimalPlaces = 2;
            this.numCompressionRatio.Location = new System.Drawing.Point(186, 124);
            this.numCompressionRatio.Maximum = new decimal(50);
            this.numCompressionRatio.Minimum = new decimal(1.1);
            this.numCompressionRatio.Name = "numCompressionRatio";
            this.numCompressionRatio.Size = new System.Drawing.Size(180, 20);
            this.numCompressionRatio.TabIndex = 9;
            // 
            // labelEngineBore
            // 
            this.labelEngineBore.Location = new System.Drawing.Point(12, 155);
            this.labelEngineBore.Name = "labelEngineBore";
            this.labelEngineBore.Size = new System.Drawing.Size(170, 20);
            this.labelEngineBore.TabIndex = 10;
            this.labelEngineBore.Text = "Bore (mm)";
            // 
            // numEngineBore
            // 
            this.numEngineBore.DecimalPlaces = 1;
            this.numEngineBore.Location = new System.Drawing.Point(186, 152);
            this.numEngineBore.Maximum = new decimal(1000);
            this.numEngineBore.Minimum = new decimal(1);
            this.numEngineBore.Name = "numEngineBore";
            this.numEngineBore.Size = new System.Drawing.Size(180, 20);
            this.numEngineBore.TabIndex = 11;
            // 
            // labelPeakCylinderPressure
            // 
            this.labelPeakCylinderPressure.Location = new System.Drawing.Point(12, 183);
            this.labelPeakCylinderPressure.Name = "labelPeakCylinderPressure";
            this.labelPeakCylinderPressure.Size = new System.Drawing.Size(170, 20);
            this.labelPeakCylinderPressure.TabIndex = 12;
            this.labelPeakCylinderPressure.Text = "Peak cylinder pressure (bar)";
            // 
            // numPeakCylinderPressure
            // 
            this.numPeakCylinderPressure.Location = new System.Drawing.Point(186, 180);
            this.numPeakCylinderPressure.Maximum = new decimal(500);
            this.numPeakCylinderPressure.Minimum = new decimal(10);
            this.numPeakCylinderPressure.Name = "numPeakCylinderPressure";
            this.numPeakCylinderPressure.Size = new System.Drawing.Size(180, 20);
            this.numPeakCylinderPressure.TabIndex = 13;
            this.numPeakCylinderPressure.ValueChanged += new System.EventHandler(this.AmpSettings_ValueChanged);
            // 
            // labelSensitivity
            // 
            this.labelSensitivity.Location = new System.Drawing.Point(12, 211);
            this.labelSensitivity.Name = "labelSensitivity";
            this.labelSensitivity.Size = new System.Drawing.Size(170, 20);
            this.labelSensitivity.TabIndex = 14;
            this.labelSensitivity.Text = "Sensitivity (pC/bar)";
            // 
            // numSensitivity
            // 
            this.numSensitivity.DecimalPlaces = 2;
            this.numSensitivity.Location = new System.Drawing.Point(186, 208);
            this.numSensitivity.Maximum = new decimal(60);
            this.numSensitivity.Minimum = new decimal(0.1);
            this.numSensitivity.Name = "numSensitivity";
            this.numSensitivity.Size = new System.Drawing.Size(180, 20);
            this.numSensitivity.TabIndex = 15;
            this.numSensitivity.ValueChanged += new System.EventHandler(this.AmpSettings_ValueChanged);
            // 
            // groupAmp
            // 
            this.groupAmp.Controls.Add(this.labelHundreds);
            this.groupAmp.Controls.Add(this.lblHundreds);
            this.groupAmp.Controls.Add(this.labelTens);
            this.groupAmp.Controls.Add(this.lblTens);
            this.groupAmp.Controls.Add(this.labelOnes);
            this.groupAmp.Controls.Add(this.lblOnes);
            this.groupAmp.Controls.Add(this.labelMultiplier);
            this.groupAmp.Controls.Add(this.lblMultiplier);
            this.groupAmp.Location = new System.Drawing.Point(12, 236);
            this.groupAmp.Name = "groupAmp";
            this.groupAmp.Size = new System.Drawing.Size(354, 64);
            this.groupAmp.TabIndex = 16;
            this.groupAmp.TabStop = false;
            this.groupAmp.Text = "Charge amplifier settings";
            // 
            // labelHundreds
            // 
            this.labelHundreds.Location = new System.Drawing.Point(12, 18);
            this.labelHundreds.Name = "labelHundreds";
            this.labelHundreds.Size = new System.Drawing.Size(78, 16);
            this.labelHundreds.TabIndex = 17;
            this.labelHundreds.Text = "Hundreds";
            this.labelHundreds.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblHundreds
            // 
            this.lblHundreds.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblHundreds.Location = new System.Drawing.Point(31, 36);
            this.lblHundreds.Name = "lblHundreds";
            this.lblHundreds.Size = new System.Drawing.Size(40, 20);
            this.lblHundreds.TabIndex = 18;
            this.lblHundreds.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelTens
            // 
            this.labelTens.Location = new System.Drawing.Point(96, 18);
            this.labelTens.Name = "labelTens";
            this.labelTens.Size = new System.Drawing.Size(78, 16);
            this.labelTens.TabIndex = 19;
            this.labelTens.Text = "Tens";
            this.labelTens.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblTens
            // 
            this.lblTens.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblTens.Location = new System.Drawing.Point(115, 36);
            this.lblTens.Name = "lblTens";
            this.lblTens.Size = new System.Drawing.Size(40, 20);
            this.lblTens.TabIndex = 20;
            this.lblTens.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelOnes
            // 
            this.labelOnes.Location = new System.Drawing.Point(180, 18);
            this.labelOnes.Name = "labelOnes";
            this.labelOnes.Size = new System.Drawing.Size(78, 16);
            this.labelOnes.TabIndex = 21;
            this.labelOnes.Text = "Ones";
            this.labelOnes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblOnes
            // 
            this.lblOnes.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblOnes.Location = new System.Drawing.Point(199, 36);
            this.lblOnes.Name = "lblOnes";
            this.lblOnes.Size = new System.Drawing.Size(40, 20);
            this.lblOnes.TabIndex = 22;
            this.lblOnes.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelMultiplier
            // 
            this.labelMultiplier.Location = new System.Drawing.Point(264, 18);
            this.labelMultiplier.Name = "labelMultiplier";
            this.labelMultiplier.Size = new System.Drawing.Size(78, 16);
            this.labelMultiplier.TabIndex = 23;
            this.labelMultiplier.Text = "Multiplier";
            this.labelMultiplier.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblMultiplier
            // 
            this.lblMultiplier.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblMultiplier.Location = new System.Drawing.Point(283, 36);
            this.lblMultiplier.Name = "lblMultiplier";
            this.lblMultiplier.Size = new System.Drawing.Size(40, 20);
            this.lblMultiplier.TabIndex = 24;
            this.lblMultiplier.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(126, 312);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 24);
            this.btnOK.TabIndex = 25;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.ApplyChanges_Click);
            // 
            // btnSave
            // 
            this.btnSave.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.btnSave.Location = new System.Drawing.Point(208, 312);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(76, 24);
            this.btnSave.TabIndex = 26;
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.ApplyChanges_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(290, 312);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(76, 24);
            this.btnCancel.TabIndex = 27;
            this.btnCancel.Text = "Cancel";
            // 
            // frmEditEngineParams
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(378, 348);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.labelEngType);
            this.Controls.Add(this.cmbEngType);
            this.Controls.Add(this.labelCrankArmRadius);
            this.Controls.Add(this.numCrankArmRadius);
            this.Controls.Add(this.labelConRodLength);
            this.Controls.Add(this.numConRodLength);
            this.Controls.Add(this.labelCompressionRatio);
            this.Controls.Add(this.numCompressionRatio);
            this.Controls.Add(this.labelEngineBore);
            this.Controls.Add(this.numEngineBore);
            this.Controls.Add(this.labelPeakCylinderPressure);
            this.Controls.Add(this.numPeakCylinderPressure);
            this.Controls.Add(this.labelSensitivity);
            this.Controls.Add(this.numSensitivity);
            this.Controls.Add(this.groupAmp);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEditEngineParams";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit equipment configuration";
            ((System.ComponentModel.ISupportInitialize)(this.numCrankArmRadius)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numConRodLength)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numCompressionRatio)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numEngineBore)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numPeakCylinderPressure)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSensitivity)).EndInit();
            this.groupAmp.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();


        }
        #endregion

        private void AmpSettings_ValueChanged(object sender, EventArgs e)
        {
            // Works from the unsaved spin-box values rather than the stored fields, so the labels
            // preview the settings before OK or Save.
            EngineParams.ChargeAmpSettings amp = engineParams.CalculateAmpSettings((int)numPeakCylinderPressure.Value, (float)numSensitivity.Value);
            lblHundreds.Text = amp.hundreds;
            lblTens.Text = amp.tens;
            lblOnes.Text = amp.ones;
            lblMultiplier.Text = amp.multiplier;
        }

        /// <summary>
        /// OK and Save both apply the values; the caller saves them after Save.
        /// </summary>
        private void ApplyChanges_Click(object sender, EventArgs e)
        {
            engineParams.Description = txtDescription.Text;
            engineParams.EngType = (EngineType)cmbEngType.SelectedIndex;
            engineParams.CrankArmRadius = (float)numCrankArmRadius.Value;
            engineParams.ConRodLength = (float)numConRodLength.Value;
            engineParams.CompressionRatio = (float)numCompressionRatio.Value;
            engineParams.EngineBore = (float)numEngineBore.Value;
            // The pressure box has no decimal places, so the int cast drops nothing.
            engineParams.PeakCylinderPressure = (int)numPeakCylinderPressure.Value;
            engineParams.Sensitivity = (float)numSensitivity.Value;
        }
    }
}
