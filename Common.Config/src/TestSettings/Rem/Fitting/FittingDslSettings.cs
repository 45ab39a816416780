using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Config.Attributes;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;

namespace Common.Config.TestSettings.Rem.Fitting
{
    /// <summary>
    /// class FittingDslSettings.
    /// </summary>
    public class FittingDslSettings : Settings
    {
        #region Variables
        /// <summary>
        /// A new instance starts on SpeechTheeCorrection.
        /// </summary>
        private FittingVerificationSignal m_verificationSignal = FittingVerificationSignal.SpeechTheeCorrection;
        /// <summary>
        /// A new instance starts on Quiet.
        /// </summary>
        private FittingEnvironmentType m_environmentType = FittingEnvironmentType.Quiet;
        /// <summary>
        /// No initializer, so this starts at the enum's zero value.
        /// </summary>
        private DslReugType m_reugType;
        #endregion Variables

        #region Properties
        /// <summary>
        /// Gets or sets the verification signal.
        /// </summary>
        /// <value>
        /// The verification signal.
        /// </value>
        [Group("Advanced_Group")]
        [ExcludedValues(FittingVerificationSignal.Undefined)]
        [Label("VerificationSignal_Desc")]
        public FittingVerificationSignal VerificationSignal
        {
            get { return m_verificationSignal; }
            set { SetProperty(value, ref m_verificationSignal); }
        }

        /// <summary>
        /// Gets or sets the environment type.
        /// </summary>
        /// <value>
        /// The environment type.
        /// </value>
        [Group("Advanced_Group")]
        [ExcludedValues(FittingEnvironmentType.Unknown)]
        [Label("EnvironmentType_Desc")]
        public FittingEnvironmentType EnvironmentType
        {
            get { return m_environmentType; }
            set { SetProperty(value, ref m_environmentType); }
        }

        /// <summary>
        /// Gets or sets the type of the reug.
        /// </summary>
        /// <value>
        /// The type of the reug.
        /// </value>
        [Group("Advanced_Group")]
        [Label("ReferenceOrientation_Desc")]
        public DslReugType ReugType
        {
            get { return m_reugType; }
            set { SetProperty(value, ref m_reugType); }
        }
        #endregion Properties
    }
}
