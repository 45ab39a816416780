/*
 * Declares P/Invoke entry points into a native fitting library, along with integer constants and
 * an enum whose values callers pass through as plain ints. Each extern binds to the export of the
 * same name, returns an int, and writes its results into arrays that the caller allocates. No
 * array length is passed, so buffer sizes are not checked on the managed side.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.PerformanceData;
using System.Runtime.InteropServices;

namespace Common.TargetCalculator
{
    public static class NalNl1Imports
    {
        /// <summary>
        /// Members take the implicit values 0 to 3 in declaration order, so reordering them changes
        /// the integer that a cast produces.
        /// </summary>
        public enum TARGET_TYPE
        {
            REIG,		// 0 real ear insertion gain
            REAG,		// 1 real ear aided gain
            TWOCCGAIN,	// 2 2cc coupler gain
            EARSIMULGAIN// 3 earsimulator gain
        }

        public const int DATA_SIZE_SHORT = 9;
        public const int DATA_SIZE_LONG = 19;
        public const int NO_VALUE = 999;

        public const int COUPLER_HA1 = 1;
        public const int COUPLER_HA2 = 2;

        public const int MPOTYPE_RESR = 0;
        public const int MPOTYPE_SSPL = 1;

        /// <summary>
        /// No CallingConvention is given, so the platform default applies. The entry point is
        /// looked up by method name, and a mismatch surfaces as EntryPointNotFoundException on the
        /// first call.
        /// </summary>
        [DllImport("NALNL1v150.dll")]
        public static extern int setBWC(int channels, double[] crossOver);

        [DllImport("NALNL1v150.dll")]
        public static extern int GetRECDindiv(double[] recd, int measType, int dateOfBirth, int aidType, int tubing, int vent);

        [DllImport("NALNL1v150.dll")]
        public static extern int RealEarInsertionGain(double[] reir, int[] ac, int[] bc, int l, int limiting, int channels,  int direction, int mic, 
		int[] acOther, int noOfAids);

        /// <summary>
        /// The bool parameter is marshaled by default as a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("NALNL1v150.dll")]
        public static extern int RealEarAidedGain(double[] reag, int[] ac, int[] bc, int l, int direction, int mic, int limiting, int channels, 
		int[] acOther, int noOfAids, bool useLevel, int level);

        [DllImport("NALNL1v150.dll")]
        public static extern int TccCouplerGain(double[] tCcCg, int[] ac, int[] bc, int l, int direction, int mic, int limiting, int channels, int target,
		int aidType, int[] aCother, int noOfAids, bool useLevel, int level, int tubing, int vent, int recdMeasType, int[] lineType);

        /// <summary>
        /// Unlike the other methods, this one takes the level as a double rather than an int.
        /// </summary>
        [DllImport("NALNL1v150.dll")]
        public static extern int Speech_o_Gram(double[] speechRms, double[] speechMax, double[] speechMin, double[] speechThresh, 
		int[] ac, int[] bc, double l, int direction, int mic, int[] acOther, int noOfAids);

        [DllImport("NALNL1v150.dll")]
        public static extern int GetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic);

        [DllImport("NALNL1v150.dll")]
        public static extern int getMPO(double[] mpo, int type, int[] ac, int[] bc, int channels, int limiting);

        [DllImport("NALNL1v150.dll")]
        public static extern int SetREURindiv(double[] reur, int defValues, int dateOfBirth, int direction, int mic);

        [DllImport("NALNL1v150.dll")]
        public static extern int SetRECDindiv(double[] recd);

        /// <summary>
        /// GetREDDindiv9 and GetREDDindiv bind to two different exports by name; they are not
        /// overloads of one function.
        /// </summary>
        [DllImport("NALNL1v150.dll")]
        public static extern int GetREDDindiv9(double[] redd, int defValues);
        [DllImport("NALNL1v150.dll")]
        public static extern int SetREDDindiv(double[] redd, int defValues);

        [DllImport("NALNL1v150.dll")]
        public static extern int GetREDDindiv(double[] redd, int defValues);

        [DllImport("NALNL1v150.dll")]
        public static extern int CompressionThreshold(double[] ct, int bandWidth, int selection, int wbct, int aidType, int direction, int mic, bool[] calcCh);

        /// <summary>
        /// Results come back through the int array rather than through a double buffer.
        /// </summary>
        [DllImport("NALNL1v150.dll")]
        public static extern int Discrim(int level, int[] ac, int[] bc, int[] result);
    }
}
