/*
 * Maps battery sizes to a fixed impedance value and to a name string. Both switches have a
 * fallback for unlisted values: Impedance returns 0.0 and NoahName returns "Undefined".
 */
namespace Common.Interfaces.Core.Hit
{
    public static class BatteryPillTypeExtensions
    {
        /// <summary>
        /// Sizes 10, 312 and 13 share 6.2. Size 5 has the highest value and 675 the lowest.
        /// </summary>
        public static double Impedance(this BatteryPillType pill)
        {
            switch (pill)
            {
                case BatteryPillType.Pill_5:   return 8.2;
                case BatteryPillType.Pill_10:  return 6.2;
                case BatteryPillType.Pill_312: return 6.2;
                case BatteryPillType.Pill_13:  return 6.2;
                case BatteryPillType.Pill_675: return 3.3;
            }
            return 0.0;
        }

        /// <summary>
        /// Pill_10 maps to "Battery230" and Pill_5 to "User1", so names do not always follow the
        /// size number.
        /// </summary>
        public static string NoahName(this BatteryPillType pill)
        {
            switch (pill)
            {
                case BatteryPillType.Pill_5: return "User1";
                case BatteryPillType.Pill_10: return "Battery230";
                case BatteryPillType.Pill_312: return "Battery312";
                case BatteryPillType.Pill_13: return "Battery13";
                case BatteryPillType.Pill_675: return "Battery675";
                default: break;
            }
            return "Undefined";
        }
    }
}
