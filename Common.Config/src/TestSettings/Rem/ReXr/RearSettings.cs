using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.Runtime.Serialization;

namespace Common.Config.TestSettings.Rem.ReXr
{
    #region Usings
    #endregion Usings

    #region Public classes
    /// <summary>
    /// class RearSettings.
    /// </summary>
    public class RearSettings : Settings, IRemTargetOverlaySettings, IRemThresholdOverlaySettings, IRemMpoOverlaySettings, IRemSpeechOGramOverlaySettings
    {
        #region Variables
        /// <summary>
        /// Defaults for these fields are set in the constructor, not here; fields left unset there
        /// (MPO, target for current level, SpeechOGram) start false.
        /// </summary>
        private bool m_showTargets;
        private bool m_showHearingThreshold;
        private bool m_showUcl;
        private bool m_showMpo;
        private bool m_showTargetForCurrentLevel;
        private RemCurveType m_defaultRemCurveType;
        /// <summary>
        /// Holds levels in the -10 to 120 range the settings view allows; a zero is treated as an
        /// unset entry and dropped after loading.
        /// </summary>
        private IObservableCollection<int> m_targetLevels;
        private bool m_showSpeechOGram;
        private double m_defaultSpeechOGramOffset;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether the show targets.
        /// </summary>
        /// <value>
        /// <c>true</c> if show targets; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowTarget_Desc")]
        public bool ShowTargets
        {
            get { return m_showTargets; }
            set { SetProperty(value, ref m_showTargets); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show hearing threshold].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show hearing threshold]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowThresholdLevel_Desc")]
        public bool ShowThreshold
        {
            get { return m_showHearingThreshold; }
            set { SetProperty(value, ref m_showHearingThreshold); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show UCL].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show ucl]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowUcl_Desc")]
        public bool ShowUcl
        {
            get { return m_showUcl; }
            set { SetProperty(value, ref m_showUcl); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show MPO].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show MPO]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowMPO")]
        public bool ShowMpo
        {
            get { return m_showMpo; }
            set { SetProperty(value, ref m_showMpo); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the show targets for current level.
        /// </summary>
        /// <value>
        /// <c>true</c> if show targets for current level; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel
        {
            get { return m_showTargetForCurrentLevel; }
            set { SetProperty(value, ref m_showTargetForCurrentLevel); }
        }

        /// <summary>
        /// Gets or sets the default curve type.
        /// </summary>
        /// <value>
        /// The default curve type.
        /// </value>
        [Group("View_Group")]
        [AvailableValuesList(RemCurveType.Ogram, RemCurveType.FlatOutput)]
        [Label("DefaultUnit_Desc")]
        public RemCurveType DefaultRemCurveType
        {
            get { return m_defaultRemCurveType; }
            set { SetProperty(value, ref m_defaultRemCurveType); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is showing SpeechOGram.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is showing SpeechOGram; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowTargetAsSpeechOGram")]
        public bool ShowSpeechOGram
        {
            get { return m_showSpeechOGram; }
            set { SetProperty(value, ref m_showSpeechOGram); }
        }
        
        /// <summary>
        /// Gets or sets the default SpeechOGram offset.
        /// </summary>
        /// <value>
        /// The default SpeechOGram offset.
        /// </value>
        [Group("View_Group")]
        [AccessLevel(AccessLevel.Manager)]
        public double DefaultSpeechOGramOffset
        {
            get { return m_defaultSpeechOGramOffset; }
            set { SetProperty(value, ref m_defaultSpeechOGramOffset); }
        }

        /// <summary>
        /// Gets or sets the target levels.
        /// </summary>
        /// <value>
        /// The target levels.
        /// </value>
        [Group("Targets_Group")]
        [View(ViewType.IntList, -10, 120)]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels
        {
            get { return m_targetLevels; }
            set { SetProperty(value, ref m_targetLevels); }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="RearSettings"/> Klasse.
        /// </summary>
        public RearSettings()
        {
            // Targets, threshold and UCL start visible; the other flags keep their false default.
            m_showTargets = true;
            m_showHearingThreshold = true;
            m_showUcl = true;
            m_defaultRemCurveType = RemCurveType.Ogram;
            m_targetLevels = new ObservableCollection<int>
                             {
                                 50,
                                 65,
                                 80
                             };
            m_defaultSpeechOGramOffset = 3.0;
        }
        #endregion Constructors

        #region Serialization

        /// <summary>
        /// Runs after loading so a saved file with no levels, or with zero entries, still gives a
        /// usable list.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (m_targetLevels == null)
            {
                // A missing list gets the same 50, 65, 80 defaults as a new instance, so older
                // files without this key still show targets.
                m_targetLevels = new ObservableCollection<int>
                                 {
                                     50,
                                     65,
                                     80
                                 };
            }
            else
            {
                // Zeros are removed rather than kept, so a saved list of 50, 0, 80 loads as 50,
                // 80.
                m_targetLevels.RemoveAll(l => l == 0);
            }
        }
        #endregion Serialization
    }
    #endregion Public classes
}
