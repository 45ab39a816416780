using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    /// <summary>
    /// Battery pill sizes; the values may be stored, so they should not be renumbered.
    /// </summary>
    public enum BatteryPillType
    {
        /// <summary>
        /// Zero means no pill detected.
        /// </summary>
        Undefined = 0,
        //conversion to voltage by (V = R * I, where I is measured current and R is given resistance on a pill)
        [Description("5")] Pill_5 = 1, //50 * I
        /// <summary>
        /// Same rule as above: 2 mA gives 0.2.
        /// </summary>
        [Description("10")] Pill_10 = 2, //100 * I
        /// <summary>
        /// Same rule as above: 2 mA gives 0.64.
        /// </summary>
        [Description("312")] Pill_312 = 3, //320 * I
        /// <summary>
        /// Same rule as above: 2 mA gives 1.12.
        /// </summary>
        [Description("13")] Pill_13 = 4, //560 * I
        /// <summary>
        /// Same rule as above: 2 mA gives 4.4.
        /// </summary>
        [Description("675")] Pill_675 = 5, //2200 * I
    }

    /// <summary>
    /// Cell names under the IEC standard; each value matches the pill of the same value in
    /// BatteryPillType.
    /// </summary>
    public enum BatteryPillTypeIEC
    {
        /// <summary>
        /// Zero means no pill detected.
        /// </summary>
        Undefined = 0,
        //conversion to voltage by (V = R * I, where I is measured current and R is given resistance on a pill)
        [Description("PR521")] Pill_PR521 = 1,
        /// <summary>
        /// Member name and Description differ; the Description gives the cell name.
        /// </summary>
        [Description("PR570")] Pill_PR70 = 2,
        /// <summary>
        /// IEC cell name for pill 3.
        /// </summary>
        [Description("PR41")] Pill_PR41 = 3,
        /// <summary>
        /// IEC cell name for pill 4.
        /// </summary>
        [Description("PR48")] Pill_PR48 = 4,
        /// <summary>
        /// IEC cell name for pill 5.
        /// </summary>
        [Description("PR44")] Pill_PR44 = 5,
    }
}
