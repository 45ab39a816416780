/*
 * Builds the point list for one occlusion-effect curve from OcclusionCurveData, and rebuilds it
 * whenever the REUR or REOR points of that data change. The constructor gives the base class the
 * curve kind, which is Gain for the occlusion effect and Output for the open and occluded
 * responses. It also gives the points from GetPoints, which is static because it has to run before
 * any field is set. The change handler calls GetPoints again with the stored data and type and
 * assigns the result to RemDataPoints. With null data there are no points and no subscription, and
 * Dispose detaches from the data and drops it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Data.Rem.OcclusionEffect;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Curve of one occlusion-effect kind: the open (REUR) or occluded (REOR) response as measured
    /// output, or the occlusion effect as REOR minus REUR at the frequencies both hold.
    /// </summary>
    public class OeCurveProcessor : RemCurveProcessor
    {
        private OcclusionCurveData m_occlusionCurveData;
        private readonly OeCurveType m_oeCurveType;

        public OeCurveProcessor(OcclusionCurveData occlusionCurveData, OeCurveType oeCurveType,
            InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0)
            : base(interpolate, smoothIndex, oeCurveType == OeCurveType.OcclusionEffect ? RemCurveType.Gain : RemCurveType.Output,
                GetPoints(occlusionCurveData, oeCurveType))
        {
            m_occlusionCurveData = occlusionCurveData;
            m_oeCurveType = oeCurveType;
            if (m_occlusionCurveData != null)
                m_occlusionCurveData.PropertyChanged += OnOcclusionCurveDataPropertyChanged;
        }

        public OeCurveType OeCurveType => m_oeCurveType;

        /// <summary>
        /// Example: REUR at 500 Hz outputs 60 and REOR at 500 Hz outputs 75, giving ProbePoint(500,
        /// 60, 75), that is input 60, output 75 and an occlusion effect of 15.
        /// </summary>
        private static ProbePoint[] GetPoints(OcclusionCurveData data, OeCurveType type)
        {
            if (data == null)
                return null;
            switch (type)
            {
                case OeCurveType.Open:
                    return data.ReurPoints;
                case OeCurveType.Occluded:
                    return data.ReorPoints;
                case OeCurveType.OcclusionEffect:
                    // If either response is missing, the occlusion effect has no points at all,
                    // rather than some partial curve.
                    if (data.ReurPoints == null || data.ReorPoints == null)
                        return null;
                    // The open output goes to the input, so the point's gain is REOR - REUR.
                    var open = new Dictionary<int, double>();
                    // If REUR holds a frequency twice, the later entry overwrites the earlier one
                    // in the lookup.
                    foreach (var p in data.ReurPoints)
                        open[p.Frequency] = p.Output;
                    // The result keeps the REOR order, and it drops any REOR frequency that has no
                    // REUR value.
                    return data.ReorPoints.Where(p => open.ContainsKey(p.Frequency))
                        .Select(p => new ProbePoint(p.Frequency, open[p.Frequency], p.Output)).ToArray();
                // A curve type that is not handled gives null, so the curve has no points.
                default:
                    return null;
            }
        }

        private void OnOcclusionCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the two point arrays affect this curve, so every other property change is
            // ignored.
            switch (args.PropertyName)
            {
                case nameof(OcclusionCurveData.ReurPoints):
                case nameof(OcclusionCurveData.ReorPoints):
                    RemDataPoints = GetPoints(m_occlusionCurveData, m_oeCurveType);
                    break;
            }
        }

        public override void Dispose()
        {
            if (m_occlusionCurveData != null)
            {
                m_occlusionCurveData.PropertyChanged -= OnOcclusionCurveDataPropertyChanged;
                // After the field is cleared, a late call to GetPoints with it would return null
                // instead of reading disposed data.
                m_occlusionCurveData = null;
            }
            base.Dispose();
        }
    }
}
