/*
 * Defines the percentile curve types and supplies a percentile graph with its ear side and
 * observable collections of percentile curves, targets and audiograms.
 */
using System.ComponentModel;
using Common.Interfaces.Enums;
using Common.ElvaNia.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.ElvaNia.Module.ViewModels.Rem;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.ElvaNia.Module.ViewModels.Percentile
{
    public enum PercentileCurveType
    {
        Undefined = 0x0,
        Input = 0x1,
        Output = 0x2,
        /// <summary>
        /// Both is Input | Output, value 3. The enum has no Flags attribute, so its values are
        /// compared as whole numbers.
        /// </summary>
        Both = Input | Output,
        InputMax = 0x4,
        OutputMax = 0x5,
        Pts = 0x6
    }

    public interface IPercentileDataViewModel : INotifyPropertyChanged
    {
        Earside Earside { get; }
        IObservableCollection<PercentileCurveViewModel> PercentileCurves { get; }
        IObservableCollection<ITargetCurveViewModel> Targets { get; }
        IObservableCollection<AudiogramCurveViewModel> Audiograms { get; }
    }
}
