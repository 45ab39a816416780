/*
 * Runs the inherited frequency test, but overrides the measurement settings so they come from the
 * fitting measurement settings in the hit control's HitSettings.
 */
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;

namespace Cores.Hit.Tests
{
    class CouplerFittingTest : FrequencyTest, ICouplerFittingTest
    {
        public CouplerFittingTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        protected override MeasurementSettings MeasurementSettings => m_hitControl.HitSettings.FittingMeasurementSettings;
    }
}
