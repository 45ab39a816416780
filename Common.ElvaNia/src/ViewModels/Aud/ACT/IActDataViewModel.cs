/*
 * Exposes ACT curve data to views, with property change notification.
 */
using System.ComponentModel;
using Common.Data.Aud.ACT;

namespace Common.ElvaNia.Module.ViewModels.Aud.ACT
{
    public interface IActDataViewModel : INotifyPropertyChanged
    {
        ActCurveData ActCurveData { get; }
    }
}
