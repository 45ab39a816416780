/*
 * Measures the induction coil response by driving a free-field output with a tone sweep at a fixed
 * voltage, with signal calibration bypassed. The drive level is 10 under ANSI and 31.6 otherwise.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    class InductionCoilTest : FrequencyTest, IInductionCoilTest
    {
        public InductionCoilTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        protected override void OnStart()
        {
            OutputType = HitOutputType.FF;
            SignalType = HitSignalType.ToneSweep;
            HitCore.LevelRegulator.Mode = Common.Interfaces.Core.RemHit.LevelRegulatorMode.FixedVoltage;
            HitCore.IsLevelRegulatorDisabled = true;
            HitCore.BypassSignalCalibration = true;
            HitCore.Level = HitControl.Standard == HitStandard.ANSI ? 10 : 31.6;
            // The regulator and signal settings are applied before the base start, and playback
            // begins only after it.
            base.OnStart();
            HitCore.TestSignal.IsPlaying = true;
        }

        protected override void OnStop()
        {
            // Clears the regulator and calibration flags set at start once the base stop has run.
            base.OnStop();
            HitCore.IsLevelRegulatorDisabled = false;
            HitCore.BypassSignalCalibration = false;
        }
    }
}
