/*
 * Holds the RECD measurement setup: the measurement method, the insert output and whether coupler
 * data is stored, starting at Insert, AC1 and true. Each property writes through SetProperty. The
 * extension class beside it lets callers ask for the insert method without comparing enum values
 * themselves.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;

namespace Common.Config.TestSettings.Rem.Recd
{
    /// <summary>
    /// How the RECD is measured: through an insert phone or the client's hearing aid, which insert
    /// output, and whether the coupler curve is kept.
    /// </summary>
    public class RecdSettings : Settings
    {
        private RecdMeasurementType m_measurementType = RecdMeasurementType.Insert;
        private OutputType m_insertOutputType = OutputType.AC1;
        private bool m_storeCouplerData = true;

        /// <summary>
        /// Undefined is listed as excluded, and the field starts at Insert, so a new section never
        /// holds Undefined unless it is assigned.
        /// </summary>
        [Group("Setup_Group")]
        [ExcludedValues(RecdMeasurementType.Undefined)]
        [Label("MeasurementType")]
        public RecdMeasurementType MeasurementType { get => m_measurementType; set => SetProperty(value, ref m_measurementType); }

        [Group("Setup_Group")]
        [Label("InsertOutputType")]
        [AvailableValuesResolver("RecdOutputs", typeof(AvailableOutputsHelper), false)]
        public OutputType InsertOutputType { get => m_insertOutputType; set => SetProperty(value, ref m_insertOutputType); }

        [Group("Setup_Group")]
        [Label("StoreCouplerData")]
        public bool StoreCouplerData { get => m_storeCouplerData; set => SetProperty(value, ref m_storeCouplerData); }
    }

    public static class RecdMeasurementTypeExtensions
    {
        /// <summary>
        /// True only for Insert; Undefined and every other value give false.
        /// </summary>
        public static bool IsInsert(this RecdMeasurementType type) => type == RecdMeasurementType.Insert;
    }
}
