/*
 * Exercises the main window's menu, toolbar, player, animation and chart jobs on recordings and
 * engine configs serialized with XmlSerializer into the test folder. Each test starts frmEIS
 * through Run with a file or an empty command line, invokes event handlers by name and answers the
 * dialogs they open. It then checks labels, point lists and chart scales against the Pressure, Aux
 * and Volume formulas the recordings were built from. Job1, Job7 and Job10 also look at what
 * carries into the next run: the settings file read through AMS.Profile's Xml, the window bounds
 * and the recent-file list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using AMS.Profile;
using ELNODOR.BRILELIN;
using Xunit;
using ZedGraph;
using Label = System.Windows.Forms.Label;
using static ELNODOR.BRILELIN.EISdataLogic;
using static Tests.ElnodorTestSupport;

namespace Tests
{
    /// <summary>
    /// One test per job of the main window, through frmEIS as Main creates it, on recordings
    /// and configs the tests write as the program reads them.
    /// </summary>
    public class ElnodorJobTests
    {
        // Cycle c, revolution r, reading i of the recording.
        static float Pressure(int c, int r, int i) => 10 * (c + 1) + 0.5f * r + 0.01f * i;
        /// <summary>
        /// The auxiliary reading is the same in every cycle and revolution: 0.5 at reading 0,
        /// rising to 4.09 at reading 359.
        /// </summary>
        static float Aux(int i) => 0.5f + 0.01f * i;
        // 200 cm3 at reading 0 (-180 degrees), 100 at reading 180 (top dead centre).
        static float Volume(int i) => (float)(150 - 50 * Math.Cos((i - 180) * Math.PI / 180));

        /// <summary>
        /// Builds five cycles with two revolutions for four-stroke and one for two-stroke. The
        /// cycle parameters are set outright rather than computed, so cycle c reads 3000 + 100c
        /// rpm, IMEP 5.25 + c and power 1.5 + c. The auxiliary scale of 2 and offset of 0.5 make a
        /// shown value (Aux + 0.5) x 2, with units of bar.
        /// </summary>
        static string Recording(string name, EngineType type = EngineType.fourStroke, bool aux = false)
        {
            EngineParams p = new EngineParams { Description = "Test engine", EngineBore = 60, PeakCylinderPressure = 90, EngType = type };
            int revs = type == EngineType.twoStroke ? 1 : 2;
            EngineData data = new EngineData(5, 360, revs);
            for (int c = 0; c < 5; c++)
            {
                for (int r = 0; r < revs; r++)
                {
                    for (int i = 0; i < 360; i++)
                    {
                        data.AddEngineDataReading(r, c, i, Pressure(c, r, i), Aux(i));
                        data.Cycles[c].Revs[r].Readings[i].Volume = Volume(i);
                    }
                }
                data.Cycles[c].CycleParameters = new SpeedIMEPPower { Speed = 3000 + 100 * c, IMEP = 5.25f + c, IndicatedPower = 1.5f + c };
            }
            data.SampleSecondaryInput = aux;
            data.SecondaryDesc = "Boost";
            data.SecondaryUnits = "bar";
            data.SecondaryMultiplier = 2;
            data.SecondaryOffset = 0.5f;
            return Write(name, new EISData { Params = p, Data = data });
        }

        /// <summary>
        /// Serializes content as type T to Folder/data/name, creating the folder, and returns the
        /// path for use on the command line or in a file dialog.
        /// </summary>
        static string Write<T>(string name, T content)
        {
            string path = Path.Combine(Folder, "data", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (StreamWriter w = new StreamWriter(path))
            {
                new XmlSerializer(typeof(T)).Serialize(w, content);
            }
            return path;
        }

        static string Text(frmEIS f, string control) => Get<Control>(f, control).Text;
        static GraphPane Pane(frmEIS f) => Get<AnimatedChart>(f, "chart").GraphPane;
        static void Menu(frmEIS f, string handler) => Call(f, handler, null, EventArgs.Empty);

        /// <summary>
        /// Checks cycle c as shown: the readouts, ppl1 as revolution 0 with 360 points from -180
        /// degrees, and ppl2 as revolution 1. For cycle 0, ppl1[0] is 10 and ppl2[359] is 10 + 0.5
        /// + 3.59 = 14.09.
        /// </summary>
        static void ShowsCycle(frmEIS f, int c)
        {
            Assert.Equal((5.25 + c).ToString("F2"), Text(f, "lblIMEP"));
            Assert.Equal((1.5 + c).ToString("F2"), Text(f, "lblIndicatedPower"));
            Assert.Equal((3000 + 100 * c).ToString(), Text(f, "lblEngineSpeed"));
            PointPairList first = Get<PointPairList>(f, "ppl1");
            Assert.Equal(360, first.Count);
            Assert.Equal(-180, first[0].X);
            Assert.Equal(Pressure(c, 0, 0), first[0].Y, 4);
            Assert.Equal(Pressure(c, 1, 359), Get<PointPairList>(f, "ppl2")[359].Y, 4);
        }

        /// <summary>
        /// A loaded recording shows cycle 0, the player panel, the file name at the end of the
        /// title, and the recording's own engine description rather than the config's.
        /// </summary>
        static void ShowsRecording(frmEIS f, string file)
        {
            ShowsCycle(f, 0);
            Assert.True(Get<Control>(f, "panelPlayer").Visible);
            Assert.EndsWith(Path.GetFileName(file), f.Text);
            Assert.Equal("Engine: Test engine", Get<StatusBarPanel>(f, "statusBarPanel2").Text);
        }

        /// <summary>
        /// Finds recent-file entry n of the File menu, whose text starts with an ampersand, n and
        /// two spaces, as in "&amp;1  copy"; First throws if no entry matches.
        /// </summary>
        static ToolStripMenuItem Recent(frmEIS f, int n) => Get<ToolStripMenuItem>(f, "menuFile").DropDownItems.OfType<ToolStripMenuItem>().First(m => m.Text.StartsWith("&" + n + "  "));

        [Fact]
        public void Job1_OpenFromMenuRecentFilesAndCommandLine()
        {
            string file = Recording("open.xml");
            // The command line's recording keeps its own engine, unlike the default config's.
            Run(file, f => ShowsRecording(f, file));
            // One that does not load is reported and opens nothing: the default config loads.
            string broken = Path.Combine(Folder, "data", "broken.xml");
            File.WriteAllText(broken, "<EISData><broken");
            // The error box appears while the window starts, so its answer is set before Run.
            Answer(d => Click(d, "OK"));
            Run(broken, f =>
            {
                Assert.False(Get<Control>(f, "panelPlayer").Visible);
                Assert.DoesNotContain("broken", f.Text);
                Assert.Equal("Engine: Default 4 Stroke", Get<StatusBarPanel>(f, "statusBarPanel2").Text);
            });
            Run("", f =>
            {
                // The first run put open.xml at the top of the recent list, so entry 1 reopens it.
                Recent(f, 1).PerformClick();
                ShowsRecording(f, file);
                Pump();
                Menu(f, "commandNew_Click");
                Pump();
                // The open dialog is answered with the file before the Open handler shows it.
                Answer(ChooseFile(Get<OpenFileDialog>(f, "openFileDialog1"), file));
                Menu(f, "OpenCommand_Click");
                ShowsRecording(f, file);
                // The chart redrawn for the player below it places the cursor: its plot area
                // fits the chart as it is now.
                Pump();
                AnimatedChart chart = Get<AnimatedChart>(f, "chart");
                Assert.True(chart.GraphPane.Chart.Rect.Bottom < chart.ClientSize.Height);
            });
        }

        [Fact]
        public void Job2_SaveAsWritesTheStylesheetLineAndReopensTheSameValues()
        {
            string file = Recording("save-source.xml");
            string saved = Path.Combine(Folder, "saved", "copy.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(saved));
            Run(file, f =>
            {
                // The save dialog is given the target path. The title and the first recent entry
                // then take the new name, the entry without its extension.
                Answer(ChooseFile(Get<SaveFileDialog>(f, "saveFileDialog1"), saved));
                Menu(f, "commandSave_Click");
                Assert.EndsWith("copy.xml", f.Text);
                Assert.Equal("&1  copy", Recent(f, 1).Text);
            });
            // The first line is the XML declaration; the second must be the stylesheet
            // instruction.
            Assert.Equal("<?xml-stylesheet type=\"text/xsl\" href=\"ECA100.xsl\"?>", File.ReadLines(saved).ElementAt(1));
            // Reopening the copy must give the same cycles and readouts as the source.
            Run(saved, f => ShowsRecording(f, saved));
        }

        [Fact]
        public void Job3_NewClearsTheData()
        {
            Run(Recording("new.xml"), f =>
            {
                // New on a loaded recording resets the title, hides the player, and zeroes every
                // ppl1 value and the readouts.
                Menu(f, "commandNew_Click");
                Assert.Equal("Engine Cycle Analyser (ECA100)", f.Text);
                Assert.False(Get<Control>(f, "panelPlayer").Visible);
                Assert.All(Get<PointPairList>(f, "ppl1"), p => Assert.Equal(0, p.Y));
                Assert.Equal("0.00", Text(f, "lblIMEP"));
                Assert.Equal("0", Text(f, "lblEngineSpeed"));
            });
        }

        [Fact]
        public void Job4_PressureVolumeAndAngleChartsAndTheCycleSelector()
        {
            Run(Recording("charts.xml"), f =>
            {
                Menu(f, "commandPressureVolume_Click");
                PointPairList first = Get<PointPairList>(f, "ppl1");
                // In pressure-volume mode X is the volume: reading 30 gives 150 - 50 cos(-150
                // degrees), about 193.30.
                Assert.Equal(Volume(30), first[30].X, 4);
                Assert.Equal(Pressure(0, 0, 30), first[30].Y, 4);
                // The volume range 100..200 with 5 % either side.
                Assert.Equal(205, Pane(f).XAxis.Scale.Max, 3);
                Assert.Equal(95, Pane(f).XAxis.Scale.Min, 3);
                Menu(f, "commandPressureAngle_Click");
                // Back in pressure-angle mode, X is the reading minus 180, so reading 30 gives
                // -150 and the axis ends at 200 degrees. The same list object is refilled in
                // place.
                Assert.Equal(-150, first[30].X);
                Assert.Equal(200, Pane(f).XAxis.Scale.Max);
                ToolStripComboBox cycles = Get<ToolStripComboBox>(f, "toolbarComboBoxCycleSelect");
                Assert.Equal(5, cycles.Items.Count);
                // Selecting index 3 shows cycle 3: 3300 rpm, IMEP 8.25 and power 4.50.
                cycles.SelectedIndex = 3;
                ShowsCycle(f, 3);
            });
        }

        [Fact]
        public void Job5_PlayerMovesTheCursorAndTheReadouts()
        {
            Run(Recording("player.xml", aux: true), f =>
            {
                GradientControls.ColorTrackBar bar = Get<GradientControls.ColorTrackBar>(f, "colorTrackBar1");
                // 719 is the last of 720 readings over two revolutions.
                Assert.Equal(719, bar.Maximum);
                bar.Value = 500;
                // Setting Value raises no Scroll, so the handler is called by hand.
                Call(f, "colorTrackBar1_Scroll", bar, EventArgs.Empty);
                // Reading 140 of the second revolution: -40 degrees.
                Assert.Equal("-40", Text(f, "lblAngleVolume"));
                // Pressure(0, 1, 140) is 10 + 0.5 + 1.4 = 11.9 bar, and the auxiliary value shows
                // (1.9 + 0.5) x 2 = 4.8.
                Assert.Equal(Pressure(0, 1, 140).ToString("F1"), Text(f, "lblPressure"));
                Assert.Equal(((Aux(140) + 0.5) * 2).ToString("F1"), Text(f, "lblSecondary"));
                Assert.True(Get<AnimatedChart>(f, "chart").Animating);

                // Held, Ffwd repeats with steps 1, 2, 3 ...; Rewind steps back by one.
                Control ffwd = Get<Control>(f, "FfwdBtn");
                bar.Value = 0;
                Call(f, "colorTrackBar1_Scroll", bar, EventArgs.Empty);
                // The protected OnMouseDown and OnMouseUp are called through reflection to hold
                // the button for 900 ms, while the repeat timer raises the clicks.
                Call(ffwd, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Pump(900);
                Call(ffwd, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                int frame = Get<int>(f, "frameIndex");
                // Inverts frame = n(n + 1) / 2: frame 10 gives sqrt(81) = 9, so n = 4, and 4 x 5 /
                // 2 = 10. An n of 2 or more means at least two steps.
                int n = (int)Math.Round((Math.Sqrt(8 * frame + 1) - 1) / 2);
                Assert.True(n >= 2 && n * (n + 1) / 2 == frame, "frame " + frame);
                Assert.Equal(frame, bar.Value);
                // Rewind is pressed and clicked once, stepping back one reading, so the angle is
                // frame - 1 - 180 while that reading lies in the first revolution.
                Call(f, "BtnRewind_MouseDown", null, null);
                Menu(f, "BtnRewind_Click");
                Assert.Equal((frame - 1 - 180).ToString(), Text(f, "lblAngleVolume"));

                // Play starts the animation timer. After 300 ms, Stop halts it with frameIndex
                // past frame, and the bar and the angle follow it.
                Menu(f, "BtnPlay_Click");
                Assert.True(Get<Timer>(f, "animationTimer").Enabled);
                Pump(300);
                Menu(f, "BtnStop_Click");
                Assert.False(Get<Timer>(f, "animationTimer").Enabled);
                int played = Get<int>(f, "frameIndex");
                Assert.True(played > frame, "played to " + played);
                Assert.Equal(played, bar.Value);
                Assert.Equal((played - 180).ToString(), Text(f, "lblAngleVolume"));
            });
        }

        [Fact]
        public void Job6_AnimationFollowsThePlayerAndKeepsItsBounds()
        {
            Run(Recording("animation.xml"), f =>
            {
                Form anim = Get<Form>(f, "formAnimation");
                Assert.True(anim.Visible);
                GradientControls.ColorTrackBar bar = Get<GradientControls.ColorTrackBar>(f, "colorTrackBar1");
                // Four-stroke: 160 frames for 720 readings, starting half a revolution (40 frames) in.
                foreach (var (reading, frame) in new[] { (0, 40), (360, 120), (540, 0), (99, 62) })
                {
                    // At 4.5 readings per frame, reading 360 gives 40 + 80 = 120, reading 540
                    // gives 40 + 120 = 160, which wraps to 0, and reading 99 gives 40 + 22 = 62.
                    bar.Value = reading;
                    Call(f, "colorTrackBar1_Scroll", bar, EventArgs.Empty);
                    Assert.Equal(frame, Get<int>(Get<Control>(anim, "flash"), "frameNum"));
                }
                // Closing must uncheck the menu item, and the bounds set before closing must come
                // back when the menu command shows the window again.
                anim.Location = new Point(50, 60);
                anim.Size = new Size(300, 320);
                anim.Close();
                Assert.False(Get<ToolStripMenuItem>(f, "menuShowAnim").Checked);
                Menu(f, "commandDisplayAnimation_Click");
                anim = Get<Form>(f, "formAnimation");
                Assert.True(anim.Visible);
                Assert.Equal(new Rectangle(50, 60, 300, 320), anim.Bounds);
            });
        }

        [Fact]
        public void Job7_OpenViewEditAndSaveTheEngineConfig()
        {
            // The config sets no bore, and the window then holds 51, as the Cancel step checks.
            string config = Write("bench.ECA", new EngineParams { Description = "Bench", EngType = EngineType.twoStroke, PeakCylinderPressure = 100, Sensitivity = 12.5f });
            string saved = Path.Combine(Folder, "data", "saved.ECA");
            try
            {
                OpenViewEditAndSave(config, saved);
                using (StreamReader r = new StreamReader(saved))
                {
                    EngineParams p = (EngineParams)new XmlSerializer(typeof(EngineParams)).Deserialize(r);
                    Assert.Equal(("Bench B", 60f, EngineType.twoStroke), (p.Description, p.EngineBore, p.EngType));
                }
                // The settings file records the last saved config as the engine parameter file.
                Assert.Equal(saved, new Xml(true).GetValue("Engine Parameters", "Engine Parameter File"));
            }
            finally
            {
                // The next start is a first start again, with the default config.
                File.Delete(new Xml(true).Name);
            }
        }

        /// <summary>
        /// Runs the engine-config jobs in order on one run: open, view, edit with Cancel, edit with
        /// OK, then edit with Save. Each dialog's answer is set before the handler that opens it.
        /// </summary>
        static void OpenViewEditAndSave(string config, string saved)
        {
            Run("", f =>
            {
                Answer(ChooseFile(Get<OpenFileDialog>(f, "openFileDialog1"), config));
                Menu(f, "menuOpenConfig_Click");
                Assert.Equal("Engine: Bench", Get<StatusBarPanel>(f, "statusBarPanel2").Text);
                // Opening a config records its path in the settings file at once.
                Assert.Equal(config, new Xml(true).GetValue("Engine Parameters", "Engine Parameter File"));

                // 100 bar at 12.5 pC/bar: 1250, dials 1 2 5 and multiplier 1.
                Answer(d =>
                {
                    Assert.Equal("2 Stroke", Find<Label>(d, "lblEngType").Text);
                    Assert.Equal("1 2 5 1", string.Join(" ", new[] { "lblHundreds", "lblTens", "lblOnes", "lblMultiplier" }.Select(l => Find<Label>(d, l).Text)));
                    Click(d, "OK");
                });
                Menu(f, "commandViewEngineConfig_Click");

                Answer(d =>
                {
                    Find<NumericUpDown>(d, "numEngineBore").Value = 60;
                    // Cancel discards the 60 typed, leaving the bore at 51.
                    Click(d, "Cancel");
                });
                Menu(f, "EngineParamsCommand_Click");
                Assert.Equal(51, Get<EngineParams>(f, "engineParams").EngineBore);

                Answer(d =>
                {
                    Find<NumericUpDown>(d, "numEngineBore").Value = 60;
                    Find<NumericUpDown>(d, "numCompressionRatio").Value = 9;
                    Click(d, "OK");
                });
                Menu(f, "EngineParamsCommand_Click");
                // At bottom dead centre: swept volume pi/4 x 60^2 mm2 x 38 mm stroke, plus the
                // clearance, swept / (ratio - 1).
                Assert.Equal(Math.PI / 4 * 60 * 60 * 38 / 1000 * 9 / 8, Get<EngineData>(f, "engData").Cycles[2].Revs[0].Readings[0].Volume, 2);

                Answer(d =>
                {
                    Find<TextBox>(d, "txtDescription").Text = "Bench B";
                    Click(d, "Save");
                });
                // Save leads on to the save dialog, which is answered with the target path.
                Answer(ChooseFile(Get<SaveFileDialog>(f, "saveFileDialog1"), saved));
                Menu(f, "EngineParamsCommand_Click");
                Assert.Equal("Engine: Bench B", Get<StatusBarPanel>(f, "statusBarPanel2").Text);
            });
        }

        [Fact]
        public void Job8_AuxiliaryInputAddsAndRemovesTheY2Curves()
        {
            Run(Recording("aux.xml"), f =>
            {
                GraphPane pane = Pane(f);
                // Two pressure curves, one per revolution, before any auxiliary input is added.
                Assert.Equal(2, pane.CurveList.Count);
                Answer(d =>
                {
                    Assert.Equal("Input range -10 V to 10 V", Find<Label>(d, "lblRange").Text);
                    Find<CheckBox>(d, "chkSample").Checked = true;
                    Find<TextBox>(d, "txtDesc").Text = "Torque";
                    Find<TextBox>(d, "txtUnits").Text = "Nm";
                    Find<NumericUpDown>(d, "numMultiplier").Value = 3;
                    Find<NumericUpDown>(d, "numOffset").Value = 1;
                    Find<NumericUpDown>(d, "numMax").Value = 30;
                    Find<NumericUpDown>(d, "numMin").Value = -5;
                    Click(d, "OK");
                });
                Menu(f, "commandCalibrate_Click");
                // Sampling adds two auxiliary curves on the Y2 axis, titled "Torque (Nm)" and
                // scaled from the dialog's maximum and minimum.
                Assert.Equal(4, pane.CurveList.Count);
                Assert.True(pane.Y2Axis.IsVisible);
                Assert.Equal("Torque (Nm)", pane.Y2Axis.Title.Text);
                Assert.Equal((30, -5), (pane.Y2Axis.Scale.Max, pane.Y2Axis.Scale.Min));
                // The recording's scale is replaced by a multiplier of 3 and an offset of 1: (1.5
                // + 1) x 3 = 7.5.
                Assert.Equal((Aux(100) + 1) * 3, Get<PointPairList>(f, "secondaryPPL1")[100].Y, 4);
                Assert.Equal("Torque", Text(f, "labelSecondary"));
                Assert.Equal("(Nm)", Text(f, "labelSecondaryUnits"));

                Answer(d =>
                {
                    Find<CheckBox>(d, "chkSample").Checked = false;
                    Click(d, "OK");
                });
                Menu(f, "commandCalibrate_Click");
                // Unticking sampling removes the two auxiliary curves and hides Y2.
                Assert.Equal(2, pane.CurveList.Count);
                Assert.False(pane.Y2Axis.IsVisible);
            });
        }

        [Fact]
        public void Job9_ChartContextMenu()
        {
            Run(Recording("menu.xml", aux: true), f =>
            {
                AnimatedChart chart = Get<AnimatedChart>(f, "chart");
                // The builder is handed a menu that already holds three items, and the items it
                // adds are then found by their text.
                ContextMenuStrip menu = new ContextMenuStrip();
                menu.Items.AddRange(new ToolStripItem[] { new ToolStripMenuItem("a"), new ToolStripMenuItem("b"), new ToolStripMenuItem("c") });
                Call(f, "chart_ContextMenuBuilder", chart, menu, Point.Empty, ZedGraphControl.ContextMenuObjectState.Background);
                ToolStripItem Item(string text) => menu.Items.Cast<ToolStripItem>().First(i => i.Text == text);

                // Each click toggles one grid: X and the left Y end up off, and the right Y ends
                // up on.
                Item("Show X axis gridlines").PerformClick();
                Item("Show Y (left) axis gridlines").PerformClick();
                Item("Show Y (right) axis gridlines").PerformClick();
                Assert.Equal((false, false, true), (chart.GraphPane.XAxis.MajorGrid.IsVisible, chart.GraphPane.YAxis.MajorGrid.IsVisible, chart.GraphPane.Y2Axis.MajorGrid.IsVisible));

                chart.GraphPane.XAxis.Scale.Max = 20;
                chart.GraphPane.YAxis.Scale.Max = 20;
                // Fit restores the default region: 200 degrees on X and the peak pressure of 90 on
                // Y.
                Item("Fit chart to show default region").PerformClick();
                Assert.Equal((200, 90), (chart.GraphPane.XAxis.Scale.Max, chart.GraphPane.YAxis.Scale.Max));

                Answer(d =>
                {
                    Assert.Equal("Chart Title", Find<TextBox>(d, "txtTitle").Text);
                    Find<TextBox>(d, "txtTitle").Text = "Run 1";
                    Click(d, "OK");
                });
                Item("Assign Chart &Title").PerformClick();
                Assert.Equal("Run 1", chart.GraphPane.Title.Text);
                Assert.True(chart.GraphPane.Title.IsVisible);

                // Show Point Values: reading 200 is 20 degrees.
                CurveItem curve = chart.GraphPane.CurveList[0];
                // Point 200 of the first pressure curve is 20 degrees and 12.0 bar. Curve 2, the
                // first auxiliary one, gives (2.5 + 0.5) x 2 = 6.0 in the recording's units.
                string tip = (string)Call(f, "chart_PointValueEvent", chart, chart.GraphPane, curve, 200);
                Assert.Contains("20", tip);
                Assert.Contains(Pressure(0, 0, 200).ToString("F1") + " bar", tip);
                tip = (string)Call(f, "chart_PointValueEvent", chart, chart.GraphPane, chart.GraphPane.CurveList[2], 200);
                Assert.Contains(((Aux(200) + 0.5) * 2).ToString("F1") + " bar", tip);
            });
        }

        [Fact]
        public void Job10_AboutAndTheWindowAndRecentFilesKeptBetweenRuns()
        {
            string file = Recording("kept.xml");
            Run(file, f =>
            {
                Menu(f, "aboutCommandMenu_Click");
                // About opens modeless, so the test finds it among the open forms and closes it
                // itself.
                Form about = Application.OpenForms.OfType<frmAbout>().Single();
                Assert.False(about.Modal);
                Assembly program = typeof(frmEIS).Assembly;
                Assert.Equal(program.GetCustomAttribute<AssemblyProductAttribute>().Product, Find<Label>(about, "lblProduct").Text);
                // Product, version and company come from the attributes of the program assembly.
                Assert.Equal("Version " + program.GetName().Version, Find<Label>(about, "lblVersion").Text);
                Assert.Equal(program.GetCustomAttribute<AssemblyCompanyAttribute>().Company, Find<Label>(about, "lblCompany").Text);
                about.Close();
                // The size and position set here, and the recent entry from this run, must come
                // back in the next run.
                f.Size = new Size(800, 700);
                f.Location = new Point(30, 40);
                Pump();
            });
            Run("", f =>
            {
                Assert.Equal(new Rectangle(30, 40, 800, 700), f.Bounds);
                Assert.Equal("&1  kept", Recent(f, 1).Text);
            });
        }
    }
}
