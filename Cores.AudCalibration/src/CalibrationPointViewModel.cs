using System;

using Seldavex.MvvmTools.Helpers.Implementations;

using Common.Config.Suite;
using Common.Interfaces.Enums;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// One calibration value of the calibration dialog: the level of a signal at a frequency on the
    /// calibrated ear side, checked against the validation tolerances of the calibration settings.
    /// A level away from the standard's value by more than its tolerance is out of limits and cannot
    /// be stored; the other tolerances only warn.
    /// </summary>
    public class CalibrationPointViewModel : PropertyChangeHelper
    {
        readonly CalibrationSettings m_settings;
        double? m_level;

        public CalibrationPointViewModel(SignalType signal, int frequency, double? level, double? standard, double? opposite,
                                         CalibrationSettings settings, CalibrationPointViewModel tone = null)
        {
            Signal = signal;
            Frequency = frequency;
            m_level = level;
            Previous = level;
            Standard = standard;
            Opposite = opposite;
            Tone = tone;
            m_settings = settings;
            if (Tone != null)
            {
                // A narrow band point is checked against the tone of its frequency, so it follows
                // the tone's edits.
                Tone.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(Level))
                        OnPropertyChanged(nameof(DeviatesFromTone));
                };
            }
        }

        public SignalType Signal { get; }

        public int Frequency { get; }

        /// <summary>
        /// The value the standard gives for the transducer, or null when it gives none.
        /// </summary>
        public double? Standard { get; }

        /// <summary>
        /// The level stored before this calibration.
        /// </summary>
        public double? Previous { get; }

        /// <summary>
        /// The level of the other ear side, or null for a single calibration of both sides.
        /// </summary>
        public double? Opposite { get; }

        /// <summary>
        /// The tone point of the same frequency, for a narrow band point.
        /// </summary>
        public CalibrationPointViewModel Tone { get; }

        public double? Level
        {
            get => m_level;
            set
            {
                if (SetProperty(value, ref m_level))
                {
                    OnPropertyChanged(nameof(IsOutOfLimits), nameof(DeviatesFromPrevious), nameof(DeviatesFromOpposite), nameof(DeviatesFromTone));
                }
            }
        }

        public bool IsOutOfLimits => Exceeds(Standard, m_settings.ValidationToleranceFromStandard);

        public bool DeviatesFromPrevious => Exceeds(Previous, m_settings.ValidationToleranceFromPrevious);

        public bool DeviatesFromOpposite => Exceeds(Opposite, m_settings.ValidationToleranceFromOppositeSide);

        public bool DeviatesFromTone => Exceeds(Tone?.Level, m_settings.ValidationToneToNbn);

        bool Exceeds(double? reference, int tolerance) =>
            m_level.HasValue && reference.HasValue && Math.Abs(m_level.Value - reference.Value) > tolerance;
    }
}
