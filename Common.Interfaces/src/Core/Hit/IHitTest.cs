/*
 * Base for every HIT test: start, stop, running flag, progress and a settable test state.
 */
using System.ComponentModel;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitTest : INotifyPropertyChanged
    {
        void Start();
        void Stop();
        bool IsRunning { get; }
        double TestProgress { get; } // 0.0 - 1.0
        HitTestState TestState { set; get; }
    }
}
