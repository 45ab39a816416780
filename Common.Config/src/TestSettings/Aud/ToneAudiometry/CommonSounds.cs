/*
 * A plain holder for a common-sounds set, a list of points plus an opacity, which
 * SpeechBananaSetting fills from its own file; it raises no change notifications.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using Seldavex.MvvmTools.Collections;

    public class CommonSounds
    {
        #region Public Properties

        public AsyncObservableCollection<CommonSoundPoint> Points { get => m_points; set => m_points = value; }
        public double Opacity { get => m_opacity; set => m_opacity = value; }

        #endregion

        #region Fields

        /// <summary>
        /// Starts at opacity 0.90 with an empty list, so Points is not null unless a caller sets it
        /// to null.
        /// </summary>
        double m_opacity = 0.90;
        AsyncObservableCollection<CommonSoundPoint> m_points = new AsyncObservableCollection<CommonSoundPoint>();

        #endregion
    }
}
