/*
 * Shows an occlusion-effect curve. The constructor stores the data and curve type, builds an
 * OeCurveProcessor from them, assigns it to the base CurveProcessor and runs its first
 * calculation. Dispose releases that processor before the base cleanup.
 */
using Common.Data.Rem.Common;
using Common.Data.Rem.OcclusionEffect;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public class OeCurveViewModel : RemCurveViewModel
    {
        private readonly OcclusionCurveData m_occlusionDataCurve;
        private readonly OeCurveType m_oeCurveType;
        private OeCurveProcessor m_oeCurveProcessor;


        public OeCurveViewModel(OcclusionCurveData occCurveData, OeCurveType oeCurveType, Earside earside, InterpolationMethod interpolate = InterpolationMethod.Loglinear, int smoothIndex = 0)
            : base(earside, oeCurveType.ToString(), interpolate, smoothIndex)
        {
            m_occlusionDataCurve = occCurveData;
            m_oeCurveType = oeCurveType;

            // One processor is stored in both the base CurveProcessor and this typed field;
            // Dispose releases it through the field and clears only the field.
            CurveProcessor = m_oeCurveProcessor = new OeCurveProcessor(occCurveData, oeCurveType, interpolate, smoothIndex);

            //-- trigger calculation on creation
            m_oeCurveProcessor.Calculate();
        }


        public OeCurveType OECurveType => m_oeCurveType;

        public override BaseRemCurveData BaseRemCurveData => m_occlusionDataCurve;

        public OcclusionCurveData OcclusionDataCurve => m_occlusionDataCurve;


        public override void Dispose()
        {
            // The null check and null assignment make a second Dispose call skip the processor.
            if (m_oeCurveProcessor != null)
            {
                m_oeCurveProcessor.Dispose();
                m_oeCurveProcessor = null;
            }

            base.Dispose();
        }
    }
}
