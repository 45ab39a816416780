using System.ComponentModel;
using Common.Config.TestSettings.Impedance;
using Common.Data.Impedance.Tympanometry;
using Common.ElvaNia.Module.ViewModels.Impedance.Tymp;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Xunit;

namespace Tests.ImpModule
{
    /// <summary>
    /// The tymp test view model needs the impedance module view model, which builds WPF icons. This
    /// test takes what it stores and shows: the tympanogram a source hands over, its curve view
    /// model and the graph of each ear.
    /// </summary>
    public class TympanogramTests
    {
        private class TympData : ITympDataViewModel
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public IObservableCollection<TympCurveViewModel> TympCurveViewModels { get; } = new ObservableCollection<TympCurveViewModel>();
            public IObservableCollection<TympCurveViewModel> OverlayCurveViewModels { get; } = new ObservableCollection<TympCurveViewModel>();
        }

        private static TympCurveData Tympanogram(double volume, params (double pressure, double admittance)[] points)
        {
            var curve = new TympCurveData { Volume = volume };
            foreach (var (pressure, admittance) in points)
                curve.Add(new TympDataPoint(pressure, admittance));
            return curve;
        }

        [Fact]
        public void PeakIsTheHighestAdmittanceAtItsPressureAndEachEarsGraphShowsItsOwnTympanogram()
        {
            var right = Tympanogram(1.2, (-300, 0.1), (-150, 0.3), (-20, 0.8), (0, 0.7), (200, 0.2));
            var left = Tympanogram(0.9, (-300, 0.1), (-100, 0.5), (200, 0.1));
            Assert.True(right.CalculateCompliance());
            Assert.True(left.CalculateCompliance());
            Assert.Equal(0.8, right.Compliance);
            Assert.Equal(-20, right.EarPressure);
            Assert.Equal(-100, left.EarPressure);

            var data = new TympData();
            data.TympCurveViewModels.Add(new TympCurveViewModel(right, Earside.Right));
            data.TympCurveViewModels.Add(new TympCurveViewModel(left, Earside.Left));
            var rightGraph = new TympGraphViewModel(Earside.Right, data, new TympSettings());

            var shown = Assert.Single(rightGraph.TympCurveViewModels);
            Assert.Same(right, shown.TympCurveData);
            Assert.StartsWith($"{Resources.Volume}:\u2009{1.2:F2}\u2009{Resources.CC}, {Resources.Tymp_Compliance}:\u2009{0.8:F2}\u2009{Resources.CC}, " +
                $"{Resources.Pressure}:\u2009{-20.0:F1}\u2009{Resources.daPa}", shown.Description);
            Assert.Equal(2, new TympGraphViewModel(Earside.Both, data, new TympSettings()).TympCurveViewModels.Count);

            // An empty tympanogram has no peak.
            Assert.False(new TympCurveData().CalculateCompliance());
        }
    }
}
