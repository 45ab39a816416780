namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>
    /// The aud user frequency jump strategy.
    /// </summary>
    public enum FrequencyJumpStrategy
    {
        /// <summary>
        /// Undefined, should not be used.
        /// </summary>
        Undefined ,

        /// <summary>
        /// No Jump.
        /// </summary>
        None ,
        /// <summary>
        /// Bottom Up.
        /// </summary>
        BottomUp ,

        /// <summary>
        /// Butterfly Jump Strategy.
        /// </summary>
        Butterfly,

        Uhl16,

        Jenstad19
    }
}
