/*
 * Holds the user's options for the fitting view: plot layout, target display, default curve units,
 * target levels and two nested signal-setting objects. The constructor sets the defaults, and the
 * nested signal objects are created the first time they are read. After loading, a hook removes
 * zero levels and the Autoscale signal from the restored data.
 */
using System.Runtime.Serialization;

using Common.Config.Attributes;
using Common.Config.TestSettings.Rem;
using Common.Interfaces.Enums;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;

using Newtonsoft.Json;

namespace Common.Config.TestSettings.Hit
{
    public class HitFittingSettings : Settings, IRemTargetOverlaySettings
    {
        #region Fields

        private bool m_useDualPlot;
        private bool m_showTargetForCurrentLevel;
        private bool m_useTargetColors;
        private HitCurveType m_defaultCurveType;
        private HitCurveType m_defaultMpoCurveType;
        private IObservableCollection<int> m_targetLevels;
        private HitFittingSignalSettings m_fittingSignalSettings;
        private HitMpoSignalSettings m_mpoSignalSettings;

        #endregion Fields

        /// <summary>
        /// Only UseDualPlot starts true; the other two view flags keep the bool default of false.
        /// </summary>
        public HitFittingSettings()
        {
            m_useDualPlot = true;

            m_defaultCurveType = HitCurveType.Gain;
            m_defaultMpoCurveType = HitCurveType.Spl;

            // The list starts with three levels: 50, 65 and 80. After loading, OnDeserialized
            // removes any zero from whatever list was restored.
            m_targetLevels = new ObservableCollection<int>
            {
                50,
                65,
                80
            };
        }

        #region Public Properties
        #region View
        [Group("View_Group")]
        [Label("UseDualPlot_Desc")]
        public bool UseDualPlot
        {
            get => m_useDualPlot;
            set => SetProperty(value, ref m_useDualPlot);
        }

        [Group("View_Group")]
        [Label("ShowTargetForCurrentLevel_Desc")]
        public bool ShowTargetForCurrentLevel
        {
            get => m_showTargetForCurrentLevel;
            set => SetProperty(value, ref m_showTargetForCurrentLevel);
        }

        [Group("View_Group")]
        [Label("UseTargetColors_Desc")]
        public bool UseTargetColors
        {
            get => m_useTargetColors;
            set => SetProperty(value, ref m_useTargetColors);
        }

        [AvailableValuesList(HitCurveType.Gain, HitCurveType.Spl)]
        [Group("View_Group")]
        [Label("DefaultUnit_Desc")]
        public HitCurveType DefaultCurveType
        {
            get => m_defaultCurveType;
            set => SetProperty(value, ref m_defaultCurveType);
        }

        /// <summary>
        /// The value list offers only Spl, which matches the constructor default, so this setting
        /// has a single choice.
        /// </summary>
        [AvailableValuesList(HitCurveType.Spl)]
        [Group("View_Group")]
        [AccessLevel(AccessLevel.Technician)]
        public HitCurveType DefaultMpoCurveType
        {
            get => m_defaultMpoCurveType;
            set => SetProperty(value, ref m_defaultMpoCurveType);
        }
        #endregion

        #region Targets

        [View(ViewType.IntList, -10, 120)]
        [Group("Targets_Group")]
        [Label("TargetLevels_Desc")]
        public IObservableCollection<int> TargetLevels
        {
            get => m_targetLevels;
            set => SetProperty(value, ref m_targetLevels);
        }

        /// <summary>
        /// This property is marked JsonIgnore, so it is not written out and is false again after
        /// every load.
        /// </summary>
        [DoNotShow]
        [JsonIgnore]
        public bool ShowTargets { get; set; }

        [DoNotShow]
        public HitFittingSignalSettings HitSignalSettings
        {
            // The value is created lazily. The first read, or a read after null was assigned or
            // after the value was missing from the data, builds a HitFittingSignalSettings whose
            // default signal is Gain.
            get => m_fittingSignalSettings ?? (m_fittingSignalSettings = new HitFittingSignalSettings());
            set => m_fittingSignalSettings = value;
        }

        [DoNotShow]
        public HitMpoSignalSettings MpoSignalSettings
        {
            // This follows the same lazy pattern; the MPO object filters out WhiteNoise.
            get => m_mpoSignalSettings ?? (m_mpoSignalSettings = new HitMpoSignalSettings());
            set => m_mpoSignalSettings = value;
        }

        #endregion

        #endregion Public Properties

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            // Zero entries are dropped, so a stored list of 0, 65, 80 becomes 65, 80. The null
            // check covers a list that was stored as null.
            m_targetLevels?.RemoveAll(l => l == 0);

            // Reading HitSignalSettings here creates the object if none was loaded, and then
            // Autoscale is taken out of its Signals.
            HitSignalSettings?.Signals.Remove(SignalType.Autoscale);
        }
    }
}
