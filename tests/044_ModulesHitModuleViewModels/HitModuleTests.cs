using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Common.Config.TestSettings.Common;
using Common.Config.TestSettings.Hit;
using Common.Data.Common;
using Common.Data.Hit.Common;
using Common.Data.Hit.FrequencyResponse;
using Common.ElvaNia.Module.ViewModels.Common;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.FrequencyResponse;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;
using Cores.Hit;
using Hardware.SimulatedHardware;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels;
using Modules.HitModule.ViewModels.Tests;
using Modules.RemModule.ViewModels.RemCommon;
using Tests.CommonSuiteTools;
using Tests.CoresHit;
using Xunit;

namespace Tests.HitModule
{
    /// <summary>
    /// The module view model builds WPF icons and bindings, so it is taken without its constructor
    /// and given the parts the test view models read: the HIT control over 041's fake test box
    /// (the simulated device has no FFT control), the settings, the earside and the sessions.
    /// </summary>
    public class FrequencyResponseTests : IDisposable
    {
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "HitModuleTests");

        public FrequencyResponseTests() => SuiteProps.Configuration = new FakeConfiguration(m_root);

        public void Dispose()
        {
            SuiteProps.UnRegister<HearingAidManager>();
            SuiteProps.Configuration = null;
        }

        private class HitSession : BaseSession
        {
            public HitSession(Earside earside) : base(ModuleId.Hit, earside) { }
            public override Guid Guid { get; protected set; } = Guid.NewGuid();
            public override bool Save(bool asNew = false) => true;
            protected override bool Load() => true;
            public override object Clone() => throw new NotSupportedException();
        }

        private class HitTestViewModel : IHitTestViewModel
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public Earside Earside { get; set; }
            public int Frequency { get; set; }
            public int Level { get; set; }
            public HitSignalType HitSignalType { get; set; } = HitSignalType.BbnPink;
            public HitCurveType CurveType => HitCurveType.Spl;
            public bool UsePrecalibration { get; set; }
            public IKeyboardHandler KeyboardHandler => null;
            public bool IsBatchRunning => false;
            public void Stop() { }
        }

        private static HitModuleViewModel Module(HitControl control, params ISession[] sessions)
        {
            var module = (HitModuleViewModel)FormatterServices.GetUninitializedObject(typeof(HitModuleViewModel));
            void Set(Type type, string field, object value) => type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(module, value);
            Set(typeof(HitModuleViewModel), "m_hitControl", control);
            Set(typeof(HitModuleViewModel), "m_hitSettings", control.HitSettings);
            Set(typeof(HitModuleViewModel), "m_generalHitSettings", control.HitSettings.GeneralHitSettings);
            Set(typeof(HitModuleViewModel), "m_measurementSettings", control.HitSettings.MeasurementSettings);
            Set(typeof(HitModuleViewModel), "m_earsideController", new EarsideController(null, Earside.None));
            Set(typeof(HitModuleViewModel), "m_hearingAidInfo", new[] { new HearingAidInfo(), new HearingAidInfo() });
            Set(typeof(HitModuleViewModel), "m_hearingAidViewModel", new HearingAidViewModel());
            Set(typeof(BaseModuleViewModel), "m_session", sessions);
            module.EarsideController.MakeDefaultEarside();
            return module;
        }

        private readonly HitSession m_left = new HitSession(Earside.Left);
        private readonly HitSession m_right = new HitSession(Earside.Right);

        /// <summary>
        /// The frequency response test of the module on the right ear, run on the box to its end.
        /// </summary>
        private FrequencyTestViewModel Run(HitTestsTests.FakeBox box)
        {
            var control = box.CreateControl(new SimulatedHitCalibrations());
            var test = new FrequencyTestViewModel(Module(control, m_left, m_right, null), new HitTestViewModel(), TestId.FrequencyResponse);
            test.Activate(false);
            Assert.True(test.Start(true));
            Assert.True(test.IsRunning);
            for (int i = 0; i < 300 && test.IsRunning; i++)
                box.Feed();
            Assert.False(test.IsRunning);
            return test;
        }

        [Fact]
        public void AFinishedFrequencyResponseIsSavedToTheSessionOfTheEarAndDrawnWithItsRange()
        {
            // The aid adds 30 dB from 400 to 5000 Hz and nothing outside.
            var test = Run(new HitTestsTests.FakeBox { AidGain = (f, input) => f >= 400 && f <= 5000 ? 30 : 0 });

            Assert.Empty(m_left);
            var dataSet = (HitDataSet<IHitCurveData>)m_right.Single();
            Assert.Equal(TestId.FrequencyResponse, dataSet.TestId);
            var data = Assert.IsType<FrequencyResponseCurveData>(dataSet.Single());
            Assert.Equal(400, data.MinFrequency);
            Assert.Equal(5000, data.MaxFrequency);
            Assert.Equal(60, data.Conditions.Level);
            Assert.Equal(HitSignalType.BbnPink, data.Conditions.SignalType);
            var curve = Assert.IsType<FrequencyResponseCurveViewModel>(test.VisibleHitCurves.Single());
            Assert.Equal(Earside.Right, curve.Earside);
            Assert.Same(data, curve.FrequencyResponseCurveData);
        }
    }
}
