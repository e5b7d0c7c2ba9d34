/*
 * Wraps the static Globals routines into whole gain calculations. Each entry point fixes channel
 * and device settings and pushes profile values through the Set methods. Where the two-ear paths
 * are used, it converts the nine input levels with Convert5. It then runs the library calls in a
 * fixed order: crossover frequencies, setBWC, compression threshold, center frequencies, then
 * real-ear insertion gain, giving 19 gain values. Each Set method mirrors its profile value into a
 * Globals.m_ field, which the Get methods and the two-ear calculateGain read back. The two-ear
 * paths run that chain twice, right ear and then left, each time passing the opposite ear's levels
 * as the other-ear argument.
 */
using System;

namespace Draravik.IXRETEC
{
    class NL2lib
    {
        // set soft globals
        internal void initWithDate()
        {
            // Day, month and year go into the array in that order, and the array is handed by ref
            // to Globals.initWithDate.
            DateTime CurDateTime = DateTime.Now;
            int[] iDate = new int[3] { 0, 0, 0 };
            iDate[0] = CurDateTime.Day;
            iDate[1] = CurDateTime.Month;
            iDate[2] = CurDateTime.Year;

            Globals.initWithDate(ref iDate);
        }
        /// <summary>
        /// Builds a fixed test case and runs the two-ear doUnitTest with it. The nine-entry arrays
        /// start at 999 and only indices 1, 2, 4, 5, 6 and 7 get 70, so the other three entries
        /// take the 999 pass-through in Convert5.
        /// </summary>
        internal void doUnitTest(int SPL)
        {
            double[] OUTPUT = new double[9];
            double[] ACIN = new double[9];
            double[] sACIN = new double[19];
            double[] sOUTPUT = new double[19];
            int DateOfBirth = 19900101;
            int clientType = 0;
            int gender = 1; int tonal = 0; int experience = 1;
            int compSpeed = 0;
            int ii;

            initWithDate();

            for (ii = 0; ii < 9; ii++)
            {
                OUTPUT[ii] = ACIN[ii] = 999;
            }
            ACIN[1] = 70;
            OUTPUT[1] = 70;
            ACIN[2] = 70;
            OUTPUT[2] = 70;
            ACIN[4] = 70;
            OUTPUT[4] = 70;
            ACIN[5] = 70;
            OUTPUT[5] = 70;
            ACIN[6] = 70;
            OUTPUT[6] = 70;
            ACIN[7] = 70;
            OUTPUT[7] = 70;

            // The profile setters run before the gain call because Convert5, inside the two-ear
            // doUnitTest, reads Globals.m_dateOfBirth as stored by SetAdultChild.
            SetAdultChild(clientType, DateOfBirth);
            SetExperience(experience);
            SetCompSpeed(compSpeed);
            SetTonalLanguage(tonal);
            SetGender(gender);

            // Arguments map by position onto ACINL, OUTPUTL, ACINR and OUTPUTR. OUTPUT becomes the
            // left-ear input and ACIN the right-ear input, while the 19-entry sACIN and sOUTPUT
            // receive the left and right gains. Both input arrays are rewritten in place by the
            // conversion.
            doUnitTest(SPL, OUTPUT, sACIN, ACIN, sOUTPUT);
        }

