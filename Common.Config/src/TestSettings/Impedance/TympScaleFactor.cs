namespace Common.Config.TestSettings.Impedance
{
    /// <summary>
    /// Scale factor
    /// </summary>
    public enum TympScaleFactor
    {
        /// <summary>
        /// Defines the vertical axis scaling for automatically detected scale factor.
        /// </summary>
        Auto,
        /// <summary>
        /// 0.5 ml
        /// </summary>
        S0_5,

        /// <summary>
        /// 1 ml
        /// </summary>
        S1,
            
        /// <summary>
        /// 1.5 ml
        /// </summary>
        S1_5,

        /// <summary>
        /// 2 ml
        /// </summary>
        S2_0,

        /// <summary>
        /// 2.5 ml
        /// </summary>
        S2_5,

        /// <summary>
        /// 3 ml
        /// </summary>
        S3_0,

        /// <summary>
        /// 3.5 ml
        /// </summary>        
        S3_5,

        /// <summary>
        /// 4 ml
        /// </summary>
        S4_0,

        /// <summary>
        /// 4.5 ml
        /// </summary>
        S4_5,

        /// <summary>
        /// 5 ml
        /// </summary>
        S5_0
    }
}
