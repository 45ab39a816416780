using Common.Config.Attributes;

namespace Common.Config.Suite
{
    /// <summary>
    /// Calibration mode enum
    /// </summary>
    public enum CalibrationMode
    {
        /// <summary>
        /// First member, so an unset value reads as Undefined.
        /// </summary>
        Undefined,
        Calculated,
        Direct,
        Automatic
        
    }
}
