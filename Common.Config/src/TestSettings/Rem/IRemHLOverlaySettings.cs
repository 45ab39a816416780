/*
 * Change-notifying flags that switch the canoe and hearing-loss overlays on or off.
 */
using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    public interface IRemHLOverlaySettings : INotifyPropertyChanged
    {
        bool ShowCanoe { get; set; }
        bool ShowHearingLoss { get; set; }
    }
}
