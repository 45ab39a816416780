using Common.Data.Helpers;

namespace Common.Data.Aud.Stenger
{
    /// <summary>
    /// Left and right ear levels for one Stenger frequency. Writes are ignored while read-only.
    /// </summary>
    public class StengerDataPoint : ObservableData
    {
        private int m_levelLeft;
        private int m_levelRight;
        private int m_frequency;
        private bool m_isPositive = true;


        public int Frequency
        {
            get => m_frequency;
            set
            {
                if (m_isReadOnly)
                {
                    return;
                }
                // Change handling is left to SetProperty.
                SetProperty(value, ref m_frequency);
            }
        }

        public int LevelLeft
        {
            get => m_levelLeft;
            set
            {
                if (m_isReadOnly)
                {
                    return;
                }
                SetProperty(value, ref m_levelLeft);
            }
        }

        public int LevelRight
        {
            get => m_levelRight;
            set
            {
                if (m_isReadOnly)
                {
                    return;
                }
                SetProperty(value, ref m_levelRight);
            }
        }

        /// <summary>
        /// Whether the Stenger result at this frequency is positive. A point is stored for a
        /// positive result (the data set counts a curve with any point as positive), so it starts
        /// true.
        /// </summary>
        public bool IsPositive
        {
            get => m_isPositive;
            set
            {
                if (m_isReadOnly)
                {
                    return;
                }
                SetProperty(value, ref m_isPositive);
            }
        }
    }
}
