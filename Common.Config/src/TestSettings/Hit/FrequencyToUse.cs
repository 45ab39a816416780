using Common.Config.Attributes;

namespace Common.Config.TestSettings.Hit
{
    /// <summary>
    /// Undefined comes first, so an unset value reads as Undefined rather than Auto.
    /// </summary>
    public enum FrequencyToUse
    {
        /// <summary>
        /// Value has not been set yet.
        /// </summary>
        Undefined,
        /// <summary>
        /// Has no description; its behaviour is decided where the setting is read.
        /// </summary>
        Auto,
        /// <summary>
        /// Use Half Frequently Audible for slope tests, too.
        /// </summary>
        Hfa,
        /// <summary>
        /// Use Centre Frequency for slope tests, too.
        /// </summary>
        Agc,
        /// <summary>
        /// User defined.
        /// </summary>
        Custom,
        
    }
}
