/*
 * Plain data holder for compressor settings: attack and release times as integers, and ratio,
 * threshold and gain as doubles.
 */
namespace Common.Interfaces.Core.Common
{
    public class CompressorData
    {
        public int        AttackTime  { get; set; }

        public int        ReleaseTime { get; set; }

        public double     Ratio       { get; set; }

        public double     Threshold   { get; set; }

        public double     Gain        { get; set; }
    }
}
