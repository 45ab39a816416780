/*
 * A tone point that also names an icon. The icon is built lazily from that name through
 * IconFromNameConverter on the first read of Icon and then cached until the name changes.
 */
namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    using global::Common.Icons;
    using Newtonsoft.Json;
    using System.Windows;

    public class CommonSoundPoint : TonePoint
    {
        #region Fields

        string m_iconName;

        #endregion

        #region Constructor

        public CommonSoundPoint()
        {
        }

        public CommonSoundPoint(double frequency, double level, string iconName = null) : base(frequency, level)
        {
            m_iconName = iconName;
        }

        #endregion

        #region Public Properties

        [JsonProperty]
        public string IconName
        {
            get { return m_iconName; }
            set
            {
                // Only when SetProperty reports a real change is the cached icon dropped and an
                // Icon change raised, so the next Icon read rebuilds it from the new name.
                if (SetProperty(value, ref m_iconName))
                {
                    //Force the recreation of the icon.
                    m_icon = null;
                    OnPropertyChanged(nameof(Icon));
                }
            }
        }

        UIElement m_icon;
        /// <summary>
        /// If GetIcon returns null the cache stays null, so each later read calls GetIcon again.
        /// </summary>
        public UIElement Icon => m_icon ?? (m_icon = IconFromNameConverter.GetIcon(m_iconName));

        #endregion
    }
}