        /// <summary>
        /// Computes one set of insertion gains with a fixed profile and four channels. It uses the
        /// caller's nine levels, unconverted, as the input, threshold and other-ear values all at
        /// once.
        /// </summary>
        internal void doUnitTestByExample(int SPL, double[] ACIN, ref double[] OUTPUT)
        {
            int compSpeed, gender, experience, tonal, StimType, BWC,
                ear, MPO, CalType, option, mic, haType, bandwidth, selection;

            int[] WDRCnum = new int[19];

            double[] insGain = new double[19];

            double[] CF = new double[19];
            int[] freqInChannel = new int[19];
            int adultChild, dob, i;
            int[] k1 = new int[19];
            double[] zeroV = new double[19];

            double[] zeroX = new double[9];

            int major = 0, minor = 0;

            dllVersion(ref major, ref minor);

            initWithDate();

            // zeroX is a copy, so the library calls never receive the caller's ACIN array; ACIN
            // must hold at least nine entries.
            for(i=0; i<9; i++)
            {
                zeroX[i] = ACIN[i];
            }


            dob = 19900101;
            adultChild = 0;
            gender = 1;
            tonal = 0;
            experience = 0;
            compSpeed = 1;
            CalType = SPL;
            option = 1;
            mic = 1;
            StimType = 0;
            ear = 0;
            BWC = 4;
            MPO = 52;
            bandwidth = 0;
            selection = 0;
            haType = 3;
            for (i = 0; i < 19; i++) WDRCnum[i] = 1;

            SetAdultChild(adultChild, dob);
            SetExperience(experience);
            SetCompSpeed(compSpeed);
            SetTonalLanguage(tonal);
            SetGender(gender);

            // Order matters here. The crossover call fills CF, setBWC takes that CF, and
            // CenterFrequencies derives k1 from it, all before the insertion gain call.
            Globals.CrossOverFrequencies_NL2(CF, BWC, zeroX, zeroX, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(zeroV, bandwidth, selection, MPO, haType, StimType, mic, WDRCnum);



                // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            Globals.RealEarInsertionGain_NL2(insGain, zeroX, zeroX, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                StimType, //int Direction,
                mic, //int MicLoc,
                zeroX, //double *ACIN_other,
                option); //int leftright)

            // The null test sits inside the loop, so a null OUTPUT just skips the copy; a non-null
            // OUTPUT must hold 19 entries.
            for (i = 0; i < 19; i++)
            {
                if (OUTPUT != null)
                    OUTPUT[i] = insGain[i];
            }
        }

