using Common.Data.Hit.InputOutput;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Hit.InputOutput
{
    /// <summary>
    /// Input/output curve at one frequency: output level over input level, interpolated (cubic)
    /// when the method asks for it. A curve without a colour takes the colour of its ear.
    /// </summary>
    public class InputOutputCurveViewModel : HitCurveViewModel
    {
        private readonly InputOutputCurveData m_inputOutputCurveData;

        public InputOutputCurveViewModel(InputOutputCurveData curveData, Earside earside, InterpolationMethod interpolate = InterpolationMethod.Linear)
            : base(curveData, earside, new IoCurveProcessor(curveData, interpolate.CanInterpolate()))
        {
            m_inputOutputCurveData = curveData;
            m_color ??= earside.GetLineColor();
        }

        public InputOutputCurveData InputOutputCurveData => m_inputOutputCurveData;

        public override string Description => $"{TestId.InputOutput.Convert()}, {m_inputOutputCurveData.Frequency}\u2009{Resources.Hertz}";
    }
}
