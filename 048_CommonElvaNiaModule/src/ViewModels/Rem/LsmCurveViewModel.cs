using System.Collections.Generic;
using System.ComponentModel;
using Common.Data.Rem.Common;
using Common.Data.Rem.Lsm;
using Common.ElvaNia.Module.ViewModels.Lsm;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Live speech map curve: the peaks or the long-term average (LTAS) of the measured speech,
    /// as the curve type picks, with the min/max range band over it.
    /// </summary>
    public class LsmCurveViewModel : RemCurveViewModel, ILsmCurveViewModel
    {
        private readonly LsmCurveData m_lsmCurveData;
        private readonly LsmCurveProcessor m_lsmCurveProcessor;
        private readonly LsmRangeCurveViewModel m_range;
        private LsmCurveType m_lsmCurveType;
        private bool m_isRangeShown;

        public LsmCurveViewModel(LsmCurveData lsmCurveData, LsmCurveType lsmCurveType, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Spline, int smoothIndex = 0)
            : base(earside, null, interpolate, smoothIndex)
        {
            m_lsmCurveData = lsmCurveData;
            m_lsmCurveType = lsmCurveType;
            m_lsmCurveProcessor = new LsmCurveProcessor(interpolate, smoothIndex, GetPoints(lsmCurveType));
            CurveProcessor = m_lsmCurveProcessor;
            m_range = new LsmRangeCurveViewModel(m_lsmCurveProcessor);
            m_lsmCurveData.PropertyChanged += OnLsmCurveDataPropertyChanged;
            m_lsmCurveProcessor.Calculate();
        }

        public override string Name => EnumLocalizationConverter.Convert(m_lsmCurveType);

        public override BaseRemCurveData BaseRemCurveData => m_lsmCurveData;

        public LsmCurveData LsmCurveData => m_lsmCurveData;

        public override ProbePoint[] DataPoints => GetPoints(m_lsmCurveType);

        public LsmCurveType LsmCurveType
        {
            get => m_lsmCurveType;
            set
            {
                if (!SetProperty(value, ref m_lsmCurveType))
                    return;
                m_lsmCurveProcessor.RemDataPoints = GetPoints(m_lsmCurveType);
                OnPropertyChanged(nameof(Name));
                OnPropertyChanged(nameof(DataPoints));
            }
        }

        /// <summary>
        /// The real-ear to dial difference the levels are taken back by.
        /// </summary>
        public IList<GainPoint> Redd
        {
            get => m_lsmCurveProcessor.Redd;
            set => m_lsmCurveProcessor.Redd = value;
        }

        public IRemRangeCurveViewModel Range => m_range;

        public bool IsRangeShown
        {
            get => m_isRangeShown;
            set => SetProperty(value, ref m_isRangeShown);
        }

        /// <summary>
        /// Falling peaks are peaks too; every other type shows the long-term average.
        /// </summary>
        private ProbePoint[] GetPoints(LsmCurveType lsmCurveType) =>
            lsmCurveType == LsmCurveType.Peaks || lsmCurveType == LsmCurveType.FallingPeaks ? m_lsmCurveData?.Peaks : m_lsmCurveData?.Ltas;

        private void OnLsmCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(LsmCurveData.Peaks):
                case nameof(LsmCurveData.Ltas):
                    m_lsmCurveProcessor.RemDataPoints = GetPoints(m_lsmCurveType);
                    OnPropertyChanged(nameof(DataPoints));
                    break;
            }
        }

        public override void Dispose()
        {
            m_lsmCurveData.PropertyChanged -= OnLsmCurveDataPropertyChanged;
            m_range.Dispose();
            base.Dispose();
        }
    }
}
