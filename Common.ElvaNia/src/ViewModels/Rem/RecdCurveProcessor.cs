using System.ComponentModel;
using System.Linq;
using Common.Data.Rem.Recd;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Curve of one RECD kind: the coupler or the ear response as measured output, or the RECD
    /// itself as ear minus coupler. Follows the data when its points change.
    /// </summary>
    public class RecdCurveProcessor : RemCurveProcessor
    {
        private RecdCurveData m_recdCurveData;
        private readonly RecdCurveType m_recdCurveType;

        public RecdCurveProcessor(RecdCurveData recdCurveData, RecdCurveType recdCurveType,
            InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0)
            : base(interpolate, smoothIndex, IsResponse(recdCurveType) ? RemCurveType.Output : RemCurveType.Gain,
                GetPoints(recdCurveData, recdCurveType))
        {
            m_recdCurveData = recdCurveData;
            m_recdCurveType = recdCurveType;
            if (m_recdCurveData != null)
                m_recdCurveData.PropertyChanged += OnRecdCurveDataPropertyChanged;
        }

        public RecdCurveType RecdCurveType => m_recdCurveType;

        private static bool IsResponse(RecdCurveType type) => type == RecdCurveType.Coupler || type == RecdCurveType.Ear;

        /// <summary>
        /// The RECD kinds take the RECD that CalcRecd gives (a measured one less its coupler, an
        /// edited or predicted one as it is) as output over an input of 0, so their gain is the RECD.
        /// </summary>
        private static ProbePoint[] GetPoints(RecdCurveData data, RecdCurveType type)
        {
            if (data == null)
                return null;
            switch (type)
            {
                case RecdCurveType.Coupler:
                    return data.CouplerPoints;
                case RecdCurveType.Ear:
                    return data.EarPoints;
                default:
                    return data.CalcRecd()?.Select(p => new ProbePoint(p.Frequency, 0, p.Gain)).ToArray();
            }
        }

        private void OnRecdCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(RecdCurveData.CouplerPoints):
                case nameof(RecdCurveData.EarPoints):
                case nameof(RecdCurveData.IsCalculated):
                    RemDataPoints = GetPoints(m_recdCurveData, m_recdCurveType);
                    break;
            }
        }

        public override void Dispose()
        {
            if (m_recdCurveData != null)
            {
                m_recdCurveData.PropertyChanged -= OnRecdCurveDataPropertyChanged;
                m_recdCurveData = null;
            }
            base.Dispose();
        }
    }
}
