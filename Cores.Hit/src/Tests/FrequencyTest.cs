/*
 * Base for the frequency tests here. A result counts as processed once the core holds result
 * points, and subclasses set ResultHfa from those points.
 */
using Common.Interfaces.Core.Hit;

namespace Cores.Hit.Tests
{
    class FrequencyTest : BaseFrequencyTest, IHitTest
    {
        public FrequencyTest(HitControl hitControl)
            : base(hitControl)
        {
        }
        protected override bool ProcessResult()
        {
            return HitCore.ResultData?.Points != null;
        }

        public virtual double? ResultHfa { get; protected set; }
    }
}
