using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;

namespace Common.Config.TestSettings.Rem.ReXr
{
    #region Public classes
    /// <summary>
    /// class ReorSettings.
    /// </summary>
    public class ReorSettings : Settings, IRemReurOverlaySettings
    {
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
        
        /// <summary>
        /// Starts true, so a new instance shows the REUR overlay.
        /// </summary>
        private bool m_showReur = true;
        /// <summary>
        /// Gets or sets a value indicating whether the show reur.
        /// </summary>
        /// <value>
        /// <c>true</c> if show reur; otherwise, <c>false</c>.
        /// </value>
        [Group("View_Group")]
        [Label("ShowReur_Desc")]
        public bool ShowReur
        {
            get { return m_showReur; }
            set { SetProperty(value, ref m_showReur); }
        }
    }
    #endregion Public classes
}