        /// <summary>
        /// Calls neither initWithDate nor any Set method, so it runs on whatever date and profile
        /// Globals already holds. Convert5 reads Globals.m_dateOfBirth as stored by the last
        /// SetAdultChild.
        /// </summary>
        internal void doUnitTest(int SPL, double[] ACINL, double[] OUTPUTL, double[] ACINR, double[] OUTPUTR)
        {
            int BWC, ear, MPO, CalType, option, bandwidth, selection;

            int[] WDRCnum = new int[19];

            double[] CF = new double[19];
            int[] freqInChannel = new int[19];
            int i;
            int[] k1 = new int[13];
            double[] CT = new double[19];

            double[] REDD = new double[9];
            EarData ed = new EarData();

            int major = 0, minor = 0;

            dllVersion(ref major, ref minor);
            // The banner prints only when needPrint, stored by EnablePrintf, is nonzero.
            if (Globals.needPrint != 0) Console.Write("IXRETEC-NL2 console v1.1 - dll v major={0:D}, minor ={1:D}\r\n", major, minor); 


            // REDD stays all 999 and is passed as the threshold for both ears.
            for (i = 0; i < 9; i++)
            {
                REDD[i] = 999;
            }

            CalType = SPL;
            option = 1;
            ear = 2;
            BWC = 12;
            MPO = 52;
            bandwidth = 1;
            selection = 0;
            ed.haType = 2;
            ed.tubing = 2;
            ed.venting = 1;
            ed.useRECDh = 0;
            ed.fittingDepth = 2;
            ed.earpiece_RECDt = 0;
            ed.refcoupler_RECDt = 0;
            ed.useRECDt = 0;
            ed.useREDD = 0;

            // Option 2 selects the Convert5 branch that adds zeroM[i] - REDD[i], or subtracts
            // REDD[i] alone when zeroM[i] is NaN.
            ed.option = 2;
            ed.direction = 0;
            ed.mic = 1;
            for (i = 0; i < 19; i++) WDRCnum[i] = 1;

            // Converts both ears' nine levels in place, so the caller's ACINL and ACINR arrays
            // come back rewritten; each needs at least nine entries.
            for (i=0;i<9;i++)
            {
                ACINL[i] = Convert5(ACINL[i], i, Globals.m_dateOfBirth, ed);
                ACINR[i] = Convert5(ACINR[i], i, Globals.m_dateOfBirth, ed);
            }

            // Right ear first: the crossover frequencies come from ACINR, and the right-ear gain
            // takes ACINL as the other-ear input.
            Globals.CrossOverFrequencies_NL2(CF, BWC, ACINR, REDD, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(CT, bandwidth, selection, MPO, ed.haType, ed.direction, ed.mic, WDRCnum);



                // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            Globals.RealEarInsertionGain_NL2(OUTPUTR, ACINR, REDD, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                ed.direction, //int Direction,
                ed.mic, //int MicLoc,
                ACINL, //double *ACIN_other,
                option); //int leftright)

            // The chain is rerun from the crossover step with the left levels. The same CF, CT,
            // freqInChannel and k1 arrays are reused, so each ear's gain follows its own freshly
            // computed CF.
            Globals.CrossOverFrequencies_NL2(CF, BWC, ACINL, REDD, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(CT, bandwidth, selection, MPO, ed.haType, ed.direction, ed.mic, WDRCnum);

            // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            Globals.RealEarInsertionGain_NL2(OUTPUTL, ACINL, REDD, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                ed.direction, //int Direction,
                ed.mic, //int MicLoc,
                ACINR, //double *ACIN_other,
                option); //int leftright)

            // OUTPUTL and OUTPUTR must hold 19 entries each, and this print runs whatever
            // needPrint holds.
            for (i = 0; i < 19; i++)
            {
                Console.Write("output: left={0:f},right={1:f}\r\n", OUTPUTL[i], OUTPUTR[i]);
            }
        }
        /// <summary>
        /// Computes single-ear gain over 12 channels from nine caller levels, used unconverted as
        /// input, threshold and other-ear values. Apart from compression speed, the profile is
        /// whatever earlier Set calls left in Globals.
        /// </summary>
        internal void calculateGain(int SPL, double[] ACIN, ref double[] OUTPUT)
        {
            int compSpeed, StimType, BWC,
                ear, MPO, CalType, option, mic, haType, bandwidth, selection;

            int[] WDRCnum = new int[19];

            double[] insGain = new double[19];

            double[] CF = new double[19];
            int[] freqInChannel = new int[19];
            int i;
            int[] k1 = new int[19];
            double[] CT = new double[19];

            double[] REDD = new double[9];

            int major = 0;
            int minor = 0;

            dllVersion(ref major, ref minor);
            initWithDate();
            if (Globals.needPrint != 0) Console.Write("IXRETEC-NL2 console v1.1 - dll v major={0:D}, minor ={1:D}\r\n", major, minor); 

            // REDD here is only a copy of ACIN, which must hold at least nine entries.
            for (i = 0; i < 9; i++)
            {
                REDD[i] = ACIN[i];
            }



            compSpeed = 0;
            CalType = SPL;
            option = 1;
            mic = 1;
            StimType = 0;
            ear = 2;
            BWC = 12;
            MPO = 52;
            bandwidth = 1;
            selection = 0;
            haType = 2;

            for (i = 0; i < 19; i++) WDRCnum[i] = 1;

            // Only compression speed is forced, to 0; age, gender, experience and tonal settings
            // stay as previously set.
            SetCompSpeed(compSpeed);

            Globals.CrossOverFrequencies_NL2(CF, BWC, REDD, REDD, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(CT, bandwidth, selection, MPO, haType, StimType, mic, WDRCnum);



                // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            Globals.RealEarInsertionGain_NL2(insGain, REDD, REDD, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                StimType, //int Direction,
                mic, //int MicLoc,
                REDD, //double *ACIN_other,
                option); //int leftright)
            // As in doUnitTestByExample, a null OUTPUT skips the copy instead of throwing.
            for (i = 0; i < 19; i++)
            {
                if (OUTPUT != null)
                    OUTPUT[i] = insGain[i];
            }

        }

