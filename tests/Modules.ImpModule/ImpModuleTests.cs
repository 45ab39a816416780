using System;
using System.Linq;
using Common.Data.Impedance.Reflex;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SettingsUi;
using Common.SettingsUi.ViewModels;
using Hardware.Impedance.ImpCommon;
using Modules.ImpModule.ViewModels;
using Seldavex.MvvmTools.Helpers.Interfaces;
using SelviTix.Studio.ViewModels;
using Tests.Shims;
using Xunit;

namespace Tests.ImpModule
{
    /// <summary>
    /// The impedance module as the Studio opens it, for a client of the local database.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class ImpModuleTests
    {
        /// <summary>
        /// The impedance device (a host): it hands over what the test gives it.
        /// </summary>
        private class FakeSource : IImpSource
        {
            public string Id => "Fake";
            public string Name => "Fake";
            public string Serial => null;
            public bool IsStarted { get; private set; }
            public void Start() => IsStarted = true;
            public void Stop() => IsStarted = false;
            public void Transfer() { }
            public bool DoesAutoTransfer => true;
            public bool CanLoadFiles => false;
            public void LoadFile(string path) { }
            public string DataPath => null;
            public string DataFilter => null;
            public ISettings Settings => null;
            public event Action<Earside, object, DateTime?> NewTympCurveReady;
            public event Action<Earside, object, DateTime?> NewReflexLineReady;
            public event Action<string> Error { add { } remove { } }
            public void Send(Earside earside, TympCurveData curve) => NewTympCurveReady?.Invoke(earside, curve, DateTime.Now);
            public void Send(Earside earside, ReflexDataLine line) => NewReflexLineReady?.Invoke(earside, line, DateTime.Now);
        }

        /// <summary>
        /// The Studio started on the local database, with a new client chosen in the client selector.
        /// </summary>
        internal static MainViewModel NewClient(StudioStart studio)
        {
            var main = studio.Start();
            studio.NewClient();
            studio.Dialogs.Answer = dialog => ButtonType.Cancel;
            return main;
        }

        [Fact]
        public void TheDeviceChosenOnTheSetupPageFeedsEachEarsTympanogramAndReflexesIntoItsSession()
        {
            using var studio = new StudioStart();
            var main = NewClient(studio);
            var imp = (ImpViewModel)((Modules.BaseModule.Module)studio.SelectModule(ModuleId.Imp)).ViewModel;
            using var manager = ImpHardwareManager.Current;

            // The setup page's general setup offers the sources found beside the program.
            imp.CommonActions.Single(a => a.Description == Resources.Show_settings).Command.Execute(null);
            imp.SelectedSetup = imp.VisibleSetups.First();
            var device = (ExternalSettingViewModel)((GenericSetupTabViewModel)imp.SelectedSetup.SelectedSetupTab).SetupPage.ViewModels.Single();
            Assert.Equal(manager.AvailableImps, device.AvailableValues);
            Assert.Contains("GSI39", manager.AvailableImps);
            device.Value = "GSI39";
            Assert.Equal("GSI39", imp.ImpSettings.Device);
            Assert.Equal("GSI39", imp.ImpSource?.Name);

            // The device the manager hands in next is the one heard, and started.
            var source = new FakeSource();
            manager.SelectedImp = source;
            Assert.Same(source, imp.ImpSource);
            Assert.True(source.IsStarted);

            var curve = new TympCurveData { Volume = 1.2 };
            foreach (var (pressure, admittance) in new[] { (-300.0, 0.1), (-150.0, 0.3), (-20.0, 0.8), (0.0, 0.7), (200.0, 0.2) })
                curve.Add(new TympDataPoint(pressure, admittance));
            Assert.True(curve.CalculateCompliance());
            source.Send(Earside.Right, curve);
            var line = new ReflexDataLine { Frequency = 1000, OutputType = ImpOutputType.Ipsi };
            source.Send(Earside.Left, line);

            var tymp = imp.TympTestViewModel;
            Assert.Same(curve, tymp.RightTympCurveViewModels.Single().TympCurveData);
            Assert.Empty(tymp.LeftTympCurveViewModels);
            var shown = tymp.RightGraphViewModel.TympCurveViewModels.Single();
            // A curve that the device hands in without a type shows no type.
            Assert.Equal($"{Resources.Volume}:\u2009{1.2:F2}\u2009{Resources.CC}, {Resources.Tymp_Compliance}:\u2009{0.8:F2}\u2009{Resources.CC}, " +
                $"{Resources.Pressure}:\u2009{-20.0:F1}\u2009{Resources.daPa}, {Resources.Tymp_Gradient}:\u2009{0.0:F1}\u2009{Resources.daPa}", shown.Description);
            Assert.Same(line, imp.ReflexTestViewModel.LeftDataSet.Single());
            Assert.Null(imp.ReflexTestViewModel.RightDataSet?.SingleOrDefault());

            // Each lands in the Imp session of its ear, which the client's sessions hold.
            var sessions = main.Sessions.Where(s => s.ModuleId == ModuleId.Imp).ToList();
            Assert.Same(curve, sessions.Single(s => s.Earside == Earside.Right).OfType<TympDataSet>().Single().Single());
            Assert.Same(line, sessions.Single(s => s.Earside == Earside.Left).OfType<ReflexDataSet>().Single().Single());
        }
    }
}
