/*
 * Change-notifying flag that switches the Mpo overlay on or off.
 */
using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    public interface IRemMpoOverlaySettings : INotifyPropertyChanged
    {
        bool ShowMpo { get; set; }
    }
}
