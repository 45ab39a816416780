/*
 * Attack and release test: callers set frequencies, run it as a HIT test, then read results that
 * each carry a frequency plus attack and release data.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Hit.Tests;
using Common.Interfaces.Core.RemHit;

namespace Common.Interfaces.Core.Hit
{
    public interface IAttackReleaseResultData
    {
        /// <summary>
        /// Times are nullable, so a value that was not obtained reads as null.
        /// </summary>
        double? Time { get; }
        double? StartTime { get; }
        AttackReleasePoint[] Points { get; }
    }

    public interface IAttackReleaseResult
    {
        int Frequency { get; }
        IAttackReleaseResultData Attack { get; }
        IAttackReleaseResultData Release { get; }
    }

    public interface IAttackReleaseTest : IHitTest, INotifyPropertyChanged
    {
        IList<int> Frequencies { get; set; }
        IList<IAttackReleaseResult> ResultAttackRelease { get; }
    }
}
