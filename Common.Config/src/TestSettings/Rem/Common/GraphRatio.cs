using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Common
{
    /// <summary>
    /// Undefined comes first, so an unset value reads as Undefined.
    /// </summary>
    public enum GraphRatio
    {
        /// <summary>
        /// Default value in case enum is not defined.
        /// Also used if more than two circles overlay.
        /// </summary>
        Undefined,

        /// <summary>
        /// ANSI format by default with 8mm/10dB. 
        /// Can be scaled to 50mm/10dB to represent classic OAE curve response.
        /// </summary>
        Ansi,

        /// <summary>
        /// Verifit format by default with 5mm/10dB. 
        /// Can be scaled to 30mm/10dB to represent classic OAE curve response.
        /// </summary>
        Verifit
    }
}
