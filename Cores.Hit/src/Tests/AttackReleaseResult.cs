/*
 * Holds one frequency's attack and release results; both data objects exist from construction and
 * are filled through internal setters.
 */
namespace Cores.Hit.Tests
{
    using Common.Interfaces.Core.Hit;

    internal class AttackReleaseResult : IAttackReleaseResult
    {
        public int Frequency { get; internal set; }
        public IAttackReleaseResultData Attack { get; } = new AttackReleaseResultData();
        public IAttackReleaseResultData Release { get; } = new AttackReleaseResultData();
    }
}
