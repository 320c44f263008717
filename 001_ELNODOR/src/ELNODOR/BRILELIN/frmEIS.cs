/*
 * Runs the main window of an engine pressure analyser. It takes raw frames from a USB device,
 * converts them to cylinder pressure and an optional auxiliary signal, and stores them per cycle
 * in an EngineData. It charts them with ZedGraph as pressure against crank angle or against
 * chamber volume. After connecting, live frames overwrite cycle 0 and a 500 ms timer shows
 * averaged IMEP and power; after Record, five frames fill cycles 0 to 4 and the form disconnects
 * itself to open the player. The shared frameIndex then drives the trackbar, chart cursor,
 * readouts and animation window, and recordings and engine configs are saved and loaded as XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Xml.Serialization;
using AMS.Profile;
using ZedGraph;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace ELNODOR.BRILELIN
{
    public partial class frmEIS : Form
    {
        /// <summary>
        /// Device link, created in InitUSBComms, which raises the connect, disconnect and data
        /// events handled below; it is null until then, which is why several methods test it first.
        /// </summary>
        private ELNODOR.Communications.USB.ECAUSB usbComms;
        /// <summary>
        /// Point list behind curve1, holding the first revolution; clearing or adding here changes
        /// what curve1 draws, so the chart methods rebuild through these lists.
        /// </summary>
        private PointPairList ppl1;
        private PointPairList ppl2;
        /// <summary>
        /// Point lists of the auxiliary curves; they are filled only while SampleSecondaryInput is
        /// set, with values already shifted by the offset and scaled by the multiplier.
        /// </summary>
        private PointPairList secondaryPPL1;
        private PointPairList secondaryPPL2;
        /// <summary>
        /// Pressure curves for the first and second revolution of a cycle; a two-stroke fills only
        /// curve1.
        /// </summary>
        private TQCurve curve1;
        private TQCurve curve2;
        private TQCurve secondaryCurve1;
        private TQCurve secondaryCurve2;
        private System.ComponentModel.IContainer components;
        private frmEngineParams formEngineParams;
        private frmAnimation formAnimation;
        /// <summary>
        /// Engine configuration in use; LoadParams and FileLoad replace it wholesale, and the
        /// parameter dialogs edit it in place.
        /// </summary>
        private EngineParams engineParams = new EngineParams();
        /// <summary>
        /// Sample store sized for NO_OF_CYCLES cycles of REVS_PER_CYCLE revolutions at
        /// READINGS_PER_REV readings, that is 5 × 2 × 360 readings, even for a two-stroke.
        /// </summary>
        private EngineData engData = new EngineData(NO_OF_CYCLES, READINGS_PER_REV, REVS_PER_CYCLE);
        /// <summary>
        /// X-axis limits applied by SetXAxis: ±200 degrees for the angle chart, recomputed from
        /// cycle 0's volumes for the volume chart.
        /// </summary>
        private float fMaxX = 200;
        private float fMinX = -200;
        private bool IsShowXAxisGridlines = true;
        private bool IsShowYAxisGridlines = true;
        private bool IsShowY2AxisGridlines = false;
        /// <summary>
        /// One reading per degree of crank rotation, indexed 0 to 359 within a revolution.
        /// </summary>
        const int READINGS_PER_REV = 360;
        const int NO_OF_CYCLES = 5;
        const int REVS_PER_CYCLE = 2;
        /// <summary>
        /// Auxiliary channel span in volts; NewDataWithCopy maps raw counts linearly from
        /// MAX_CH2_INPUT down to MIN_CH2_INPUT.
        /// </summary>
        const int MAX_CH2_INPUT = 10;
        const int MIN_CH2_INPUT = -10;
        const string APP_NAME = "Engine Cycle Analyser (ECA100)";
        bool bFirstConnection = true;
        /// <summary>
        /// Frame last sent to the animation window; -1 forces ShowAnimationFrame to send the next
        /// frame even if it is the same number.
        /// </summary>
        private int iCurrentFrame = 0;
        /// <summary>
        /// Cursor position in readings across the cycle, 0 to 719 for a four-stroke or 0 to 359 for
        /// a two-stroke; the trackbar, chart cursor, readouts and animation all follow it.
        /// </summary>
        private int frameIndex = 0;
        /// <summary>
        /// Animation frames per revolution; ShowAnimationFrame scales frameIndex onto 80 or 160
        /// frames.
        /// </summary>
        const int FRAMES_IN_ANIMATION = 80;
        /// <summary>
        /// Largest raw sample count; in both channel conversions a count of 0 maps to the top of
        /// the range and 4095 to the bottom.
        /// </summary>
        const int FULL_RANGE_BITS = 4095;
        /// <summary>
        /// The pressure conversion spans 4/3 of the peak pressure, shifted down by 1/3 of it, so a
        /// peak P gives a range of -P/3 to P; SetPressureAxis uses the same offset.
        /// </summary>
        const float MAX_RANGE_MULTIPLIER = 1.3333333f;
        const float OFFSET_MULTIPLIER = 0.33333333f;
        private EngineType lastEngType;
        private OpenFileDialog openFileDialog1;
        const int START_ANGLE = -180;
        /// <summary>
        /// -999 marks that no geometry has been saved; animationScreenOn uses the saved position
        /// only when X is above 0.
        /// </summary>
        private Point animationFormPos = new Point(-999, -999);
        private Size animationFormSize = new Size(-999, -999);
        /// <summary>
        /// Live-mode accumulators: the number of frames received and their summed IMEP and power
        /// since the last timerIMEPCalcs tick.
        /// </summary>
        private int iNoOfCyclesSinceLastDisplayed = 0;
        private double dIMEPTotal = 0;
        private double dPowerTotal = 0;
        private System.Windows.Forms.Timer animationTimer;
        protected ImageList _internalImages;
        private StatusBarPanel statusBarPanel1;
        private StatusBar statusBar1;
        /// <summary>
        /// Cycle slot the next recorded frame fills; it stays 0 in live mode and reaches
        /// NO_OF_CYCLES when a recording is complete, after which incoming frames are ignored.
        /// </summary>
        private int iCycle;
        private System.Windows.Forms.ToolTip toolTip1;
        private VbPowerPack.BlendPanel blendPanelBackground;
        private AnimatedChart chart;
        private ELNODOR.UI.SmoothPanel panelOutput;
        private LCDLabel lblEngineSpeed;
        private LCDLabel lblIndicatedPower;
        private LCDLabel lblIMEP;
        private ELNODOR.UI.SmoothPanel panelPlayer;
        private GradientControls.ColorTrackBar colorTrackBar1;
        private VbPowerPack.ImageButton FfwdBtn;
        private VbPowerPack.ImageButton BtnRewind;
        private VbPowerPack.ImageButton BtnStop;
        private VbPowerPack.ImageButton BtnPlay;
        private LCDLabel lblAngleVolume;
        private System.Windows.Forms.Label lblAngleVolumeTitle;
        private LCDLabel lblPressure;
        private VbPowerPack.BlendPanel blendPanelAngle;
        private VbPowerPack.BlendPanel blendPanelPressure;
        private System.Windows.Forms.Label labelPressure;
        private VbPowerPack.BlendPanel blendPanelSpeed;
        private System.Windows.Forms.Label labelSpeed;
        private VbPowerPack.BlendPanel blendPanelPower;
        private System.Windows.Forms.Label labelPower;
        private VbPowerPack.BlendPanel blendPanelIMEP;
        private System.Windows.Forms.Label labelIMEP;
        private Most_Recent.MostRecent MRUHandler;
        /// <summary>
        /// Set by Record; it makes NewDataWithCopy advance iCycle instead of averaging into cycle
        /// 0.
        /// </summary>
        private bool bRecordingData;
        /// <summary>
        /// Cycle shown by the charts and labels, chosen in the toolbar combo box; it is reset to 0
        /// whenever data is connected, cleared or loaded.
        /// </summary>
        private int iCycleSelected;
        /// <summary>
        /// True once a full recording exists or a file has loaded; it decides whether disconnecting
        /// opens the player.
        /// </summary>
        private bool bValidData;
        private VbPowerPack.BlendPanel blendPanelSecondary;
        private System.Windows.Forms.Label labelSecondary;
        private System.Windows.Forms.Label labelSecondaryUnits;
        private System.Windows.Forms.Label label5;
        private LCDLabel lblSecondary;
        private PictureBox pictureTDCLeft;
        private PictureBox pictureTDCRight;
        private PictureBox pictureBDCLeft;
        private PictureBox pictureBDCMiddle;
        private SaveFileDialog saveFileDialog1;
        /// <summary>
        /// True for a recording not yet written to disk; connect, open and new ask before
        /// discarding it.
        /// </summary>
        private bool bDataToBeSaved;
        private StatusBarPanel statusBarPanel2;
        private System.Windows.Forms.Timer timerIMEPCalcs;
        /// <summary>
        /// Main-window bounds are captured only in the Normal state, so closing while maximised or
        /// minimised still saves the last normal bounds.
        /// </summary>
        private int xLocation;
        private int yLocation;
        private int width;
        private int height;
        private ToolStripButton btnConnect;
        private ToolStripButton btnDisconnect;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnOpen;
        private ToolStripButton btnSave;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnRecord;
        private ToolStripButton btnPA;
        private ToolStripButton btnPV;
        private ToolStripButton btnFitData;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripButton btnEngineParams;
        private ToolStripComboBox toolbarComboBoxCycleSelect;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem menuFile;
        private ToolStripMenuItem connectionToolStripMenuItem;
        private ToolStripMenuItem dataToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripMenuItem menuAnimation;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem menuNew;
        private ToolStripMenuItem menuFileOpen;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem menuFileSave;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem menuExit;
        private ToolStripMenuItem menuConnect;
        private ToolStripMenuItem menuDisconnect;
        private ToolStripMenuItem menuRecord;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripMenuItem menuPA;
        private ToolStripMenuItem menuPV;
        private ToolStripMenuItem menuOpenConfig;
        private ToolStripMenuItem menuViewConfig;
        private ToolStripMenuItem menuEditConfig;
        private ToolStripMenuItem menuPlay;
        private ToolStripMenuItem menuStop;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem menuShowAnim;
        private ToolStripMenuItem menuShowCursor;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripMenuItem auxillaryInputToolStripMenuItem;
        private NotifyIcon notifyIcon1;
        private ToolStrip toolStrip1;
        /// <summary>
        /// Short name of the current recording without its folder; it is offered as the default
        /// name when saving.
        /// </summary>
        private string szFileName = "";
        /// <summary>
        /// Short name of the current config file, with a DefaultECA ending turned into ECA; it is
        /// used as the default name in the config dialogs.
        /// </summary>
        private string szConfigFileName = "";

        /// <summary>
        /// Builds the chart and connects USB, then loads a command-line file or the default config,
        /// restores window geometry and draws the empty angle chart.
        /// </summary>
        public frmEIS(string fileToLoad)
        {
            InitializeComponent();
            // usbComms is still null here, so this disables every connect and disconnect item
            // until InitUSBComms finds a device.
            SetConnectDisconnectState(false, false);
            InitUSBComms();
            // The profile file's folder holds the default config; it is created if missing, and a
            // failure is only reported.
            string appPath = Path.GetDirectoryName(Xml.GetTQAppXMLFileName());
            if (!Directory.Exists(appPath))
            {
                try
                {
                    Directory.CreateDirectory(appPath);
                }
                catch
                {
                    MessageBox.Show("Unable to create folder :" + appPath, "Write Error", MessageBoxButtons.OK);
                }
            }
            // Blue pressure curves and green auxiliary curves; the auxiliary pair is drawn against
            // the right-hand Y2 axis.
            curve1 = new TQCurve(null, null, null, System.Drawing.Color.Blue, ZedGraph.SymbolType.Circle);
            curve2 = new TQCurve(null, null, null, System.Drawing.Color.Blue, ZedGraph.SymbolType.Circle);
            secondaryCurve1 = new TQCurve(null, null, null, System.Drawing.Color.Green, ZedGraph.SymbolType.Circle);
            secondaryCurve2 = new TQCurve(null, null, null, System.Drawing.Color.Green, ZedGraph.SymbolType.Circle);

            secondaryCurve1.IsY2Axis = true;
            secondaryCurve2.IsY2Axis = true;
            // Both Y axes use fixed scales set by SetPressureAxis and SetY2Axis rather than
            // autoscaling.
            chart.GraphPane.Y2Axis.Scale.MaxAuto = false;
            chart.GraphPane.Y2Axis.Scale.MinAuto = false;
            chart.GraphPane.Y2Axis.Scale.MaxAuto = false;
            chart.GraphPane.Y2Axis.Scale.MinAuto = false;
            ppl1 = (PointPairList)curve1.Points;
            ppl2 = (PointPairList)curve2.Points;
            secondaryPPL1 = (PointPairList)secondaryCurve1.Points;
            secondaryPPL2 = (PointPairList)secondaryCurve2.Points;
            // Size 0 hides the point symbols so only the lines show.
            curve1.Symbol.Size = 0;
            curve2.Symbol.Size = 0;
            secondaryCurve1.Symbol.Size = 0;
            secondaryCurve2.Symbol.Size = 0;
            curve1.Line.IsVisible = true;
            curve2.Line.IsVisible = true;
            chart.GraphPane.CurveList.Add(curve1);
            chart.GraphPane.CurveList.Add(curve2);
            // The auxiliary pair is attached now only if it reports visible; SecondaryInput later
            // attaches or detaches it by checking whether the curve list holds two or four curves.
            if (secondaryCurve1.IsVisible)
            {
                chart.GraphPane.CurveList.Add(secondaryCurve1);
                chart.GraphPane.CurveList.Add(secondaryCurve2);
                chart.GraphPane.Y2Axis.Title.Text = "Auxiliary input (Volts)";
                chart.GraphPane.Y2Axis.Title.FontSpec.Border.Color = secondaryCurve1.Color;

            }
            chart.GraphPane.XAxis.Title.Text = "Crank Angle (degrees)";
            chart.GraphPane.YAxis.Title.Text = "Cylinder Pressure (bar)";
            chart.GraphPane.Y2Axis.Title.FontSpec.Border.IsVisible = true;
            chart.GraphPane.YAxis.Title.FontSpec.Border.InflateFactor = 2;
            chart.GraphPane.Y2Axis.Title.FontSpec.Border.InflateFactor = 2;
            chart.GraphPane.Title.Text = "";

            // Replaces part of ZedGraph's right-click menu and supplies the tooltip text for
            // points.
            chart.ContextMenuBuilder += new ZedGraphControl.ContextMenuBuilderEventHandler(chart_ContextMenuBuilder);

            chart.GraphPane.XAxis.MajorGrid.IsVisible = IsShowXAxisGridlines;
            chart.GraphPane.YAxis.MajorGrid.IsVisible = IsShowXAxisGridlines;

            this.chart.PointValueEvent += new ZedGraphControl.PointValueHandler(chart_PointValueEvent);

            this.chart.GraphPane.YAxis.Scale.MaxAuto = false;
            this.chart.GraphPane.YAxis.Scale.MinAuto = false;

            // The angle chart is the starting view, so its button is hidden and the volume button
            // shown.
            btnPA.Visible = false;
            menuPV.Checked = false;
            btnPV.Visible = true;
            menuPA.Checked = true;

            lastEngType = engineParams.EngType;

            // MRU entries are added to the File menu and call FileLoad when picked.
            MRUHandler = new Most_Recent.MostRecent(menuFile, new Most_Recent.FileToLoad(this.FileLoad), "ECA Main Form");
            if (MRUHandler.ListCount == 0) // Need some sample data files on the file MRU list
            {
                // Each sample recording is added only if it exists under the working folder.
                FileInfo fi = new FileInfo(Environment.CurrentDirectory + @"\Sample Data\Sample 2 stroke petrol.xml");
                if (fi.Exists)
                {
                    MRUHandler.Add(Environment.CurrentDirectory + @"\Sample Data\Sample 2 stroke petrol.xml");
                }
                fi = new FileInfo(Environment.CurrentDirectory + @"\Sample Data\Sample 4 stroke diesel.xml");
                if (fi.Exists)
                {
                    MRUHandler.Add(Environment.CurrentDirectory + @"\Sample Data\Sample 4 stroke diesel.xml");
                }
                fi = new FileInfo(Environment.CurrentDirectory + @"\Sample Data\Sample 4 stroke petrol.xml");
                if (fi.Exists)
                {
                    MRUHandler.Add(Environment.CurrentDirectory + @"\Sample Data\Sample 4 stroke petrol.xml");
                }
            }
            // Volumes are computed from the starting parameters so the volume chart has values
            // before any config loads.
            engData.CalculateVolume(engineParams);
            colorTrackBar1.Value = 0;
            MakePlayerVisible(false); // needed to initialise display for player control

            // Set when a command-line file supplies the engine settings, so the saved default
            // config is skipped.
            bool bLoadedFromCommandLine = false;
            // if this program was loaded with a file on the command line
            if (fileToLoad.Length > 0)
            {
                // An .ECA file is loaded as engine settings, an .XML file as a recording with its
                // own engine settings; either stops the saved default config from replacing them
                // below, the recording only once it has loaded.
                if (fileToLoad.ToUpper().EndsWith(".ECA"))
                {
                    LoadParams(fileToLoad);
                    bLoadedFromCommandLine = true;
                }
                else if (fileToLoad.ToUpper().EndsWith(".XML"))
                {
                    this.FileLoad(fileToLoad, false);
                    // FileLoad sets bValidData only on success, so a recording that fails to load
                    // still lets the default config load.
                    bLoadedFromCommandLine = bValidData;
                }
            }

            // Matches the auxiliary curves to the sampling flag of the data now held.
            secondaryCurve1.IsVisible = engData.SampleSecondaryInput;
            secondaryCurve2.IsVisible = engData.SampleSecondaryInput;

            if (bLoadedFromCommandLine == false)
            {
                // load up the default ECA configuration file
                Profile p2 = new Xml(true);
                // Fallback order: the path stored in the profile, then Default 4 Stroke.DefaultECA
                // in the profile folder, then the same file in the working folder.
                string szParamFile = (string)p2.GetValue("Engine Parameters", "Engine Parameter File");
                FileInfo fi = null;
                if (szParamFile != null)
                {
                    fi = new FileInfo(szParamFile);
                }
                if (szParamFile != null && fi != null && fi.Exists)
                {
                    LoadParams(szParamFile);
                }
                else if (new FileInfo(Path.GetDirectoryName(Xml.GetTQAppXMLFileName()) + "\\" + "Default 4 Stroke.DefaultECA").Exists)
                {
                    LoadParams(Path.GetDirectoryName(Xml.GetTQAppXMLFileName()) + "\\" + "Default 4 Stroke.DefaultECA");
                }
                else
                {
                    LoadParams(Environment.CurrentDirectory + @"\Default 4 Stroke.DefaultECA");
                }
            }

            // Geometry is read from the profile only when its file exists; each value goes through
            // Convert.ToInt16.
            Profile p = new Xml(1); // Animation Form
            if (File.Exists(p.Name))
            {
                this.animationFormPos.X = Convert.ToInt16(p.GetValue("Animation Form", "Animation Form X Pos"));
                this.animationFormPos.Y = Convert.ToInt16(p.GetValue("Animation Form", "Animation Form Y Pos"));
                this.animationFormSize.Width = Convert.ToInt16(p.GetValue("Animation Form", "Animation Form Width"));
                this.animationFormSize.Height = Convert.ToInt16(p.GetValue("Animation Form", "Animation Form Height"));
                Point loc = new Point(0, 0);
                loc.X = Convert.ToInt16(p.GetValue("Main Form", "Main Form X Pos"));
                loc.Y = Convert.ToInt16(p.GetValue("Main Form", "Main Form Y Pos"));
                this.Location = loc;

                Size size = new Size(0, 0);
                size.Width = Convert.ToInt16(p.GetValue("Main Form", "Main Form Width"));
                size.Height = Convert.ToInt16(p.GetValue("Main Form", "Main Form Height"));
                // A zero width or height falls back to 784 × 746.
                if (size.Width == 0)
                {
                    size.Width = 784;
                }
                if (size.Height == 0)
                {
                    size.Height = 746;
                }
                this.Size = size;
            }

            // Axes and the angle chart are drawn last so they reflect whatever parameters were
            // loaded above.
            SetPressureAxis();
            SetXAxis();
            SetY2Axis();
            PressureAngleChart();
        }

        /// <summary>
        /// Disposes the components container, which holds the two timers, the tooltip and the tray
        /// icon, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Creates and lays out every control, wires the menu, toolbar, player button, timer and
        /// window event handlers, and sets the animation timer to 15 ms and the averaging timer to
        /// 500 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEIS));
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.animationTimer = new System.Windows.Forms.Timer(this.components);
            this.statusBar1 = new System.Windows.Forms.StatusBar();
            this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanel2 = new System.Windows.Forms.StatusBarPanel();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBDCMiddle = new System.Windows.Forms.PictureBox();
            this.pictureBDCLeft = new System.Windows.Forms.PictureBox();
            this.pictureTDCRight = new System.Windows.Forms.PictureBox();
            this.pictureTDCLeft = new System.Windows.Forms.PictureBox();
            this.colorTrackBar1 = new GradientControls.ColorTrackBar();
            this.FfwdBtn = new VbPowerPack.ImageButton();
            this.BtnRewind = new VbPowerPack.ImageButton();
            this.BtnPlay = new VbPowerPack.ImageButton();
            this.BtnStop = new VbPowerPack.ImageButton();
            this.blendPanelBackground = new VbPowerPack.BlendPanel();
            this.chart = new ELNODOR.BRILELIN.AnimatedChart();
            this.panelPlayer = new ELNODOR.UI.SmoothPanel();
            this.panelOutput = new ELNODOR.UI.SmoothPanel();
            this.blendPanelSecondary = new VbPowerPack.BlendPanel();
            this.labelSecondaryUnits = new System.Windows.Forms.Label();
            this.lblSecondary = new LCDLabel();
            this.labelSecondary = new System.Windows.Forms.Label();
            this.blendPanelPressure = new VbPowerPack.BlendPanel();
            this.lblPressure = new LCDLabel();
            this.labelPressure = new System.Windows.Forms.Label();
            this.blendPanelAngle = new VbPowerPack.BlendPanel();
            this.lblAngleVolume = new LCDLabel();
            this.lblAngleVolumeTitle = new System.Windows.Forms.Label();
            this.blendPanelSpeed = new VbPowerPack.BlendPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.lblEngineSpeed = new LCDLabel();
            this.labelSpeed = new System.Windows.Forms.Label();
            this.blendPanelPower = new VbPowerPack.BlendPanel();
            this.lblIndicatedPower = new LCDLabel();
            this.labelPower = new System.Windows.Forms.Label();
            this.blendPanelIMEP = new VbPowerPack.BlendPanel();
            this.lblIMEP = new LCDLabel();
            this.labelIMEP = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.timerIMEPCalcs = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnConnect = new System.Windows.Forms.ToolStripButton();
            this.btnDisconnect = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOpen = new System.Windows.Forms.ToolStripButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRecord = new System.Windows.Forms.ToolStripButton();
            this.btnPA = new System.Windows.Forms.ToolStripButton();
            this.btnPV = new System.Windows.Forms.ToolStripButton();
            this.btnFitData = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnEngineParams = new System.Windows.Forms.ToolStripButton();
            this.toolbarComboBoxCycleSelect = new System.Windows.Forms.ToolStripComboBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.menuFile = new System.Windows.Forms.ToolStripMenuItem();
            this.menuNew = new System.Windows.Forms.ToolStripMenuItem();
            this.menuFileOpen = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.menuFileSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.menuExit = new System.Windows.Forms.ToolStripMenuItem();
            this.connectionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuConnect = new System.Windows.Forms.ToolStripMenuItem();
            this.menuDisconnect = new System.Windows.Forms.ToolStripMenuItem();
            this.dataToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuRecord = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.menuPA = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPV = new System.Windows.Forms.ToolStripMenuItem();
            this.settingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuOpenConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.menuViewConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.menuEditConfig = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.auxillaryInputToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.menuAnimation = new System.Windows.Forms.ToolStripMenuItem();
            this.menuPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.menuStop = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.menuShowAnim = new System.Windows.Forms.ToolStripMenuItem();
            this.menuShowCursor = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBDCMiddle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBDCLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTDCRight)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTDCLeft)).BeginInit();
            this.blendPanelBackground.SuspendLayout();
            this.panelPlayer.SuspendLayout();
            this.panelOutput.SuspendLayout();
            this.blendPanelSecondary.SuspendLayout();
            this.blendPanelPressure.SuspendLayout();
            this.blendPanelAngle.SuspendLayout();
            this.blendPanelSpeed.SuspendLayout();
            this.blendPanelPower.SuspendLayout();
            this.blendPanelIMEP.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // animationTimer
            // 
            this.animationTimer.Interval = 15;
            this.animationTimer.Tick += new System.EventHandler(this.animationTimer_Tick);
            // 
            // statusBar1
            // 
            this.statusBar1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.statusBar1.Location = new System.Drawing.Point(0, 688);
            this.statusBar1.Name = "statusBar1";
            this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanel1,
            this.statusBarPanel2});
            this.statusBar1.ShowPanels = true;
            this.statusBar1.Size = new System.Drawing.Size(768, 22);
            this.statusBar1.TabIndex = 15;
            // 
            // statusBarPanel1
            // 
            this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanel1.Name = "statusBarPanel1";
            this.statusBarPanel1.Width = 351;
            // 
            // statusBarPanel2
            // 
            this.statusBarPanel2.Alignment = System.Windows.Forms.HorizontalAlignment.Right;
            this.statusBarPanel2.Name = "statusBarPanel2";
            this.statusBarPanel2.Width = 400;
            // 
            // pictureBDCMiddle
            // 
            this.pictureBDCMiddle.Image = ((System.Drawing.Image)(resources.GetObject("pictureBDCMiddle.Image")));
            this.pictureBDCMiddle.Location = new System.Drawing.Point(312, 46);
            this.pictureBDCMiddle.Name = "pictureBDCMiddle";
            this.pictureBDCMiddle.Size = new System.Drawing.Size(30, 9);
            this.pictureBDCMiddle.TabIndex = 50;
            this.pictureBDCMiddle.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBDCMiddle, "Bottom Dead Centre");
            // 
            // pictureBDCLeft
            // 
            this.pictureBDCLeft.Image = ((System.Drawing.Image)(resources.GetObject("pictureBDCLeft.Image")));
            this.pictureBDCLeft.Location = new System.Drawing.Point(136, 46);
            this.pictureBDCLeft.Name = "pictureBDCLeft";
            this.pictureBDCLeft.Size = new System.Drawing.Size(30, 9);
            this.pictureBDCLeft.TabIndex = 49;
            this.pictureBDCLeft.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBDCLeft, "Bottom Dead Centre");
            // 
            // pictureTDCRight
            // 
            this.pictureTDCRight.Image = ((System.Drawing.Image)(resources.GetObject("pictureTDCRight.Image")));
            this.pictureTDCRight.Location = new System.Drawing.Point(416, 13);
            this.pictureTDCRight.Name = "pictureTDCRight";
            this.pictureTDCRight.Size = new System.Drawing.Size(30, 9);
            this.pictureTDCRight.TabIndex = 48;
            this.pictureTDCRight.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureTDCRight, "Top Dead Centre");
            // 
            // pictureTDCLeft
            // 
            this.pictureTDCLeft.Image = ((System.Drawing.Image)(resources.GetObject("pictureTDCLeft.Image")));
            this.pictureTDCLeft.Location = new System.Drawing.Point(226, 13);
            this.pictureTDCLeft.Name = "pictureTDCLeft";
            this.pictureTDCLeft.Size = new System.Drawing.Size(30, 9);
            this.pictureTDCLeft.TabIndex = 47;
            this.pictureTDCLeft.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureTDCLeft, "Top Dead Centre");
            // 
            // colorTrackBar1
            // 
            this.colorTrackBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this.colorTrackBar1.BarBorderColor = System.Drawing.Color.Silver;
            this.colorTrackBar1.BarColor = System.Drawing.Color.AliceBlue;
            this.colorTrackBar1.BarOrientation = GradientControls.Orientations.Horizontal;
            this.colorTrackBar1.ControlCornerStyle = GradientControls.CornerStyles.Square;
            this.colorTrackBar1.Location = new System.Drawing.Point(136, 24);
            this.colorTrackBar1.Maximum = 719;
            this.colorTrackBar1.MaximumValueSide = GradientControls.Poles.Cathode;
            this.colorTrackBar1.Minimum = 0;
            this.colorTrackBar1.Name = "colorTrackBar1";
            this.colorTrackBar1.Size = new System.Drawing.Size(416, 18);
            this.colorTrackBar1.TabIndex = 40;
            this.toolTip1.SetToolTip(this.colorTrackBar1, "Use mouse to position slider");
            this.colorTrackBar1.TrackerBorderColor = System.Drawing.Color.CornflowerBlue;
            this.colorTrackBar1.TrackerColor = System.Drawing.Color.CornflowerBlue;
            this.colorTrackBar1.TrackerSize = 18;
            this.colorTrackBar1.Value = 0;
            this.colorTrackBar1.Scroll += new GradientControls.ColorTrackBar.ScrollEventHandler(this.colorTrackBar1_Scroll);
            // 
            // FfwdBtn
            // 
            this.FfwdBtn.BackColor = System.Drawing.Color.Transparent;
            this.FfwdBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.FfwdBtn.DisabledImage = ((System.Drawing.Image)(resources.GetObject("FfwdBtn.DisabledImage")));
            this.FfwdBtn.HoverImage = ((System.Drawing.Image)(resources.GetObject("FfwdBtn.HoverImage")));
            ((VbPowerPack.TQRepeatControl)(this.FfwdBtn)).InitialRepeatDelay = 500;
            this.FfwdBtn.Location = new System.Drawing.Point(99, 21);
            this.FfwdBtn.Name = "FfwdBtn";
            this.FfwdBtn.NormalImage = ((System.Drawing.Image)(resources.GetObject("FfwdBtn.NormalImage")));
            this.FfwdBtn.PressedImage = ((System.Drawing.Image)(resources.GetObject("FfwdBtn.PressedImage")));
            ((VbPowerPack.TQRepeatControl)(this.FfwdBtn)).RepeatClick = true;
            ((VbPowerPack.TQRepeatControl)(this.FfwdBtn)).RepeatDelay = 50;
            this.FfwdBtn.ShowFocusRect = false;
            this.FfwdBtn.Size = new System.Drawing.Size(25, 25);
            this.FfwdBtn.TabIndex = 39;
            this.toolTip1.SetToolTip(this.FfwdBtn, "Next graph point");
            this.FfwdBtn.Click += new System.EventHandler(this.FfwdBtn_Click);
            this.FfwdBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BtnRewind_MouseDown);
            this.FfwdBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FfwdBtn_KeyDown_1);
            // 
            // BtnRewind
            // 
            this.BtnRewind.BackColor = System.Drawing.Color.Transparent;
            this.BtnRewind.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnRewind.DisabledImage = ((System.Drawing.Image)(resources.GetObject("BtnRewind.DisabledImage")));
            this.BtnRewind.HoverImage = ((System.Drawing.Image)(resources.GetObject("BtnRewind.HoverImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnRewind)).InitialRepeatDelay = 500;
            this.BtnRewind.Location = new System.Drawing.Point(72, 21);
            this.BtnRewind.Name = "BtnRewind";
            this.BtnRewind.NormalImage = ((System.Drawing.Image)(resources.GetObject("BtnRewind.NormalImage")));
            this.BtnRewind.PressedImage = ((System.Drawing.Image)(resources.GetObject("BtnRewind.PressedImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnRewind)).RepeatClick = true;
            ((VbPowerPack.TQRepeatControl)(this.BtnRewind)).RepeatDelay = 50;
            this.BtnRewind.ShowFocusRect = false;
            this.BtnRewind.Size = new System.Drawing.Size(25, 25);
            this.BtnRewind.TabIndex = 38;
            this.toolTip1.SetToolTip(this.BtnRewind, "Previous graph point");
            this.BtnRewind.Click += new System.EventHandler(this.BtnRewind_Click);
            this.BtnRewind.MouseDown += new System.Windows.Forms.MouseEventHandler(this.BtnRewind_MouseDown);
            this.BtnRewind.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FfwdBtn_KeyDown_1);
            // 
            // BtnPlay
            // 
            this.BtnPlay.BackColor = System.Drawing.Color.Transparent;
            this.BtnPlay.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnPlay.DisabledImage = ((System.Drawing.Image)(resources.GetObject("BtnPlay.DisabledImage")));
            this.BtnPlay.HoverImage = ((System.Drawing.Image)(resources.GetObject("BtnPlay.HoverImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnPlay)).InitialRepeatDelay = 500;
            this.BtnPlay.Location = new System.Drawing.Point(30, 15);
            this.BtnPlay.Name = "BtnPlay";
            this.BtnPlay.NormalImage = ((System.Drawing.Image)(resources.GetObject("BtnPlay.NormalImage")));
            this.BtnPlay.PressedImage = ((System.Drawing.Image)(resources.GetObject("BtnPlay.PressedImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnPlay)).RepeatClick = false;
            ((VbPowerPack.TQRepeatControl)(this.BtnPlay)).RepeatDelay = 200;
            this.BtnPlay.ShowFocusRect = false;
            this.BtnPlay.Size = new System.Drawing.Size(36, 36);
            this.BtnPlay.TabIndex = 36;
            this.toolTip1.SetToolTip(this.BtnPlay, "Play");
            this.BtnPlay.Click += new System.EventHandler(this.BtnPlay_Click);
            // 
            // BtnStop
            // 
            this.BtnStop.BackColor = System.Drawing.Color.Transparent;
            this.BtnStop.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.BtnStop.DisabledImage = ((System.Drawing.Image)(resources.GetObject("BtnStop.DisabledImage")));
            this.BtnStop.HoverImage = ((System.Drawing.Image)(resources.GetObject("BtnStop.HoverImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnStop)).InitialRepeatDelay = 500;
            this.BtnStop.Location = new System.Drawing.Point(30, 15);
            this.BtnStop.Name = "BtnStop";
            this.BtnStop.NormalImage = ((System.Drawing.Image)(resources.GetObject("BtnStop.NormalImage")));
            this.BtnStop.PressedImage = ((System.Drawing.Image)(resources.GetObject("BtnStop.PressedImage")));
            ((VbPowerPack.TQRepeatControl)(this.BtnStop)).RepeatClick = false;
            ((VbPowerPack.TQRepeatControl)(this.BtnStop)).RepeatDelay = 200;
            this.BtnStop.ShowFocusRect = false;
            this.BtnStop.Size = new System.Drawing.Size(36, 36);
            this.BtnStop.TabIndex = 37;
            this.toolTip1.SetToolTip(this.BtnStop, "Stop");
            this.BtnStop.Click += new System.EventHandler(this.BtnStop_Click);
            // 
            // blendPanelBackground
            // 
            this.blendPanelBackground.Controls.Add(this.chart);
            this.blendPanelBackground.Controls.Add(this.panelPlayer);
            this.blendPanelBackground.Controls.Add(this.panelOutput);
            this.blendPanelBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            this.blendPanelBackground.Location = new System.Drawing.Point(0, 63);
            this.blendPanelBackground.Name = "blendPanelBackground";
            this.blendPanelBackground.Size = new System.Drawing.Size(768, 625);
            this.blendPanelBackground.TabIndex = 38;
            // 
            // chart
            // 
            this.chart.Animating = false;
            this.chart.Animating2nd = false;
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Name = "chart";
            this.chart.ScrollMaxX = 0;
            this.chart.ScrollMaxY = 0;
            this.chart.ScrollMaxY2 = 0;
            this.chart.ScrollMinX = 0;
            this.chart.ScrollMinY = 0;
            this.chart.ScrollMinY2 = 0;
            this.chart.Size = new System.Drawing.Size(568, 561);
            this.chart.TabIndex = 21;
            // 
            // panelPlayer
            // 
            this.panelPlayer.BackColor = System.Drawing.Color.Transparent;
            this.panelPlayer.Controls.Add(this.pictureBDCMiddle);
            this.panelPlayer.Controls.Add(this.pictureBDCLeft);
            this.panelPlayer.Controls.Add(this.pictureTDCRight);
            this.panelPlayer.Controls.Add(this.pictureTDCLeft);
            this.panelPlayer.Controls.Add(this.colorTrackBar1);
            this.panelPlayer.Controls.Add(this.FfwdBtn);
            this.panelPlayer.Controls.Add(this.BtnRewind);
            this.panelPlayer.Controls.Add(this.BtnPlay);
            this.panelPlayer.Controls.Add(this.BtnStop);
            this.panelPlayer.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelPlayer.Location = new System.Drawing.Point(0, 561);
            this.panelPlayer.Name = "panelPlayer";
            this.panelPlayer.Size = new System.Drawing.Size(568, 64);
            this.panelPlayer.TabIndex = 39;
            this.panelPlayer.Visible = false;
            // 
            // panelOutput
            // 
            this.panelOutput.BackColor = System.Drawing.Color.Transparent;
            this.panelOutput.Controls.Add(this.blendPanelSecondary);
            this.panelOutput.Controls.Add(this.blendPanelPressure);
            this.panelOutput.Controls.Add(this.blendPanelAngle);
            this.panelOutput.Controls.Add(this.blendPanelSpeed);
            this.panelOutput.Controls.Add(this.blendPanelPower);
            this.panelOutput.Controls.Add(this.blendPanelIMEP);
            this.panelOutput.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelOutput.Location = new System.Drawing.Point(568, 0);
            this.panelOutput.Name = "panelOutput";
            this.panelOutput.Size = new System.Drawing.Size(200, 625);
            this.panelOutput.TabIndex = 38;
            // 
            // blendPanelSecondary
            // 
            this.blendPanelSecondary.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelSecondary.Controls.Add(this.labelSecondaryUnits);
            this.blendPanelSecondary.Controls.Add(this.lblSecondary);
            this.blendPanelSecondary.Controls.Add(this.labelSecondary);
            this.blendPanelSecondary.Location = new System.Drawing.Point(24, 538);
            this.blendPanelSecondary.Name = "blendPanelSecondary";
            this.blendPanelSecondary.Size = new System.Drawing.Size(152, 77);
            this.blendPanelSecondary.TabIndex = 44;
            // 
            // labelSecondaryUnits
            // 
            this.labelSecondaryUnits.BackColor = System.Drawing.Color.Transparent;
            this.labelSecondaryUnits.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSecondaryUnits.Location = new System.Drawing.Point(0, 19);
            this.labelSecondaryUnits.Name = "labelSecondaryUnits";
            this.labelSecondaryUnits.Size = new System.Drawing.Size(146, 14);
            this.labelSecondaryUnits.TabIndex = 20;
            this.labelSecondaryUnits.Text = "(V)";
            this.labelSecondaryUnits.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblSecondary
            // 
            this.lblSecondary.BackColor = System.Drawing.Color.Transparent;
            this.lblSecondary.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblSecondary.ForeColor = System.Drawing.Color.Black;
            this.lblSecondary.Location = new System.Drawing.Point(18, 37);
            this.lblSecondary.Name = "lblSecondary";
            this.lblSecondary.Size = new System.Drawing.Size(112, 32);
            this.lblSecondary.TabIndex = 19;
            this.lblSecondary.Text = "---";
            this.lblSecondary.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelSecondary
            // 
            this.labelSecondary.BackColor = System.Drawing.Color.Transparent;
            this.labelSecondary.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSecondary.Location = new System.Drawing.Point(0, 5);
            this.labelSecondary.Name = "labelSecondary";
            this.labelSecondary.Size = new System.Drawing.Size(146, 15);
            this.labelSecondary.TabIndex = 18;
            this.labelSecondary.Text = "Secondary Input";
            this.labelSecondary.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // blendPanelPressure
            // 
            this.blendPanelPressure.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelPressure.Controls.Add(this.lblPressure);
            this.blendPanelPressure.Controls.Add(this.labelPressure);
            this.blendPanelPressure.Location = new System.Drawing.Point(24, 434);
            this.blendPanelPressure.Name = "blendPanelPressure";
            this.blendPanelPressure.Size = new System.Drawing.Size(152, 77);
            this.blendPanelPressure.TabIndex = 43;
            // 
            // lblPressure
            // 
            this.lblPressure.BackColor = System.Drawing.Color.Transparent;
            this.lblPressure.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblPressure.ForeColor = System.Drawing.Color.Black;
            this.lblPressure.Location = new System.Drawing.Point(18, 37);
            this.lblPressure.Name = "lblPressure";
            this.lblPressure.Size = new System.Drawing.Size(112, 32);
            this.lblPressure.TabIndex = 19;
            this.lblPressure.Text = "---";
            this.lblPressure.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelPressure
            // 
            this.labelPressure.BackColor = System.Drawing.Color.Transparent;
            this.labelPressure.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPressure.Location = new System.Drawing.Point(10, 5);
            this.labelPressure.Name = "labelPressure";
            this.labelPressure.Size = new System.Drawing.Size(128, 32);
            this.labelPressure.TabIndex = 18;
            this.labelPressure.Text = "Cylinder Pressure (bar)";
            this.labelPressure.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // blendPanelAngle
            // 
            this.blendPanelAngle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelAngle.Controls.Add(this.lblAngleVolume);
            this.blendPanelAngle.Controls.Add(this.lblAngleVolumeTitle);
            this.blendPanelAngle.Location = new System.Drawing.Point(24, 330);
            this.blendPanelAngle.Name = "blendPanelAngle";
            this.blendPanelAngle.Size = new System.Drawing.Size(152, 77);
            this.blendPanelAngle.TabIndex = 42;
            // 
            // lblAngleVolume
            // 
            this.lblAngleVolume.BackColor = System.Drawing.Color.Transparent;
            this.lblAngleVolume.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblAngleVolume.ForeColor = System.Drawing.Color.Black;
            this.lblAngleVolume.Location = new System.Drawing.Point(18, 37);
            this.lblAngleVolume.Name = "lblAngleVolume";
            this.lblAngleVolume.Size = new System.Drawing.Size(112, 32);
            this.lblAngleVolume.TabIndex = 19;
            this.lblAngleVolume.Text = "---";
            this.lblAngleVolume.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // lblAngleVolumeTitle
            // 
            this.lblAngleVolumeTitle.BackColor = System.Drawing.Color.Transparent;
            this.lblAngleVolumeTitle.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAngleVolumeTitle.Location = new System.Drawing.Point(10, 5);
            this.lblAngleVolumeTitle.Name = "lblAngleVolumeTitle";
            this.lblAngleVolumeTitle.Size = new System.Drawing.Size(128, 32);
            this.lblAngleVolumeTitle.TabIndex = 18;
            this.lblAngleVolumeTitle.Text = "Crank Angle (Degrees)";
            this.lblAngleVolumeTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // blendPanelSpeed
            // 
            this.blendPanelSpeed.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelSpeed.Controls.Add(this.label5);
            this.blendPanelSpeed.Controls.Add(this.lblEngineSpeed);
            this.blendPanelSpeed.Controls.Add(this.labelSpeed);
            this.blendPanelSpeed.Location = new System.Drawing.Point(24, 226);
            this.blendPanelSpeed.Name = "blendPanelSpeed";
            this.blendPanelSpeed.Size = new System.Drawing.Size(152, 77);
            this.blendPanelSpeed.TabIndex = 21;
            // 
            // label5
            // 
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Font = new System.Drawing.Font("Arial", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label5.Location = new System.Drawing.Point(88, 20);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(12, 10);
            this.label5.TabIndex = 21;
            this.label5.Text = "-1";
            this.label5.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // lblEngineSpeed
            // 
            this.lblEngineSpeed.BackColor = System.Drawing.Color.Transparent;
            this.lblEngineSpeed.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblEngineSpeed.ForeColor = System.Drawing.Color.Black;
            this.lblEngineSpeed.Location = new System.Drawing.Point(18, 37);
            this.lblEngineSpeed.Name = "lblEngineSpeed";
            this.lblEngineSpeed.Size = new System.Drawing.Size(112, 32);
            this.lblEngineSpeed.TabIndex = 19;
            this.lblEngineSpeed.Text = "---";
            this.lblEngineSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelSpeed
            // 
            this.labelSpeed.BackColor = System.Drawing.Color.Transparent;
            this.labelSpeed.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelSpeed.Location = new System.Drawing.Point(18, 5);
            this.labelSpeed.Name = "labelSpeed";
            this.labelSpeed.Size = new System.Drawing.Size(112, 32);
            this.labelSpeed.TabIndex = 18;
            this.labelSpeed.Text = "Engine Speed (rev.min    )";
            this.labelSpeed.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // blendPanelPower
            // 
            this.blendPanelPower.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelPower.Controls.Add(this.lblIndicatedPower);
            this.blendPanelPower.Controls.Add(this.labelPower);
            this.blendPanelPower.Location = new System.Drawing.Point(24, 122);
            this.blendPanelPower.Name = "blendPanelPower";
            this.blendPanelPower.Size = new System.Drawing.Size(152, 77);
            this.blendPanelPower.TabIndex = 20;
            // 
            // lblIndicatedPower
            // 
            this.lblIndicatedPower.BackColor = System.Drawing.Color.Transparent;
            this.lblIndicatedPower.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblIndicatedPower.ForeColor = System.Drawing.Color.Black;
            this.lblIndicatedPower.Location = new System.Drawing.Point(18, 37);
            this.lblIndicatedPower.Name = "lblIndicatedPower";
            this.lblIndicatedPower.Size = new System.Drawing.Size(112, 32);
            this.lblIndicatedPower.TabIndex = 17;
            this.lblIndicatedPower.Text = "---";
            this.lblIndicatedPower.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelPower
            // 
            this.labelPower.BackColor = System.Drawing.Color.Transparent;
            this.labelPower.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelPower.Location = new System.Drawing.Point(14, 5);
            this.labelPower.Name = "labelPower";
            this.labelPower.Size = new System.Drawing.Size(120, 32);
            this.labelPower.TabIndex = 16;
            this.labelPower.Text = "Indicated Power (kW)";
            this.labelPower.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // blendPanelIMEP
            // 
            this.blendPanelIMEP.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.blendPanelIMEP.Controls.Add(this.lblIMEP);
            this.blendPanelIMEP.Controls.Add(this.labelIMEP);
            this.blendPanelIMEP.Location = new System.Drawing.Point(24, 18);
            this.blendPanelIMEP.Name = "blendPanelIMEP";
            this.blendPanelIMEP.Size = new System.Drawing.Size(152, 77);
            this.blendPanelIMEP.TabIndex = 19;
            // 
            // lblIMEP
            // 
            this.lblIMEP.BackColor = System.Drawing.Color.Transparent;
            this.lblIMEP.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblIMEP.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.lblIMEP.ForeColor = System.Drawing.Color.Black;
            this.lblIMEP.Location = new System.Drawing.Point(18, 37);
            this.lblIMEP.Name = "lblIMEP";
            this.lblIMEP.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.lblIMEP.Size = new System.Drawing.Size(112, 32);
            this.lblIMEP.TabIndex = 15;
            this.lblIMEP.Text = "---";
            this.lblIMEP.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // labelIMEP
            // 
            this.labelIMEP.BackColor = System.Drawing.Color.Transparent;
            this.labelIMEP.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelIMEP.Location = new System.Drawing.Point(2, 5);
            this.labelIMEP.Name = "labelIMEP";
            this.labelIMEP.Size = new System.Drawing.Size(144, 32);
            this.labelIMEP.TabIndex = 13;
            this.labelIMEP.Text = "Indicated Mean Effective Pressure (bar)";
            this.labelIMEP.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // timerIMEPCalcs
            // 
            this.timerIMEPCalcs.Interval = 500;
            this.timerIMEPCalcs.Tick += new System.EventHandler(this.timerIMEPCalcs_Tick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnConnect,
            this.btnDisconnect,
            this.toolStripSeparator1,
            this.btnOpen,
            this.btnSave,
            this.toolStripSeparator2,
            this.btnRecord,
            this.btnPA,
            this.btnPV,
            this.btnFitData,
            this.toolStripSeparator3,
            this.btnEngineParams,
            this.toolbarComboBoxCycleSelect});
            this.toolStrip1.Location = new System.Drawing.Point(0, 24);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(768, 39);
            this.toolStrip1.TabIndex = 41;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnConnect
            // 
            this.btnConnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnConnect.Enabled = false;
            this.btnConnect.Image = ((System.Drawing.Image)(resources.GetObject("btnConnect.Image")));
            this.btnConnect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnConnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnConnect.Margin = new System.Windows.Forms.Padding(15, 1, 0, 2);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(36, 36);
            this.btnConnect.Text = "Initiate communications with device";
            this.btnConnect.Click += new System.EventHandler(this.CommandConnect_Click);
            // 
            // btnDisconnect
            // 
            this.btnDisconnect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDisconnect.Enabled = false;
            this.btnDisconnect.Image = ((System.Drawing.Image)(resources.GetObject("btnDisconnect.Image")));
            this.btnDisconnect.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnDisconnect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDisconnect.Name = "btnDisconnect";
            this.btnDisconnect.Size = new System.Drawing.Size(36, 36);
            this.btnDisconnect.Text = "Terminate communications with device";
            this.btnDisconnect.Click += new System.EventHandler(this.CommandDisconnect_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 39);
            // 
            // btnOpen
            // 
            this.btnOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnOpen.Image = ((System.Drawing.Image)(resources.GetObject("btnOpen.Image")));
            this.btnOpen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOpen.Name = "btnOpen";
            this.btnOpen.Size = new System.Drawing.Size(36, 36);
            this.btnOpen.Text = "&Open...";
            this.btnOpen.Click += new System.EventHandler(this.OpenCommand_Click);
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Enabled = false;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(36, 36);
            this.btnSave.Text = "&Save As...";
            this.btnSave.Click += new System.EventHandler(this.commandSave_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 39);
            // 
            // btnRecord
            // 
            this.btnRecord.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRecord.Enabled = false;
            this.btnRecord.Image = ((System.Drawing.Image)(resources.GetObject("btnRecord.Image")));
            this.btnRecord.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnRecord.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRecord.Name = "btnRecord";
            this.btnRecord.Size = new System.Drawing.Size(36, 36);
            this.btnRecord.Text = "&Record engine data";
            this.btnRecord.Click += new System.EventHandler(this.commandRecord_Click);
            // 
            // btnPA
            // 
            this.btnPA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPA.Image = ((System.Drawing.Image)(resources.GetObject("btnPA.Image")));
            this.btnPA.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnPA.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPA.Name = "btnPA";
            this.btnPA.Size = new System.Drawing.Size(36, 36);
            this.btnPA.Text = "Toggle chart to show Pressure-Angle";
            this.btnPA.Click += new System.EventHandler(this.commandPressureAngle_Click);
            // 
            // btnPV
            // 
            this.btnPV.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPV.Image = ((System.Drawing.Image)(resources.GetObject("btnPV.Image")));
            this.btnPV.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnPV.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPV.Name = "btnPV";
            this.btnPV.Size = new System.Drawing.Size(36, 36);
            this.btnPV.Text = "Toggle chart to show Pressure-Volume";
            this.btnPV.Click += new System.EventHandler(this.commandPressureVolume_Click);
            // 
            // btnFitData
            // 
            this.btnFitData.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnFitData.Image = ((System.Drawing.Image)(resources.GetObject("btnFitData.Image")));
            this.btnFitData.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnFitData.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFitData.Name = "btnFitData";
            this.btnFitData.Size = new System.Drawing.Size(36, 36);
            this.btnFitData.Text = "toolStripButton8";
            this.btnFitData.ToolTipText = "Fit chart to show default region";
            this.btnFitData.Click += new System.EventHandler(this.commandFitData_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 39);
            // 
            // btnEngineParams
            // 
            this.btnEngineParams.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnEngineParams.Image = ((System.Drawing.Image)(resources.GetObject("btnEngineParams.Image")));
            this.btnEngineParams.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnEngineParams.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEngineParams.Name = "btnEngineParams";
            this.btnEngineParams.Size = new System.Drawing.Size(36, 36);
            this.btnEngineParams.Text = "toolStripButton9";
            this.btnEngineParams.ToolTipText = "Engine configuration can only be changed when there is no recorded data";
            this.btnEngineParams.Click += new System.EventHandler(this.EngineParamsCommand_Click);
            // 
            // toolbarComboBoxCycleSelect
            // 
            this.toolbarComboBoxCycleSelect.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.toolbarComboBoxCycleSelect.Items.AddRange(new object[] {
            "Engine Cycle 1",
            "Engine Cycle 2",
            "Engine Cycle 3",
            "Engine Cycle 4",
            "Engine Cycle 5"});
            this.toolbarComboBoxCycleSelect.Name = "toolbarComboBoxCycleSelect";
            this.toolbarComboBoxCycleSelect.Size = new System.Drawing.Size(121, 39);
            this.toolbarComboBoxCycleSelect.SelectedIndexChanged += new System.EventHandler(this.comboBoxCycleSelect_SelectedIndexChanged);
            // 
            // menuStrip1
            // 
            this.menuStrip1.ImageScalingSize = new System.Drawing.Size(21, 21);
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuFile,
            this.connectionToolStripMenuItem,
            this.dataToolStripMenuItem,
            this.settingsToolStripMenuItem,
            this.menuAnimation,
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(768, 24);
            this.menuStrip1.TabIndex = 42;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // menuFile
            // 
            this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuNew,
            this.menuFileOpen,
            this.toolStripSeparator4,
            this.menuFileSave,
            this.toolStripSeparator5,
            this.menuExit});
            this.menuFile.Name = "menuFile";
            this.menuFile.Size = new System.Drawing.Size(37, 20);
            this.menuFile.Text = "&File";
            // 
            // menuNew
            // 
            this.menuNew.Enabled = false;
            this.menuNew.Name = "menuNew";
            this.menuNew.Size = new System.Drawing.Size(123, 22);
            this.menuNew.Text = "&New";
            this.menuNew.Click += new System.EventHandler(this.commandNew_Click);
            // 
            // menuFileOpen
            // 
            this.menuFileOpen.Image = ((System.Drawing.Image)(resources.GetObject("menuFileOpen.Image")));
            this.menuFileOpen.Name = "menuFileOpen";
            this.menuFileOpen.Size = new System.Drawing.Size(123, 22);
            this.menuFileOpen.Text = "&Open...";
            this.menuFileOpen.Click += new System.EventHandler(this.OpenCommand_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(120, 6);
            // 
            // menuFileSave
            // 
            this.menuFileSave.Enabled = false;
            this.menuFileSave.Image = ((System.Drawing.Image)(resources.GetObject("menuFileSave.Image")));
            this.menuFileSave.Name = "menuFileSave";
            this.menuFileSave.Size = new System.Drawing.Size(123, 22);
            this.menuFileSave.Text = "&Save As...";
            this.menuFileSave.Click += new System.EventHandler(this.commandSave_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(120, 6);
            // 
            // menuExit
            // 
            this.menuExit.Name = "menuExit";
            this.menuExit.Size = new System.Drawing.Size(123, 22);
            this.menuExit.Text = "E&xit";
            this.menuExit.Click += new System.EventHandler(this.ExitCommand_Click);
            // 
            // connectionToolStripMenuItem
            // 
            this.connectionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuConnect,
            this.menuDisconnect});
            this.connectionToolStripMenuItem.Name = "connectionToolStripMenuItem";
            this.connectionToolStripMenuItem.Size = new System.Drawing.Size(81, 20);
            this.connectionToolStripMenuItem.Text = "&Connection";
            // 
            // menuConnect
            // 
            this.menuConnect.Image = ((System.Drawing.Image)(resources.GetObject("menuConnect.Image")));
            this.menuConnect.Name = "menuConnect";
            this.menuConnect.Size = new System.Drawing.Size(199, 22);
            this.menuConnect.Text = "&Connect to device";
            this.menuConnect.ToolTipText = "Initiate communications with device";
            this.menuConnect.Click += new System.EventHandler(this.CommandConnect_Click);
            // 
            // menuDisconnect
            // 
            this.menuDisconnect.Image = ((System.Drawing.Image)(resources.GetObject("menuDisconnect.Image")));
            this.menuDisconnect.Name = "menuDisconnect";
            this.menuDisconnect.Size = new System.Drawing.Size(199, 22);
            this.menuDisconnect.Text = "&Disconnect from device";
            this.menuDisconnect.ToolTipText = "Terminate communications with device";
            this.menuDisconnect.Click += new System.EventHandler(this.CommandDisconnect_Click);
            // 
            // dataToolStripMenuItem
            // 
            this.dataToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuRecord,
            this.toolStripSeparator6,
            this.menuPA,
            this.menuPV});
            this.dataToolStripMenuItem.Name = "dataToolStripMenuItem";
            this.dataToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
            this.dataToolStripMenuItem.Text = "&Data";
            // 
            // menuRecord
            // 
            this.menuRecord.Enabled = false;
            this.menuRecord.Image = ((System.Drawing.Image)(resources.GetObject("menuRecord.Image")));
            this.menuRecord.Name = "menuRecord";
            this.menuRecord.Size = new System.Drawing.Size(202, 22);
            this.menuRecord.Text = "&Record engine data";
            this.menuRecord.Click += new System.EventHandler(this.commandRecord_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(199, 6);
            // 
            // menuPA
            // 
            this.menuPA.Checked = true;
            this.menuPA.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuPA.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.menuPA.Image = ((System.Drawing.Image)(resources.GetObject("menuPA.Image")));
            this.menuPA.Name = "menuPA";
            this.menuPA.Size = new System.Drawing.Size(202, 22);
            this.menuPA.Text = "Pressure / &Angle Chart";
            this.menuPA.Click += new System.EventHandler(this.commandPressureAngle_Click);
            // 
            // menuPV
            // 
            this.menuPV.Image = ((System.Drawing.Image)(resources.GetObject("menuPV.Image")));
            this.menuPV.Name = "menuPV";
            this.menuPV.Size = new System.Drawing.Size(202, 22);
            this.menuPV.Text = "Pressure / &Volume Chart";
            this.menuPV.Click += new System.EventHandler(this.commandPressureVolume_Click);
            // 
            // settingsToolStripMenuItem
            // 
            this.settingsToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuOpenConfig,
            this.menuViewConfig,
            this.menuEditConfig,
            this.toolStripSeparator8,
            this.auxillaryInputToolStripMenuItem});
            this.settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            this.settingsToolStripMenuItem.Size = new System.Drawing.Size(61, 20);
            this.settingsToolStripMenuItem.Text = "&Settings";
            // 
            // menuOpenConfig
            // 
            this.menuOpenConfig.Name = "menuOpenConfig";
            this.menuOpenConfig.Size = new System.Drawing.Size(235, 22);
            this.menuOpenConfig.Text = "&Open equipment config file...";
            this.menuOpenConfig.ToolTipText = "Config can only be changed when there is no current data";
            this.menuOpenConfig.Click += new System.EventHandler(this.menuOpenConfig_Click);
            // 
            // menuViewConfig
            // 
            this.menuViewConfig.Name = "menuViewConfig";
            this.menuViewConfig.Size = new System.Drawing.Size(235, 22);
            this.menuViewConfig.Text = "&View equipment configuration";
            this.menuViewConfig.Click += new System.EventHandler(this.commandViewEngineConfig_Click);
            // 
            // menuEditConfig
            // 
            this.menuEditConfig.Image = ((System.Drawing.Image)(resources.GetObject("menuEditConfig.Image")));
            this.menuEditConfig.Name = "menuEditConfig";
            this.menuEditConfig.Size = new System.Drawing.Size(235, 22);
            this.menuEditConfig.Text = "&Edit equipment configuration";
            this.menuEditConfig.ToolTipText = "Engine configuration can only be changed when there is no recorded data";
            this.menuEditConfig.Click += new System.EventHandler(this.EngineParamsCommand_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(232, 6);
            // 
            // auxillaryInputToolStripMenuItem
            // 
            this.auxillaryInputToolStripMenuItem.Name = "auxillaryInputToolStripMenuItem";
            this.auxillaryInputToolStripMenuItem.Size = new System.Drawing.Size(235, 22);
            this.auxillaryInputToolStripMenuItem.Text = "&Auxiliary Input";
            this.auxillaryInputToolStripMenuItem.Click += new System.EventHandler(this.commandCalibrate_Click);
            // 
            // menuAnimation
            // 
            this.menuAnimation.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuPlay,
            this.menuStop,
            this.toolStripSeparator7,
            this.menuShowAnim,
            this.menuShowCursor});
            this.menuAnimation.Name = "menuAnimation";
            this.menuAnimation.Size = new System.Drawing.Size(75, 20);
            this.menuAnimation.Text = "A&nimation";
            // 
            // menuPlay
            // 
            this.menuPlay.Name = "menuPlay";
            this.menuPlay.Size = new System.Drawing.Size(201, 22);
            this.menuPlay.Text = "&Play Animation";
            this.menuPlay.Click += new System.EventHandler(this.PlayCommand_Click);
            // 
            // menuStop
            // 
            this.menuStop.Name = "menuStop";
            this.menuStop.Size = new System.Drawing.Size(201, 22);
            this.menuStop.Text = "&Stop Animation";
            this.menuStop.Click += new System.EventHandler(this.StopCommand_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(198, 6);
            // 
            // menuShowAnim
            // 
            this.menuShowAnim.Checked = true;
            this.menuShowAnim.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuShowAnim.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.menuShowAnim.Name = "menuShowAnim";
            this.menuShowAnim.Size = new System.Drawing.Size(201, 22);
            this.menuShowAnim.Text = "Show &Engine Animation";
            this.menuShowAnim.Click += new System.EventHandler(this.commandDisplayAnimation_Click);
            // 
            // menuShowCursor
            // 
            this.menuShowCursor.Checked = true;
            this.menuShowCursor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.menuShowCursor.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.menuShowCursor.Name = "menuShowCursor";
            this.menuShowCursor.Size = new System.Drawing.Size(201, 22);
            this.menuShowCursor.Text = "Show Animation &Cursor";
            this.menuShowCursor.Click += new System.EventHandler(this.commandAnimationCursor_Click);
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            this.aboutToolStripMenuItem.Text = "&About";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutCommandMenu_Click);
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "SyvoTra Engine Cycle Analyser";
            this.notifyIcon1.Visible = true;
            // 
            // frmEIS
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(768, 710);
            this.Controls.Add(this.blendPanelBackground);
            this.Controls.Add(this.statusBar1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "frmEIS";
            this.Text = "SyvoTra Engine Cycle Analyser (ECA100)";
            this.SizeChanged += new System.EventHandler(this.frmEIS_SizeChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.frmEIS_Closing);
            this.Resize += new System.EventHandler(this.frmEIS_Resize);
            this.Move += new System.EventHandler(this.frmEIS_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanel2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBDCMiddle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBDCLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTDCRight)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureTDCLeft)).EndInit();
            this.blendPanelBackground.ResumeLayout(false);
            this.panelPlayer.ResumeLayout(false);
            this.panelOutput.ResumeLayout(false);
            this.blendPanelSecondary.ResumeLayout(false);
            this.blendPanelPressure.ResumeLayout(false);
            this.blendPanelAngle.ResumeLayout(false);
            this.blendPanelSpeed.ResumeLayout(false);
            this.blendPanelPower.ResumeLayout(false);
            this.blendPanelIMEP.ResumeLayout(false);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
        /// <summary>
        /// Windows Forms needs the single-threaded apartment on its UI thread.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string szFileToLoad = "";
            // load the file passed in with the command line
            if (args.Length != 0)
            {
                // Keeps the last argument ending in .ECA or .XML, compared by upper-casing; any
                // other arguments are ignored.
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i].ToUpper().EndsWith(".ECA"))
                    {
                        szFileToLoad = args[i];
                    }
                    else if (args[i].ToUpper().EndsWith(".XML"))
                    {
                        szFileToLoad = args[i];
                    }
                }
            }
            Application.Run(new frmEIS(szFileToLoad));
        }
        
        /// <summary>
        /// Switches to the angle chart only if it isn't already shown, resets the cursor to the
        /// start of the cycle and sets the x-axis back to ±200 degrees.
        /// </summary>
        private void commandPressureAngle_Click(object sender, EventArgs e)
        {
            if (menuPA.Checked == false)
            {
                menuPA.Checked = true;
                menuPA.DisplayStyle = ToolStripItemDisplayStyle.Text;
                menuPV.Checked = false;
                menuPV.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                btnPA.Visible = false;
                btnPV.Visible = true;
                frameIndex = 0;
                chart.GraphPane.XAxis.Title.Text = "Crank Angle (degrees)";
                lblAngleVolumeTitle.Text = "Crank Angle\n\r(degrees)";
                fMaxX = 200;
                fMinX = -200;
                SetXAxis();
                PressureAngleChart();
                // -1 makes the next ShowAnimationFrame resend its frame.
                iCurrentFrame = -1;
                // With the cursor on, this redraws the cursor and animation at reading 0;
                // otherwise only the trackbar moves back.
                if (menuShowCursor.Checked && menuShowAnim.Enabled)
                {
                    animationCursorOn();
                }
                else
                {
                    SetTrackBarPosition();
                }
            }
        }

        /// <summary>
        /// Rebuilds the pressure curves of the selected cycle against crank angle, one curve per
        /// revolution, plus the auxiliary curves when they are sampled.
        /// </summary>
        private void PressureAngleChart()
        {
            float fCylinderPressure, fCylinderVolume, fSecondaryInput;
            int iSeriesIndex, iReading;
            int iRevsPerCycle = 2;
            int iAngle;

            ppl1.Clear();
            ppl2.Clear();
            secondaryPPL1.Clear();
            secondaryPPL2.Clear();
            // Angles run from -180 to 179 and wrap back to -180 at 180, so each revolution's 360
            // readings cover the same x range: reading 0 plots at -180, reading 359 at 179, and
            // the second revolution overlays the first.
            iAngle = START_ANGLE;
            if (engineParams.EngType == EngineType.twoStroke)
            {
                iRevsPerCycle = 1;
            }
            // draw the cylinder pressure curves
            for (iSeriesIndex = 0; iSeriesIndex < iRevsPerCycle; iSeriesIndex++)
            {
                for (iReading = 0; iReading < READINGS_PER_REV; iReading++)
                {
                    engData.GetEngineDataReading(iSeriesIndex, iCycleSelected, iReading, out fCylinderPressure, out fCylinderVolume, out fSecondaryInput);
                    if (iSeriesIndex == 0)
                    {
                        ppl1.Add(iAngle, fCylinderPressure);
                    }
                    else
                    {
                        ppl2.Add(iAngle, fCylinderPressure);
                    }
                    if (engData.SampleSecondaryInput)
                    {
                        if (iSeriesIndex == 0)
                        {
                            // Auxiliary values are shifted by SecondaryOffset, then scaled by
                            // SecondaryMultiplier; for example 2 V with offset 1 and multiplier 10
                            // plots as 30.
                            secondaryPPL1.Add(iAngle, (fSecondaryInput + engData.SecondaryOffset) * engData.SecondaryMultiplier);
                        }
                        else
                        {
                            secondaryPPL2.Add(iAngle, (fSecondaryInput + engData.SecondaryOffset) * engData.SecondaryMultiplier);
                        }
                    }
                    iAngle++;
                    if (iAngle == 180)
                    {
                        iAngle = START_ANGLE;
                    }
                }
            }
            // AxisChange recomputes the axes after the lists change, and Invalidate repaints.
            chart.AxisChange();
            chart.Invalidate();
        }
        /// <summary>
        /// Switches to the volume chart only if it isn't already shown, and sizes the x-axis from
        /// cycle 0's volumes.
        /// </summary>
        private void commandPressureVolume_Click(object sender, EventArgs e)
        {
            if (menuPV.Checked == false)
            {
                menuPA.Checked = false;
                menuPA.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
                menuPV.Checked = true;
                menuPV.DisplayStyle = ToolStripItemDisplayStyle.Text;
                btnPA.Visible = true;
                btnPV.Visible = false;
                frameIndex = 0;
                chart.GraphPane.XAxis.Title.Text = "Combustion Chamber Volume ( cm" + (char)179 + " )";
                lblAngleVolumeTitle.Text = "Chamber Volume\n\r(cm" + (char)179 + ")";
                PressureVolumeChart();
                float fPressure, fSecondaryInput;
                // fMaxX takes the volume at reading 0 and fMinX the volume at reading 180 of
                // revolution 0, cycle 0; the pressure and auxiliary outputs are discarded.
                engData.GetEngineDataReading(0, 0, 0, out fPressure, out fMaxX, out fSecondaryInput);
                engData.GetEngineDataReading(0, 0, 180, out fPressure, out fMinX, out fSecondaryInput);
                // Each end is padded by a twentieth of the span: volumes 500 and 50 give a span of
                // 450, so the axis runs from 27.5 to 522.5.
                float fXRange = fMaxX - fMinX;
                fMaxX = fMaxX + (fXRange / 20);
                fMinX = fMinX - (fXRange / 20);
                SetXAxis();
                iCurrentFrame = -1;
                if (menuShowCursor.Checked && menuAnimation.Enabled)
                {
                    animationCursorOn();
                }
                else
                {
                    SetTrackBarPosition();
                }
            }
        }

        /// <summary>
        /// Walks the readings the same way as PressureAngleChart but places each one at its chamber
        /// volume, so points are positioned by volume rather than by angle.
        /// </summary>
        private void PressureVolumeChart()
        {
            float fCylinderPressure, fCylinderVolume, fSecondaryInput;
            int iSeriesIndex, iReading;
            int iRevsPerCycle = 2;

            ppl1.Clear();
            ppl2.Clear();
            secondaryPPL1.Clear();
            secondaryPPL2.Clear();
            if (engineParams.EngType == EngineType.twoStroke)
            {
                iRevsPerCycle = 1;
            }
            for (iSeriesIndex = 0; iSeriesIndex < iRevsPerCycle; iSeriesIndex++)
            {
                for (iReading = 0; iReading < READINGS_PER_REV; iReading++)
                {
                    engData.GetEngineDataReading(iSeriesIndex, iCycleSelected, iReading, out fCylinderPressure, out fCylinderVolume, out fSecondaryInput);
                    if (iSeriesIndex == 0)
                    {
                        ppl1.Add(fCylinderVolume, fCylinderPressure);
                    }
                    else
                    {
                        ppl2.Add(fCylinderVolume, fCylinderPressure);
                    }
                    if (engData.SampleSecondaryInput)
                    {
                        if (iSeriesIndex == 0)
                        {
                            secondaryPPL1.Add(fCylinderVolume, (fSecondaryInput + engData.SecondaryOffset) * engData.SecondaryMultiplier);
                        }
                        else
                        {
                            secondaryPPL2.Add(fCylinderVolume, (fSecondaryInput + engData.SecondaryOffset) * engData.SecondaryMultiplier);
                        }
                    }
                }
            }
            chart.AxisChange();
            chart.Invalidate();
        }
        private void ExitCommand_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Opens the editor on engineParams itself; OK applies the changes, and Yes applies them
        /// and then also saves them to a config file.
        /// </summary>
        private void EngineParamsCommand_Click(object sender, EventArgs e)
        {
            frmEditEngineParams edit = new frmEditEngineParams(engineParams);
            DialogResult result = edit.ShowDialog();
            if (result == DialogResult.Yes || result == DialogResult.OK)
            {
                ReCalcAfterParamsChange();
                DisplaySelectedChart();
                if (result == DialogResult.Yes)
                {
                    try
                    {
                        string strAppDataFolder = Path.GetDirectoryName(Xml.GetTQAppXMLFileName());
                        string strConfigFileName;
                        // The suggested save name is the current config name, or Default 4
                        // Stroke.ECA when none is known.
                        if (szConfigFileName != "")
                        {
                            strConfigFileName = szConfigFileName;
                        }
                        else
                        {
                            strConfigFileName = "Default 4 Stroke.ECA";
                        }
                        saveFileDialog1.CheckFileExists = false;
                        saveFileDialog1.Filter = "Engine config files|*.ECA";
                        saveFileDialog1.Title = "Save ECA100 Engine configuration file As";
                        saveFileDialog1.InitialDirectory = strAppDataFolder;
                        saveFileDialog1.FileName = strConfigFileName;
                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            // The config is written as an XML-serialized EngineParams, the same
                            // form LoadParams reads.
                            XmlSerializer x = new XmlSerializer(typeof(EngineParams));
                            using TextWriter w = new StreamWriter(saveFileDialog1.FileName);
                            x.Serialize(w, engineParams);
                            w.Close();
                            if (saveFileDialog1.FileName.Length > 0)
                            {
                                ShowConfigFileName(saveFileDialog1.FileName);
                            }
                            try
                            {
                                // The saved file becomes the config loaded at the next start-up;
                                // errors writing the profile are ignored.
                                Profile p2 = new Xml(true);
                                string szParamFile = (string)p2.GetValue("Engine Parameters", "Engine Parameter File");
                                if (szParamFile == null || szParamFile != saveFileDialog1.FileName)
                                {
                                    p2.SetValue("Engine Parameters", "Engine Parameter File", saveFileDialog1.FileName);
                                }
                            }
                            catch
                            {
                                // couldn't write to the INI file
                            }
                        }
                    }
                    catch (System.IO.IOException i)
                    {
                        MessageBox.Show("A file error occurred.\r\n" + i.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    catch (UnauthorizedAccessException ia)
                    {
                        MessageBox.Show("A file error occurred.\r\n" + ia.Message, "File Access", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show("An unexpected error occurred.\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                }
            }
        }

        private void PlayCommand_Click(object sender, EventArgs e)
        {
            PlayAnimation();
        }

        /// <summary>
        /// Starts the 15 ms timer, whose ticks each advance the cursor one reading, swaps Play for
        /// Stop, and disables stepping back and cursor toggling while it runs.
        /// </summary>
        private void PlayAnimation()
        {
            animationTimer.Start();
            BtnPlay.Visible = false;
            menuPlay.Enabled = false;
            BtnRewind.Enabled = false;
            menuPlay.Enabled = false;
            menuShowCursor.Enabled = false;
            BtnStop.Visible = true;
            menuStop.Enabled = true;
            animationCursorOn();
        }

        /// <summary>
        /// Undoes PlayAnimation and re-enables both step buttons; the cursor stays where it
        /// stopped.
        /// </summary>
        private void StopAnimation()
        {
            animationTimer.Stop();
            BtnPlay.Visible = true;
            menuPlay.Enabled = true;
            BtnRewind.Enabled = true;
            FfwdBtn.Enabled = true;
            menuShowCursor.Enabled = true;
            BtnStop.Visible = false;
            menuStop.Enabled = false;
        }

        private void animationTimer_Tick(object sender, EventArgs e)
        {
            Advance(1);
        }

        /// <summary>
        /// Moves frameIndex by step readings, wrapping at either end, and redraws the cursor;
        /// negative steps come from the rewind button.
        /// </summary>
        private void Advance(int step)
        {
            int iRevsPerCycle = 2;
            if (engineParams.EngType == EngineType.twoStroke)
            {
                iRevsPerCycle = 1;
            }
            frameIndex += step;
            // The wrap period is READINGS_PER_REV × iRevsPerCycle - 1, so frames run 0..718 for
            // four-stroke and 0..358 for two-stroke. The last trackbar value (719 or 359) can be
            // reached only by dragging. For example, 718 + 1 wraps to 0, and 710 + 32 wraps to 23.
            if (frameIndex >= READINGS_PER_REV * iRevsPerCycle - 1)
            {
                frameIndex -= (READINGS_PER_REV * iRevsPerCycle - 1);
            }
            else if (frameIndex < 0)
            {
                // A step below 0 wraps from the top: 0 - 1 becomes 718 for a four-stroke and 358
                // for a two-stroke.
                frameIndex = (READINGS_PER_REV * iRevsPerCycle - 1) + frameIndex;
            }
            DisplayAnimation();
        }

        /// <summary>
        /// Keeps the trackbar in step with frameIndex after timer, button or chart changes, writing
        /// only when the value differs.
        /// </summary>
        private void SetTrackBarPosition()
        {
            if (colorTrackBar1.Value != frameIndex)
            {
                colorTrackBar1.Value = frameIndex;
            }
        }

        /// <summary>
        /// Places the chart cursor on the reading at frameIndex, updates the readouts and, if it is
        /// open, the animation window.
        /// </summary>
        private void DisplayAnimation()
        {
            SetTrackBarPosition();
            menuShowCursor.Checked = true;
            PointPair boltPoint;
            // Readings 0 to 359 come from the first revolution's curve and 360 to 719 from the
            // second, so frame 400 shows point 40 of curve2.
            if (frameIndex < READINGS_PER_REV)
            {
                boltPoint = curve1.Points[frameIndex];
            }
            else
            {
                boltPoint = curve2.Points[(frameIndex - READINGS_PER_REV)];
            }
            // When nothing is sampled, this zero point is what reaches UpdateCurveValues, which
            // then leaves the auxiliary readout alone.
            PointPair boltPoint2 = new PointPair(0, 0);
            if (engData.SampleSecondaryInput && secondaryCurve1.Points.Count > 0)
            {
                if (frameIndex < READINGS_PER_REV)
                {
                    boltPoint2 = secondaryCurve1.Points[frameIndex];
                }
                else
                {
                    boltPoint2 = secondaryCurve2.Points[(frameIndex - READINGS_PER_REV)];
                }
                chart.Animating = true;
                chart.SetAnimationPoint(boltPoint, boltPoint2);
            }
            else
            {
                chart.Animating = true;
                chart.SetAnimationPoint(boltPoint);
            }

            if (formAnimation != null && formAnimation.Visible)
            {
                ShowAnimationFrame();
            }
            UpdateCurveValues(boltPoint.X, boltPoint.Y, boltPoint2.Y);
        }

        /// <summary>
        /// Maps frameIndex onto the animation window's frames, offset by half a revolution's worth,
        /// and sends the frame only when it changes.
        /// </summary>
        private void ShowAnimationFrame()
        {
            int iRevsPerCycle = 2;
            if (engineParams.EngType == EngineType.twoStroke)
            {
                iRevsPerCycle = 1;
            }
            // The added term is always 40, since 80r divided by 2r is 40. Four-stroke: frameIndex
            // 0 gives 0 + 40 = 40, 360 gives 80 + 40 = 120, and 719 gives floor(159.78) + 40 =
            // 199, wrapped below to 39. Two-stroke: frameIndex 180 gives 40 + 40 = 80, wrapped to
            // 0.
            int frameToShow = (int)Math.Floor((double)frameIndex / (READINGS_PER_REV * iRevsPerCycle) * FRAMES_IN_ANIMATION * iRevsPerCycle) + (FRAMES_IN_ANIMATION * iRevsPerCycle) / (2 * iRevsPerCycle);
            if (frameToShow >= FRAMES_IN_ANIMATION * iRevsPerCycle)
            {
                frameToShow = frameToShow - (FRAMES_IN_ANIMATION * iRevsPerCycle);
            }
            // Skipping repeats keeps the animation window from being asked for the same frame on
            // every cursor move.
            if (frameToShow != iCurrentFrame)
            {
                formAnimation.PlayAnimationFrame(frameToShow);
                iCurrentFrame = frameToShow;
            }
        }

        /// <summary>
        /// Stops capture and the device link, then saves both windows' geometry to the profile for
        /// the next start.
        /// </summary>
        private void frmEIS_Closing(object sender, CancelEventArgs e)
        {
            // Calls the disconnect handler directly; with no device it still stops the averaging
            // timer and resets the menus.
            this.CommandDisconnect_Click(null, null);


            if (usbComms != null)
            {
                usbComms.ShutDownUSB();
            }

            if (animationTimer.Enabled)
            {
                animationTimer.Stop();
            }
            Profile p = new Xml(1); // Animation Form
            // An open animation window in the Normal state supplies its live bounds; otherwise the
            // bounds saved when it last closed are used, or -999 if it was never shown.
            if (formAnimation != null && !formAnimation.IsDisposed && formAnimation.WindowState == FormWindowState.Normal)
            {
                p.SetValue("Animation Form", "Animation Form X Pos", formAnimation.Location.X.ToString());
                p.SetValue("Animation Form", "Animation Form Y Pos", formAnimation.Location.Y.ToString());
                p.SetValue("Animation Form", "Animation Form Width", formAnimation.Size.Width.ToString());
                p.SetValue("Animation Form", "Animation Form Height", formAnimation.Size.Height.ToString());
            }
            else
            {
                p.SetValue("Animation Form", "Animation Form X Pos", this.animationFormPos.X.ToString());
                p.SetValue("Animation Form", "Animation Form Y Pos", this.animationFormPos.Y.ToString());
                p.SetValue("Animation Form", "Animation Form Width", this.animationFormSize.Width.ToString());
                p.SetValue("Animation Form", "Animation Form Height", this.animationFormSize.Height.ToString());
            }
            // Main-window bounds come from the fields tracked by frmEIS_Resize rather than the
            // current state, which may be maximised.
            p.SetValue("Main Form", "Main Form X Pos", (this.xLocation).ToString());
            p.SetValue("Main Form", "Main Form Y Pos", (this.yLocation).ToString());
            p.SetValue("Main Form", "Main Form Width", this.width.ToString());
            p.SetValue("Main Form", "Main Form Height", this.height.ToString());
        }
        
        /// <summary>
        /// Creates the device link on this window's handle, subscribes its events, and sets the
        /// connect items by whether a device is already attached.
        /// </summary>
        private void InitUSBComms()
        {
            usbComms = new ELNODOR.Communications.USB.ECAUSB(this.Handle, 6017, 2021);
            usbComms.USBDeviceConnected += new EventHandler(usbComms_USBDeviceConnected);
            usbComms.USBDeviceDisconnected += new EventHandler(usbComms_USBDeviceDisconnected);
            usbComms.DataAvailableEvent += new ELNODOR.Communications.USB.ECAUSB.ECAUSBDataDelegate(usbComms_DataAvailableEvent);
            if (usbComms.IsDeviceAttached)
            {
                this.notifyIcon1.ShowBalloonTip(400, "USB status", "ECA100 USB device has been found", ToolTipIcon.Info);
                statusBarPanel1.Text = "ECA100 USB device has been found";
                SetConnectDisconnectState(true, false);
            }
            else
            {
                statusBarPanel1.Text = "No ECA100 USB device has been found";
                SetConnectDisconnectState(false, false);
            }
        }

        void usbComms_USBDeviceConnected(object sender, EventArgs e)
        {
            // Acts only when connect and disconnect are both disabled, which is when the form last
            // saw no device; a ready or connected session is left as it is.
            if (menuConnect.Enabled == false && menuDisconnect.Enabled == false)
            {
                this.notifyIcon1.ShowBalloonTip(400, "USB status", "ECA100 USB device has been attached", ToolTipIcon.Info);
                statusBarPanel1.Text = "ECA100 USB device has been attached";
                SetConnectDisconnectState(true, false);
            }
        }

        /// <summary>
        /// Removal disables both items, then runs the normal disconnect so a complete recording
        /// still opens the player.
        /// </summary>
        void usbComms_USBDeviceDisconnected(object sender, EventArgs e)
        {
            this.notifyIcon1.ShowBalloonTip(400, "USB status", "ECA100 USB device has been removed", ToolTipIcon.Info);
            statusBarPanel1.Text = "ECA100 USB device has been removed";
            SetConnectDisconnectState(false, false);
            this.CommandDisconnect_Click(null, null);
        }

        /// <summary>
        /// Starts live capture: it asks before discarding an unsaved recording, resets cycle and
        /// data state, enables Record and starts the averaging timer.
        /// </summary>
        private void CommandConnect_Click(object sender, EventArgs e)
        {
            StopAnimation();
            DialogResult dlgResult = DialogResult.Yes;

            if (bDataToBeSaved)
            {
                dlgResult = MessageBox.Show("Engine data has been recorded but not saved to a file.\r\nData will be lost if communications are resumed.  Continue ?", "Warning: Data will be lost", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }
            // Nothing happens if the user declines or no device is attached.
            if (dlgResult == DialogResult.Yes && usbComms != null && usbComms.IsDeviceAttached)
            {
                iCycle = 0;
                iCycleSelected = 0;
                MakePlayerVisible(false);
                SetConnectDisconnectState(false, true);
                menuRecord.Enabled = true;
                btnRecord.Enabled = true;
                menuFileOpen.Enabled = false;
                btnOpen.Enabled = false;
                bRecordingData = false;
                bDataToBeSaved = false;
                bValidData = false;
                menuOpenConfig.Enabled = true;
                menuEditConfig.Enabled = true;
                this.Text = APP_NAME;
                statusBarPanel1.Text = "Device connected. Press Record to capture engine data.";
                if (bFirstConnection)
                {
                    MessageBox.Show("All engine and pressure settings must be set correctly in order for data to be meaningful.\r\nIf this has not been performed, select the Settings option now.", "System Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    bFirstConnection = false;
                }
                // Averages restart from zero so the first tick reflects only frames from this
                // session.
                usbComms.StartCollectingUSBData();
                initialiseIMEPCalcValues();
                timerIMEPCalcs.Start();
            }
        }

        /// <summary>
        /// Stops averaging and capture and re-enables opening files; if a full recording or file is
        /// held, it shows the player at reading 0 and locks the config.
        /// </summary>
        private void CommandDisconnect_Click(object sender, EventArgs e)
        {
            timerIMEPCalcs.Stop();
            if (usbComms != null)
            {
                usbComms.StopCollectingUSBData();
            }
            SetConnectDisconnectState(true, false);
            statusBarPanel1.Text = "Device disconnected";
            menuRecord.Enabled = false;
            btnRecord.Enabled = false;
            menuFileOpen.Enabled = true;
            btnOpen.Enabled = true;
            iCycleSelected = 0;

            if (bValidData)
            {
                frameIndex = 0;
                MakePlayerVisible(true);
                menuOpenConfig.Enabled = false;
                menuEditConfig.Enabled = false;
                bDataToBeSaved = true;
                statusBarPanel1.Text = "Data has been captured and can now be saved.";
            }
        }

        /// <summary>
        /// Applies the requested states only while a device is attached; otherwise both pairs are
        /// disabled regardless of the arguments.
        /// </summary>
        private void SetConnectDisconnectState(bool ConnectEnabled, bool DisconnectEnabled)
        {
            if (usbComms != null && usbComms.IsDeviceAttached)
            {
                menuConnect.Enabled = ConnectEnabled;
                btnConnect.Enabled = ConnectEnabled;
                menuDisconnect.Enabled = DisconnectEnabled;
                btnDisconnect.Enabled = DisconnectEnabled;
            }
            else
            {
                menuConnect.Enabled = false;
                btnConnect.Enabled = false;
                menuDisconnect.Enabled = false;
                btnDisconnect.Enabled = false;
            }
        }

        /// <summary>
        /// Raised by the device link, possibly on a worker thread; BeginInvoke queues
        /// NewDataWithCopy on the UI thread without waiting for it.
        /// </summary>
        private void usbComms_DataAvailableEvent(ref byte[] data, int totalBytes, bool twoSeries)
        {
            if (this.InvokeRequired)
            {
                // this is a worker thread - only main thread can update forms
                // callthis function from main thread but send a copy of the data

                this.BeginInvoke(new NewDataDelegate(NewDataWithCopy), new object[] { data, totalBytes, twoSeries });
            }
            else
            {
                this.NewDataWithCopy(data, totalBytes, twoSeries);
            }
        }

        public delegate void NewDataDelegate(byte[] data, int totalBytes, bool twoSeries);

        /// <summary>
        /// Decodes one frame into the current cycle slot, computes its speed and IMEP, then either
        /// advances a recording or feeds the live averages.
        /// </summary>
        private void NewDataWithCopy(byte[] data, int totalBytes, bool twoSeries)
        {
            // A queued call can arrive after the form has closed, so it returns early then.
            if (this.IsDisposed)
                return;
            uint speedPeriod;
            int index;
            float fPressure, fVoltage;
            float fSecondaryInput = 0;
            // Once five cycles are recorded, iCycle stays at NO_OF_CYCLES and later frames are
            // dropped.
            if (iCycle < NO_OF_CYCLES)
            {
                // Always decodes two revolutions of 360 readings, whatever the engine type.
                for (int iSeries = 0; iSeries < REVS_PER_CYCLE; iSeries++)
                {
                    for (int i = 0; i < READINGS_PER_REV; i++)
                    {
                        index = i + iSeries * READINGS_PER_REV;

                        // Dual-channel frames hold 4 bytes per reading, pressure then auxiliary,
                        // each with its high byte first; single-channel frames hold 2. Bytes 0x0F
                        // and 0xFF read as 15 × 256 + 255 = 4095.
                        if (twoSeries)
                        {
                            fVoltage = data[index * 4] * 256 + data[index * 4 + 1];
                            // Auxiliary counts map linearly and inverted onto +10 to -10 V: count
                            // 0 gives 10, count 4095 gives -10, and count 2048 gives about 0.
                            fSecondaryInput = (data[index * 4 + 2] * 256 + data[index * 4 + 3]) * ((float)(MAX_CH2_INPUT - MIN_CH2_INPUT) / -FULL_RANGE_BITS) + MAX_CH2_INPUT;
                        }
                        else
                        {
                            fVoltage = data[index * 2] * 256 + data[index * 2 + 1];
                        }
                        // Inverted linear scale onto -P/3 to P, where P is PeakCylinderPressure.
                        // With P = 60, count 0 gives 60, count 4095 gives -20, and count 2048
                        // gives about 20.
                        fPressure = (FULL_RANGE_BITS - fVoltage) / FULL_RANGE_BITS * MAX_RANGE_MULTIPLIER * engineParams.PeakCylinderPressure - OFFSET_MULTIPLIER * engineParams.PeakCylinderPressure;
                        engData.AddEngineDataReading(iSeries, iCycle, i, fPressure, fSecondaryInput);
                    }
                }


                // The speed word follows the samples: 720 readings × 4 bytes = 2880, or 720
                // readings × 2 bytes = 1440.
                if (twoSeries)
                {
                    index = 2880;

                }
                else
                {
                    index = 1440;
                }
                // Four bytes are assembled low byte first into an unsigned period.
                speedPeriod = (uint)data[index] + ((uint)data[index + 1] << 8) + ((uint)data[index + 2] << 16) + ((uint)data[index + 3] << 24);

                // Speed falls as the period grows: a period of 30000 gives 6000, and a period of 0
                // gives infinity, which exceeds both limits below.
                double speed = (180000000f / speedPeriod);

             

                // Above 7100 in dual-channel mode or 11100 in single-channel mode, capture stops
                // and this frame's speed and IMEP are not stored.
                if ((speed >7100 && twoSeries) || (speed > 11100 && !twoSeries))
                {
                    CommandDisconnect_Click(null, null);
                    MessageBox.Show(this, "The ECA100 will report incorrect values if the engine is run faster than 7000 RPM in dual channel mode or 11000 RPM in single channel mode.", "Engine Running Too Fast", MessageBoxButtons.OK);
                    return;
                }
                else
                {
                    // Speed and IMEP are stored against the slot just filled, before iCycle moves
                    // on.
                    engData.SetSpeed((float)speed, iCycle);
                    engData.CalculateIMEP(engineParams, iCycle);
                    if (bRecordingData)
                    {
                        iCycle++;
                        if (iCycle == NO_OF_CYCLES)
                        {
                            // bValidData must be set before the disconnect call, since that
                            // handler shows the player and marks the data unsaved only when it is
                            // true.
                            bValidData = true;
                            menuOpenConfig.Enabled = false;
                            menuEditConfig.Enabled = false;
                            menuNew.Enabled = true;
                            CommandDisconnect_Click(null, null);    // this will set bDataToBeSaved

                            // swap the curves
                            if (engineParams.EngType != EngineType.twoStroke)
                            {
                                // Only four-stroke data goes through SwapCurvesIfRequired, since a
                                // two-stroke uses one revolution.
                                engData.SwapCurvesIfRequired();
                            }
                            DisplaySelectedChart();
                            
                        }
                    }
                    else
                    {
                        // Live mode keeps writing to cycle 0 and adds its IMEP and power to the
                        // totals that timerIMEPCalcs averages.
                        iCycleSelected = 0; // still send back the data for cycle 0
                        iCycle = 0;

                        iNoOfCyclesSinceLastDisplayed++;
                        dIMEPTotal += engData.Cycles[iCycle].CycleParameters.IMEP;
                        dPowerTotal += engData.Cycles[iCycle].CycleParameters.IndicatedPower;
                        DisplaySelectedChart();
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the chart in the chosen view; the labels are set here only while not connected,
        /// because during live capture timerIMEPCalcs shows averaged values instead.
        /// </summary>
        private void DisplaySelectedChart()
        {
            if (menuPA.Checked)
            {
                PressureAngleChart();
            }
            else
            {
                PressureVolumeChart();
            }
            if (menuDisconnect.Enabled == false)
            {
                UpdateCalculatedParams(iCycleSelected);
            }
        }

        /// <summary>
        /// Shows the IMEP, power and speed of one cycle; a negative IMEP turns the curves, the
        /// pressure-axis title border and these labels red.
        /// </summary>
        private void UpdateCalculatedParams(int iCycleNumber)
        {
            if (chart.IsDisposed)
                return;
            Color displayColour;
            Color labelColour;
            if (engData.Cycles[iCycleNumber].CycleParameters.IMEP < 0)
            {
                // Negative IMEP
                displayColour = Color.Red;
                labelColour = Color.Red;
            }
            else
            {
                // Positive IMEP
                displayColour = Color.Blue;
                labelColour = Color.Black;
            }
            curve1.Color = displayColour;
            curve2.Color = displayColour;
            chart.GraphPane.YAxis.Title.FontSpec.Border.Color = curve1.Color;
            lblIMEP.ForeColor = labelColour;
            lblIndicatedPower.ForeColor = labelColour;
            lblIMEP.Text = engData.Cycles[iCycleNumber].CycleParameters.IMEP.ToString("F2");
            lblIndicatedPower.Text = engData.Cycles[iCycleNumber].CycleParameters.IndicatedPower.ToString("F2");
            lblEngineSpeed.Text = engData.Cycles[iCycleNumber].CycleParameters.Speed.ToString("F0");
        }

        /// <summary>
        /// The angle shows as a whole number and the volume with one decimal; the auxiliary readout
        /// changes only while sampling is on.
        /// </summary>
        private void UpdateCurveValues(double XValue, double YValue, double Y2Value)
        {
            if (menuPA.Checked)
            {
                lblAngleVolume.Text = XValue.ToString("F0");
            }
            else
            {
                lblAngleVolume.Text = XValue.ToString("F1");
            }
            lblPressure.Text = YValue.ToString("F1");
            if (engData.SampleSecondaryInput)
            {
                lblSecondary.Text = Y2Value.ToString("F1");
            }
        }

        /// <summary>
        /// Blanks the angle or volume readout and the pressure readout when the cursor is turned
        /// off.
        /// </summary>
        private void ResetCurveValues()
        {
            lblAngleVolume.Text = "---";
            lblPressure.Text = "---";
        }

        /// <summary>
        /// Moves frameIndex to the dragged position; this path can reach the last value, 719 or
        /// 359, which Advance never produces.
        /// </summary>
        private void colorTrackBar1_Scroll(object sender, EventArgs e)
        {
            Int32 newValue = ((GradientControls.ColorTrackBar)sender).Value;
            animationCursorOn();
            if (newValue >= 0)
            {
                this.frameIndex = newValue;
                // Drawing the cursor needs points, so with an empty chart only frameIndex is
                // updated.
                if (curve1.Points.Count > 0)
                {
                    DisplayAnimation();
                }
            }
        }

        private void BtnPlay_Click(object sender, EventArgs e)
        {
            PlayAnimation();
        }

        private void StopCommand_Click(object sender, EventArgs e)
        {
            StopAnimation();
        }

        private void BtnStop_Click(object sender, EventArgs e)
        {
            StopAnimation();
        }

        /// <summary>
        /// Mouse-down or key-down on either step button restarts the step size at 1; the forward
        /// button is wired to this same handler.
        /// </summary>
        private void BtnRewind_MouseDown(object sender, MouseEventArgs e)
        {
            btnRepeatAdvance = 1;
        }

        private void FfwdBtn_KeyDown_1(object sender, KeyEventArgs e)
        {
            btnRepeatAdvance = 1;
        }

        /// <summary>
        /// Each repeat click steps one further than the last, 1, 2, 3 and so on up to 32, and then
        /// 32 each time after that.
        /// </summary>
        private void BtnRewind_Click(object sender, EventArgs e)
        {
            animationCursorOn();
            Advance(-1 * btnRepeatAdvance++);
            if (btnRepeatAdvance > 32)
            {
                btnRepeatAdvance = 32;
            }
        }

        /// <summary>
        /// Forward twin of BtnRewind_Click, with the same growing step.
        /// </summary>
        private void FfwdBtn_Click(object sender, EventArgs e)
        {
            animationCursorOn();
            Advance(btnRepeatAdvance++);
            if (btnRepeatAdvance > 32)
            {
                btnRepeatAdvance = 32;
            }
        }

        private void FfwdBtn_MouseDown(object sender, MouseEventArgs e)
        {
            btnRepeatAdvance = 1;
        }
        /// <summary>
        /// Step size for held step buttons; it grows with each repeat click and is reset by
        /// mouse-down or key-down.
        /// </summary>
        int btnRepeatAdvance = 1;

        /// <summary>
        /// Shows or hides the player and readouts together and resets the selection to cycle 0;
        /// when showing, it sizes the trackbar for one or two revolutions and places the
        /// dead-centre markers.
        /// </summary>
        private void MakePlayerVisible(bool bVisible)
        {
            blendPanelPressure.Visible = bVisible;
            blendPanelAngle.Visible = bVisible;
            if (engData.SampleSecondaryInput)
            {
                blendPanelSecondary.Visible = bVisible;
            }
            else
            {
                blendPanelSecondary.Visible = false;
            }
            panelPlayer.Visible = bVisible;
            menuAnimation.Enabled = bVisible;
            menuFileSave.Enabled = bVisible;
            btnSave.Enabled = bVisible;
            toolbarComboBoxCycleSelect.Visible = bVisible;
            iCycleSelected = 0;
            // Setting SelectedIndex raises SelectedIndexChanged when the index changes, which
            // redraws the selected chart.
            toolbarComboBoxCycleSelect.SelectedIndex = iCycleSelected;
            BtnPlay.Visible = true;
            menuPlay.Enabled = true;
            BtnRewind.Enabled = true;
            FfwdBtn.Enabled = true;
            colorTrackBar1.Enabled = true;
            BtnStop.Visible = false;
            menuStop.Enabled = false;
            if (bVisible)
            {
                if (menuShowCursor.Checked && menuAnimation.Enabled)
                {
                    animationCursorOn();
                }
                else
                {
                    SetTrackBarPosition();
                }
                if (engineParams.EngType == EngineType.twoStroke)
                {
                    // Two-stroke: the trackbar runs 0 to 359 with the middle BDC and right TDC
                    // markers hidden; four-stroke: 0 to 719 with all markers shown.
                    colorTrackBar1.Maximum = READINGS_PER_REV - 1;
                    pictureBDCMiddle.Visible = false;
                    pictureTDCRight.Visible = false;
                }
                else
                {
                    colorTrackBar1.Maximum = (READINGS_PER_REV * REVS_PER_CYCLE) - 1;
                    pictureBDCMiddle.Visible = true;
                    pictureTDCRight.Visible = true;
                }
                // Called directly so the markers are repositioned for the new range even without a
                // resize.
                frmEIS_SizeChanged(null, null);
            }
            else
            {
                animationCursorOff();
            }
        }

        /// <summary>
        /// Returns the user's documents folder with a trailing backslash, ready for a file name to
        /// be appended.
        /// </summary>
        private static string GetMyDocumentsFolder()
        {
            string retval;
            retval = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            retval += "\\";
            return retval;
        }

        /// <summary>
        /// Writes engineParams and the samples as XML with a stylesheet reference inserted after
        /// the declaration, then copies the stylesheet beside the file if none is there.
        /// </summary>
        private void commandSave_Click(object sender, EventArgs e)
        {
            try
            {
                string strMyDocumentsFolder;
                strMyDocumentsFolder = GetMyDocumentsFolder();
                string strFileName;
                if (szFileName != "")
                {
                    strFileName = szFileName;
                }
                else
                {
                    // Without a recording name, the config name's last three characters become
                    // XML, so Default 4 Stroke.ECA offers Default 4 Stroke.XML.
                    strFileName = szConfigFileName.Substring(0,szConfigFileName.Length-3) + "XML";
                }
                saveFileDialog1.CheckFileExists = false;
                saveFileDialog1.Filter = "ECA100 files|*.XML";
                saveFileDialog1.Title = "Select file for saving ECA100 data";
                saveFileDialog1.InitialDirectory = strMyDocumentsFolder;
                saveFileDialog1.FileName = strFileName;
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    EISData data = new EISData();
                    data.Params = engineParams;
                    // A two-stroke is saved with one revolution per cycle, copied into a fresh
                    // EngineData, so the file holds only the first revolution.
                    if (engineParams.EngType == EngineType.twoStroke)
                    {
                        EngineData newEngData = new EngineData(NO_OF_CYCLES, READINGS_PER_REV, 1);
                        newEngData.CopyDataForOneRev(engData);
                        data.Data = newEngData;
                    }
                    else
                    {
                        data.Data = engData;
                    }
                    XmlSerializer x = new XmlSerializer(typeof(EISData));
                    // Serialises to memory first so the first line can be written separately from
                    // the rest.
                    MemoryStream memoryDataStream = new MemoryStream();
                    StreamWriter myStreamWriter = new StreamWriter(memoryDataStream);
                    x.Serialize(myStreamWriter, data);
                    StreamReader myStreamReader = new StreamReader(memoryDataStream);
                    MRUHandler.Add(saveFileDialog1.FileName);
                    // Rewinds the memory stream so reading starts at the XML declaration.
                    memoryDataStream.Seek(0, SeekOrigin.Begin);
                    using StreamWriter w = new StreamWriter(saveFileDialog1.FileName);
                    
                    // The declaration line goes first, then the stylesheet instruction, then the
                    // remainder, since XML allows nothing before the declaration.
                    w.WriteLine(myStreamReader.ReadLine());
                    w.WriteLine("<?xml-stylesheet type=\"text/xsl\" href=\"ECA100.xsl\"?>");
                    w.Write(myStreamReader.ReadToEnd());
                    w.Flush();
                    myStreamWriter.Close();
                    myStreamReader.Close();
                    w.Close();
                    PutFilenameInTitleBar(saveFileDialog1.FileName);
                    statusBarPanel1.Text = "";
                    bDataToBeSaved = false;
                    try
                    {
                        // A missing stylesheet or a failed copy is ignored, because the data file
                        // is already written.
                        string strXSLFile = Path.GetDirectoryName(Application.ExecutablePath) + @"\ECA100.xsl";
                        string strDestFile = Path.GetDirectoryName(saveFileDialog1.FileName) + @"\ECA100.xsl";
                        if (!File.Exists(strDestFile))
                        {
                            File.Copy(strXSLFile, strDestFile);
                        }
                    }
                    catch (Exception) {}
                }
            }
            catch (System.IO.IOException i)
            {
                MessageBox.Show("A file error occurred.\r\n" + i.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exception)
            {
                MessageBox.Show("An unexpected error occurred.\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Offers the documents folder with ECA100.XML as the suggested name; unsaved data needs
        /// confirmation first.
        /// </summary>
        private void OpenCommand_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = DialogResult.Yes;
            if (bDataToBeSaved)
            {
                dlgResult = MessageBox.Show("Engine data will be lost.  Continue ?", "Warning: Data will be lost", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }
            if (dlgResult == DialogResult.Yes)
            {
                string strMyDocumentsFolder;
                strMyDocumentsFolder = GetMyDocumentsFolder();
                string strFileName;
                strFileName = "ECA100.XML";
                openFileDialog1.CheckFileExists = true;
                openFileDialog1.Filter = "ECA100 files|*.XML";
                openFileDialog1.Title = "Select file containing ECA100 data to load";
                openFileDialog1.InitialDirectory = strMyDocumentsFolder;
                openFileDialog1.FileName = strFileName;
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    this.FileLoad(openFileDialog1.FileName, false);
                }
            }
        }

        /// <summary>
        /// Reads an EISData file, replaces engineParams and copies the samples into engData; on an
        /// error it reports and returns before the player or title change.
        /// </summary>
        void FileLoad(string filename,bool ignore)
        {
            try
            {
                EISData data;
                using TextReader tR = new StreamReader(filename);
                XmlSerializer x = new XmlSerializer(typeof(EISData));
                data = (EISData)x.Deserialize(tR);
                tR.Close();
                engineParams = data.Params;

                engData.CopyData(data.Data);
                chart.GraphPane.Y2Axis.Title.Text = engData.SecondaryDesc + " (" + engData.SecondaryUnits + ")";
                MRUHandler.Add(filename);
            }
            catch (System.IO.IOException i)
            {
                MessageBox.Show("A file error occurred.\r\n" + i.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            catch (Exception exception)
            {
                MessageBox.Show("An unexpected error occurred.\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            bValidData = true;
            menuOpenConfig.Enabled = false;
            menuEditConfig.Enabled = false;
            menuShowCursor.Enabled = true;
            // Closing and then reopening recreates the animation window, since a closed form is
            // disposed and animationScreenOn then builds a new one with the loaded engine type.
            if (menuShowAnim.Checked)
            {
                this.menuShowAnim.Enabled = true;
                animationScreenOff(false);
                animationScreenOn();
            }
            // The axes and auxiliary state follow the loaded parameters and data before the player
            // is shown.
            SetPressureAxis();
            SecondaryInput();
            iCycleSelected = 0;
            frameIndex = 0;
            MakePlayerVisible(true);
            if (menuShowCursor.Checked && menuAnimation.Enabled)
            {
                animationCursorOn();
            }
            else
            {
                SetTrackBarPosition();
            }
            PutFilenameInTitleBar(filename);
            UpdateEngineDesc();
        }

        /// <summary>
        /// Keeps the part after the last backslash; with none, LastIndexOf gives -1 and the whole
        /// name is kept, so data\run.XML becomes run.XML.
        /// </summary>
        private void PutFilenameInTitleBar(string filename)
        {
            int ind;
            ind = filename.LastIndexOf('\\');
            szFileName = filename.Substring(ind + 1);

            this.Text = "Engine Cycle Analyser (ECA100) - " + szFileName;
            menuNew.Enabled = true;
        }

        /// <summary>
        /// Strips the folder the same way as PutFilenameInTitleBar, then turns a DefaultECA ending
        /// into ECA, so Default 4 Stroke.DefaultECA becomes Default 4 Stroke.ECA.
        /// </summary>
        private void ShowConfigFileName(string filename)
        {
            int ind;
            ind = filename.LastIndexOf('\\');
            szConfigFileName = filename.Substring(ind + 1);
            int iEnd;
            iEnd = szConfigFileName.Length;
            // Names of 10 characters or fewer are left alone, which also keeps the Substring start
            // in range.
            if (iEnd > 10 && szConfigFileName.Substring(iEnd - 10) == "DefaultECA")
            {
                szConfigFileName = szConfigFileName.Substring(0, iEnd - 10) + "ECA";
            }
 
        }

        private void UpdateEngineDesc()
        {
            statusBarPanel2.Text = "Engine: " + engineParams.Description;
        }

        /// <summary>
        /// Hides the last three entries of ZedGraph's built-in menu, then adds gridline toggles, a
        /// right-axis toggle when sampling, fit-to-default and a chart title item.
        /// </summary>
        private void chart_ContextMenuBuilder(ZedGraphControl sender, ContextMenuStrip menu, Point mousePt, ZedGraphControl.ContextMenuObjectState objState)
        {
            ToolStripMenuItem menuItem;
            ToolStripSeparator separator;
            int i = menu.Items.Count; // How many menu entries currently
            // Hide some unused entries
            menuItem = (ToolStripMenuItem)menu.Items[i - 3];
            menuItem.Visible = false;
            menuItem = (ToolStripMenuItem)menu.Items[i - 2];
            menuItem.Visible = false;
            menuItem = (ToolStripMenuItem)menu.Items[i - 1];
            menuItem.Visible = false;
            // Separator
            separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            // Show X Axis Gridlines
            menuItem = new ToolStripMenuItem();
            menuItem.Text = "Show X axis gridlines";
            // Each toggle shows the current flag; its handler stores the opposite of Checked, and
            // the menu is rebuilt on every right-click, so the check stays current.
            menuItem.Checked = IsShowXAxisGridlines;
            menu.Items.Add(menuItem);
            menuItem.Click += new EventHandler(MenuClick_ShowXAxisGridlines);
            // Show Y Axis Gridlines
            menuItem = new ToolStripMenuItem();
            if (engData.SampleSecondaryInput)
            {
                menuItem.Text = "Show Y (left) axis gridlines";
            }
            else
            {
                menuItem.Text = "Show Y axis gridlines";
            }
            menuItem.Checked = IsShowYAxisGridlines;
            menu.Items.Add(menuItem);
            menuItem.Click += new EventHandler(MenuClick_ShowYAxisGridlines);

            if (engData.SampleSecondaryInput)
            {
                menuItem.Text = "Show Y (left) axis gridlines";
                // Show Y2 Axis Gridlines
                menuItem = new ToolStripMenuItem();
                menuItem.Text = "Show Y (right) axis gridlines";
                menuItem.Checked = IsShowY2AxisGridlines;
                menu.Items.Add(menuItem);
                menuItem.Click += new EventHandler(MenuClick_ShowY2AxisGridlines);
            }
            // Separator
            separator = new ToolStripSeparator();
            menu.Items.Add(separator);
            // Show All Data
            menuItem = new ToolStripMenuItem();
            menuItem.Text = "Fit chart to show default region";
            menuItem.Visible = true;
            menu.Items.Add(menuItem);
            menuItem.Click += new EventHandler(MenuClick_ShowAllData);
            //Show Chart Title
            menuItem = new ToolStripMenuItem("Assign Chart &Title", null, new EventHandler(AssignChartTitle_Click));
            menu.Items.Add(menuItem);
        }

        /// <summary>
        /// Restores the default view by resetting all three axis ranges to their stored limits.
        /// </summary>
        private void MenuClick_ShowAllData(object sender, EventArgs e)
        {
            SetPressureAxis();
            SetY2Axis();
            SetXAxis();
        }

        /// <summary>
        /// The item isn't checked automatically on click, so the new state is the negation of the
        /// check it showed.
        /// </summary>
        private void MenuClick_ShowXAxisGridlines(object sender, EventArgs e)
        {
            IsShowXAxisGridlines = !((ToolStripMenuItem)sender).Checked;
            chart.GraphPane.XAxis.MajorGrid.IsVisible = this.IsShowXAxisGridlines;
            chart.Refresh();
        }

        private void MenuClick_ShowYAxisGridlines(object sender, EventArgs e)
        {
            IsShowYAxisGridlines = !((ToolStripMenuItem)sender).Checked;
            chart.GraphPane.YAxis.MajorGrid.IsVisible = this.IsShowYAxisGridlines;
            chart.Refresh();
        }

        private void MenuClick_ShowY2AxisGridlines(object sender, EventArgs e)
        {
            IsShowY2AxisGridlines = !((ToolStripMenuItem)sender).Checked;
            chart.GraphPane.Y2Axis.MajorGrid.IsVisible = this.IsShowY2AxisGridlines;
            chart.Refresh();
        }

        private string chart_PointValueEvent(ZedGraphControl sender, GraphPane pane, CurveItem curve, int iPt)
        {
            // The tool tip of "Show Point Values": the X value as charted, then the pressure, or
            // the auxiliary value in its own units for the Y2 curves.
            PointPair pt = curve[iPt];
            string szX;
            if (menuPA.Checked)
            {
                szX = "Crank Angle " + pt.X.ToString("F0") + " degrees";
            }
            else
            {
                szX = "Volume " + pt.X.ToString("F1") + " cm" + (char)179;
            }
            if (curve.IsY2Axis)
            {
                return szX + ", " + engData.SecondaryDesc + " " + pt.Y.ToString("F1") + " " + engData.SecondaryUnits;
            }
            return szX + ", Pressure " + pt.Y.ToString("F1") + " bar";
        }

        /// <summary>
        /// Prefills the dialog with the current title, or Chart Title if there is none; an empty
        /// result hides the title.
        /// </summary>
        private void AssignChartTitle_Click(object sender, EventArgs e)
        {
            ChartTitleDialog titleDlg = new ChartTitleDialog();
            if (chart.GraphPane.Title.IsVisible && chart.GraphPane.Title != null && chart.GraphPane.Title.Text.Length != 0)
            {
                titleDlg.Title = chart.GraphPane.Title.Text;
            }
            else
            {
                titleDlg.Title = "Chart Title";
            }
            if (titleDlg.ShowDialog() == DialogResult.OK)
            {
                chart.GraphPane.Title.Text = titleDlg.Title;
                chart.GraphPane.Title.IsVisible = chart.GraphPane.Title.Text != "";
                chart.Invalidate();
            }
        }

        /// <summary>
        /// The main form is shown before the modal splash so the splash opens over it.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // Set the main form as visible before loading splash form.
            base.OnLoad(e);
            base.Show();

            try
            {
                // A COM failure while creating or showing the splash reports an error and closes
                // the program.
                frmSplash frmsplash1 = new frmSplash();
                frmsplash1.ShowDialog();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                MessageBox.Show("Unable to run program.\nPlease install Adobe Flash Player version 9.0.124 (Flash9f.ocx)", "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                Close();
            }
        }

        /// <summary>
        /// Saves the animation window's normal bounds for the next opening, unsubscribes itself and
        /// unchecks the menu; -1 forces a fresh frame when the window reopens.
        /// </summary>
        private void formAnimation_Closing(object sender, CancelEventArgs e)
        {
            if (this.formAnimation.WindowState == FormWindowState.Normal)
            {
                this.animationFormPos = this.formAnimation.Location;
                this.animationFormSize = this.formAnimation.Size;
            }
            this.formAnimation.Closing -= new CancelEventHandler(this.formAnimation_Closing);
            menuShowAnim.Checked = false;
            this.iCurrentFrame = -1;
        }

        /// <summary>
        /// Toggles the animation window from the menu; closing with true leaves the menu unchecked.
        /// </summary>
        private void commandDisplayAnimation_Click(object sender, EventArgs e)
        {
            this.menuShowAnim.Checked = !this.menuShowAnim.Checked;
            if (menuShowAnim.Checked)
            {
                animationScreenOn();
            }
            else
            {
                animationScreenOff(true);
            }
        }

        /// <summary>
        /// Loads an EngineParams file, and differing parameters clear existing samples first.
        /// Recalculation runs even if loading fails, but only a loaded file is recorded in the
        /// profile and as the current config name.
        /// </summary>
        private void LoadParams(string filename)
        {
            bool loaded = false;
            try
            {
                using TextReader tR = new StreamReader(filename);
                XmlSerializer x = new XmlSerializer(typeof(EngineParams));
                EngineParams EPtemp = (EngineParams)x.Deserialize(tR);
                // Samples belong to the parameters they were recorded under, so a different config
                // discards them.
                if (!EPtemp.IsSame(engineParams))
                {
                    if (!engData.DataEmpty) // if there is engine data displayed that was from a different set of parameters
                    {
                        ClearExistingData();
                    }
                }
                engineParams = EPtemp;
                tR.Close();
                loaded = true;
            }
            catch (System.IO.IOException i)
            {
                MessageBox.Show("A file error occurred.\r\n" + i.Message, "File Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception exception)
            {
                MessageBox.Show("An unexpected error occurred.\r\n" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            ReCalcAfterParamsChange();
            // A file that failed to load is neither stored nor shown as the current config.
            if (!loaded)
            {
                return;
            }
            // Store as the current equipment config file.
            try
            {
                Profile p = new Xml(true);
                string szParamFile = (string)p.GetValue("Engine Parameters", "Engine Parameter File");
                if (szParamFile == null || szParamFile != filename)
                {
                    p.SetValue("Engine Parameters", "Engine Parameter File", filename);
                }
            }
            catch
            {
                // couldn't write to the INI file
            }
            ShowConfigFileName(filename);
        }

        /// <summary>
        /// Resets the pressure axis, recomputes volumes and cycle 0's IMEP under engineParams, and
        /// refreshes the labels and status bar.
        /// </summary>
        private void ReCalcAfterParamsChange()
        {
            SetPressureAxis();
            engData.CalculateVolume(engineParams);
            engData.CalculateIMEP(engineParams, 0);
            UpdateCalculatedParams(0);
            UpdateEngineDesc();
        }

        /// <summary>
        /// Stops the averaging timer, which would otherwise write averages into cycle 0 over
        /// recorded values, and makes the next frames fill cycles 0 to 4.
        /// </summary>
        private void commandRecord_Click(object sender, EventArgs e)
        {
            timerIMEPCalcs.Stop();
            menuRecord.Enabled = false;
            btnRecord.Enabled = false;
            bRecordingData = true;
        }

        /// <summary>
        /// A SelectedIndex of -1 is stored but draws nothing; a real choice redraws the chart and
        /// puts the cursor back at reading 0.
        /// </summary>
        private void comboBoxCycleSelect_SelectedIndexChanged(object sender, EventArgs e)
        {
            iCycleSelected = toolbarComboBoxCycleSelect.SelectedIndex;
            if (toolbarComboBoxCycleSelect.SelectedIndex > -1)
            {
                DisplaySelectedChart();
                frameIndex = 0;
                if (menuShowCursor.Checked && menuAnimation.Enabled)
                {
                    animationCursorOn();
                }
                else
                {
                    SetTrackBarPosition();
                }
            }
        }

        /// <summary>
        /// Toggles the chart cursor; it can come on only while the animation menu is enabled, which
        /// is while the player is shown.
        /// </summary>
        private void commandAnimationCursor_Click(object sender, EventArgs e)
        {
            this.menuShowCursor.Checked = !this.menuShowCursor.Checked;
            if (menuShowCursor.Checked && menuAnimation.Enabled)
            {
                animationCursorOn();
            }
            else
            {
                animationCursorOff();
            }
        }

        /// <summary>
        /// Draws the cursor, enables the animation item, and opens the animation window if it is
        /// checked.
        /// </summary>
        private void animationCursorOn()
        {
            DisplayAnimation();
            menuShowAnim.Enabled = true;
            if (menuShowAnim.Checked)
            {
                animationScreenOn();
            }
        }

        /// <summary>
        /// Hides the cursor and clears the readouts; the animation window closes but the menu stays
        /// checked, so it reopens with the cursor.
        /// </summary>
        private void animationCursorOff()
        {
            chart.Animating = false;
            ResetCurveValues();
            menuShowAnim.Enabled = false;
            if (menuShowAnim.Checked)
            {
                animationScreenOff(false);
            }
            chart.Invalidate();
        }

        /// <summary>
        /// Creates the window when none exists or the last one was closed, at the saved position if
        /// one was recorded, then shows the current frame.
        /// </summary>
        private void animationScreenOn()
        {
            if (formAnimation == null || this.formAnimation.IsDisposed)
            {
                if(animationFormPos.X > 0)
                {
                    formAnimation = new frmAnimation(animationFormPos, animationFormSize, FRAMES_IN_ANIMATION,engineParams.EngType);
                }
                else
                {
                     formAnimation = new frmAnimation(FRAMES_IN_ANIMATION, engineParams.EngType);
                }
                menuShowAnim.Checked = true;
                formAnimation.Closing += new CancelEventHandler(formAnimation_Closing);
            }
            formAnimation.Show();
            ShowAnimationFrame();
        }

        /// <summary>
        /// Close raises formAnimation_Closing, which unchecks the menu; this then sets the check to
        /// the caller's wish, so false keeps the user's choice.
        /// </summary>
        private void animationScreenOff(bool bCheckOff)
        {
            if (formAnimation != null && !formAnimation.IsDisposed && formAnimation.Visible)
            {
                this.formAnimation.Close();
                iCurrentFrame = -1;
                if (bCheckOff)
                {
                    menuShowAnim.Checked = false;
                }
                else
                {
                    menuShowAnim.Checked = true;
                }
            }
        }

        /// <summary>
        /// Clears the data, first asking for confirmation if a recording is unsaved.
        /// </summary>
        private void commandNew_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = DialogResult.Yes;

            if (bDataToBeSaved)
            {
                dlgResult = MessageBox.Show("Engine data will be lost.  Continue ?", "Warning: Data will be lost", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            }
            if (dlgResult == DialogResult.Yes)
            {
                ClearExistingData();
            }
        }

        /// <summary>
        /// Returns to the empty state: it drops the title and file name, hides the player, empties
        /// the data, turns auxiliary sampling off and unlocks the config.
        /// </summary>
        private void ClearExistingData()
        {
            iCycleSelected = 0;
            this.Text = APP_NAME;
            szFileName = "";
            bValidData = false;
            MakePlayerVisible(false);

            engData.EmptyOutCycle1();
            DisplaySelectedChart();

            statusBarPanel1.Text = "";
            bDataToBeSaved = false;
            // With sampling off, SecondaryInput detaches the auxiliary curves, sets UsbTxVal to
            // 0x01 and redraws.
            engData.SampleSecondaryInput = false;
            SecondaryInput();
            menuOpenConfig.Enabled = true;
            menuEditConfig.Enabled = true;
        }

        /// <summary>
        /// Matches the pressure conversion range, so with a peak of 60 the axis runs from -20 to
        /// 60.
        /// </summary>
        private void SetPressureAxis()
        {
            chart.GraphPane.YAxis.Scale.Max = engineParams.PeakCylinderPressure;
            chart.GraphPane.YAxis.Scale.Min = -1 * engineParams.PeakCylinderPressure * OFFSET_MULTIPLIER;
            chart.AxisChange();
            chart.Invalidate();
        }

        /// <summary>
        /// The Y2 range comes from the calibration limits; SecondaryInput makes sure Max is above
        /// Min before calling this.
        /// </summary>
        private void SetY2Axis()
        {
            chart.GraphPane.Y2Axis.Scale.Max = engData.SecondaryMax;
            chart.GraphPane.Y2Axis.Scale.Min = engData.SecondaryMin;
            chart.AxisChange();
            chart.Invalidate();
        }

        private void SetXAxis()
        {
            chart.GraphPane.XAxis.Scale.Max = fMaxX;
            chart.GraphPane.XAxis.Scale.Min = fMinX;
            chart.AxisChange();
            chart.Invalidate();
        }

        /// <summary>
        /// The calibration dialog edits engData's auxiliary settings; on OK they are applied and
        /// the cursor is redrawn if the player is shown.
        /// </summary>
        private void commandCalibrate_Click(object sender, EventArgs e)
        {
            frmCalibration frmCalibrate = new frmCalibration(engData, MAX_CH2_INPUT, MIN_CH2_INPUT);
            if (frmCalibrate.ShowDialog(this) == DialogResult.OK)
            {
                SecondaryInput();
                if (menuAnimation.Enabled)
                {
                    DisplayAnimation();
                }
            }
        }

        /// <summary>
        /// Applies the auxiliary settings, setting titles, the device value, curve attachment, Y2
        /// range and visibility, then redraws.
        /// </summary>
        private void SecondaryInput()
        {
            chart.GraphPane.Y2Axis.Title.Text = engData.SecondaryDesc + " (" + engData.SecondaryUnits + ")";
            labelSecondary.Text = engData.SecondaryDesc;
            labelSecondaryUnits.Text = "(" + engData.SecondaryUnits + ")";
            if (engData.SampleSecondaryInput)
            {
                usbComms.UsbTxVal = 0x02;
                // Two curves means only the pressure pair is attached; four means the auxiliary
                // pair is attached too.
                if (chart.GraphPane.CurveList.Count == 2)
                {
                    chart.GraphPane.CurveList.Add(secondaryCurve1);
                    chart.GraphPane.CurveList.Add(secondaryCurve2);
                }
                // Equal limits widen Max by one, so 5 and 5 become 5 to 6, and reversed limits are
                // swapped, so the Y2 scale always has a positive span.
                if (engData.SecondaryMax == engData.SecondaryMin)
                {
                    engData.SecondaryMax++;
                }
                else if (engData.SecondaryMax < engData.SecondaryMin)
                {
                    float fTemp = engData.SecondaryMax;
                    engData.SecondaryMax = engData.SecondaryMin;
                    engData.SecondaryMin = fTemp;
                }
                SetY2Axis();
            }
            else
            {
                usbComms.UsbTxVal = 0x01;
                if (chart.GraphPane.CurveList.Count == 4)
                {
                    chart.GraphPane.CurveList.Remove(secondaryCurve1);
                    chart.GraphPane.CurveList.Remove(secondaryCurve2);
                }
                chart.GraphPane.Y2Axis.Title.Text = "";
                chart.Animating2nd = false;
            }
            secondaryCurve1.IsVisible = engData.SampleSecondaryInput;
            secondaryCurve2.IsVisible = engData.SampleSecondaryInput;
            chart.GraphPane.Y2Axis.IsVisible = engData.SampleSecondaryInput;
            chart.GraphPane.YAxis.Title.FontSpec.Border.IsVisible = engData.SampleSecondaryInput;
            if (bValidData)
            {
                blendPanelSecondary.Visible = engData.SampleSecondaryInput;
            }
            DisplaySelectedChart();
            chart.Invalidate();
        }

        /// <summary>
        /// Repositions the dead-centre markers along the trackbar. For a trackbar 416 wide at left
        /// 136, a four-stroke puts BDC middle at 208 - 4 + 136 = 340, TDC left at 104 - 1 + 136 =
        /// 239 and TDC right at 312 - 9 + 136 = 439; a two-stroke puts TDC left at 340.
        /// </summary>
        private void frmEIS_SizeChanged(object sender, EventArgs e)
        {
            if (panelPlayer.Visible)
            {
                if (engineParams.EngType == EngineType.twoStroke)
                {
                    this.pictureTDCLeft.Left = (int)(colorTrackBar1.Width / 2.0) - 4 + colorTrackBar1.Left;
                }
                else
                {
                    this.pictureBDCMiddle.Left = (int)(colorTrackBar1.Width / 2.0) - 4 + colorTrackBar1.Left;
                    this.pictureTDCLeft.Left = (int)(colorTrackBar1.Width / 4.0) - 1 + colorTrackBar1.Left;
                    this.pictureTDCRight.Left = (int)(colorTrackBar1.Width * 3.0 / 4) - 9 + colorTrackBar1.Left;
                }
            }
        }

        private void commandFitData_Click(object sender, EventArgs e)
        {
            this.MenuClick_ShowAllData(null,null);
        }

        private void aboutCommandMenu_Click(object sender, EventArgs e)
        {
            frmAbout wndAbout = new frmAbout();
            wndAbout.Show();
        }

        /// <summary>
        /// Shows the config in frmEngineParams; on OK it recomputes volumes and cycle 0's IMEP and
        /// redraws.
        /// </summary>
        private void commandViewEngineConfig_Click(object sender, EventArgs e)
        {
            formEngineParams = new frmEngineParams(engineParams);
            if (formEngineParams.ShowDialog() == DialogResult.OK)
            {
                engData.CalculateVolume(engineParams);
                engData.CalculateIMEP(engineParams, 0);
                DisplaySelectedChart();
            }
        }

        private void timerIMEPCalcs_Tick(object sender, EventArgs e)
        {
            // This gives the average over the frames received since the last tick. It is written
            // into cycle 0 so the labels show it. With no frame since then, they keep the last one.
            if (iNoOfCyclesSinceLastDisplayed == 0)
            {
                return;
            }
            engData.Cycles[0].CycleParameters.IMEP = (float)(dIMEPTotal / iNoOfCyclesSinceLastDisplayed);
            engData.Cycles[0].CycleParameters.IndicatedPower = (float)(dPowerTotal / iNoOfCyclesSinceLastDisplayed);
            UpdateCalculatedParams(0);
            initialiseIMEPCalcValues();
        }
        /// <summary>
        /// Zeroes the live averages; called on connect and after each tick that displays them.
        /// </summary>
        private void initialiseIMEPCalcValues()
        {
            iNoOfCyclesSinceLastDisplayed = 0;
            dIMEPTotal = 0;
            dPowerTotal = 0;
        }

        /// <summary>
        /// Handles both Resize and Move, storing bounds only in the Normal state.
        /// </summary>
        private void frmEIS_Resize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Normal)
            {
                xLocation = Location.X;
                yLocation = Location.Y;
                width = Size.Width;
                height = Size.Height;
            }
        }

        /// <summary>
        /// Suggests the current config name, or the default file in the profile folder, then loads
        /// the chosen file and redraws.
        /// </summary>
        private void menuOpenConfig_Click(object sender, EventArgs e)
        {
            string strAppDataFolder;
            strAppDataFolder = Path.GetDirectoryName(Xml.GetTQAppXMLFileName());
            string strFileName;
            if (szConfigFileName == "")
            {
                strFileName = "Default 4 Stroke.DefaultECA";
            }
            else
            {
                strFileName = szConfigFileName;
            }
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.Filter = "Engine config files (*.ECA; *.DefaultECA)|*.ECA; *.DefaultECA";
            openFileDialog1.Title = "Select ECA100 Engine configuration file to load";
            openFileDialog1.InitialDirectory = strAppDataFolder;
            openFileDialog1.FileName = strFileName;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                LoadParams(openFileDialog1.FileName);
                DisplaySelectedChart();
            }
        }
    }
}
