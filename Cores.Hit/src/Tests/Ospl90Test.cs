/*
 * Measures OSPL90 at a default level of 90. It stores output HfA plus 90 both as ResultHfa and in
 * the hit control's shared Ospl90Hfa, which FullOnGainTest also writes at level 60.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;

namespace Cores.Hit.Tests
{
    class Ospl90Test : FrequencyTest, IOspl90Test
    {
        public Ospl90Test(HitControl hitControl)
            : base(hitControl)
        {
        }

        protected override double? DefaultLevel => 90;

        protected override bool ProcessResult()
        {
            var points = ResultData;
            var tmpResult = CalcHfa(points, ProbePoint.Type.Output);
            ResultHfa = HitControl.Ospl90Hfa = tmpResult + 90;
            // Reports success even when the HfA is null.
            return true;
        }
    }
}
