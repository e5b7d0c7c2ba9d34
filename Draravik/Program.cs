/*
 * Command-line front end that turns an SPL and nine or eighteen audiometric thresholds into 19
 * gains printed one per line, or runs the library self-test when given no arguments. Arguments are
 * parsed independently of the locale and their count is checked, then split per ear and passed to
 * one of two calculateGain overloads.
 */
using System;
using System.Globalization;
using Draravik.IXRETEC;

namespace Draravik
{
    static class Program
    {
        /// <summary>
        /// No arguments runs the self-test; SPL with 9 thresholds computes one ear, SPL with 9 left
        /// and 9 right thresholds computes both ears.
        /// </summary>
        internal static int Main(string[] args)
        {
            NL2lib nl2 = new NL2lib();
            // With no arguments, printing is switched on with 1 before doUnitTest(0) runs, and the
            // exit code is 0 whatever the test prints.
            if (args.Length == 0)
            {
                nl2.EnablePrintf(1);
                nl2.doUnitTest(0);
                return 0;
            }

            int SPL;
            // A single argument gives an empty array here, which then fails the count check below.
            double[] thresholds = new double[args.Length - 1];
            bool numbers = int.TryParse(args[0], out SPL);
            for (int i = 0; i < thresholds.Length; i++)
            {
                // The &= keeps any single failure, so one unparsable value such as "x" makes
                // numbers false while every argument is still parsed; InvariantCulture reads
                // "40.5" with a dot in any locale.
                numbers &= double.TryParse(args[i + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out thresholds[i]);
            }
            // Only exactly 9 (one ear) or 18 (left then right) thresholds are accepted; for
            // example, 4 numbers after SPL print the usage and return 1.
            if (!numbers || (thresholds.Length != 9 && thresholds.Length != 18))
            {
                Console.Write("usage: Draravik [SPL t1..t9 | SPL l1..l9 r1..r9] (thresholds at 250-8000 Hz, 999 = missing)\r\n");
                return 1;
            }

            double[] OUTPUTL = new double[19];
            double[] OUTPUTR = new double[19];
            if (thresholds.Length == 9)
            {
                nl2.calculateGain(SPL, thresholds, ref OUTPUTL);
                for (int i = 0; i < 19; i++)
                {
                    Console.Write("output: gain={0:f}\r\n", OUTPUTL[i]);
                }
            }
            else
            {
                double[] ACINL = new double[9];
                double[] ACINR = new double[9];
                // The first nine thresholds go to the left ear, the next nine to the right.
                Array.Copy(thresholds, 0, ACINL, 0, 9);
                Array.Copy(thresholds, 9, ACINR, 0, 9);
                nl2.calculateGain(SPL, ACINL, OUTPUTL, ACINR, OUTPUTR);
                for (int i = 0; i < 19; i++)
                {
                    Console.Write("output: left={0:f},right={1:f}\r\n", OUTPUTL[i], OUTPUTR[i]);
                }
            }
            return 0;
        }
    }
}
