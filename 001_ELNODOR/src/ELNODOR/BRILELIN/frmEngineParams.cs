using System;
using System.Windows.Forms;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace ELNODOR.BRILELIN
{
    /// <summary>
    /// "View equipment configuration": the engine parameters and the charge amplifier settings
    /// that go with them, read only.
    /// </summary>
    public partial class frmEngineParams : Form
    {
        private Label labelDescription;
        private Label lblDescription;
        private Label labelEngType;
        private Label lblEngType;
        private Label labelCrankArmRadius;
        private Label lblCrankArmRadius;
        private Label labelConRodLength;
        private Label lblConRodLength;
        private Label labelCompressionRatio;
        private Label lblCompressionRatio;
        private Label labelEngineBore;
        private Label lblEngineBore;
        private Label labelPeakCylinderPressure;
        private Label lblPeakCylinderPressure;
        private Label labelSensitivity;
        private Label lblSensitivity;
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

        /// <summary>
        /// Fills the labels once from engineParams, so later changes to that object do not show on
        /// an open form.
        /// </summary>
        public frmEngineParams(EngineParams engineParams)
        {
            InitializeComponent();
            lblDescription.Text = engineParams.Description;
            lblEngType.Text = EngineTypeName(engineParams.EngType);
            lblCrankArmRadius.Text = engineParams.CrankArmRadius.ToString();
            lblConRodLength.Text = engineParams.ConRodLength.ToString();
            lblCompressionRatio.Text = engineParams.CompressionRatio.ToString();
            lblEngineBore.Text = engineParams.EngineBore.ToString();
            lblPeakCylinderPressure.Text = engineParams.PeakCylinderPressure.ToString();
            lblSensitivity.Text = engineParams.Sensitivity.ToString();
            // The amplifier settings come from the same pressure and sensitivity shown above them,
            // so the group always matches the displayed values.
            EngineParams.ChargeAmpSettings amp = engineParams.CalculateAmpSettings(engineParams.PeakCylinderPressure, engineParams.Sensitivity);
            // The setting fields are strings and are shown exactly as CalculateAmpSettings returns
            // them.
            lblHundreds.Text = amp.hundreds;
            lblTens.Text = amp.tens;
            lblOnes.Text = amp.ones;
            lblMultiplier.Text = amp.multiplier;
        }

        /// <summary>
        /// The name shown for an engine type; the edit form lists them in the same order.
        /// </summary>
        internal static string EngineTypeName(EngineType engType)
        {
            // Any value other than twoStroke or Diesel falls to the default, so an unlisted engine
            // type is shown as "4 Stroke".
            switch (engType)
            {
                case EngineType.twoStroke:
                    return "2 Stroke";
                case EngineType.Diesel:
                    return "Diesel";
                default:
                    return "4 Stroke";
            }
        }

        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            this.labelDescription = new System.Windows.Forms.Label();
            this.lblDescription = new System.Windows.Forms.Label();
            this.labelEngType = new System.Windows.Forms.Label();
            this.lblEngType = new System.Windows.Forms.Label();
            this.labelCrankArmRadius = new System.Windows.Forms.Label();
            this.lblCrankArmRadius = new System.Windows.Forms.Label();
            this.labelConRodLength = new System.Windows.Forms.Label();
            this.lblConRodLength = new System.Windows.Forms.Label();
            this.labelCompressionRatio = new System.Windows.Forms.Label();
            this.lblCompressionRatio = new System.Windows.Forms.Label();
            this.labelEngineBore = new System.Windows.Forms.Label();
            this.lblEngineBore = new System.Windows.Forms.Label();
            this.labelPeakCylinderPressure = new System.Windows.Forms.Label();
            this.lblPeakCylinderPressure = new System.Windows.Forms.Label();
            this.labelSensitivity = new System.Windows.Forms.Label();
            this.lblSensitivity = new System.Windows.Forms.Label();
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
            this.groupAmp.SuspendLayout();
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
            // lblDescription
            // 
            this.lblDescription.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblDescription.Location = new System.Drawing.Point(186, 12);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(180, 20);
            this.lblDescription.TabIndex = 1;
            // 
            // labelEngType
            // 
            this.labelEngType.Location = new System.Drawing.Point(12, 43);
            this.labelEngType.Name = "labelEngType";
            this.labelEngType.Size = new System.Drawing.Size(170, 20);
            this.labelEngType.TabIndex = 2;
            this.labelEngType.Text = "Engine type";
            // 
            // lblEngType
            // 
            this.lblEngType.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblEngType.Location = new System.Drawing.Point(186, 40);
            this.lblEngType.Name = "lblEngType";
            this.lblEngType.Size = new System.Drawing.Size(180, 20);
            this.lblEngType.TabIndex = 3;
            // 
            // labelCrankArmRadius
            // 
            this.labelCrankArmRadius.Location = new System.Drawing.Point(12, 71);
            this.labelCrankArmRadius.Name = "labelCrankArmRadius";
            this.labelCrankArmRadius.Size = new System.Drawing.Size(170, 20);
            this.labelCrankArmRadius.TabIndex = 4;
            this.labelCrankArmRadius.Text = "Crank arm radius (mm)";
            // 
            // lblCrankArmRadius
            // 
            this.lblCrankArmRadius.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCrankArmRadius.Location = new System.Drawing.Point(186, 68);
            this.lblCrankArmRadius.Name = "lblCrankArmRadius";
            this.lblCrankArmRadius.Size = new System.Drawing.Size(180, 20);
            this.lblCrankArmRadius.TabIndex = 5;
            // 
            // labelConRodLength
            // 
            this.labelConRodLength.Location = new System.Drawing.Point(12, 99);
            this.labelConRodLength.Name = "labelConRodLength";
            this.labelConRodLength.Size = new System.Drawing.Size(170, 20);
            this.labelConRodLength.TabIndex = 6;
            this.labelConRodLength.Text = "Con rod length (mm)";
            // 
            // lblConRodLength
            // 
            this.lblConRodLength.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblConRodLength.Location = new System.Drawing.Point(186, 96);
            this.lblConRodLength.Name = "lblConRodLength";
            this.lblConRodLength.Size = new System.Drawing.Size(180, 20);
            this.lblConRodLength.TabIndex = 7;
            // 
            // labelCompressionRatio
            // 
            this.labelCompressionRatio.Location = new System.Drawing.Point(12, 127);
            this.labelCompressionRatio.Name = "labelCompressionRatio";
            this.labelCompressionRatio.Size = new System.Drawing.Size(170, 20);
            this.labelCompressionRatio.TabIndex = 8;
            this.labelCompressionRatio.Text = "Compression ratio";
            // 
            // lblCompressionRatio
            // 
            this.lblCompressionRatio.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblCompressionRatio.Location = new System.Drawing.Point(186, 124);
            this.lblCompressionRatio.Name = "lblCompressionRatio";
            this.lblCompressionRatio.Size = new System.Drawing.Size(180, 20);
            this.lblCompressionRatio.TabIndex = 9;
            // 
            // labelEngineBore
            // 
            this.labelEngineBore.Location = new System.Drawing.Point(12, 155);
            this.labelEngineBore.Name = "labelEngineBore";
            this.labelEngineBore.Size = new System.Drawing.Size(170, 20);
            this.labelEngineBore.TabIndex = 10;
            this.labelEngineBore.Text = "Bore (mm)";
            // 
            // lblEngineBore
            // 
            this.lblEngineBore.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblEngineBore.Location = new System.Drawing.Point(186, 152);
            this.lblEngineBore.Name = "lblEngineBore";
            this.lblEngineBore.Size = new System.Drawing.Size(180, 20);
            this.lblEngineBore.TabIndex = 11;
            // 
            // labelPeakCylinderPressure
            // 
            this.labelPeakCylinderPressure.Location = new System.Drawing.Point(12, 183);
            this.labelPeakCylinderPressure.Name = "labelPeakCylinderPressure";
            this.labelPeakCylinderPressure.Size = new System.Drawing.Size(170, 20);
            this.labelPeakCylinderPressure.TabIndex = 12;
            this.labelPeakCylinderPressure.Text = "Peak cylinder pressure (bar)";
            // 
            // lblPeakCylinderPressure
            // 
            this.lblPeakCylinderPressure.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPeakCylinderPressure.Location = new System.Drawing.Point(186, 180);
            this.lblPeakCylinderPressure.Name = "lblPeakCylinderPressure";
            this.lblPeakCylinderPressure.Size = new System.Drawing.Size(180, 20);
            this.lblPeakCylinderPressure.TabIndex = 13;
            // 
            // labelSensitivity
            // 
            this.labelSensitivity.Location = new System.Drawing.Point(12, 211);
            this.labelSensitivity.Name = "labelSensitivity";
            this.labelSensitivity.Size = new System.Drawing.Size(170, 20);
            this.labelSensitivity.TabIndex = 14;
            this.labelSensitivity.Text = "Sensitivity (pC/bar)";
            // 
            // lblSensitivity
            // 
            this.lblSensitivity.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSensitivity.Location = new System.Drawing.Point(186, 208);
            this.lblSensitivity.Name = "lblSensitivity";
            this.lblSensitivity.Size = new System.Drawing.Size(180, 20);
            this.lblSensitivity.TabIndex = 15;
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
            this.btnOK.Location = new System.Drawing.Point(290, 312);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(76, 24);
            this.btnOK.TabIndex = 25;
            this.btnOK.Text = "OK";
            // 
            // frmEngineParams
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(378, 348);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.labelEngType);
            this.Controls.Add(this.lblEngType);
            this.Controls.Add(this.labelCrankArmRadius);
            this.Controls.Add(this.lblCrankArmRadius);
            this.Controls.Add(this.labelConRodLength);
            this.Controls.Add(this.lblConRodLength);
            this.Controls.Add(this.labelCompressionRatio);
            this.Controls.Add(this.lblCompressionRatio);
            this.Controls.Add(this.labelEngineBore);
            this.Controls.Add(this.lblEngineBore);
            this.Controls.Add(this.labelPeakCylinderPressure);
            this.Controls.Add(this.lblPeakCylinderPressure);
            this.Controls.Add(this.labelSensitivity);
            this.Controls.Add(this.lblSensitivity);
            this.Controls.Add(this.groupAmp);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmEngineParams";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "View equipment configuration";
            this.groupAmp.ResumeLayout(false);
            this.ResumeLayout(false);


        }
        #endregion
    }
}
