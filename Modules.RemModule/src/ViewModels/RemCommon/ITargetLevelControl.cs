using System.ComponentModel;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// A test whose target curves are drawn at a list of input levels that the fitting side panel
    /// edits; Level is the level a new target is added at.
    /// </summary>
    public interface ITargetLevelControl : INotifyPropertyChanged
    {
        int Level { get; }
        IObservableCollection<TargetLevel> TargetLevels { get; }
        IObservableCollection<ITargetCurveViewModel> LeftTargets { get; }
        IObservableCollection<ITargetCurveViewModel> RightTargets { get; }
    }
}
