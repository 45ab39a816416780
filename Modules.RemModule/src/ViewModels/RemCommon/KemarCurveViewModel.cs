using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Common.ElvaNia.Module.ViewModels.Rem;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Targets;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The open-ear response of the KEMAR manikin, drawn as a target for the KEMAR match tests:
    /// its gain, raised by Level (the signal level when the curve type is SPL in the canal). A
    /// young child's shorter ear canal resonates higher: up to 36 months the response is moved up
    /// in frequency, by a factor that falls from 2 at birth to 1.
    /// </summary>
    public class KemarCurveViewModel : BaseRemCurveViewModel, ITargetCurveViewModel
    {
        // Adult KEMAR open-ear gain, rounded textbook averages.
        private static readonly double[] s_frequencies = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000 };
        private static readonly double[] s_adultGain = { 0, 0.5, 1.5, 2.5, 3, 5, 12, 16, 14, 6, 2 };
        private const int c_adultCanalMonths = 36;

        private int m_months;
        private int m_level;
        private bool m_isSpeechOGram;
        private bool m_isSuppressed;
        private double[] m_levels;

        public KemarCurveViewModel()
            : base(Common.Interfaces.Enums.Earside.Both, "KEMAR")
        {
            m_color = Colors.DarkGray;
            m_canEdit = false;
            m_canCopyToOpposite = false;
            Calculate();
        }

        /// <summary>The client's age in months.</summary>
        public int Months
        {
            get => m_months;
            set
            {
                if (SetProperty(value, ref m_months))
                    Calculate();
            }
        }

        public int Level
        {
            get => m_level;
            set
            {
                if (SetProperty(value, ref m_level))
                    Calculate();
            }
        }

        public override double[] Frequencies => s_frequencies;

        public override double[] Levels => m_levels;

        private void Calculate()
        {
            if (m_isSuppressed)
                return;

            var scale = 1.0 + Math.Max(0, c_adultCanalMonths - m_months) / (double)c_adultCanalMonths;
            m_levels = s_frequencies.Select(f => AdultGain(f / scale) + m_level).ToArray();
            OnPropertyChanged(nameof(Levels));
        }

        /// <summary>
        /// Adult gain at a frequency, linear on a log frequency axis, held at the table's ends.
        /// </summary>
        private static double AdultGain(double frequency)
        {
            if (frequency <= s_frequencies[0])
                return s_adultGain[0];
            for (int i = 1; i < s_frequencies.Length; i++)
            {
                if (frequency <= s_frequencies[i])
                {
                    var t = Math.Log(frequency / s_frequencies[i - 1]) / Math.Log(s_frequencies[i] / s_frequencies[i - 1]);
                    return s_adultGain[i - 1] + t * (s_adultGain[i] - s_adultGain[i - 1]);
                }
            }
            return s_adultGain[s_adultGain.Length - 1];
        }

        #region ITargetCurveViewModel

        public ITargetCalculator TargetCalculator => null;

        public FittingCurveType FittingCurveType => FittingCurveType.Undefined;

        public int InputLevel
        {
            get => Level;
            set => Level = value;
        }

        public bool IsSpeechOGram
        {
            get => m_isSpeechOGram;
            set => SetProperty(value, ref m_isSpeechOGram);
        }

        public double DefaultSpeechOGramOffset => 0;

        public RangePoint[] SpeechRange => null;

        public bool IsCalculated => true;

        public bool IsCurrentLevel => false;

        public IList<GainPoint> MakePoints()
        {
            return s_frequencies.Select((f, i) => new GainPoint((int)f, m_levels[i])).ToList();
        }

        public bool IsSuppressed
        {
            get => m_isSuppressed;
            set
            {
                if (SetProperty(value, ref m_isSuppressed) && !m_isSuppressed)
                    Calculate();
            }
        }

        #endregion
    }
}
