/*
 * Wraps one set of hearing-instrument probe data as a drawable curve whose X and Y arrays come
 * from a HitCurveProcessor that it owns. The public constructor builds a processor for the given
 * curve type, and the protected one takes a ready-made processor. Curve type, smoothing and
 * interpolation are read and written straight through to the processor. The processor's change
 * notifications for those settings and for X and Y are raised again on this view model, so
 * bindings to the curve see them. Dispose unhooks the processor and disposes it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    /// <summary>
    /// Curve of hearing-instrument probe data, drawn through a curve processor that smooths or
    /// interpolates the points. The curve type picks which probe value is plotted.
    /// </summary>
    public class HitCurveViewModel : BaseHitCurveViewModel
    {
        private readonly HitProbeCurveData m_hitProbeCurveData;
        private HitCurveProcessor m_curveProcessor;

        public HitCurveViewModel(HitProbeCurveData hitCurveData, HitCurveType curveType, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Linear, int smoothIndex = 0)
            : this(hitCurveData, earside, new HitCurveProcessor(hitCurveData, curveType, interpolate, smoothIndex))
        {
        }

        /// <summary>
        /// For curves whose processor lays out X itself (e.g. input-output curves).
        /// </summary>
        protected HitCurveViewModel(HitProbeCurveData hitCurveData, Earside earside, HitCurveProcessor curveProcessor)
            : base(earside)
        {
            m_hitProbeCurveData = hitCurveData;
            m_curveProcessor = curveProcessor;
            // The handler is attached before the first Calculate, so any change that this
            // calculation raises is already forwarded.
            m_curveProcessor.PropertyChanged += OnCurveProcessorPropertyChanged;
            // A colour stored with the data wins. Otherwise m_color keeps what the base set, and
            // the subclasses then fill it with the ear's colour through ??=.
            if (m_hitProbeCurveData?.Color != null)
                m_color = m_hitProbeCurveData.Color;
            m_curveProcessor.Calculate();
        }

        /// <summary>
        /// Mean of the curve-type values at the HFA frequencies, or null without data.
        /// </summary>
        public static double? CalculateHfa(HitProbeCurveData data, HitCurveType curveType, IEnumerable<int> hfaFrequencies)
        {
            // Null data gives null. The curve type is first mapped to the probe value it reads,
            // and the data averages that value.
            return data?.CalculateHfa(hfaFrequencies, curveType.ProbePointType());
        }

        public override IHitCurveData HitCurveData => m_hitProbeCurveData;

        public HitProbeCurveData HitProbeCurveData => m_hitProbeCurveData;

        public HitCurveType CurveType
        {
            get => m_curveProcessor.CurveType;
            set => m_curveProcessor.CurveType = value;
        }

        public override int SmoothIndex
        {
            get => m_curveProcessor.SmoothIndex;
            set => m_curveProcessor.SmoothIndex = value;
        }

        public override InterpolationMethod Interpolation
        {
            get => m_curveProcessor.Interpolation;
            set => m_curveProcessor.Interpolation = value;
        }

        /// <summary>
        /// Both X and Y read null after Dispose, because the processor field is cleared there.
        /// </summary>
        public override double[] X => m_curveProcessor?.X;

        public override double[] Y => m_curveProcessor?.Y;

        /// <summary>
        /// Drops the curve's points.
        /// </summary>
        public override void Clear()
        {
            // The processor of this curve listens for the Points change on the same data object
            // and recalculates when it comes.
            if (m_hitProbeCurveData != null)
                m_hitProbeCurveData.Points = null;
        }

        private void OnCurveProcessorPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only these five names are passed on; any other processor notification stops here.
            switch (args.PropertyName)
            {
                case nameof(HitCurveProcessor.X):
                case nameof(HitCurveProcessor.Y):
                case nameof(HitCurveProcessor.CurveType):
                case nameof(HitCurveProcessor.SmoothIndex):
                case nameof(HitCurveProcessor.Interpolation):
                    OnPropertyChanged(args.PropertyName);
                    break;
            }
        }

        public override void Dispose()
        {
            // The null check makes a second Dispose skip the processor part, but base.Dispose
            // still runs each time.
            if (m_curveProcessor != null)
            {
                m_curveProcessor.PropertyChanged -= OnCurveProcessorPropertyChanged;
                m_curveProcessor.Dispose();
                m_curveProcessor = null;
            }
            base.Dispose();
        }
    }
}
