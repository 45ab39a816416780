using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using System.Runtime.Serialization;

namespace Common.Config.TestSettings.Rem.Lsm
{
    #region Public classes
    /// <summary>
    /// class LiveSpeechMapSettings.
    /// </summary>
    public class LiveSpeechMapSettings : Settings, IRemTargetOverlaySettings, IRemThresholdOverlaySettings, IRemMpoOverlaySettings
    {
        #region Variables
        /// <summary>
        /// Defaults are set in the constructor; UCL, targets and threshold start on, MPO and peaks
        /// and valleys start off.
        /// </summary>
        private bool m_showTargets;
        private bool m_showHearingThreshold;
        private bool m_showUcl;
        private bool m_showTargetForCurrentLevel;
        private IObservableCollection<int> m_targetLevels;
        private LsmCurveType m_defaultCurveType;
        private bool m_showFallCurve;
        private bool m_showSpeechOGram;
        private bool m_showHlCanoe;
        private bool m_showHearingLoss;
        private bool m_showMpo;
        private bool m_showPeaksAndValleys;
        /// <summary>
        /// Has no label and is visible only to manufacturer-level users; the default is 3.0.
        /// </summary>
        private double m_defaultSpeechOGramOffset;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Gets or sets the default curve type.
        /// </summary>
        /// <value>
        /// The default curve type.
        /// </value>
        [Group("General_Group")]
        [Label("DefaultTest")]
        [AvailableValuesList(LsmCurveType.Lsm, LsmCurveType.Result)]
        public LsmCurveType DefaultCurveType
        {
            get { return m_defaultCurveType; }
            set { SetProperty(value, ref m_defaultCurveType); }
        }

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
        /// Gets or sets a value indicating whether the show targets for current.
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
        /// Gets or sets a value indicating whether the show peaks and valleys.
        /// </summary>
        /// <value>
        /// <c>true</c> if show peaks and valleys; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowPeaksAndValleys")]
        public bool ShowPeaksAndValleys
        {
            get { return m_showPeaksAndValleys; }
            set { SetProperty(value, ref m_showPeaksAndValleys); }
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
        /// Gets or sets a value indicating whether [show speech canoe].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show speech canoe]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowSpeechBanana_Desc")]
        public bool ShowCanoe
        {
            get { return m_showHlCanoe; }
            set { SetProperty(value, ref m_showHlCanoe); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the show hearing loss.
        /// </summary>
        /// <value>
        /// <c>true</c> if show hearing loss; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowHearingLoss_Desc")]
        public bool ShowHearingLoss
        {
            get { return m_showHearingLoss; }
            set { SetProperty(value, ref m_showHearingLoss); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show fall curve].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show fall curve]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowFallCurve_Desc")]
        public bool ShowFallCurve
        {
            get { return m_showFallCurve; }
            set { SetProperty(value, ref m_showFallCurve); }
        }

        /// <summary>
        /// Gets or sets the Target Levels.
        /// </summary>
        /// <value>
        /// The Target Levels.
        /// </value>
        [Group("Targets_Group")]
        [View(ViewType.IntList, -10, 120)]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels
        {
            get
            {
                // The getter never returns null: if a load or a setter left the list null, the 50,
                // 65, 80 defaults are created on first read.
                return m_targetLevels ?? (m_targetLevels = new ObservableCollection<int>
                                                          {
                                                              50,
                                                              65,
                                                              80
                                                          });
            }
            // The setter accepts null; the next read then replaces it with the defaults.
            set { SetProperty(value, ref m_targetLevels); }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Initialisiert eine neue Instanz der <see cref="LiveSpeechMapSettings"/> Klasse.
        /// </summary>
        public LiveSpeechMapSettings()
        {
            m_showTargets = true;
            m_showHearingThreshold = true;
            m_showUcl = true;
            // Same default levels as the getter fallback, so a new instance and a null-filled one
            // look alike.
            m_targetLevels = new ObservableCollection<int>
                             {
                                 50,
                                 65,
                                 80
                             };
            m_defaultCurveType = LsmCurveType.Lsm;
            m_showFallCurve = true;
            m_showSpeechOGram = true;
            m_showHlCanoe = true;
            m_showHearingLoss = true;
            m_defaultSpeechOGramOffset = 3.0;
        }
        #endregion Constructors

        #region Serialization

        /// <summary>
        /// Runs after loading; zero entries are treated as unset and removed.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // A null list is left as is here, because the getter supplies the defaults on first
            // read.
            m_targetLevels?.RemoveAll(l => l == 0);
        }
        #endregion Serialization
    }
    #endregion Public classes
}
