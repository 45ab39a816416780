/*
 * A single audiogram point with change notification. Its setters clamp frequency to 125–8000 and
 * level to -20–120, and they skip the update when the incoming value equals the stored one.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System.ComponentModel;
using System.Windows;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    public class TonePoint : PropertyChangeHelper, INotifyPropertyChanged
    {
        private double m_frequency;
        private double m_level;

        /// <summary>
        /// Leaves both fields at 0 without going through the setters, so a default instance is not
        /// clamped.
        /// </summary>
        public TonePoint()
        {}

        /// <summary>
        /// Maps Point.X to frequency and Point.Y to level through the clamping setters. For
        /// example, (50, 130) becomes 125 and 120.
        /// </summary>
        public TonePoint(Point point)
        {
            Frequency = point.X;
            Level = point.Y;
        }

        public TonePoint(double frequency, double level)
        {
            Frequency = frequency;
            Level = level;
        }

        public double Frequency
        {
            get => m_frequency;
            set
            {
                if (value == m_frequency)
                    return;

                // Out-of-range values are pulled to the nearest limit rather than rejected, so
                // 10000 is stored as 8000.
                if (value < 125.0d)
                    value = 125.0d;
                if (value > 8000.0d)
                    value = 8000.0d;

                m_frequency = value;
                OnPropertyChanged("Frequency");
            }
        }

        public double Level
        {
            get => m_level;
            set
            {
                if (value == m_level)
                    return;

                // Level is held to -20–120. For example, -35 is stored as -20.
                if (value < -20.0d)
                    value = -20.0d;
                if (value > 120.0d)
                    value = 120.0d;

                m_level = value;
                OnPropertyChanged("Level");
            }
        }

        /// <summary>
        /// Frequency uses default formatting, and level uses N1 in the current culture. For
        /// example, 1000 and 35 give "1000:35.0".
        /// </summary>
        public override string ToString() =>
            $"{m_frequency}:{m_level:N1}";
    }

}
