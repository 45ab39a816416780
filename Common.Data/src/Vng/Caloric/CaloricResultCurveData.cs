/*
 * Extends the caloric curve with a Clear override that runs the base reset first and then
 * ClearSaccade.
 */
using System.Runtime.CompilerServices;
using Common.Interfaces;
using Common.Interfaces.Enums;

namespace Common.Data.Vng.Caloric
{
    /// <summary>
    /// Caloric result curve; clearing it also drops its saccade statistics.
    /// </summary>
    public class CaloricResultCurveData : CaloricCurveData, IVngCurveData, IVngStatCurveData
    {
        /// <summary>
        /// All three arguments, including empty, pass unchanged to the base constructor.
        /// </summary>
        public CaloricResultCurveData( Earside earside, CaloricType caloricType, bool empty = false)
            : base( earside, caloricType, empty )
        {
        }

        public CaloricResultCurveData()
        {
        }

        public override void Clear()
        {
            base.Clear();
            // Runs after base.Clear, so the saccade reset always comes last.
            ClearSaccade();
        }
    }
}
