/*
 * Drives the device jobs end to end. Each test writes an engine file whose lines hold a period and
 * 720 pressure counts, optionally followed by 720 auxiliary counts, and points ECA100_ENGINE_FILE
 * at it. It then starts frmEIS with an empty command line and polls the status bar, labels and
 * point lists, pumping messages until they settle. Expected readouts are worked out independently
 * by feeding the same counts through EngineData and its own IMEP calculation. The last test skips
 * the window and feeds hand-built 65-byte reports straight to ECAUSB's private ProcessUSBData
 * through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ELNODOR.BRILELIN;
using ELNODOR.Communications.USB;
using Microsoft.Win32.SafeHandles;
using Xunit;
using ZedGraph;
using static ELNODOR.BRILELIN.EISdataLogic;
using static Tests.ElnodorTestSupport;

namespace Tests
{
    /// <summary>
    /// The device jobs through frmEIS, TQUSB and the ECA100 stand-in (stubs/eca100, beside the
    /// exe), which plays an engine file the test writes while ECA100_ENGINE_FILE names it.
    /// </summary>
    public class ElnodorDeviceTests
    {
        /// <summary>
        /// Job3 and Job4 poll the status bar for this text, for up to 10 s, to know that a
        /// recording is complete.
        /// </summary>
        const string Captured = "Data has been captured and can now be saved.";

        // Cycle c's counts, 720 a cycle: the pressure peaks just after top dead centre of the
        // first revolution (a low count is a high pressure); the auxiliary input ramps.
        static int PressureCount(int c, int i) => i < 360 ? 3000 - 10 * c - 12 * Math.Max(0, 100 - Math.Abs(i - 190)) : 3050 + c;
        /// <summary>
        /// A ramp of one count per reading, shifted by the cycle: cycle 0 runs from 1000 at reading
        /// 0 to 1719 at reading 719.
        /// </summary>
        static int AuxCount(int c, int i) => 1000 + i + c;
        /// <summary>
        /// Converts counts to volts, with 0 counts at +10 V and 4095 at -10 V. AuxCount(0, 100) =
        /// 1100 gives 1100 x -20/4095 + 10, about 4.628 V.
        /// </summary>
        static float AuxVolts(int c, int i) => AuxCount(c, i) * (20f / -4095) + 10;

        /// <summary>
        /// One engine-file line: the period first, then 720 pressure counts for the two revolutions
        /// of cycle c and, with aux, 720 auxiliary counts after them, 1441 space-separated numbers
        /// in all.
        /// </summary>
        static string Line(int c, uint period, bool aux = false)
        {
            IEnumerable<int> counts = Enumerable.Range(0, 720).Select(i => PressureCount(c, i));
            if (aux)
            {
                counts = counts.Concat(Enumerable.Range(0, 720).Select(i => AuxCount(c, i)));
            }
            return period + " " + string.Join(" ", counts);
        }

        /// <summary>
        /// Cycle c worked out from its counts as the device's pressure scale gives them.
        /// </summary>
        static SpeedIMEPPower Expected(EngineParams p, int c, uint period)
        {
            // Two revolutions of 360 readings are allotted, but only cycle 0 is filled, so its
            // parameters are the answer.
            EngineData d = new EngineData(5, 360, 2);
            d.CalculateVolume(p);
            for (int i = 0; i < 720; i++)
            {
                // Inverts the count into bar over -peak/3..peak: count 4095 gives -peak/3 and
                // count 0 gives peak. The peak reading 190 of cycle 0 has count 3000 - 12 x 100 =
                // 1800, giving 2295/4095 x 4/3 x peak - peak/3, about 0.414 x peak. Reading i goes
                // to revolution i / 360 at index i % 360, with no auxiliary value.
                d.AddEngineDataReading(i / 360, 0, i % 360, (4095 - PressureCount(c, i)) / 4095f * 4 / 3 * p.PeakCylinderPressure - p.PeakCylinderPressure / 3f, 0);
            }
            // Speed is 180000000 / period: 60000 gives 3000 rpm, 15000 gives 12000 and 22500 gives
            // 8000, the figures Job2 and Job5 look for.
            d.SetSpeed(180000000f / period, 0);
            d.CalculateIMEP(p, 0);
            return d.Cycles[0].CycleParameters;
        }

        /// <summary>
        /// A fresh file name per call keeps runs from reading each other's engines. The variable is
        /// cleared in finally, so a failed assertion does not leave later tests playing this file.
        /// </summary>
        static void WithEngine(Action<frmEIS> body, params string[] lines)
        {
            string file = Path.Combine(Folder, "engine-" + Guid.NewGuid().ToString("N") + ".txt");
            Directory.CreateDirectory(Folder);
            File.WriteAllLines(file, lines);
            Environment.SetEnvironmentVariable("ECA100_ENGINE_FILE", file);
            try
            {
                Run("", body);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ECA100_ENGINE_FILE", null);
            }
        }

        /// <summary>
        /// Polls done, pumping the message loop for 20 ms between tries so the form's timers and
        /// device messages run. Once 10 s have passed, the next false result fails the test and
        /// names what it waited for.
        /// </summary>
        static void Until(Func<bool> done, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "Waited in vain for " + what);
                Pump(20);
            }
        }

        static string Text(frmEIS f, string control) => Get<Control>(f, control).Text;
        /// <summary>
        /// The first status panel carries the device and capture messages that the tests compare.
        /// </summary>
        static string Status(frmEIS f) => Get<StatusBarPanel>(f, "statusBarPanel1").Text;

        /// <summary>
        /// Job6 reconnects within the same run with first set to false, because the reminder is not
        /// shown a second time.
        /// </summary>
        static void Connect(frmEIS f, bool first = true)
        {
            if (first)
            {
                // The reminder about the settings, once per run.
                Answer(d => Click(d, "OK"));
            }
            // The handler is invoked by name, as the toolbar button would invoke it, after the
            // answer for the reminder is already in place.
            Call(f, "CommandConnect_Click", null, EventArgs.Empty);
        }

        /// <summary>
        /// Turns on sampling of the auxiliary input through the calibration dialog. The defaults of
        /// 1 and 0 leave the shown value equal to the volts, so Job5 changes only the mode.
        /// </summary>
        static void AuxiliaryInputOn(frmEIS f, decimal multiplier = 1, decimal offset = 0)
        {
            Answer(d =>
            {
                Get<CheckBox>(d, "chkSample").Checked = true;
                Get<NumericUpDown>(d, "numMultiplier").Value = multiplier;
                Get<NumericUpDown>(d, "numOffset").Value = offset;
                Click(d, "OK");
            });
            Call(f, "commandCalibrate_Click", null, EventArgs.Empty);
        }

        /// <summary>
        /// Only the start is checked: finding the device enables Connect and leaves Disconnect off
        /// until a connection exists.
        /// </summary>
        [Fact]
        public void Job1_StartFindsTheDevice()
        {
            WithEngine(f =>
            {
                Assert.Equal("ECA100 USB device has been found", Status(f));
                Assert.True(Get<ToolStripButton>(f, "btnConnect").Enabled);
                Assert.False(Get<ToolStripButton>(f, "btnDisconnect").Enabled);
            }, Line(0, 60000));
        }

        [Fact]
        public void Job2_ConnectChartsTheEngineAndShowsItsAverages()
        {
            WithEngine(f =>
            {
                Connect(f);
                EngineParams p = Get<EngineParams>(f, "engineParams");
                SpeedIMEPPower expected = Expected(p, 0, 60000);
                // A 60000 period is 3000 rpm. Once that label appears, the periodic readouts have
                // been filled from the device, so IMEP and power can be compared at once.
                Until(() => Text(f, "lblEngineSpeed") == "3000", "the 500 ms readouts");
                Assert.Equal(expected.IMEP.ToString("F2"), Text(f, "lblIMEP"));
                Assert.Equal(expected.IndicatedPower.ToString("F2"), Text(f, "lblIndicatedPower"));
                PointPairList chart = Get<PointPairList>(f, "ppl1");
                // Reading 190 is the pressure peak, count 1800, converted with the same scale as
                // Expected and compared to 3 decimals.
                Assert.Equal((4095 - PressureCount(0, 190)) / 4095f * 4 / 3 * p.PeakCylinderPressure - p.PeakCylinderPressure / 3f, chart[190].Y, 3);
                Assert.Equal("Device connected. Press Record to capture engine data.", Status(f));
            }, Line(0, 60000));
        }

        [Fact]
        public void Job3_RecordCapturesFiveCyclesInTurn()
        {
            // Five distinct periods, giving 3000, 2812.5, 2647.06, 2500 and 2368.42 rpm, so each
            // captured cycle can be told apart by its speed.
            uint[] periods = { 60000, 64000, 68000, 72000, 76000 };
            WithEngine(f =>
            {
                Connect(f);
                Call(f, "commandRecord_Click", null, EventArgs.Empty);
                Until(() => Status(f) == Captured, "five cycles");
                Assert.True(Get<Control>(f, "panelPlayer").Visible);
                Assert.True(Get<ToolStripButton>(f, "btnConnect").Enabled);
                Assert.False(Get<ToolStripButton>(f, "btnDisconnect").Enabled);

                EngineParams p = Get<EngineParams>(f, "engineParams");
                // The recording starts wherever the engine is: cycle 1 is the line with its speed.
                EngineData data = Get<EngineData>(f, "engData");
                // The speeds must match within 0.01 rpm; FindIndex gives -1 when no period fits.
                int first = Array.FindIndex(periods, t => Math.Abs(180000000f / t - data.Cycles[0].CycleParameters.Speed) < 0.01);
                Assert.True(first >= 0, "cycle 1 is one of the engine's");
                for (int c = 0; c < 5; c++)
                {
                    int line = (first + c) % 5;
                    SpeedIMEPPower expected = Expected(p, line, periods[line]);
                    Assert.Equal(expected.Speed, data.Cycles[c].CycleParameters.Speed, 2);
                    Assert.Equal(expected.IMEP, data.Cycles[c].CycleParameters.IMEP, 3);
                }
                // After the capture, the readouts show cycle 1, the first one recorded.
                Assert.Equal(Expected(p, first, periods[first]).IMEP.ToString("F2"), Text(f, "lblIMEP"));
                Assert.Equal((180000000f / periods[first]).ToString("F0"), Text(f, "lblEngineSpeed"));
            }, periods.Select((t, c) => Line(c, t)).ToArray());
        }

        [Fact]
        public void Job4_AuxiliaryInputTurnsTheDeviceToTheLongFormAndShowsItsValues()
        {
            WithEngine(f =>
            {
                Connect(f);
                // Shown as (volts + offset) x multiplier.
                AuxiliaryInputOn(f, 2, 0.5m);
                // The short form carries no auxiliary counts: these values come only in the long one.
                PointPairList aux = Get<PointPairList>(f, "secondaryPPL1");
                // The curve holds one revolution, 360 points. Reading 100 should be (4.628 + 0.5)
                // x 2, about 10.255, to within 0.001.
                Until(() => aux.Count == 360 && Math.Abs(aux[100].Y - (AuxVolts(0, 100) + 0.5) * 2) < 0.001, "the auxiliary curve");
                Call(f, "commandRecord_Click", null, EventArgs.Empty);
                Until(() => Status(f) == Captured, "five cycles");
                // After the capture, the label shows reading 0: AuxVolts(0, 0) is about 5.116 V,
                // and (5.116 + 0.5) x 2 = 11.232 is shown as 11.2.
                Assert.Equal(((AuxVolts(0, 0) + 0.5) * 2).ToString("F1"), Text(f, "lblSecondary"));
            }, Line(0, 60000, true));
        }

        [Fact]
        public void Job5_OverSpeedDisconnectsWithItsMessage_AboveEachModesLimit()
        {
            // 12000 rpm is over the single-channel limit; 8000 rpm is within it but over the
            // dual-channel one.
            foreach (bool dual in new[] { false, true })
            {
                WithEngine(f =>
                {
                    Connect(f);
                    if (dual)
                    {
                        // Seeing 8000 rpm while still in single channel shows that mode accepts
                        // the speed, so only the switch to the long form trips the limit.
                        Until(() => Text(f, "lblEngineSpeed") == "8000", "readings at 8000 rpm in single channel");
                        AuxiliaryInputOn(f);
                    }
                    // Messages already on their way when it disconnects may each show it too. OK is
                    // given by setting the result: a click would let the next box open where this
                    // answering timer can't reach it.
                    List<string> shown = new List<string>();
                    // Twenty answers are queued so that each of several message boxes gets one.
                    for (int k = 0; k < 20; k++)
                    {
                        Answer(d =>
                        {
                            shown.Add(d.Text);
                            d.DialogResult = DialogResult.OK;
                        });
                    }
                    Until(() => shown.Count > 0, "the over-speed message");
                    // Gives late boxes 300 ms to open and be answered before all of their titles
                    // are checked.
                    Pump(300);
                    Assert.All(shown, t => Assert.Equal("Engine Running Too Fast", t));
                    Assert.Equal("Device disconnected", Status(f));
                    Assert.True(Get<ToolStripButton>(f, "btnConnect").Enabled);
                    Assert.False(Get<ToolStripButton>(f, "btnDisconnect").Enabled);
                }, Line(0, dual ? 22500u : 15000u, dual));
            }
        }

        [Fact]
        public void Job6_DisconnectStopsTheReadsAndClosingShutsTheLinkDown()
        {
            int messages = 0;
            WithEngine(f =>
            {
                // The handler is subscribed before connecting so every delivered message is
                // counted; Interlocked.Increment keeps the count exact even if the event is raised
                // off the test's thread.
                Get<ECAUSB>(f, "usbComms").DataAvailableEvent += (ref byte[] d, int n, bool two) => Interlocked.Increment(ref messages);
                Connect(f);
                Until(() => messages > 2, "messages");
                Call(f, "CommandDisconnect_Click", null, EventArgs.Empty);
                // 150 ms lets messages already under way arrive before the count is taken; the
                // following 300 ms must then add none.
                Pump(150);
                int stopped = messages;
                Pump(300);
                Assert.Equal(stopped, messages);
                // Reconnecting within the same run, without the reminder, must start the messages
                // again.
                Connect(f, false);
                Until(() => messages > stopped + 2, "messages after connecting again");
            }, Line(0, 60000));
            // After the run has ended, 300 ms of plain sleep with no pumping must bring no more
            // messages.
            int closed = messages;
            Thread.Sleep(300);
            Assert.Equal(closed, messages);
        }

        /// <summary>
        /// ECAUSB puts each message together from its 65-byte reports: a lost, out-of-order or
        /// foreign part drops the message, and the next part 0 starts a new one; bit 7 of the
        /// message ID marks the long form.
        /// </summary>
        [Fact]
        public void Reassembly_DropsBrokenMessagesAndTakesShortAndLongOnes()
        {
            // An ECAUSB with no device behind it; the test stands in for the reads.
            ECAUSB usb = new ECAUSB(IntPtr.Zero, 6017, 2021);
            List<Tuple<byte[], bool>> got = new List<Tuple<byte[], bool>>();
            usb.DataAvailableEvent += (ref byte[] d, int n, bool two) => got.Add(Tuple.Create(d.Take(n).ToArray(), two));
            // TQUSB's private ReadHandle and collectReports are set through reflection before
            // ProcessUSBData is driven by hand. The handle wraps IntPtr.Zero and, with ownsHandle
            // false, will not close it.
            typeof(TQUSB).GetField("ReadHandle", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(usb, new SafeFileHandle(IntPtr.Zero, false));
            typeof(TQUSB).GetField("collectReports", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(usb, true);
            // Reports are written straight into this buffer, and ProcessUSBData is passed the
            // number of bytes filled.
            byte[] buffer = Get<byte[]>(usb, "inputReportBuffer");
            MethodInfo process = typeof(ECAUSB).GetMethod("ProcessUSBData", BindingFlags.Instance | BindingFlags.NonPublic);

            // A short message has 1444 bytes, 24 reports of 62 with 18 in the last. An ID of 128
            // or more gives the long form of 2884 bytes, 47 reports with 32 in the last. Byte k is
            // k x 7 + id, truncated to a byte, so a part placed wrongly changes the content.
            Func<int, byte[]> message = id => Enumerable.Range(0, id >= 128 ? 2884 : 1444).Select(k => (byte)(k * 7 + id)).ToArray();
            // Sends the message's parts in this order, as many reports a read as the buffer holds.
            Action<int, IEnumerable<int>> send = (id, parts) =>
            {
                byte[] m = message(id);
                int reports = 0;
                // A trailing -1 flushes whatever reports are still in the buffer.
                foreach (int part in parts.Concat(new[] { -1 }))
                {
                    // A read is passed on when the next report would not fit, as a whole number of
                    // 65-byte reports.
                    if (part < 0 || (reports + 1) * 65 > buffer.Length)
                    {
                        process.Invoke(usb, new object[] { reports * 65 });
                        reports = 0;
                    }
                    if (part >= 0)
                    {
                        // Each report has byte 0 zero, byte 1 the message ID, byte 2 the part
                        // number, then up to 62 data bytes with the rest zeroed.
                        Array.Clear(buffer, reports * 65, 65);
                        buffer[reports * 65 + 1] = (byte)id;
                        buffer[reports * 65 + 2] = (byte)part;
                        Array.Copy(m, part * 62, buffer, reports * 65 + 3, Math.Min(62, m.Length - part * 62));
                        reports++;
                    }
                }
            };
            IEnumerable<int> shortParts = Enumerable.Range(0, 24);

            // Expected to be kept: message 5 arrives complete.
            send(5, shortParts);
            // Expected to be kept: 0x86 is 134, which has bit 7 set, so its 47 parts make the long
            // form.
            send(0x86, Enumerable.Range(0, 47));
            // Expected to be dropped: part 10 never arrives.
            send(7, shortParts.Where(p => p != 10));
            // Expected to be dropped: the parts run 0, 1, 2, 4, 3, 5 and onward.
            send(8, shortParts.Take(3).Concat(new[] { 4, 3 }).Concat(shortParts.Skip(5)));
            // Expected to be dropped: message 9 stops after part 5, and message 10 begins at part
            // 6 with no part 0, so neither completes.
            send(9, shortParts.Take(6));
            send(10, shortParts.Skip(6));
            // Expected to be kept: message 11 starts with part 0 after the broken ones.
            send(11, shortParts);
            usb.ShutDownUSB();

            // Exactly three messages must arrive, in order and matching byte for byte, with only
            // 0x86 flagged as long.
            Assert.Equal(new[] { message(5), message(0x86), message(11) }, got.Select(g => g.Item1));
            Assert.Equal(new[] { false, true, false }, got.Select(g => g.Item2));
        }
    }
}
