using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.Localization.Properties;

namespace Common.ElvaNia.Module.ViewModels.Rem
{
    /// <summary>
    /// Target curve of one fitting curve type at one input level, calculated by the ear's target
    /// calculator. It recalculates when the input level changes or the calculator reports new
    /// targets for its ear and curve type.
    /// </summary>
    public class TargetCurveViewModel : BaseRemCurveViewModel, ITargetCurveViewModel
    {
        private readonly FittingCurveType m_fittingCurveType;
        private readonly ITargetCalculator m_targetCalculator;
        private readonly bool m_isCurrentLevel;
        private readonly bool m_addInputLevel;
        private int m_inputLevel;
        private bool m_isSpeechOGram;
        private bool m_isSuppressed;
        private bool m_isCalculated;
        private double m_defaultSpeechOGramOffset;
        private double[] m_frequencies;
        private double[] m_levels;

        /// <param name="addInputLevel">The calculated gain is raised by the input level, giving an output level.</param>
        public TargetCurveViewModel(FittingCurveType fittingCurveType, ITargetCalculator targetCalculator, int inputLevel, Earside earside,
            bool isCurrentLevel = false, bool addInputLevel = false, bool isSpeechOGram = false)
            : base(earside, targetCalculator?.Name)
        {
            m_fittingCurveType = fittingCurveType;
            m_targetCalculator = targetCalculator;
            m_inputLevel = inputLevel;
            m_isCurrentLevel = isCurrentLevel;
            m_addInputLevel = addInputLevel;
            m_isSpeechOGram = isSpeechOGram;
            m_color = GetColor(inputLevel);
            m_canEdit = false;
            m_canCopyToOpposite = false;

            if (m_targetCalculator != null)
                m_targetCalculator.TargetsUpdated += OnTargetsUpdated;

            CalculateTarget();
        }

        /// <summary>
        /// Colour of a target by its input level: soft levels green, average blue, loud orange and
        /// very loud red.
        /// </summary>
        public static Color GetColor(int level)
        {
            if (level <= 55)
                return Colors.Green;
            if (level <= 70)
                return Colors.Blue;
            if (level <= 85)
                return Colors.DarkOrange;
            return Colors.Red;
        }

        public ITargetCalculator TargetCalculator => m_targetCalculator;

        public FittingCurveType FittingCurveType => m_fittingCurveType;

        public int InputLevel
        {
            get => m_inputLevel;
            set
            {
                if (SetProperty(value, ref m_inputLevel))
                {
                    Color = GetColor(m_inputLevel);
                    CalculateTarget();
                }
            }
        }

        public bool IsSpeechOGram
        {
            get => m_isSpeechOGram;
            set => SetProperty(value, ref m_isSpeechOGram);
        }

        public double DefaultSpeechOGramOffset
        {
            get => m_defaultSpeechOGramOffset;
            set => SetProperty(value, ref m_defaultSpeechOGramOffset);
        }

        /// <summary>
        /// An explicit speech band; null draws the band at DefaultSpeechOGramOffset around the
        /// levels.
        /// </summary>
        public RangePoint[] SpeechRange { get; protected set; }

        public bool IsCalculated
        {
            get => m_isCalculated;
            private set => SetProperty(value, ref m_isCalculated);
        }

        public bool IsCurrentLevel => m_isCurrentLevel;

        /// <summary>
        /// The current-level target is drawn dashed so it stands apart from the fixed levels.
        /// </summary>
        public override bool IsDashed => m_isCurrentLevel;

        /// <summary>
        /// A suppressed target is not recalculated; lifting the suppression calculates it again.
        /// </summary>
        public bool IsSuppressed
        {
            get => m_isSuppressed;
            set
            {
                if (SetProperty(value, ref m_isSuppressed) && !m_isSuppressed)
                    CalculateTarget();
            }
        }

        public override double[] Frequencies => m_frequencies;

        public override double[] Levels => m_levels;

        public IList<GainPoint> MakePoints()
        {
            var points = new List<GainPoint>();
            if (m_frequencies == null || m_levels == null)
                return points;
            for (var i = 0; i < m_frequencies.Length && i < m_levels.Length; i++)
                points.Add(new GainPoint((int)m_frequencies[i], m_levels[i]));
            return points;
        }

        protected virtual void CalculateTarget()
        {
            if (IsSuppressed)
                return;

            IList<FittingPoint> points;
            try
            {
                points = m_targetCalculator?.CalculateTarget(m_fittingCurveType, m_inputLevel);
            }
            catch (ArgumentOutOfRangeException e) when (e.ParamName == "fittingCurveType")
            {
                // A curve type that the calculator does not give (its switch's default) is no target.
                points = null;
            }
            var valid = points?.Where(p => p != null).OrderBy(p => p.Frequency).ToArray();
            if (valid == null || valid.Length == 0)
            {
                m_frequencies = null;
                m_levels = null;
                IsCalculated = false;
            }
            else
            {
                var add = m_addInputLevel ? m_inputLevel : 0;
                m_frequencies = valid.Select(p => (double)p.Frequency).ToArray();
                m_levels = valid.Select(p => p.Gain + add).ToArray();
                IsCalculated = true;
            }
            OnPropertyChanged(nameof(Frequencies));
            OnPropertyChanged(nameof(Levels));
        }

        private void OnTargetsUpdated(Earside earside, IList<FittingCurveType> fittingCurveTypes)
        {
            if (!earside.Includes(Earside))
                return;
            if (fittingCurveTypes != null && !fittingCurveTypes.Contains(m_fittingCurveType))
                return;
            CalculateTarget();
        }

        /// <summary>
        /// Name and input level, e.g. "NAL-NL2: 65 dB".
        /// </summary>
        public override string ToDescription(bool shortFormat = false)
        {
            return $"{Name}:\u2009{m_inputLevel}\u2009{Resources.dB}";
        }

        public override void Dispose()
        {
            if (m_targetCalculator != null)
                m_targetCalculator.TargetsUpdated -= OnTargetsUpdated;
            base.Dispose();
        }
    }
}
