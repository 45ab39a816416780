using System;

namespace Common.Config.TestSettings.Aud.ToneAudiometry
{
    /// <summary>
    /// Discribes the arrows beside the patient keys and their behaviour
    /// </summary>
    public enum SilentKeyArrowMode
    {
        /// <summary>
        /// Undefined, should not be used.
        /// </summary>
        Undefined ,
        /// <summary>
        /// Normal mode, the values are shown and automatic signal reaction.
        /// </summary>
        Normal ,
        /// <summary>
        /// Values are shown and no automatic reaction on key
        /// </summary>
        [Obsolete]
        NoAutoSignal ,
        /// <summary>
        /// No arrows are shown and no automatic reaction.
        /// </summary>
        NoArrows
    }
}
