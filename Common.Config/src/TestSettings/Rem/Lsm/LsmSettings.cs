using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.Config.TestSettings.Rem.Lsm
{
    #region Public classes
    /// <summary>
    /// class LsmSettings.
    /// </summary>
    public partial class LsmSettings : Settings
    {
        #region Variables
        /// <summary>
        /// Each child setting is created on first read, so none of these getters returns null.
        /// </summary>
        private ShownTestSettings m_shownTestSettings;
        private SignalLsmSettings m_signalLsmSettings;
        private LiveSpeechMapSettings m_liveSpeechMapSettings;
        private PercentileSettings m_percentileSettings;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Gets or sets the signal settings.
        /// </summary>
        /// <value>
        /// The signal settings.
        /// </value>
        public SignalLsmSettings SignalLsmSettings
        {
            get { return m_signalLsmSettings ?? (m_signalLsmSettings = new SignalLsmSettings()); }
            // The setter assigns directly without change notification, unlike the leaf settings; a
            // null assigned here is replaced on the next read.
            set { m_signalLsmSettings = value; }
        }

        /// <summary>
        /// Gets or sets the live speech map settings.
        /// </summary>
        /// <value>
        /// The live speech map settings.
        /// </value>
        public LiveSpeechMapSettings LiveSpeechMapSettings
        {
            get { return m_liveSpeechMapSettings ?? (m_liveSpeechMapSettings = new LiveSpeechMapSettings()); }
            set { m_liveSpeechMapSettings = value; }
        }

        /// <summary>
        /// Gets or sets the shown test settings.
        /// </summary>
        /// <value>
        /// The shown test settings.
        /// </value>
        public ShownTestSettings ShownTestSettings
        {
            // A new ShownTestSettings is seeded with GetDefaultTests(), so a missing section in a
            // saved file still lists tests.
            get { return m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(GetDefaultTests())); }
            set { m_shownTestSettings = value; }
        }

        /// <summary>
        /// Gets or sets the Percentile Settings.
        /// </summary>
        /// <value>
        /// The Percentile Settings.
        /// </value>
        public PercentileSettings PercentileSettings
        {
            get { return m_percentileSettings ?? (m_percentileSettings = new PercentileSettings()); }
            set { m_percentileSettings = value; }
        }

        #endregion Properties

        #region Serialization

        /// <summary>
        /// Runs after loading; reading ShownTestSettings here also creates it when the file had
        /// none.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // An empty list of shown tests would leave nothing to pick, so it is refilled with the
            // defaults; a non-empty saved list is kept as is.
            if (!ShownTestSettings.TestsToShow.Any())
            {
                ShownTestSettings.TestsToShow.AddRange(GetDefaultTests());
            }
        }
        #endregion Serialization
    }
    #endregion Public classes
}
