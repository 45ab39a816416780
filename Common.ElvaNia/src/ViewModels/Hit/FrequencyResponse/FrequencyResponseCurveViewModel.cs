using Common.Data.Hit.FrequencyResponse;
using Common.Interfaces.Enums;
using Common.Localization.Properties;

namespace Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse
{
    /// <summary>
    /// Frequency response curve: the probe curve of the frequency response test, whose description
    /// adds the measured frequency range when both of its ends are known.
    /// </summary>
    public class FrequencyResponseCurveViewModel : FrequencyCurveViewModel
    {
        private readonly FrequencyResponseCurveData m_frequencyResponseCurveData;

        public FrequencyResponseCurveViewModel(FrequencyResponseCurveData curveData, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(curveData, TestId.FrequencyResponse, curveType, earside, interpolate, smoothIndex)
        {
            m_frequencyResponseCurveData = curveData;
        }

        public FrequencyResponseCurveData FrequencyResponseCurveData => m_frequencyResponseCurveData;

        public override string Description
        {
            get
            {
                var description = base.Description;
                if (m_frequencyResponseCurveData.MinFrequency is int min && m_frequencyResponseCurveData.MaxFrequency is int max)
                    description += $", {Resources.FrequencyRange}:\u2009{min}-{max}\u2009{Resources.Hertz}";
                return description;
            }
        }
    }
}
