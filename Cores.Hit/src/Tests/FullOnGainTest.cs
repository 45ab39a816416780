/*
 * Measures full-on gain at a default level of 50 for linear circuits and 60 otherwise, storing
 * output HfA plus the level as ResultHfa.
 */
using Common.Data.Helpers.Calc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    class FullOnGainTest : FrequencyTest, IFullOnGainTest
    {
        public FullOnGainTest(HitControl hitControl)
            : base(hitControl)
        {
        }
        protected override double? DefaultLevel => HitControl.HearingAid.CircuitType == HiCircuitType.Linear ? 50 : 60;

        protected override bool ProcessResult()
        {
            var hfa = CalcHfa(ResultData, ProbePoint.Type.Output);
            if (hfa != null)
            {
                ResultHfa = hfa + Level;
            }

            // At level 60 the same value is also written to the hit control's shared Ospl90Hfa,
            // and it is null when no HfA could be calculated.
            if (Level == 60)
            {
                HitControl.Ospl90Hfa = hfa + 60;
            }

            // Reports success even when no HfA was obtained.
            return true;
        }
    }
}
