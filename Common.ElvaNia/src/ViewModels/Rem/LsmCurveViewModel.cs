/*
 * Shows one live speech map curve by feeding either the LTAS or the peak points of an LSM
 * measurement into a curve processor, and keeps that processor in step with the data and the
 * chosen curve type. The constructor builds the processor over the current points, hands it to the
 * base as CurveProcessor, subscribes to the data's PropertyChanged and runs a first Calculate. A
 * change of LsmCurveType, or a Peaks or Ltas change on the data, points the processor's
 * RemDataPoints at the newly selected array. Redd is passed straight through to the processor, and
 * Dispose detaches from the data before the base disposes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Data.Rem.Common;
using Common.Data.Rem.Lsm;
using Common.ElvaNia.Module.ViewModels.Lsm;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// A live speech map curve: the peaks or the long-term average spectrum of an LSM measurement,
    /// as its LSM curve type chooses, in the SPL of the ear (less a REDD, when one is given).
    /// </summary>
    public class LsmCurveViewModel : RemCurveViewModel, ILsmCurveViewModel
    {
        private readonly LsmCurveData m_lsmCurveData;
        private readonly LsmCurveProcessor m_lsmCurveProcessor;
        private LsmCurveType m_lsmCurveType;
        private bool m_isRangeShown;

        public LsmCurveViewModel(LsmCurveData lsmCurveData, LsmCurveType lsmCurveType, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Spline, int smoothIndex = 0)
            : base(earside, lsmCurveType.ToString(), interpolate, smoothIndex)
        {
            m_lsmCurveData = lsmCurveData;
            m_lsmCurveType = lsmCurveType;
            // Points reads m_lsmCurveType, so the curve type must be stored on the line above
            // before this line runs, or the processor would start from the wrong array.
            CurveProcessor = m_lsmCurveProcessor = new LsmCurveProcessor(interpolate, smoothIndex, Points);
            m_lsmCurveData.PropertyChanged += OnLsmCurveDataPropertyChanged;
            m_lsmCurveProcessor.Calculate();
        }

        public override BaseRemCurveData BaseRemCurveData => m_lsmCurveData;

        /// <summary>
        /// Only LsmCurveType.Ltas selects the LTAS points; every other curve type falls through to
        /// the peaks.
        /// </summary>
        private ProbePoint[] Points => m_lsmCurveType == LsmCurveType.Ltas ? m_lsmCurveData.Ltas : m_lsmCurveData.Peaks;

        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                // SetProperty returns false when the value is unchanged, so setting the same type
                // again does not re-point the processor.
                if (SetProperty(value, ref m_lsmCurveType))
                    m_lsmCurveProcessor.RemDataPoints = Points;
            }
        }

        public IList<GainPoint> Redd
        {
            get => m_lsmCurveProcessor.Redd;
            set => m_lsmCurveProcessor.Redd = value;
        }

        /// <summary>The curve data hold no min/max band.</summary>
        public IRemRangeCurveViewModel Range => null;

        public bool IsRangeShown
        {
            get => m_isRangeShown;
            set => SetProperty(value, ref m_isRangeShown);
        }

        private void OnLsmCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Changes to any other property of the LSM data are ignored, because only these two
            // arrays feed the curve.
            if (args.PropertyName == nameof(LsmCurveData.Peaks) || args.PropertyName == nameof(LsmCurveData.Ltas))
                m_lsmCurveProcessor.RemDataPoints = Points;
        }

        public override void Dispose()
        {
            // Without this line, the data's event would keep a reference to this view model and
            // keep calling the handler after disposal.
            m_lsmCurveData.PropertyChanged -= OnLsmCurveDataPropertyChanged;
            base.Dispose();
        }
    }
}
