using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Recd
{
    /// <summary>
    /// <see cref="IRecdMeasurement"/>.MeasurementType.
    /// Identifies, whether measurement was made with insert earphones or with hearing aids.
    /// </summary>
    public enum RecdMeasurementType
    {
        /// <summary>
        /// First member, so an unset measurement type reads as Undefined.
        /// </summary>
        Undefined,
        Insert,
        HearingAid
    }
}
