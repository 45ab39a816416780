/*
 * Exposes the inherited frequency test, unchanged, through the basic frequency test interface; it
 * adds no behaviour of its own.
 */
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    class BasicFrequencyTest : FrequencyTest, IBasicFrequencyTest
    {
        public BasicFrequencyTest(HitControl hitControl)
            : base(hitControl)
        {
        }
    }
}
