using Common.Config.Attributes;

using Common.Interfaces.Enums;

using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;

namespace Common.Config.TestSettings.Rem.Lsm
{
    /// <summary>
    /// class PercentileSettings.
    /// </summary>
    public class PercentileSettings : Settings
    {
        /// <summary>
        /// Starts false; the audiogram and target overlays start true.
        /// </summary>
        private bool m_showLowestLevel;
        /// <summary>
        /// Gets or sets a value indicating whether [show lowest level].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show lowest level]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowLowestLevel_Desc")]
        public bool ShowLowestLevel
        {
            get { return m_showLowestLevel; }
            set { SetProperty(value, ref m_showLowestLevel); }
        }

        private bool m_showAudiograms = true;
        /// <summary>
        /// Gets or sets a value indicating whether [show AC BC].
        /// </summary>
        /// <value>
        /// <c>true</c> if [show AC BC]; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowAudiograms_Desc")]
        public bool ShowAudiograms
        {
            get { return m_showAudiograms; }
            set { SetProperty(value, ref m_showAudiograms); }
        }

        private bool m_showTargets = true;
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

        private bool m_showLtas;
        /// <summary>
        /// Gets or sets a value indicating whether the show ltas.
        /// </summary>
        /// <value>
        /// <c>true</c> if show ltas; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("LTAS")]
        public bool ShowLtas
        {
            get { return m_showLtas; }
            set { SetProperty(value, ref m_showLtas); }
        }

        /// <summary>
        /// Starts empty, so no percentiles are set until the user adds them.
        /// </summary>
        private IObservableCollection<int> m_percentiles = new ObservableCollection<int>();
        /// <summary>
        /// Gets or sets the percentiles.
        /// </summary>
        /// <value>
        /// The percentiles.
        /// </value>
        [Group("Measurement_Group")]
        [Label("Percentiles_Desc")]
        [View(ViewType.IntList)]
        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Auto)]
        public IObservableCollection<int> Percentiles
        {
            get { return m_percentiles; }
            set { SetProperty(value, ref m_percentiles); }
        }

        /// <summary>
        /// Seconds are not stated in the code; the combo box offers 10 to 40 in steps of 5 (10, 15,
        /// 20, 25, 30, 35, 40), and the default 20 is one of them.
        /// </summary>
        private double m_testTime = 20;
        /// <summary>
        /// Gets or sets the test time.
        /// </summary>
        /// <value>
        /// The test time.
        /// </value>
        [Group("Measurement_Group")]
        [Label("MeasurementTime")]
        [View(ViewType.ComboBox, 10d, 40d, 5d)]
        [Format("{0:F0}")]
        public double TestTime
        {
            get { return m_testTime; }
            set { SetProperty(value, ref m_testTime); }
        }
    }
}
