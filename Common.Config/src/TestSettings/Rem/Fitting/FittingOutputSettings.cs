using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.Localization.Properties;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>
    /// class FittingOutputSettings.
    /// </summary>
    public class FittingOutputSettings : Settings
    {
        #region Variables
        /// <summary>
        /// Starts as Insert; Automatic is excluded in the editor, so this value serves as a fixed
        /// transducer.
        /// </summary>
        private FittingTransducer m_autoFittingTransducer = FittingTransducer.Insert;
        private bool m_useBone = true;
        private RecdType m_recdType = RecdType.AlwaysGainRef60;
        /// <summary>
        /// No initializer, so the transducer starts at the enum's zero value.
        /// </summary>
        private FittingTransducer m_fittingTransducer;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Gets or sets the targets transducer.
        /// </summary>
        /// <value>
        /// The targets transducer.
        /// </value>
        [Group("Setup_Group")]
        [Label("Transducer_Desc")]
        [ToolTipMethod("GetFittingTransducerToolTip")]
        public FittingTransducer FittingTransducer
        {
            get { return m_fittingTransducer; }
            set { SetProperty(value, ref m_fittingTransducer); }
        }

        #region Overrides

        /// <summary>
        /// Returns text only for Automatic; any other value or null gives no tooltip.
        /// </summary>
        private string GetFittingTransducerToolTip(FittingTransducer? ft)
        {
            return ft == FittingTransducer.Automatic ? SettingsResources.AutomaticByAudiometry : null;
        }
        #endregion Overrides

        /// <summary>
        /// Gets or sets the automatic targets transducer.
        /// </summary>
        /// <value>
        /// The automatic targets transducer.
        /// </value>
        [Group("Setup_Group")]
        [Label("Auto Transducer")]
        [ExcludedValues(FittingTransducer.Automatic)]
        [AccessLevel(AccessLevel.Manager)]
        public FittingTransducer AutoFittingTransducer
        {
            get { return m_autoFittingTransducer; }
            set { SetProperty(value, ref m_autoFittingTransducer); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use bone].
        /// </summary>
        /// <value>
        /// <c>true</c> if [use bone]; otherwise, <c>false</c>.
        /// </value>
        [Group("Setup_Group")]
        [Label("UseBone_Desc")]
        public bool UseBone
        {
            get { return m_useBone; }
            set { SetProperty(value, ref m_useBone); }
        }

        /// <summary>
        /// Recd Transform Type
        /// </summary>
        [Group("Setup_Group")]
        [ExcludedValues(RecdType.Undefined)]
        [Label("Recd_Transform_Type")]
        public RecdType RecdType
        {
            get { return m_recdType; }
            set { SetProperty(value, ref m_recdType); }
        }
        #endregion Properties
    }
}
