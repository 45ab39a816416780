/*
 * Reference gain test exposing nullable Gain and TargetGain, a CanSkip flag and AutoStop.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IReferenceGainTest : IHitTest, INotifyPropertyChanged
    {
        double? Gain { get; }
        double? TargetGain { get; }
        bool CanSkip { get; }
        bool AutoStop { get; set; }
    }
}
