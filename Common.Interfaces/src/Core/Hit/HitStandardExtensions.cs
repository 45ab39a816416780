/*
 * Converts a test standard value to its printable designation. Any value without a listed case
 * returns null, so callers must handle null.
 */
namespace Common.Interfaces.Core.Hit
{
    public static class HitStandardExtensions
    {
        public static string ToStandardString(this HitStandard standard)
        {
            switch (standard)
            {
                case HitStandard.ANSI: return "ANSI S3.22";
                case HitStandard.IEC: return "IEC 60118-7";
                case HitStandard.BIS: return "IS  16127 : 2013, IS 10775 : 1984";
            }
            return null;
        }
    }
}
