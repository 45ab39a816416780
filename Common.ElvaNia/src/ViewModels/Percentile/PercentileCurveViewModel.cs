/*
 * Presents one percentile measurement as a REM curve. Its own PercentileCurveProcessor is
 * installed as the base CurveProcessor. That processor is fed the data's points only for curve
 * kinds that have an LTAS line; for the other kinds its points are set to null. UpdateProcessor
 * runs at construction, on a change of PercentileCurveType and whenever the data raises a Points
 * change, which keeps the processor in step with the current kind and points. ShowLowestPart and
 * IsStabilizing are plain notifying flags. The static GetColor maps a percentile to a shade for
 * drawing the bins.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Common.Data.Rem.Common;
using Common.Data.Rem.Percentile;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Percentile
{
    /// <summary>
    /// Curve of a percentile measurement: the percentile bins of each frequency (drawn by the
    /// percentile curve) and, for the input and output kinds, the LTAS line through the points.
    /// </summary>
    public class PercentileCurveViewModel : RemCurveViewModel
    {
        private readonly PercentileCurveData m_percentileCurveData;
        private PercentileCurveProcessor m_percentileCurveProcessor;
        private PercentileCurveType m_percentileCurveType;
        private bool m_showLowestPart;
        private bool m_isStabilizing;

        public PercentileCurveViewModel(PercentileCurveData percentileCurveData, Earside earside,
            InterpolationMethod interpolate = InterpolationMethod.Cubic, int smoothIndex = 0,
            PercentileCurveType percentileCurveType = PercentileCurveType.Output)
            : base(earside, null, interpolate, smoothIndex)
        {
            // The data is dereferenced two lines below, so a null argument makes the constructor
            // throw.
            m_percentileCurveData = percentileCurveData;
            m_percentileCurveType = percentileCurveType;
            // The same instance is stored both as the base CurveProcessor and in the local field,
            // so base drawing and UpdateProcessor act on one processor.
            CurveProcessor = m_percentileCurveProcessor = new PercentileCurveProcessor(interpolate, smoothIndex);
            m_percentileCurveData.PropertyChanged += OnPercentileCurveDataPropertyChanged;
            UpdateProcessor();
        }

        /// <summary>
        /// Colour of a percentile bin: from light blue at the 0th to dark blue at the 100th
        /// percentile.
        /// </summary>
        public static Color GetColor(int percentile)
        {
            // The percentile is clamped to 0–100 and scaled to a fraction, so −10 counts as 0 and
            // 150 as 100. Each channel then falls linearly. For 50, f is 0.5 and the byte casts
            // truncate 86.5, 127.5 and 184.5 to RGB (86, 127, 184).
            var f = Math.Max(0, Math.Min(100, percentile)) / 100.0;
            return System.Windows.Media.Color.FromRgb((byte)(173 - 173 * f), (byte)(216 - 177 * f), (byte)(230 - 91 * f));
        }

        public PercentileCurveData PercentileCurveData => m_percentileCurveData;

        public override BaseRemCurveData BaseRemCurveData => m_percentileCurveData;

        public PercentileCurveType PercentileCurveType
        {
            get => m_percentileCurveType;
            set
            {
                if (SetProperty(value, ref m_percentileCurveType))
                    UpdateProcessor();
            }
        }

        public bool ShowLowestPart
        {
            get => m_showLowestPart;
            set => SetProperty(value, ref m_showLowestPart);
        }

        public bool IsStabilizing
        {
            get => m_isStabilizing;
            set => SetProperty(value, ref m_isStabilizing);
        }

        /// <summary>
        /// Only the input and output kinds have an LTAS line; for the others the processor gets no
        /// points.
        /// </summary>
        private static bool HasLtas(PercentileCurveType type) =>
            type == PercentileCurveType.Input || type == PercentileCurveType.InputMax ||
            type == PercentileCurveType.Output || type == PercentileCurveType.OutputMax;

        private void UpdateProcessor()
        {
            // The field is null after Dispose, so a type change arriving then does nothing.
            if (m_percentileCurveProcessor == null)
                return;
            if (HasLtas(m_percentileCurveType))
            {
                // The type is handed over only for LTAS kinds; for the other kinds the processor
                // keeps the type it had last.
                m_percentileCurveProcessor.PctCurveType = m_percentileCurveType;
                m_percentileCurveProcessor.Points = m_percentileCurveData.Points;
            }
            else
            {
                // Null points leave the processor with no LTAS line to draw for this kind.
                m_percentileCurveProcessor.Points = null;
            }
        }

        private void OnPercentileCurveDataPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(PercentileCurveData.Points))
                UpdateProcessor();
        }

        public override void Dispose()
        {
            // There is no null guard here, because the constructor already requires non-null data.
            m_percentileCurveData.PropertyChanged -= OnPercentileCurveDataPropertyChanged;
            if (m_percentileCurveProcessor != null)
            {
                // The processor is also the base CurveProcessor. Clearing the local field stops
                // UpdateProcessor from reaching it afterwards.
                m_percentileCurveProcessor.Dispose();
                m_percentileCurveProcessor = null;
            }
            base.Dispose();
        }
    }
}
