using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem.ReXr
{
    #region Public classes
    /// <summary>
    /// class ReurSettings.
    /// </summary>
    public class ReurSettings : Settings, IRemKemarOverlaySettings
    {
        /// <summary>
        /// Starts true, so a new instance shows the KEMAR overlay.
        /// </summary>
        private bool m_showKemar = true;
        /// <summary>
        /// Gets or sets a value indicating whether the show kemar.
        /// </summary>
        /// <value>
        /// <c>true</c> if show kemar; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowKemar_Desc")]
        public bool ShowKemar
        {
            get { return m_showKemar; }
            set { SetProperty(value, ref m_showKemar); }
        }
        
        /// <summary>
        /// Starts as Ogram; the editor offers only Ogram and FlatOutput.
        /// </summary>
        private RemCurveType m_defaultRemCurveType = RemCurveType.Ogram;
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
    }
    #endregion Public classes
}
