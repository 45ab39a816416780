/*
 * A tone point labelled with a phoneme string. It can be built from frequency and level, from a
 * Point, or empty, and each constructor leaves the phoneme null unless one is given.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using Newtonsoft.Json;

    public class PhonemePoint : TonePoint
    {
        #region Fields

        string m_phoneme;

        #endregion

        #region Constructors

        public PhonemePoint()
        {
        }

        public PhonemePoint(double frequency, double level, string phoneme = null) : base(frequency, level)
        {
            m_phoneme = phoneme;
        }

        public PhonemePoint(System.Windows.Point point, string phoneme = null) : base(point)
        {
            m_phoneme = phoneme;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Serialized through JsonProperty; SpeechBananaSetting copies it with the frequency, level
        /// and phoneme constructor.
        /// </summary>
        [JsonProperty]
        public string Phoneme { get => m_phoneme; set => SetProperty(value, ref m_phoneme); }

        #endregion
    }
}
