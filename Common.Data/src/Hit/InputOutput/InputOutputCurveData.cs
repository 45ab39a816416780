/*
 * Holds input-output probe data, with the measurement frequency kept in the shared conditions.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.JsonConverters;
using Common.Data.Hit.Common;
using Newtonsoft.Json;

namespace Common.Data.Hit.InputOutput
{
    /// <summary>
    /// IO data.
    /// </summary>
    public class InputOutputCurveData : HitProbeCurveData
    {
        #region Public

        /// <summary> Frequency of the measurement. </summary>
        public int Frequency
        {
            // There is no field of its own. A missing frequency in the conditions reads as 0. This
            // assumes Conditions is not null.
            get => this.m_conditions.Frequency ?? default;
            set
            {
                // Setting the same value again raises no change notification.
                if (this.m_conditions.Frequency == value) return;
                this.m_conditions.Frequency = value;
                OnPropertyChanged(nameof(this.Frequency));
            }
        }

        #endregion
    }
}
