using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Common
{
    /// <summary>
    /// Curve processor over probe points: X is the point frequency, Y is chosen by the derived
    /// class. Base points, when given, are added as a gain at each frequency.
    /// </summary>
    public abstract class CurveProcessor : BaseCurveProcessor
    {
        protected CurveProcessor(InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
            : base(interpolate, smoothIndex)
        {
        }

        protected abstract ProbePoint[] DataPoints { get; set; }

        protected virtual ProbePoint[] BasePoints { get; set; }

        protected override int GetLength() => DataPoints?.Length ?? 0;

        protected override double GetX(int index) => DataPoints[index].Frequency;

        protected override int GetBaseLength() => BasePoints?.Length ?? 0;

        protected override double GetBaseX(int index) => BasePoints[index].Frequency;

        protected override double GetBaseY(int index) => BasePoints[index].Gain;
    }
}
