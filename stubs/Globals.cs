// Stand-in for the NL2 prescription library (Globals), outside code that is not in the sources and
// can't be had. It is not the maker's formula: gains follow the half-gain rule on the thresholds
// interpolated over log frequency, and its per-band tables are round numbers of its own.
using System;

namespace Draravik.IXRETEC
{
    internal static class Globals
    {
        // Profile cache written by NL2lib's setters; -1 means unset.
        internal static int needPrint = 0;
        internal static int m_experience = -1;
        internal static int m_adultChild = -1;
        internal static int m_dateOfBirth = -1;
        internal static int m_compSpeed = -1;
        internal static int m_tonal = -1;
        internal static int m_gender = -1;

        private const double Missing = 999;
        // The nine audiometric bands and the 19 third-octave frequencies of the gains, in Hz.
        private static readonly double[] bands = { 250, 500, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private static readonly double[] freqs = { 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000 };

        // Per-band tables in dB.
        private static readonly double[] splToHL = { 15, 10, 5, 5, 5, 10, 10, 15, 15 };
        private static readonly double[][] redd = { new double[] { 5, 5, 5, 5, 5, 5, 5, 5, 5 }, new double[] { 10, 10, 10, 5, 5, 5, 5, 10, 10 } };
        private static readonly double[] recdAdult = { 5, 5, 10, 10, 10, 15, 15, 15, 15 };
        private static readonly double[] recdChild = { 10, 10, 15, 15, 15, 20, 20, 20, 20 };
        private static readonly double[] reurAdult = { 0, 0, 5, 10, 15, 15, 15, 5, 0 };
        private static readonly double[] reurChild = { 0, 0, 5, 5, 10, 15, 20, 10, 5 };

        private static int today = 20000101;
        private static int printf = 0;
        private static int channels = 0;
        private static double[] lastShaping = new double[19];
        private static double[] lastGain = new double[19];
        private static double[] lastAcIn = new double[19];

        /// <summary>
        /// iDate holds day, month and year; the date decides who is an adult.
        /// </summary>
        internal static void initWithDate(ref int[] iDate)
        {
            today = iDate[2] * 10000 + iDate[1] * 100 + iDate[0];
        }

        internal static int dllVersion(ref int major, ref int minor)
        {
            major = 1;
            minor = 0;
            return 0;
        }

        /// <summary>
        /// The stand-in is compiled in, so loading never fails.
        /// </summary>
        internal static int GetLoadError()
        {
            return 0;
        }

        /// <summary>
        /// Returns the previous setting.
        /// </summary>
        internal static int EnablePrintf(int flag)
        {
            int previous = printf;
            printf = flag;
            return previous;
        }

        // The half-gain rule of the stand-in takes no profile into account.
        internal static void SetExperience(int experience) { }
        internal static void SetAdultChild(int adultChild, int dateOfBirth) { }
        internal static void SetCompSpeed(int compSpeed) { }
        internal static void SetTonalLanguage(int tonal) { }
        internal static void SetGender(int gender) { }

        /// <summary>
        /// Splits 125 Hz to 8 kHz into BWC channels evenly over log frequency, whatever the
        /// thresholds; freqInChannel gets the channel of each third-octave frequency.
        /// </summary>
        internal static void CrossOverFrequencies_NL2(double[] CF, int BWC, double[] AC, double[] BC, int[] freqInChannel)
        {
            int c, k;
            for (c = 0; c < BWC - 1; c++)
            {
                CF[c] = Math.Round(freqs[0] * Math.Pow(freqs[18] / freqs[0], (c + 1.0) / BWC));
            }
            for (k = 0; k < 19; k++)
            {
                freqInChannel[k] = 0;
                for (c = 0; c < BWC - 1; c++)
                {
                    if (freqs[k] > CF[c]) freqInChannel[k] = c + 1;
                }
            }
        }

        internal static void setBWC(int BWC, double[] CF)
        {
            channels = BWC;
        }

        /// <summary>
        /// Every channel of the last setBWC gets a compression threshold of 50 dB SPL.
        /// </summary>
        internal static void CompressionThreshold_NL2(double[] CT, int bandwidth, int selection, int MPO, int haType, int direction, int mic, int[] WDRCnum)
        {
            for (int c = 0; c < channels; c++)
            {
                CT[c] = 50;
            }
        }

        /// <summary>
        /// The centre of each channel is the geometric mean of its edges.
        /// </summary>
        internal static void CenterFrequencies(int[] k1, double[] CF, int BWC)
        {
            for (int c = 0; c < BWC; c++)
            {
                double lower = (c == 0) ? freqs[0] : CF[c - 1];
                double upper = (c == BWC - 1) ? freqs[18] : CF[c];
                k1[c] = (int)Math.Round(Math.Sqrt(lower * upper));
            }
        }

        /// <summary>
        /// Half the threshold at each of the 19 frequencies, thresholds taken from the first nine
        /// entries of AcIn. With CalibSPL set the thresholds are dB SPL and the splToHL table is
        /// taken off first; that correction is the frequency shaping. No band at all gives 0.
        /// </summary>
        internal static void RealEarInsertionGain_NL2(double[] insGain, double[] AcIn, double[] THR, int CalibSPL, int MICKEY, int numCenterFreq, int Direction, int MicLoc, double[] ACIN_other, int leftright)
        {
            bool anyBand = false;
            for (int b = 0; b < 9; b++)
            {
                if (AcIn[b] != Missing) anyBand = true;
            }
            double[] thresholds = Interpolate(AcIn);
            double[] shaping = (CalibSPL != 0) ? Interpolate(splToHL) : new double[19];
            for (int k = 0; k < 19; k++)
            {
                lastAcIn[k] = thresholds[k];
                lastShaping[k] = shaping[k];
                lastGain[k] = anyBand ? 0.5 * (thresholds[k] - shaping[k]) : 0;
                insGain[k] = lastGain[k];
            }
        }

        /// <summary>
        /// The RECD for the age given by dob: under 18 on the date of initWithDate (a date of
        /// birth still to come included) takes the child table.
        /// </summary>
        internal static void GetRECDt_indiv9_NL2(double[] RECDt, int useRECDt, int dob, int haType, int tubing, int venting, int earpiece, int refcoupler, int fittingDepth)
        {
            Array.Copy(IsAdult(dob) ? recdAdult : recdChild, RECDt, 9);
        }

        /// <summary>
        /// defValues 0 and 1 select the two REDD tables.
        /// </summary>
        internal static void GetREDDindiv9(double[] REDD, int defValues)
        {
            Array.Copy(redd[defValues != 0 ? 1 : 0], REDD, 9);
        }

        internal static void GetREURindiv9(double[] REUR, int defValues, int dob, int direction, int mic)
        {
            Array.Copy(IsAdult(dob) ? reurAdult : reurChild, REUR, 9);
        }

        /// <summary>
        /// Hands back the last calculation's frequency shaping, gains and interpolated thresholds,
        /// 19 entries each.
        /// </summary>
        internal static void ReturnValues_NL2(double[] freqResp, double[] theGain, double[] acIn)
        {
            Array.Copy(lastShaping, freqResp, 19);
            Array.Copy(lastGain, theGain, 19);
            Array.Copy(lastAcIn, acIn, 19);
        }

        private static bool IsAdult(int dob)
        {
            return today - dob >= 180000;
        }

        /// <summary>
        /// Per-band values onto the 19 frequencies, linear over log frequency between the nearest
        /// bands that are not missing, held flat beyond the outer ones; no band at all gives 0.
        /// </summary>
        private static double[] Interpolate(double[] perBand)
        {
            double[] result = new double[19];
            for (int k = 0; k < 19; k++)
            {
                int below = -1, above = -1;
                for (int b = 0; b < 9; b++)
                {
                    if (perBand[b] == Missing) continue;
                    if (bands[b] <= freqs[k]) below = b;
                    if (bands[b] >= freqs[k] && above < 0) above = b;
                }
                if (below < 0 && above < 0) result[k] = 0;
                else if (below < 0) result[k] = perBand[above];
                else if (above < 0 || above == below) result[k] = perBand[below];
                else
                {
                    double position = Math.Log(freqs[k] / bands[below]) / Math.Log(bands[above] / bands[below]);
                    result[k] = perBand[below] + (perBand[above] - perBand[below]) * position;
                }
            }
            return result;
        }
    }
}
