/*
 * Exercises the console front end and NL2lib with xUnit. Program.Main runs with the console
 * redirected so that its printed lines can be captured, and the expected results are rebuilt from
 * direct calls to calculateGain, Convert5 and the Globals tables. Each test instance first resets
 * the static profile fields, because they persist from test to test within one process.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Draravik;
using Draravik.IXRETEC;
using Xunit;

// The NL2 profile lives in static fields and the tray program in one process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class NL2libTests
    {
        private readonly NL2lib nl2 = new NL2lib();

        /// <summary>
        /// Invariant culture makes {0:f} format with a decimal point. All six profile fields are
        /// set to -1 (unset) and needPrint to 0, so no test sees what an earlier one wrote.
        /// </summary>
        public NL2libTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Globals.needPrint = 0;
            Globals.m_experience = Globals.m_adultChild = Globals.m_dateOfBirth = -1;
            Globals.m_compSpeed = Globals.m_tonal = Globals.m_gender = -1;
        }

        private static string[] Run(params string[] args)
        {
            return Run(0, args);
        }

        /// <summary>
        /// Console.Out is restored in finally, so a failed exit-code assertion does not leave the
        /// console redirected; the capture is split on the \r\n that Program writes, with empty
        /// entries dropped.
        /// </summary>
        private static string[] Run(int exitCode, string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(exitCode, Program.Main(args));
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void OneEarPrints19GainsSkippingMissingBands()
        {
            // The bands at 250, 1500, 6000 and 8000 Hz are 999 and are skipped. The expected gains
            // are half the threshold: 125 Hz takes the 40 of 500 Hz held flat (20.00), 1000 Hz has
            // 50 (25.00), and 8000 Hz takes the 70 of 4000 Hz (35.00).
            string[] lines = Run("0", "999", "40", "50", "999", "60", "65", "70", "999", "999");

            Assert.Equal(19, lines.Length);
            Assert.Equal("output: gain=20.00", lines[0]);
            Assert.Equal("output: gain=25.00", lines[9]);
            Assert.Equal("output: gain=35.00", lines[18]);
        }

        [Fact]
        public void BothEarsPrint19PairsFromConvertedThresholds()
        {
            // Although 250, 1500 and 8000 Hz are 10 on this command line, all 19 lines must equal
            // the first gain pair computed directly from flat 40 and flat 60 thresholds.
            string[] lines = Run("0", "10", "40", "40", "10", "40", "40", "40", "40", "10",
                                 "10", "60", "60", "10", "60", "60", "60", "60", "10");

            Assert.Equal(19, lines.Length);
            double[] left = new double[19];
            double[] right = new double[19];
            nl2.calculateGain(0, Enumerable.Repeat(40.0, 9).ToArray(), left, Enumerable.Repeat(60.0, 9).ToArray(), right);
            Assert.All(lines, line => Assert.Equal(string.Format(CultureInfo.InvariantCulture, "output: left={0:f},right={1:f}", left[0], right[0]), line));
            // The right ear has the greater loss, so its gain is expected to be higher.
            Assert.True(right[0] > left[0]);
        }

        [Fact]
        public void NoArgumentsRunsTheSelfTest()
        {
            string[] lines = Run();

            // Expects a banner line followed by 19 left/right pairs, and needPrint at 1 afterwards
            // even though the constructor set it to 0.
            Assert.Equal(20, lines.Length);
            Assert.StartsWith("IXRETEC-NL2 console v1.1", lines[0]);
            Assert.All(lines.Skip(1), line => Assert.StartsWith("output: left=", line));
            Assert.Equal(1, Globals.needPrint);
        }

        [Theory]
        [InlineData("0 1 2 3 4")]
        [InlineData("0 40 40 40 40 x 40 40 40 40")]
        public void WrongArgumentsPrintTheUsage(string arguments)
        {
            // Five thresholds fail the count check and "x" fails parsing; each case returns 1 and
            // prints only the usage line.
            string[] lines = Run(1, arguments.Split(' '));

            Assert.Single(lines);
            Assert.StartsWith("usage:", lines[0]);
        }

        [Fact]
        public void ProfileSetBeforehandIsKeptAndOnlyUnsetFieldsTakeDefaults()
        {
            nl2.SetGender(0);
            nl2.SetAdultChild(1, 20150601);

            // Gender and adult/child are set before the calculation and must survive it, while the
            // still-unset experience, compression speed and tonal language come back as 1, 0 and
            // 0.
            nl2.calculateGain(0, new double[9], new double[19], new double[9], new double[19]);

            int adultChild = 0, dateOfBirth = 0;
            nl2.GetAdultChild(ref adultChild, ref dateOfBirth);
            Assert.Equal(0, nl2.GetGender());
            Assert.Equal(1, adultChild);
            Assert.Equal(20150601, dateOfBirth);
            Assert.Equal(1, nl2.GetExperience());
            Assert.Equal(0, nl2.GetCompSpeed());
            Assert.Equal(0, nl2.GetTonalLanguage());
        }

        [Fact]
        public void NullOutputIsAcceptedByTheOneEarOverloadAndTheExample()
        {
            // A null output array passes through both calls without being replaced, so the
            // reference is still null afterwards.
            double[] output = null;
            nl2.calculateGain(0, Enumerable.Repeat(50.0, 9).ToArray(), ref output);
            nl2.doUnitTestByExample(0, Enumerable.Repeat(50.0, 9).ToArray(), ref output);
            Assert.Null(output);
        }

        [Fact]
        public void ExampleGivesTheSameGainsAsOneEarForItsThresholds()
        {
            double[] thresholds = { 999, 30, 40, 45, 50, 999, 60, 65, 999 };
            double[] example = new double[19];
            double[] oneEar = new double[19];

            // The bands at 250, 3000 and 8000 Hz are missing. Both calls use SPL 1, and the
            // NotEqual check below rules out both results being all zero.
            nl2.doUnitTestByExample(1, thresholds, ref example);
            nl2.calculateGain(1, thresholds, ref oneEar);

            Assert.Equal(oneEar, example);
            Assert.NotEqual(new double[19], example);
        }

        [Theory]
        [InlineData(998.0)]
        [InlineData(999.5)]
        [InlineData(1000.0)]
        public void Convert5PassesTheMissingRangeAs999(double input)
        {
            // Inputs from 998 to 1000 in band 3 must come back as exactly 999, even under option
            // 4, which otherwise subtracts the REDD table.
            EarData ed = new EarData { option = 4 };
            Assert.Equal(999, nl2.Convert5(input, 3, 19900101, ed));
        }

        [Fact]
        public void Convert5AppliesEachOptionsCorrection()
        {
            // Each expected value is rebuilt from the Globals tables: REDD sets 0 and 1, the RECD
            // for this date of birth against a reference with 99990101, and the client REUR
            // against the average for 19700101.
            int dob = 20150601;
            double[] redd = new double[9], measured = new double[9], recd = new double[9], recdReference = new double[9];
            double[] reurAverage = new double[9], reurClient = new double[9];
            Globals.GetREDDindiv9(redd, 0);
            Globals.GetREDDindiv9(measured, 1);
            Globals.GetRECDt_indiv9_NL2(recd, 0, dob, 0, 0, 0, 0, 0, 0);
            Globals.GetRECDt_indiv9_NL2(recdReference, 0, 99990101, 0, 2, 1, 0, 0, 0);
            Globals.GetREURindiv9(reurAverage, 0, 19700101, 0, 1);
            Globals.GetREURindiv9(reurClient, 1, dob, 0, 1);
            Func<int, int, double> convert = (option, band) => nl2.Convert5(60, band, dob, new EarData { option = option });

            for (int i = 0; i < 9; i++)
            {
                Assert.Equal(60, convert(1, i));
                Assert.Equal(60 + recd[i] - recdReference[i], convert(2, i));
                Assert.Equal(60 + reurClient[i] - reurAverage[i], convert(3, i));
                Assert.Equal(60 - redd[i], convert(4, i));
                Assert.Equal(60 + recd[i] - recdReference[i], convert(6, i));
                Assert.Equal(60 - redd[i], convert(7, i));
                Assert.Equal(60 + measured[i] - redd[i], nl2.Convert5(60, i, dob, new EarData { option = 6, useREDD = 1 }));
                Assert.Equal(0, convert(9, i));
            }
            // Option 8 ignores the 60 given and expects fixed values, with 999 at five of the
            // bands.
            Assert.Equal(new double[] { 999, 50, 55, 999, 60, 999, 65, 999, 999 }, Enumerable.Range(0, 9).Select(i => convert(8, i)));
            // 997.9 lies just below the range that maps to 999, so option 1 passes it through
            // unchanged.
            Assert.Equal(997.9, nl2.Convert5(997.9, 0, dob, new EarData { option = 1 }));
        }

        [Fact]
        public void Convert5Option5TakesTheLastFrequencyShapingOff()
        {
            double[] shaping = new double[19];
            // Band 0 (250 Hz) pairs with shaping[3] and band 8 (8000 Hz) with shaping[18], the
            // third-octave entries for the same frequencies.
            nl2.calculateGain(1, Enumerable.Repeat(50.0, 9).ToArray(), ref shaping);
            Globals.ReturnValues_NL2(shaping, new double[19], new double[19]);
            EarData ed = new EarData { option = 5 };
            double[] reurAverage = new double[9], reurClient = new double[9];
            Globals.GetREURindiv9(reurAverage, 0, 19700101, 0, 1);
            Globals.GetREURindiv9(reurClient, 1, 19900101, 0, 1);

            Assert.Equal(60 + reurClient[0] - shaping[3] - reurAverage[0], nl2.Convert5(60, 0, 19900101, ed));
            Assert.Equal(60 + reurClient[8] - shaping[18] - reurAverage[8], nl2.Convert5(60, 8, 19900101, ed));
            // A nonzero shaping at 250 Hz makes sure the subtraction is really exercised.
            Assert.NotEqual(0, shaping[3]);
        }
    }
}
