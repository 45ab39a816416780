/*
 * Runs a list of HIT tests as a batch, exposing the active test, an optional signal type and a
 * flag to skip the reference gain test.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IBatchHitTest : INotifyPropertyChanged
    {
        IList<IHitTest> Tests { get; set; }
        IHitTest ActiveTest { get; }
        bool Start();
        void Stop();
        bool IsRunning { get; }
        HitSignalType? SignalType { set; get; }
        bool AutoSkipReferenceGainTest { get; set; }
    }
}
