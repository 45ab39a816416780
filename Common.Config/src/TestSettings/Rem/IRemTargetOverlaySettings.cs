/*
 * Change-notifying target overlay settings: flags for showing targets and the target for the
 * current level, plus a replaceable observable collection of integer target levels.
 */
using System.ComponentModel;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Config.TestSettings.Rem
{
    public interface IRemTargetOverlaySettings : INotifyPropertyChanged
    {
        bool ShowTargets { get; set; }
        bool ShowTargetForCurrentLevel { get; set; }
        IObservableCollection<int> TargetLevels { get; set; }
    }
}
