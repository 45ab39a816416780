/*
 * Equivalent input noise test adding nullable ResultEin and ResultHfa50 to its probe-point
 * results.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IEquivalentInputNoiseTest : IHitTest, INotifyPropertyChanged, IHitTestProbePointsResult
    {
        double? ResultEin { get; }
        double? ResultHfa50 { get; }
    }
}
