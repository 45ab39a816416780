using System.Collections.Generic;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Lsm
{
    /// <summary>
    /// Live speech map curve: the measured output levels, taken back by the real-ear to dial
    /// difference (REDD) when one is set, as the range curves over it are.
    /// </summary>
    public class LsmCurveProcessor : RemCurveProcessor
    {
        private IList<GainPoint> m_redd;

        public LsmCurveProcessor(InterpolationMethod interpolate = InterpolationMethod.Spline, int smoothIndex = 0, ProbePoint[] dataPoints = null)
            : base(interpolate, smoothIndex, RemCurveType.Output, dataPoints)
        {
        }

        public IList<GainPoint> Redd
        {
            get => m_redd;
            set
            {
                if (SetProperty(value, ref m_redd))
                {
                    CalculateBaseGain();
                    CalculateY();
                }
            }
        }

        protected override int GetBaseLength() => m_redd?.Count ?? 0;

        protected override double GetBaseX(int index) => m_redd[index].Frequency;

        protected override double GetBaseY(int index) => -m_redd[index].Gain;

        public override void Dispose()
        {
            m_redd = null;
            base.Dispose();
        }
    }
}
