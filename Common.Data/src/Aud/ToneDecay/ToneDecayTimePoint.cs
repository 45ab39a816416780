/*
 * One timed sample of a tone decay run, holding a time, a level, and whether the button was down
 * and the signal was presented. Each setter returns early while m_isReadOnly is set and notifies
 * only on an actual change.
 */
using Common.Data.Helpers;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayTimePoint : ObservableData
    {
        private int m_time;
        private int m_level;
        private bool m_isButtonDown;
        private bool m_isSignalPresented;

        public int Time
        {
            get => m_time;
            set
            {
                // A write to a read-only sample is ignored without an error, so the caller cannot
                // tell that it had no effect.
                if (m_isReadOnly) return;
                // Comparing first stops PropertyChanged from firing when the same value is written
                // again.
                if (m_time != value)
                {
                    m_time = value;
                    OnPropertyChanged(nameof(Time));
                }
            }
        }

        public int Level
        {
            get => m_level;
            set
            {
                if (m_isReadOnly) return;
                if (m_level != value)
                {
                    m_level = value;
                    OnPropertyChanged(nameof(Level));
                }
            }
        }

        public bool IsButtonDown
        {
            get => m_isButtonDown;
            set
            {
                if (m_isReadOnly) return;
                if (m_isButtonDown != value)
                {
                    m_isButtonDown = value;
                    OnPropertyChanged(nameof(IsButtonDown));
                }
            }
        }

        public bool IsSignalPresented
        {
            get => m_isSignalPresented;
            set
            {
                if (m_isReadOnly) return;
                if (m_isSignalPresented != value)
                {
                    m_isSignalPresented = value;
                    OnPropertyChanged(nameof(IsSignalPresented));
                }
            }
        }
    }
}
