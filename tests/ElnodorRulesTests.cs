/*
 * Tests of the engine data rules in EISdataLogic and of the recent-files menu, comparing each
 * result with values worked out independently. The expected values come from local helpers
 * (Travel, Swept, Volume, Angle) built on one fixed Geometry, so the code and the tests share no
 * formula. CalculateVolume must run before volumes are read, and before CalculateIMEP uses them.
 * The recent-files test keeps its list in persistent settings, so it uses a unique form name and
 * resets MaxCount at the end.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Most_Recent;
using Xunit;
using static ELNODOR.BRILELIN.EISdataLogic;

namespace Tests
{
    /// <summary>
    /// The rules the jobs rest on: the engine data calculations in EISdataLogic and the recent
    /// files list, with expected values worked out from the engine geometry and formulae.
    /// </summary>
    public class ElnodorRulesTests
    {
        /// <summary>
        /// A crank radius of 20 gives a 40 mm stroke, and ratio 9 makes the clearance volume swept
        /// / 8.
        /// </summary>
        static readonly EngineParams Geometry = new EngineParams { CrankArmRadius = 20, ConRodLength = 80, EngineBore = 50, CompressionRatio = 9 };
        /// <summary>
        /// Bore 50 mm gives a piston area of pi/4 x 2500, about 1963.5 mm2.
        /// </summary>
        const double Area = Math.PI / 4 * 50 * 50;

        // Piston travel from top dead centre (mm) at crank angle theta from it.
        static double Travel(double theta) => 20 + 80 - (20 * Math.Cos(theta) + Math.Sqrt(80 * 80 - Math.Pow(20 * Math.Sin(theta), 2)));
        /// <summary>
        /// Area x 40 mm stroke, divided by 1000 to turn mm3 into cm3: about 78.54 cm3.
        /// </summary>
        static double Swept => Area * 40 / 1000;
        /// <summary>
        /// Travel volume plus clearance. At theta 0, travel is 0, leaving about 9.82 cm3. At pi,
        /// travel is 100 - (-20 + 80) = 40, the full stroke.
        /// </summary>
        static double Volume(double theta) => Area * Travel(theta) / 1000 + Swept / 8;
        /// <summary>
        /// Reading index 180 maps to theta 0 (top dead centre) and index 0 to -pi (bottom dead
        /// centre); index 270 gives pi/2.
        /// </summary>
        static double Angle(int i) => (i - 180) * Math.PI / 180;

        [Fact]
        public void CalculateVolumeGivesTheChamberVolumeAtEachCrankAngleForEveryCycleAndRevolution()
        {
            // Three cycles of two revolutions, each with 360 readings, as the indexing below uses
            // them.
            EngineData d = new EngineData(3, 360, 2);
            d.CalculateVolume(Geometry);
            // Bottom dead centre: swept plus clearance, swept / (ratio - 1).
            Assert.Equal(Swept * 9 / 8, d.Cycles[0].Revs[0].Readings[0].Volume, 3);
            // Top dead centre holds the clearance alone, about 9.82 cm3.
            Assert.Equal(Swept / 8, d.Cycles[0].Revs[0].Readings[180].Volume, 3);
            foreach (int i in new[] { 45, 90, 270, 359 })
            {
                // The last cycle's second revolution is checked, so the volumes must be filled in
                // everywhere, not only in the first revolution.
                Assert.Equal(Volume(Angle(i)), d.Cycles[2].Revs[1].Readings[i].Volume, 3);
            }
        }

        /// <summary>
        /// Pressure 20 + 10 sin(theta) round a revolution (low while compressing, high while
        /// expanding): the loop's work, integrated finely here, over the swept volume.
        /// </summary>
        [Fact]
        public void CalculateIMEPIntegratesTheLoopOverOneRevolutionForTwoStrokeAndTwoOtherwise()
        {
            double work = 0;
            const int steps = 100000;
            for (int k = 0; k < steps; k++)
            {
                // The angles span -pi to pi, the same range that reading indexes 0 to 359 cover.
                double a = -Math.PI + 2 * Math.PI * k / steps, b = a + 2 * Math.PI / steps;
                // Midpoint rule: pressure at the middle of each step times that step's volume
                // change.
                work += (20 + 10 * Math.Sin((a + b) / 2)) * (Volume(b) - Volume(a));
            }
            // Pressure is above 20 while the volume rises (0 to pi), so the work and the IMEP come
            // out positive.
            double imep = work / Swept;

            foreach (EngineType type in new[] { EngineType.twoStroke, EngineType.fourStroke })
            {
                EngineParams p = new EngineParams { CrankArmRadius = 20, ConRodLength = 80, EngineBore = 50, CompressionRatio = 9, EngType = type };
                EngineData d = new EngineData(1, 360, 2);
                d.CalculateVolume(p);
                for (int r = 0; r < 2; r++)
                {
                    for (int i = 0; i < 360; i++)
                    {
                        // Both revolutions get identical readings, so a loop over two revolutions
                        // does twice the work of one.
                        d.AddEngineDataReading(r, 0, i, (float)(20 + 10 * Math.Sin(Angle(i))), 0);
                    }
                }
                d.SetSpeed(3000, 0);
                d.CalculateIMEP(p, 0);
                // The four-stroke loop spans two revolutions against one swept volume, so its
                // expected IMEP is twice the two-stroke one.
                int revs = type == EngineType.twoStroke ? 1 : 2;
                SpeedIMEPPower result = d.Cycles[0].CycleParameters;
                // The tolerance is 0.1 % of the value, since the code sums 360 readings instead of
                // integrating finely.
                Assert.Equal(revs * imep, result.IMEP, revs * imep * 0.001);
                // bar cm3 x 0.1 is joules; a power stroke every revs revolutions at 3000 rev/min.
                double kW = revs * imep * Swept * 0.1 * 3000 / 60 / revs / 1000;
                Assert.Equal(kW, result.IndicatedPower, kW * 0.001);
            }
        }

        [Fact]
        public void SwapCurvesPutsTheRevolutionWithTheHigherPressureAtTopDeadCentreFirst()
        {
            EngineData d = new EngineData(2, 360, 2);
            d.CalculateVolume(Geometry);
            for (int i = 0; i < 360; i++)
            {
                // Cycle 0 fires in its second revolution, cycle 1 in its first.
                d.AddEngineDataReading(0, 0, i, i == 180 ? 5 : 1, 0.1f);
                // Each revolution has a distinct pressure away from top dead centre and a distinct
                // voltage, so its data can be traced after the swap.
                d.AddEngineDataReading(1, 0, i, i == 180 ? 40 : 2, 0.2f);
                d.AddEngineDataReading(0, 1, i, i == 180 ? 40 : 3, 0.3f);
                d.AddEngineDataReading(1, 1, i, i == 180 ? 5 : 4, 0.4f);
            }
            d.SwapCurvesIfRequired();
            // Cycle 0 now starts with cycle 1's first revolution, which fired, followed by its own
            // original first revolution.
            Assert.Equal((40f, 2f, 0.2f), Reading(d, 0, 0, 180, 10));
            Assert.Equal((5f, 1f, 0.1f), Reading(d, 0, 1, 180, 10));
            // Cycle 1 starts with cycle 0's firing second revolution and keeps its own second.
            Assert.Equal((40f, 3f, 0.3f), Reading(d, 1, 0, 180, 10));
            Assert.Equal((5f, 4f, 0.4f), Reading(d, 1, 1, 180, 10));
            // The volumes stay with their angles.
            Assert.Equal(Swept * 9 / 8, d.Cycles[0].Revs[1].Readings[0].Volume, 3);
        }

        /// <summary>
        /// Returns the pressure at top dead centre plus the pressure and voltage at another index,
        /// which together identify the original revolution.
        /// </summary>
        static (float, float, float) Reading(EngineData d, int c, int r, int tdc, int other)
        {
            AnglePressureVoltage[] rev = d.Cycles[c].Revs[r].Readings;
            return (rev[tdc].Pressure, rev[other].Pressure, rev[other].Voltage);
        }

        static EngineData Source(int revs)
        {
            // Every secondary-channel property is set to a distinct value, so the check at the end
            // shows that CopyData carries each one over.
            EngineData s = new EngineData(5, 360, revs) { SecondaryDesc = "Torque", SecondaryUnits = "Nm", SecondaryMultiplier = 3, SecondaryOffset = 1, SampleSecondaryInput = true, SecondaryMax = 50, SecondaryMin = -5 };
            for (int c = 0; c < 5; c++)
            {
                // Cycle c gets speed 1000 + c, so cycle 4's copied speed is 1004.
                s.SetSpeed(1000 + c, c);
            }
            return s;
        }

        [Fact]
        public void CopyDataTakesTheSecondRevolutionOnlyWhenBothHaveTwo()
        {
            EngineData two = Source(2), one = Source(1);
            EngineData fromTwo = new EngineData(5, 360, 2), fromOne = new EngineData(5, 360, 2), intoOne = new EngineData(5, 360, 1);
            // Kept before the copy, to show that a one-revolution source leaves the target's
            // second revolution as it was.
            Revolution ownSecond = fromOne.Cycles[4].Revs[1];
            fromTwo.CopyData(two);
            fromOne.CopyData(one);
            intoOne.CopyData(two);

            // Same, not Equal: the copied revolutions are the source's own objects.
            Assert.Same(two.Cycles[4].Revs[1], fromTwo.Cycles[4].Revs[1]);
            Assert.Same(one.Cycles[4].Revs[0], fromOne.Cycles[4].Revs[0]);
            Assert.Same(ownSecond, fromOne.Cycles[4].Revs[1]);
            Assert.Same(two.Cycles[4].Revs[0], intoOne.Cycles[4].Revs[0]);
            // A target with one revolution keeps one, taking only the source's first.
            Assert.Single(intoOne.Cycles[4].Revs);
            foreach (EngineData d in new[] { fromTwo, fromOne, intoOne })
            {
                Assert.Equal(1004, d.Cycles[4].CycleParameters.Speed);
                Assert.Equal(("Torque", "Nm", 3f, 1f, true, 50f, -5f), (d.SecondaryDesc, d.SecondaryUnits, d.SecondaryMultiplier, d.SecondaryOffset, d.SampleSecondaryInput, d.SecondaryMax, d.SecondaryMin));
            }
        }

        /// <summary>
        /// The charge amplifier's three dials and its decade multiplier for sensitivity x peak
        /// pressure, rounded to a whole number (halves to even).
        /// </summary>
        [Theory]
        [InlineData(0.5f, 10, "0 0 5 0")]
        [InlineData(1.5f, 30, "0 4 5 0")]
        [InlineData(2f, 123, "2 4 6 0")]
        [InlineData(15f, 200, "3 0 0 1")]
        [InlineData(15f, 2000, "3 0 0 2")]
        [InlineData(12.5f, 3, "0 3 8 0")]
        [InlineData(2.5f, 1, "0 0 2 0")]
        public void AmpSettingsAreTheLeadingDigitsAndThePowerOfTen(float sensitivity, int peak, string dials)
        {
            // Example: 2 x 123 = 246 gives dials 2 4 6 with multiplier 0. 15 x 200 = 3000 gives
            // 300 x 10^1. 12.5 x 3 = 37.5 rounds to 38.
            EngineParams.ChargeAmpSettings a = new EngineParams().CalculateAmpSettings(peak, sensitivity);
            Assert.Equal(dials, string.Join(" ", a.hundreds, a.tens, a.ones, a.multiplier));
        }

        [Fact]
        public void AmpSettingsAboveTheDialsRangeThrow()
        {
            // Sensitivity 200 x peak 200 = 40000 is expected to throw OverflowException.
            Assert.Throws<OverflowException>(() => new EngineParams().CalculateAmpSettings(200, 200));
        }

        [Fact]
        public void IsSameComparesTheGeometryAndTypeOnly()
        {
            EngineParams p = new EngineParams();
            // Description, peak pressure and sensitivity differ, yet the result is still true.
            Assert.True(p.IsSame(new EngineParams { Description = "Other", PeakCylinderPressure = 90, Sensitivity = 2 }));
            Assert.False(p.IsSame(new EngineParams { EngineBore = 52 }));
            Assert.False(p.IsSame(new EngineParams { CompressionRatio = 7 }));
            Assert.False(p.IsSame(new EngineParams { ConRodLength = 71 }));
            // This differs only if the default radius is not 20, which the assertion requires.
            Assert.False(p.IsSame(new EngineParams { CrankArmRadius = 20 }));
            Assert.False(p.IsSame(new EngineParams { EngType = EngineType.Diesel }));
        }

        [Fact]
        public void RecentFilesPutTheLatestFirstOnceEachUpToMaxCountAndKeepThem()
        {
            // Reading Folder runs the support's static constructor, which redirects settings and
            // the registry before MostRecent reads them.
            Assert.NotNull(ElnodorTestSupport.Folder); // the settings and registry of the test run
            // A unique name keeps this list apart from other runs.
            string form = "Rules " + Guid.NewGuid().ToString("N");
            ToolStripMenuItem menu = Menu();
            string loaded = null;
            MostRecent mru = new MostRecent(menu, (f, b) => loaded = f, form);
            try
            {
                mru.Add(@"C:\data\one.xml");
                mru.Add("/data/two.run.xml");
                mru.Add("/data/three");
                mru.Add(@"C:\data\one.xml");
                // Re-adding "one" moves it to the front without a duplicate. Entries show their
                // name without the last extension, sit after Save, and end with a separator before
                // Exit.
                Assert.Equal(new[] { "Open", "Save", "&1  one", "&2  three", "&3  two.run", "", "Exit" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Item 4 is "&3  two.run"; clicking it hands the callback the full path.
                menu.DropDownItems[4].PerformClick();
                Assert.Equal("/data/two.run.xml", loaded);

                ToolStripMenuItem again = Menu();
                // A new instance on a fresh menu reads the saved list back, giving the same items.
                new MostRecent(again, (f, b) => { }, form);
                Assert.Equal(menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text), again.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                // Lowering MaxCount drops the oldest entry at once.
                mru.MaxCount = 2;
                Assert.Equal(new[] { "Open", "Save", "&1  one", "&2  three", "", "Exit" }, menu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
            }
            finally
            {
                // Puts MaxCount back to 4 even when an assertion above fails.
                mru.MaxCount = 4;
            }
        }

        /// <summary>
        /// Open, Save and Exit, with MostRecent inserting its entries between Save and Exit.
        /// </summary>
        static ToolStripMenuItem Menu()
        {
            ToolStripMenuItem menu = new ToolStripMenuItem("File");
            menu.DropDownItems.AddRange(new ToolStripItem[] { new ToolStripMenuItem("Open"), new ToolStripMenuItem("Save"), new ToolStripMenuItem("Exit") });
            return menu;
        }
    }
}
