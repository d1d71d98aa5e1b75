using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Template;
using CommonLib;
using Current;
using Site.Models;
using Tester;
using Xunit;

// The tester state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CustomerProgram.Tests
{
    /// <summary>
    /// The test items as the host runs them: the tester stand-in set up with the shipped pin map,
    /// one active site (0), the readings each test gives, and two arguments, patterns A and B.
    /// </summary>
    public class TestItemsTests
    {
        /// <summary>
        /// One code of a 12-bit ramp over 4 V: 4 / 4096 ≈ 0.000977 V; the FLOW_FUNC ramp rises by
        /// one Lsb every 50 samples.
        /// </summary>
        const double Lsb = 4.0 / 4096;
        /// <summary>
        /// Found once, when the class is first used, and shared by every test.
        /// </summary>
        static readonly string Program = FindProgram();
        /// <summary>
        /// Kept in relay order: Vref[n] is read while relay K(18+n) is on, so VREFS goes with K24.
        /// </summary>
        static readonly string[] Vref = { "VREF1", "VREF2", "VREF3", "VREF4", "VREF5", "VREF6", "VREFS" };
        /// <summary>
        /// VOUT1_IO to VOUT22_IO, the order in which the FLOW_TIME items are expected to log them.
        /// </summary>
        static readonly IEnumerable<string> VoutIo = Enumerable.Range(1, 22).Select(n => "VOUT" + n + "_IO");
        // The output channels of each relay stage; 23 is VOUTS.
        static readonly Dictionary<string, int[]> Stages = new Dictionary<string, int[]>
        {
            ["1ST"] = new[] { 1, 5, 9, 13, 17, 21 }, ["2ND"] = new[] { 2, 6, 10, 14, 18, 22 },
            ["3RD"] = new[] { 3, 7, 11, 15, 19 }, ["4TH"] = new[] { 4, 8, 12, 16, 20 }, ["S"] = new[] { 23 },
        };
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own TestItems; tester
        /// state is shared through the static Bench and Customerdata instead.
        /// </summary>
        readonly TestItems items = new TestItems();

        /// <summary>
        /// Runs before every test. Bench.Clear empties readings, commands, the datalog, loaded
        /// patterns and the test number. Expected test numbers therefore start at 1, and IndexOf or
        /// Take over Commands see only this test's calls.
        /// </summary>
        public TestItemsTests()
        {
            Bench.Clear();
            Bench.LoadPinMap(Path.Combine(Program, "PinMap.csv"));
            Customerdata.TestProgramDirectory = Program;
            Customerdata.Arg = new List<Argument> { new Argument { ParamValue = "A" }, new Argument { ParamValue = "B" } };
            SitesInfo.ActiveSites = new List<SiteModel> { new SiteModel { Index = 0 } };
        }

        /// <summary>
        /// Climbs from the test binary's folder to the first ancestor holding TestProgram. Where
        /// none exists, dir becomes null past the root and dir.FullName throws
        /// NullReferenceException.
        /// </summary>
        static string FindProgram()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "TestProgram"))) dir = dir.Parent;
            return Path.Combine(dir.FullName, "TestProgram");
        }

        /// <summary>
        /// An item that throws surfaces here as a TargetInvocationException wrapping its exception,
        /// so the test fails rather than seeing FAIL.
        /// </summary>
        TEST Run(string item) => (TEST)typeof(TestItems).GetMethod(item).Invoke(items, null);

        /// <summary>
        /// Channel 23 is the S stage: Vout(23) is VOUTS_DPS, Vout(5) is VOUT5_DPS.
        /// </summary>
        static string Vout(int channel) => channel == 23 ? "VOUTS_DPS" : "VOUT" + channel + "_DPS";

        /// <summary>Each pin reads first + its position in the list.</summary>
        static void Give(IEnumerable<string> pins, double first, string pattern = "")
        {
            // Give(Vref, 1) sets VREF1 to 1 through VREFS to 7; with pattern "@B" a row is read
            // only while B is the last pattern run. The single sample is held for every sample
            // asked, so any average of it is the same value.
            foreach (string pin in pins) Bench.Readings[pin + pattern] = new[] { first++ };
        }

        /// <summary>The datalog lines of one test number, split into their fields.</summary>
        static string[][] Log(int number) => Bench.Datalog.Select(l => l.Split(' ')).Where(l => l[0] == number.ToString()).ToArray();

        /// <summary>
        /// A datalog line ends with its value, both as number, pin, site, value for PinsData and as
        /// number, site, value for SiteDouble.
        /// </summary>
        static double Value(string[] line) => double.Parse(line.Last(), CultureInfo.InvariantCulture);

        /// <summary>The last command starting with prefix before each command starting with at.</summary>
        static IEnumerable<string> LastBefore(string prefix, string at) =>
            Bench.Commands.Select((c, i) => (c, i)).Where(x => x.c.StartsWith(at)).Select(x => Bench.Commands.Take(x.i).Last(c => c.StartsWith(prefix)));

        [Fact]
        public void TestStart_SwitchesSuppliesOnAndPreloadsListedPatterns_FailsOnMissingFile()
        {
            // Only the PatternFile column is needed; the DBNull row is a row that lists no
            // pattern, and the expected first commands are the two supplies, then ICC's load.
            var table = new DataTable();
            table.Columns.Add("PatternFile");
            table.Rows.Add("ICC");
            table.Rows.Add(DBNull.Value);
            Customerdata.GlobalTables["Global"] = table;
            Assert.Equal(TEST.PASS, Run("TEST_START"));
            Assert.Equal(new[] { "UDB Power._5VA.On", "UDB Power._5VB.On", "Digital ICC Load" }, Bench.Commands.Take(3));

            // With a row naming MISSING, for which no pattern file is expected, TEST_START must
            // return FAIL rather than throw, since Run would pass a thrown exception on.
            table.Rows.Add("MISSING");
            Assert.Equal(TEST.FAIL, Run("TEST_START"));
        }

        [Theory]
        [InlineData("FLOW_START")]
        [InlineData("FLOW_END")]
        [InlineData("TEST_END")]
        public void FlowStartAndEnds_Pass(string item)
        {
            Assert.Equal(TEST.PASS, Run(item));
        }

        [Fact]
        public void FlowOs_LogsEachPinsVoltageInOrder_WithTheForcedCurrent()
        {
            // Expected log order: the six IO pins, the 22 VOUTn_IO, VCC, then the VREFs.
            string[] pins = "DOUT,SYNC,SCK,CKOUT,LDO_O,DIN".Split(',').Concat(VoutIo).Concat(new[] { "VCC" }).Concat(Vref).ToArray();
            // Pin i of that list reads i + 1, so the logged values prove the order.
            Give(pins, 1);
            // -1e-4 A, that is -100 µA, shows up below as SetCurrent -0.0001.
            Customerdata.Force = -1e-4;
            Assert.Equal(TEST.PASS, Run("FLOW_OS"));
            // The test number is cut off each line, so pin, site and value order are compared
            // across however many TestLimit calls the item makes.
            Assert.Equal(pins.Select((p, i) => p + " 0 " + (i + 1)), Bench.Datalog.Select(l => l.Substring(l.IndexOf(' ') + 1)));

            const string io = "DOUT,SYNC,SCK,CKOUT,LDO_O,DIN ";
            // The twelve commands from here are TemplatePpmu.OS on the IO group, with clamps of 4
            // and -1.5 V and a 2 ms wait.
            int start = Bench.Commands.IndexOf("Digital " + io + "Disconnect");
            Assert.Equal(new[] { "Digital " + io + "Disconnect", "Ppmu " + io + "Mode.FIMV", "Ppmu " + io + "CurrentRange._5mA",
                "Ppmu " + io + "VoltageClamp 4 -1.5", "Ppmu " + io + "SetCurrent -0.0001", "Ppmu " + io + "Connect", "Ppmu " + io + "Gate.On",
                "Wait 2", "Ppmu " + io + "Result 1 0 10", "Ppmu " + io + "SetCurrent 0", "Ppmu " + io + "Gate.Off", "Ppmu " + io + "Disconnect" },
                Bench.Commands.Skip(start).Take(12));
            Assert.Contains("Ppmu VOUT_IO SetCurrent -0.0001", Bench.Commands);

            // Every supply read for IVCC and IVREF is first set up for the -2 V clamp-diode reading.
            foreach (string setup in new[] { "CurrentRange._250uA", "CurrentClamp 0.0002 -0.0002", "SetVoltage -2", "Mode.FVMV" })
            {
                // The pin field is the second space-separated word, a comma list, expanded through
                // the pin map. Each setup must reach VCC and the seven VREFs exactly once, in that
                // order. A 200 µA clamp is at or below 250e-6 A, which is why the 250 µA range
                // goes with it.
                string[] pinsSetUp = Bench.Commands.Where(c => c.StartsWith("Dps ") && c.EndsWith(" " + setup))
                    .SelectMany(c => Bench.Expand(c.Split(' ')[1])).ToArray();
                Assert.Equal(new[] { "VCC" }.Concat(Vref), pinsSetUp);
            }
        }

        [Theory]
        [InlineData("FLOW_IN_CC1", "3.3", "_2500uA", true)]
        [InlineData("FLOW_IN_CC2", "5", "_500mA", true)]
        [InlineData("FLOW_IST_CC", "5", "_2500uA", false)]
        public void SupplyCurrent_LogsVccAtTheSupplyVoltage(string item, string volts, string vrefRange, bool runsPattern)
        {
            // Read back by the VCC GetResult and logged as test 1.
            Bench.Readings["VCC"] = new[] { 0.0123 };
            Assert.Equal(TEST.PASS, Run(item));
            Assert.Equal(new[] { "1 VCC 0 0.0123" }, Bench.Datalog);
            // The last SetVoltage before the VCC read must be the item's supply voltage, whatever
            // VCC was set to earlier.
            Assert.Equal(new[] { "Dps VCC SetVoltage " + volts }, LastBefore("Dps VCC SetVoltage", "Dps VCC GetResult"));
            int vcc = Bench.Commands.IndexOf("Dps VCC Mode.FVMI");
            // A 25 mA clamp is above 2500e-6 A, so ApplyVoltage picks the 500 mA range; Wait 3 is
            // its settle time.
            Assert.Equal(new[] { "Dps VCC Mode.FVMI", "Dps VCC CurrentRange._500mA", "Dps VCC CurrentClamp 0.025 -0.025",
                "Dps VCC SetVoltage " + volts, "Dps VCC Connect", "Dps VCC Gate.On", "Wait 3" }, Bench.Commands.Skip(vcc).Take(7));
            Assert.Contains("Dps VREF CurrentRange." + vrefRange, Bench.Commands);
            // Pattern A is Arg[0] from the constructor; only the FLOW_IN_CC items are expected to
            // run it.
            Assert.Equal(runsPattern, Bench.Commands.Contains("Digital A Run"));
        }

        [Theory]
        [InlineData("FLOW_IN_VREF1")]
        [InlineData("FLOW_IN_VREF2")]
        [InlineData("FLOW_IST_VREF")]
        public void ReferenceCurrent_LogsEachVrefReadThroughItsRelay(string item)
        {
            Give(Vref, 1);
            Assert.Equal(TEST.PASS, Run(item));
            // VREF1 to VREF4 share test 1, VREF5 and VREF6 test 2, and VREFS test 3.
            Assert.Equal(new[] { "1 VREF1 0 1", "1 VREF2 0 2", "1 VREF3 0 3", "1 VREF4 0 4", "2 VREF5 0 5", "2 VREF6 0 6", "3 VREFS 0 7" }, Bench.Datalog);
            for (int n = 0; n < Vref.Length; n++)
            {
                // Eight samples of a held reading average to that reading. A missing command gives
                // IndexOf -1, which fails InRange. Each read must therefore come after its relay
                // turns on and before it turns off.
                int read = Bench.Commands.IndexOf("Dps " + Vref[n] + " GetResult 8 0 10");
                Assert.InRange(read, Bench.Commands.IndexOf("UDB K" + (18 + n) + " On"), Bench.Commands.IndexOf("UDB K" + (18 + n) + " Off"));
            }
        }

        // One block of lines per entry of offsets and vrefs: the stages' channels, each reading its
        // number plus offset (100: the channel's @B row), read at that VREF voltage.
        [Theory]
        [InlineData("FLOW_VREF", "1ST,2ND,3RD,S,4TH", "0,0,0", "1,2.7,4", "Dps VREF Gate.Off")]
        [InlineData("FLOW_ZCO", "1ST,2ND,S,3RD,4TH", "0", "5", "Wait 3")]
        [InlineData("FLOW_FULLSCALE_OUTPUT", "1ST,2ND,S,3RD,4TH", "0", "4", "Wait 3")]
        [InlineData("FLOW_OUTPUT_SHORT", "1ST,2ND,S,3RD,4TH", "0,100", "5,5", "Dps VREF Gate.Off")]
        [InlineData("FLOW_SCK_FREQ", "1ST,2ND,3RD,4TH", "0", "5", "Dps VREF Gate.Off")]
        public void OutputStages_LogEachChannelInStageOrder(string item, string stages, string offsets, string vrefs, string lastCommand)
        {
            // VOUTn_DPS reads n and VOUTS_DPS reads 23 while no @B row applies.
            Give(Enumerable.Range(1, 23).Select(Vout), 1);
            // While B is the last pattern run, channel c reads c + 100, the value an offset-100
            // entry expects.
            Give(Enumerable.Range(1, 23).Select(Vout), 101, "@B");
            Assert.Equal(TEST.PASS, Run(item));
            int[] channels = stages.Split(',').SelectMany(s => Stages[s]).ToArray();
            // Entry k is test number k + 1; with offsets "0,100", channel 5 logs 5 in test 1 and
            // 105 in test 2.
            Assert.Equal(offsets.Split(',').SelectMany((offset, k) => channels.Select(c => (k + 1) + " " + Vout(c) + " 0 " + (c + int.Parse(offset)))), Bench.Datalog);
            // One VREF voltage per entry: the last one set before each read of the 1ST stage
            // group.
            Assert.Equal(vrefs.Split(',').Select(v => "Dps VREF SetVoltage " + v), LastBefore("Dps VREF SetVoltage", "Dps VOUT_DPS_1ST Result"));
            Assert.Equal(lastCommand, Bench.Commands.Last());
        }

        [Fact]
        public void FseZe_LogsPercentErrorOfFullScaleLessZeroPerChannel()
        {
            // The @B rows are near 0 V and the @A rows near 4 V. For VOUT1 the span is 4.004 -
            // 0.001 = 4.003 V, and (4.003 - 4) / 4 = 0.075 %. For VOUTS the span is 3.996 V, which
            // gives -0.1 %.
            Bench.Readings["VOUT1_DPS@B"] = new[] { 0.001 };
            Bench.Readings["VOUT1_DPS@A"] = new[] { 4.004 };
            Bench.Readings["VOUTS_DPS@B"] = new[] { 0.002 };
            Bench.Readings["VOUTS_DPS@A"] = new[] { 3.998 };
            Assert.Equal(TEST.PASS, Run("FLOW_FSE_ZE"));
            // Test 3 holds the percent lines; the earlier test numbers are not checked here.
            string[][] percent = Log(3);
            Assert.Equal("VOUT1_DPS", percent[0][1]);
            Assert.Equal(0.075, Value(percent[0]), 9);
            Assert.Equal(-0.1, Value(percent.Single(l => l[1] == "VOUTS_DPS")), 9);
        }

        // A 12-bit ramp on VOUT1_DPS, 50 samples a code after 2364 lead-in samples, shifted by
        // shift on codes fromCode..toCode-1 (on one sample of each, or on all where sample is -1),
        // on sites 0..sites-1.
        [Theory]
        [InlineData(2000, 4096, -1, 0.5 * Lsb, 0.50, 0.25, 0.02)] // a step of 0.5 LSB
        [InlineData(2000, 4096, -1, 0.5 * Lsb, 0.50, 0.25, 0.02, 2)] // two sites analysed at once
        [InlineData(510, 511, 40, -0.005, 0, 0, 0.01)] // in a rejection window: the low sample is dropped
        [InlineData(600, 601, 40, -0.005, 0.26, 0.26, 0.02)] // outside the windows: it lowers the code
        [InlineData(3000, 3001, -1, -2 * Lsb, 0, 0, 0.01)] // non-monotonic: replaced by the ideal point
        public void Func_LogsDnlThenInlOfTheCapturedRamp(int fromCode, int toCode, int sample, double shift, double dnl, double inl, double tolerance, int sites = 1)
        {
            // Readings are per pin, so every site gets the same ramp and should log the same DNL
            // and INL.
            SitesInfo.ActiveSites = Enumerable.Range(0, sites).Select(n => new SiteModel { Index = n }).ToList();
            // 2364 + 4096 × 50 = 207164 samples; the first 2364 stay 0.
            var ramp = new double[2364 + 4096 * 50];
            // Integer division gives the code: sample 2364 + 50 × 3 + 7 is code 3, at 3 × Lsb.
            for (int i = 2364; i < ramp.Length; i++) ramp[i] = (i - 2364) / 50 * Lsb;
            for (int code = fromCode; code < toCode; code++)
            {
                // With sample -1 all 50 samples of each code are shifted; otherwise only the one
                // numbered sample is.
                for (int s = 0; s < 50; s++) if (sample < 0 || s == sample) ramp[2364 + code * 50 + s] += shift;
            }
            Bench.Readings["VOUT1_DPS"] = ramp;
            Assert.Equal(TEST.PASS, Run("FLOW_FUNC"));
            // Test 1 holds one DNL line per site, and test 2 holds the INL lines.
            Assert.Equal(sites, Log(1).Length);
            Assert.All(Log(1), line => Assert.Equal(dnl, Value(line), tolerance));
            Assert.All(Log(2), line => Assert.Equal(inl, Value(line), tolerance));
        }

        [Theory]
        [InlineData("FLOW_TIME1")]
        [InlineData("FLOW_TIME2")]
        public void Time_LogsTheFirstSampleAboveZeroAt40nsEach(string item)
        {
            // VOUT3_IO first goes above 0 at sample 5 (200 ns) and VOUT20_IO at sample 2 (80 ns);
            // the -1 at sample 0 doesn't count.
            Bench.Readings["VOUT3_IO"] = new[] { 0, 0, 0, 0, 0, 1.0 };
            Bench.Readings["VOUT20_IO"] = new[] { -1, 0, 1.0 };
            Assert.Equal(TEST.PASS, Run(item));
            string[][] log = Log(1);
            // log[n] is VOUT(n+1)_IO.
            Assert.Equal(VoutIo, log.Select(l => l[1]));
            Assert.Equal(5 * 40e-9, Value(log[2]), 15);
            Assert.Equal(2 * 40e-9, Value(log[19]), 15);
            // VOUT1_IO has no row, reads 0 throughout and logs 9.9E37.
            Assert.Equal(9.9E37, Value(log[0]));
        }

        [Fact]
        public void LoadPatterns_LoadsRelativeAndFullPaths_AndNamesTheWholeListOnError()
        {
            // The relative path is expected to resolve under the program folder, and the second
            // call passes a full path with the flag set; commands carry only the file name.
            TemplateDigital.LoadPatterns(new[] { "Patterns/ICC" });
            TemplateDigital.LoadPatterns(new[] { Path.Combine(Program, "Patterns", "IREF") }, true);
            Assert.Equal(new[] { "Digital ICC Load", "Digital IREF Load" }, Bench.Commands);

            // The message names the whole list joined with commas, not just the missing b.
            var missing = Assert.Throws<Exception>(() => TemplateDigital.LoadPatterns(new[] { "Patterns/ICC", "b" }));
            Assert.Equal("Wrong : Load Pattern file 'Patterns/ICC,b' occurred exception, exception message is Wrong : Pattern file b don't exist..", missing.Message);
            // A null list shows as an empty name in the message.
            var none = Assert.Throws<Exception>(() => TemplateDigital.LoadPatterns(null));
            Assert.Equal("Wrong : Load Pattern file '' occurred exception, exception message is Wrong : Pattern file list is null.", none.Message);
        }

        [Fact]
        public void NoActiveSite_FlowReturnsPassRightAfterItsFirstTestLimit()
        {
            // With no active site, SiteSlots is 0 and TestLimit logs nothing.
            SitesInfo.ActiveSites = new List<SiteModel>();
            Assert.Equal(TEST.PASS, Run("FLOW_OS"));
            Assert.Empty(Bench.Datalog);
            // The flow is expected to stop once its first TestLimit has run, leaving the VCC
            // supply's Gate.Off as the last command.
            Assert.Equal("Dps VCC Gate.Off", Bench.Commands.Last());
        }
    }
}
