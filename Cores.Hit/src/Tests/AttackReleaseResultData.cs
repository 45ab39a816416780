/*
 * Carries one attack or release measurement: optional time and start time plus its points, each
 * settable only within the assembly.
 */
namespace Cores.Hit.Tests
{
    using Common.Interfaces.Core.Hit;
    using Common.Interfaces.Core.Hit.Tests;

    internal class AttackReleaseResultData : IAttackReleaseResultData
    {
        public double? Time { get; internal set; }

        public double? StartTime { get; internal set; }
        public AttackReleasePoint[] Points { get; internal set; }
    }
}
