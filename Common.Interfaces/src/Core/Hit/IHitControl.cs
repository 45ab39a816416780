/*
 * HIT control hub: activate it, set the standard and hearing aid, fetch tests by type and watch
 * their property changes; Dispatcher can only be set.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitControl
    {
        HitStandard Standard { get; set; }
        void Activate();
        void Deactivate();
        bool IsActive { get; }
        IHitHearingAid HearingAid { get; set; }
        IHitBatteryPill BatteryPill { get; }
        T GetTest<T>() where T : IHitTest;
        IBatchHitTest BatchTest { get; }
        event PropertyChangedEventHandler TestPropertyChanged;
        Dispatcher Dispatcher { set; }
    }
}
