/*
 * Supplies an attack-release graph with its ear side and an observable collection of
 * attack-release curves to draw.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Hit.AttackRelease
{
    public interface IAttackReleaseDataViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; }
        IObservableCollection<AttackReleaseCurveViewModel> AttackReleaseCurveViewModels { get; }
    }
}
