using System.Runtime.InteropServices;

namespace Common.TargetCalculator
{
    /// <summary>
    /// P/Invoke declarations for the native NAL-NL2 prescription library; every call resolves
    /// NAL-NL2.dll at first use, so the DLL must sit on the probing path with the process bitness
    /// it was built for.
    /// </summary>
    public class NalNl2Imports
    {

        /// <summary>
        /// Passed as an int where a target selector is taken, so member order fixes the value sent:
        /// REIG=0, REAG=1, TWOCCGAIN=2, EARSIMULGAIN=3. Reordering changes what the library
        /// computes.
        /// </summary>
        public enum TARGET_TYPE
        {
            REIG,
            REAG,
            TWOCCGAIN,
            EARSIMULGAIN
        }

        /// <summary>
        /// Array lengths the native side expects: 9 for the band set of the "9" variants, 19 for
        /// the 0-10 kHz band set. The DLL writes into caller-owned arrays, so each must be
        /// allocated at least this long or native code overruns it.
        /// </summary>
        public const int DATA_SIZE_SHORT = 9;
        public const int DATA_SIZE_LONG = 19;
        /// <summary>
        /// Sentinel the caller uses for a missing value in band arrays, kept distinct from any real
        /// dB figure such as 0.
        /// </summary>
        public const int NO_VALUE = 999;

        /// <summary>
        /// Coupler selectors passed as the coupler argument of the RECD calls.
        /// </summary>
        public const int COUPLER_HA1 = 1;
        public const int COUPLER_HA2 = 2;
        /// <summary>
        /// Selects the kind of maximum output returned by getMPO_NL2.
        /// </summary>
        public const int MPOTYPE_RESR = 0;
        public const int MPOTYPE_SSPL = 1;



        /// <summary>
        /// Arrays marshal as pointers to their first element and are filled in place; the int
        /// result is the library's status code.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetREDDindiv(double[] redd, int defValues);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int setBWC(int channels, double[] crossOver);

        /// <summary>
        /// /This method sets individual RECD. redd at f=0 Hz not needed
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int SetRECDindiv(double[] recd);

        /// <summary>
        /// This method creates the default REDDs of 9 REDDs. Band 1 is computed.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetREDDindiv9(double[] redd, int defValues);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic);

        /// <summary>
        /// This method creates the default REURs of 9 bands. Input is tested. 
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetREURindiv9(double[] reur, int defValues, int dateOfBirth, int direction, int mic);

        /// <summary>
        /// The Set* calls store individual ear acoustics inside the library; set them before
        /// computing targets so the gain calls use them.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int SetREDDindiv(double[] redd, int defValues);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int SetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int SetRECDt_indiv_NL2(double[] RECDt);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetRECDt_indiv9_NL2(double[] recdT, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth);

        //Compute RECDs for 19 bands 0 -10 kHz for a given DOB
        //INPUT: dateOfBirth - taken care of with default values of gender, experience etc
        //dateOfBirth = 0: adult, dateOfBirth=5: 5 yr old, dateOfBirth=1: BabyBoomer, dateOfBirth=9: 9 month old etc
        //dateOfBirth=10: senior, dateOfBirth=-1: experienced adult
        //dateOfBirth=-2: first time adult, dateOfBirth=-3: experienced 5 yr old, dateOfBirth=-4: first time 5 yr old, dateOfBirth=-5: first time 3 yr old
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetRECDt_indiv_NL2(double[] recdT, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int earpiece, int coupler, int fittingDepth);

        //Compute headphone RECDs for 19 bands 0 -10 kHz for a given DOB
        //INPUT: dateOfBirth - taken care of with default values of gender, experience etc
        //dateOfBirth = 0: adult, dateOfBirth=5: 5 yr old, dateOfBirth=1: BabyBoomer, dateOfBirth=9: 9 month old etc
        //dateOfBirth=10: senior, dateOfBirth=-1: experienced adult
        //dateOfBirth=-2: first time adult, dateOfBirth=-3: experienced 5 yr old, dateOfBirth=-4: first time 5 yr old, dateOfBirth=-5: first time 3 yr old
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int GetRECDh_indiv_NL2(double[] recdH, int recdMeasType, int dateOfBirth, int aidType, int tubing, int vent, int coupler, int fittingDepth);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int SetRECDh_indiv_NL2(double[] recdH);

        //Compute REIR gain
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int RealEarInsertionGain_NL2(double[] reir, double[] ac, double[] bc, double l, int limiting, int channels, int direction, int mic, double[] acOther, int noOfAids);

        //Compute REAG gain
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int RealEarAidedGain_NL2(double[] reag, double[] ac, double[] bc, double l, int limiting, int channels, int direction, int mic, double[] acOther, int noOfAids);

        //Compute TCC coupler gain
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int TccCouplerGain_NL2(double[] TccCG, double[] ac, double[] bc, double l, int limiting, int channels, int direction, int mic, int target, int aidType, double[] acOther, int noOfAids, int tubing, int vent, int RECDmeasType, int[] lineType);

        /// <summary>
        /// calcCh is an int array, so it marshals as a pointer the library can write through.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int CompressionThreshold_NL2(double[] ct, int bandWidth, int selection, int wbct, int aidType, int direction, int mic, int[] calcCh);

        /// <summary>
        /// Patient settings are held as native state and persist across calls; set them before
        /// computing targets.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern void SetAdultChild(int adultChild, int dateOfBirth);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern void SetExperience(int experience);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern void SetCompSpeed(int compSpeed);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern void SetTonalLanguage(int tonal);

        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern void SetGender(int gender);

        /// <summary>
        /// Fills MPO for the given thresholds and mpoType, one of the MPOTYPE_ constants.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int getMPO_NL2(double[] MPO, int mpoType, double[] AC, double[] BC, int channels, int limiting);

        /// <summary>
        /// Fills the four speech arrays in one call from the same threshold inputs as the gain
        /// calls.
        /// </summary>
        [DllImport(@"NAL-NL2.dll", CharSet = CharSet.Ansi)]
        public static extern int Speech_o_Gram_NL2(double[] speechRms, double[] speechMax, double[] speechMin, double[] speechThresh, double[] ac, double[] bc, double l, int limiting, int channels, int direction, int mic, double[] acOther, int noOfAids);

    }
}
