using System.Collections.Generic;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse
{
    /// <summary>
    /// Probe curve over frequency of one HIT test. Its description names the test and, once HFA
    /// frequencies are given, the HFA average of the plotted value. A curve without a colour takes
    /// the colour of its ear.
    /// </summary>
    public class FrequencyCurveViewModel : HitCurveViewModel
    {
        private readonly TestId m_testId;
        private IEnumerable<int> m_hfaFrequencies;

        public FrequencyCurveViewModel(HitProbeCurveData hitCurveData, TestId testId, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(hitCurveData, curveType, earside, interpolate, smoothIndex)
        {
            m_testId = testId;
            m_color ??= earside.GetLineColor();
        }

        public TestId TestId => m_testId;

        /// <summary>
        /// The frequencies the HFA average is taken over; null leaves it out of the description.
        /// </summary>
        public IEnumerable<int> HfaFrequencies
        {
            get => m_hfaFrequencies;
            set
            {
                m_hfaFrequencies = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Hfa));
                OnPropertyChanged(nameof(Description));
            }
        }

        public double? Hfa => CalculateHfa(HitProbeCurveData, CurveType, m_hfaFrequencies);

        public override string Description
        {
            get
            {
                var description = m_testId.Convert();
                if (Hfa is double hfa)
                    description += $", {Resources.HFA}:\u2009{hfa:F0}\u2009{Resources.dB}";
                return description;
            }
        }
    }
}