        /// <summary>
        /// Computes two-ear gain. It gathers six of the nine levels per ear and fills default
        /// profile values only where Globals holds a negative one. It then converts the levels with
        /// Convert5 option 2 and runs the gain chain for the right ear and then the left.
        /// </summary>
        internal void calculateGain(int SPL, double[] ACINL, double[] OUTPUTL, double[] ACINR, double[] OUTPUTR)
        {
            int ear, CalType, BWC, MPO, option, bandwidth, selection;


            int[] WDRCnum = new int[19];

            double[] insGainL = new double[19];
            double[] insGainR = new double[19];

            double[] CF = new double[19];
            int[] freqInChannel = new int[19];
            int i;
            int[] k1 = new int[13];
            double[] CT = new double[19];

            double[] REDD = new double[9];
            double[] ACIN = new double[9];
            double[] THR = new double[9];
            EarData ed = new EarData();

            int major = 0, minor = 0;

            dllVersion(ref major, ref minor);

            initWithDate();

            if(Globals.needPrint != 0) Console.Write("IXRETEC-NL2 console v1.1 - dll v major={0:D}, minor ={1:D}\r\n", major, minor); 


            // Indices 0, 3 and 8 stay 999 for both ears, and THR stays all 999, whatever the
            // caller passes. The ACINL and ACINR arrays are read only at 1, 2, 4, 5, 6 and 7. REDD
            // here holds the left-ear levels and ACIN the right-ear levels.
            for (i = 0; i < 9; i++)
            {
                REDD[i] = ACIN[i] = THR[i] = 999;
            }
            REDD[1] = ACINL[1];
            ACIN[1] = ACINR[1];
            REDD[2] = ACINL[2];
            ACIN[2] = ACINR[2];
            REDD[4] = ACINL[4];
            ACIN[4] = ACINR[4];
            REDD[5] = ACINL[5];
            ACIN[5] = ACINR[5];
            REDD[6] = ACINL[6];
            ACIN[6] = ACINR[6];
            REDD[7] = ACINL[7];
            ACIN[7] = ACINR[7];
            CalType = SPL;
            option = 1;
            ear = 2;
            BWC = 12;
            MPO = 52;
            bandwidth = 1;
            selection = 0;
            ed.haType = 2;
            ed.tubing = 2;
            ed.venting = 1;
            ed.useRECDh = 0;
            ed.fittingDepth = 2;
            ed.earpiece_RECDt = 0;
            ed.refcoupler_RECDt = 0;
            ed.useRECDt = 0;
            ed.useREDD = 0;

            ed.option = 2;
            ed.direction = 0;
            ed.mic = 1;

            for (i = 0; i < 19; i++)
            {
                WDRCnum[i] = 1;
            }
            int dob = 19900101;
            int adultchild = 0;
            int gender = 1;
            int tonal = 0;
            int experience = 1;
            int compSpeed = 0;
            // Each default applies only when the mirrored value is negative, so values set earlier
            // through the Set methods survive. SetAdultChild also runs when only the date of birth
            // is negative, and that call replaces both values.
            if (Globals.m_experience <0) SetExperience(experience);
            if (Globals.m_adultChild <0 || Globals.m_dateOfBirth <0) SetAdultChild(adultchild, dob);
            if (Globals.m_compSpeed <0) SetCompSpeed(compSpeed);
            if (Globals.m_tonal <0) SetTonalLanguage(tonal);
            if (Globals.m_gender <0) SetGender(gender);

            // Convert5 returns 999 for the 999 entries without any lookups, so indices 0, 3 and 8
            // stay 999 after conversion.
            for (i = 0; i < 9; i++)
            {
                REDD[i] = Convert5(REDD[i], i, Globals.m_dateOfBirth, ed);
                ACIN[i] = Convert5(ACIN[i], i, Globals.m_dateOfBirth, ed);
            }



            Globals.CrossOverFrequencies_NL2(CF, BWC, ACIN, THR, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(CT, bandwidth, selection, MPO, ed.haType, ed.direction, ed.mic, WDRCnum);



            // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            // insGainR is computed from ACIN, which holds the right-ear data, with REDD (left)
            // passed as the other ear, after the crossover frequencies just above were computed
            // from ACIN.
            Globals.RealEarInsertionGain_NL2(insGainR, ACIN, THR, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                ed.direction, //int Direction,
                ed.mic, //int MicLoc,
                REDD, //double *ACIN_other,
                option); //int leftright)

            // Left-ear pass: CF is recomputed from REDD, the left levels, and the gain then takes
            // ACIN, the right levels, as the other ear.
            Globals.CrossOverFrequencies_NL2(CF, BWC, REDD, THR, freqInChannel);

            Globals.setBWC(BWC, CF);
            Globals.CompressionThreshold_NL2(CT, bandwidth, selection, MPO, ed.haType, ed.direction, ed.mic, WDRCnum);

            // insertion gain
            Globals.CenterFrequencies(k1, CF, BWC);
            Globals.RealEarInsertionGain_NL2(insGainL, REDD, THR, //double *insGain, double *AcIn, double *THR,
                CalType, //int CalibSPL,
                ear, //int MICKEY,
                BWC, //int numCenterFreq,
                ed.direction, //int Direction,
                ed.mic, //int MicLoc,
                ACIN, //double *ACIN_other,
                option); //int leftright)

            // The caller's OUTPUTL and OUTPUTR must each hold 19 entries; unlike the single-ear
            // methods, there is no null test here.
            for (i = 0; i < 19; i++)
            {
                OUTPUTL[i] = insGainL[i];
                OUTPUTR[i] = insGainR[i];
            }
        }


        internal int dllVersion(ref int major, ref int minor)
        {
            return Globals.dllVersion(ref major, ref minor);
        }
        internal int GetLoadError()
        {
            return Globals.GetLoadError();
        }
        /// <summary>
        /// needPrint is kept here as well because the banner lines in this class test it directly.
        /// </summary>
        internal int EnablePrintf(int flag)
        {
            Globals.needPrint = flag;
            return Globals.EnablePrintf(flag);
        }

        /// <summary>
        /// Each Set method forwards to the library and then mirrors the value into a Globals.m_
        /// field. The Get methods and the default tests in the two-ear calculateGain read only that
        /// mirror.
        /// </summary>
        internal void SetExperience(int experience)
        {
            Globals.SetExperience(experience);
            Globals.m_experience = experience;
        }
        internal int GetExperience()
        {
            return Globals.m_experience;
        }
        internal void SetAdultChild(int adultChild, int dateOfBirth)
        {
            Globals.SetAdultChild(adultChild, dateOfBirth);
            Globals.m_adultChild = adultChild;
            Globals.m_dateOfBirth = dateOfBirth;
        }
        /// <summary>
        /// Returns both mirrored values through the ref parameters.
        /// </summary>
        internal void GetAdultChild(ref int adultChild, ref int dateOfBirth)
        {
            adultChild = Globals.m_adultChild;
            dateOfBirth = Globals.m_dateOfBirth;
        }
        internal void SetCompSpeed(int compSpeed)
        {
            Globals.SetCompSpeed(compSpeed);
            Globals.m_compSpeed = compSpeed;
        }
        internal int GetCompSpeed()
        {
            return Globals.m_compSpeed;
        }
        internal void SetTonalLanguage(int tonal)
        {
            Globals.SetTonalLanguage(tonal);
            Globals.m_tonal = tonal;
        }
        internal int GetTonalLanguage()
        {
            return Globals.m_tonal;
        }
        internal void SetGender(int gender)
        {
            Globals.SetGender(gender);
            Globals.m_gender = gender;
        }
        internal int GetGender()
        {
            return Globals.m_gender;
        }

        /// <summary>
        /// Converts one level at index i using correction tables fetched from Globals for the given
        /// date of birth and EarData settings. ed.option picks which correction applies.
        /// </summary>
        internal double Convert5(double input, int i, int dob, EarData ed)
        {

            double ret = 0.0;
            // Inputs from 998 to 1000 inclusive come back as exactly 999 and skip every library
            // lookup.
            if ((input >= 998.0) && (input <= 1000.0))
            {
                ret = 999;
            }
            else
            {
                int ck;
                double[] dVrecdTo0t = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] REDD = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] zeroM = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] RECDt = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] dV = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] dM = new double[9] { 0, 0, 0, 0, 0, 0, 0, 0, 0 };
                double[] retTheGain = new double[19];

                double[] zeroF = new double[19];
                double[] retAcIn = new double[19];
                int j;

                for (ck = 0; ck < 9; ck++)
                {
                    REDD[ck] = zeroM[ck] = RECDt[ck] = dV[ck] = dM[ck] = dVrecdTo0t[ck] = 0;
                }

                for (ck = 0; ck < 19; ck++)
                {
                    zeroF[ck] = retTheGain[ck] = retAcIn[ck] = 0;
                }

                // The first RECDt uses the caller's settings and dob. The second uses fixed values
                // (no individual RECDt, tubing 2, venting 1, a fixed date), so the difference
                // between the two tables can be applied below.
                Globals.GetRECDt_indiv9_NL2(RECDt, ed.useRECDt, dob, ed.haType, ed.tubing, ed.venting, ed.earpiece_RECDt, ed.refcoupler_RECDt, ed.fittingDepth);
                Globals.GetRECDt_indiv9_NL2(dVrecdTo0t, 0, 99990101, ed.haType, 2, 1, ed.earpiece_RECDt, ed.refcoupler_RECDt, ed.fittingDepth);
                Globals.GetREDDindiv9(REDD, 0);
                // zeroM starts as the flag-1 table and is replaced just below when useREDD is 0.
                Globals.GetREDDindiv9(zeroM, 1);
                if (ed.useREDD == 0)
                {
                    // With useREDD at 0, options 2 and 6 reduce to input + RECDt[i] -
                    // dVrecdTo0t[i], because the REDD terms cancel. For example, input 50, RECDt 8
                    // and dVrecdTo0t 5 give 53.
                    for (j = 0; j < 9; j++) zeroM[j] = REDD[j] + RECDt[j] - dVrecdTo0t[j];
                }
                Globals.GetREURindiv9(dV, 0, 19700101, ed.direction, ed.mic);
                Globals.GetREURindiv9(dM, 1, dob, ed.direction, ed.mic);
                // Fills zeroF with 19 values, which only option 5 reads.
                Globals.ReturnValues_NL2(zeroF, retTheGain, retAcIn);

                // Any option outside 1 to 8 leaves ret at 0.0. Options 2 to 7 index nine-entry
                // tables, so i must be 0 to 8 for them.
                switch (ed.option)
                {
                    case 1:
                        ret = input;
                        break;
                    case 2:
                        // A NaN zeroM[i] would make the sum NaN, so in that case only REDD[i] is
                        // subtracted.
                        if(double.IsNaN(zeroM[i]))   
                        {
                            ret = input - REDD[i];
                        }
                        else ret = input + zeroM[i] - REDD[i];
                        break;
                    case 3:
                        ret = input + dM[i] - dV[i];
                        break;
                    case 4:
                        ret = input - REDD[i];
                        break;
                    case 5:
                        // Picks nine of the 19 zeroF values, at indices 3, 6, 9, 11, 12, 14, 15,
                        // 17 and 18, so retCF lines up with the nine levels.
                        double[] retCF = new double[9];
                        retCF[0] = zeroF[3];
                        retCF[1] = zeroF[6];
                        retCF[2] = zeroF[9];
                        retCF[3] = zeroF[11];
                        retCF[4] = zeroF[12];
                        retCF[5] = zeroF[14];
                        retCF[6] = zeroF[15];
                        retCF[7] = zeroF[17];
                        retCF[8] = zeroF[18];
                        ret = input + dM[i] - retCF[i] - dV[i];
                        break;
                    case 6:
                        ret = input + zeroM[i] - REDD[i];
                        break;
                    case 7:
                        ret = input - REDD[i];
                        break;
                    case 8:
                        // Applies fixed per-index offsets. Index 1 subtracts 10, index 2 subtracts
                        // 5, index 4 is unchanged, index 6 adds 5, and the rest return 999; input
                        // 40 at index 1 gives 30. An i above 8 leaves ret at 0.0.
                        switch (i)
                        {
                            case 0:
                                ret = 999;
                                break;
                            case 1:
                                ret = input - 10.0;
                                break;
                            case 2:
                                ret = input - 5.0;
                                break;
                            case 3:
                                ret = 999;
                                break;
                            case 4:
                                ret = input;
                                break;
                            case 5:
                                ret = 999;
                                break;
                            case 6:
                                ret = input + 5.0;
                                break;
                            case 7:
                                ret = 999;
                                break;
                            case 8:
                                ret = 999;
                                break;
                        }
                        break;
                }
            }

            return ret;
        }

    }
}
