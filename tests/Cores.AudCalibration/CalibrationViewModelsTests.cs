using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Interfaces.Access;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Cores.AudCalibration.ViewModels;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using Tests.Shims;
using Xunit;

namespace Tests.CoresAudCalibrationViewModels
{
    public class CalibrationViewModelTests
    {
        /// <summary>
        /// The transducer offers only these two frequencies, so the tone gets points at 1 and 2
        /// kHz.
        /// </summary>
        private readonly FakeTransducer m_transducer = new FakeTransducer { Frequencies = { 1000, 2000 } };
        /// <summary>
        /// IEC is the standard the stored calibration takes when the settings name none.
        /// </summary>
        private readonly FakeTransducerManager m_manager = new FakeTransducerManager { Standard = AudStandard.IEC };
        private readonly FakeSettingsManager m_settings = new FakeSettingsManager();
        /// <summary>
        /// The transducer's own calibration object, cast back so the tests can read its
        /// dictionaries.
        /// </summary>
        private FakeCalibration Calibration => (FakeCalibration)m_transducer.Calibration;

        // Standard values for the tone at 1 and 2 kHz and the narrow band at 1 kHz; both ears were
        // calibrated at 1 kHz before.
        private CalibrationViewModel Open()
        {
            m_transducer.StandardCalibration[SignalType.Tone] = new Dictionary<int, double> { { 1000, 10 }, { 2000, 12 } };
            m_transducer.StandardCalibration[SignalType.Narrowband] = new Dictionary<int, double> { { 1000, 14 } };
            // Right at 9 and left at 9.5 become the previous-level and opposite-ear references for
            // the tone at 1 kHz.
            Calibration.SetLevel(Earside.Right, SignalType.Tone, 1000, 9);
            Calibration.SetLevel(Earside.Left, SignalType.Tone, 1000, 9.5);
            var environment = m_settings.GetSetting<EnvironmentSettings>();
            environment.Temperature = 21;
            environment.Humidity = 40;
            environment.Pressure = 99.5;
            // Opens on the right ear at output AC1 with impedance 10, which OK later stores.
            return new CalibrationViewModel(m_manager, Earside.Right, OutputType.AC1, m_transducer, 10, m_settings);
        }

        private static CalibrationPointViewModel Point(CalibrationViewModel vm, SignalType signal, int frequency) =>
            vm.Points.Single(p => p.Signal == signal && p.Frequency == frequency);

        [Fact]
        public void OkStoresTheEditedLevelsWithDateImpedanceStandardAndRoomConditionsAndSavesThem()
        {
            var vm = Open();
            // Only the right ear's 1 kHz tone is edited, so the left value must come through
            // unchanged.
            Point(vm, SignalType.Tone, 1000).Level = 11;

            vm.Close(ButtonType.OK);

            Assert.Same(Calibration, m_manager.Saved);
            Assert.Equal(11, Calibration.Levels[(Earside.Right, SignalType.Tone, 1000)]);
            Assert.Equal(9.5, Calibration.Levels[(Earside.Left, SignalType.Tone, 1000)]);
            // Only the date is compared, because the stored time is taken at the moment of
            // closing.
            Assert.Equal(DateTime.Today, Calibration.Times[Earside.Right].Date);
            Assert.Equal(10, Calibration.Impedance);
            // The settings name no standard, so the manager's is taken.
            Assert.Equal(AudStandard.IEC, Calibration.Standard);
            var environment = Calibration.Environments[Earside.Right];
            Assert.Equal(21, environment.Temperature);
            // Humidity 40 in the settings is stored as the fraction 0.4, compared to six decimal
            // places.
            Assert.Equal(0.4, environment.Humidity.Value, 6);
            Assert.Equal(99.5, environment.Pressure);
        }

        [Fact]
        public void OkIsRefusedWhileALevelIsBeyondTheStandardsTolerance()
        {
            var vm = Open();
            var point = Point(vm, SignalType.Tone, 2000);

            // The standard value at 2 kHz is 12: 22.5 lies 10.5 above it and is refused, while 22
            // lies 10 above and is accepted.
            point.Level = 22.5;
            Assert.True(point.IsOutOfLimits);
            // OK with a point out of limits saves nothing and leaves the dialog open, so the same
            // view model can still close after the fix.
            vm.Close(ButtonType.OK);
            Assert.Null(m_manager.Saved);

            point.Level = 22;
            Assert.False(point.IsOutOfLimits);
            vm.Close(ButtonType.OK);
            Assert.Same(Calibration, m_manager.Saved);
        }

        [Fact]
        public void EachWarningComparesWithItsOwnReferenceAndTolerance()
        {
            var vm = Open();
            var tone = Point(vm, SignalType.Tone, 1000);
            var narrowband = Point(vm, SignalType.Narrowband, 1000);
            // The narrow band is set to its standard value first, so only the tone edit can move
            // its warning.
            narrowband.Level = 14;
            var changed = new List<string>();
            // Records the narrow band's change notifications, to show that editing another point
            // updates its warning.
            narrowband.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            tone.Level = 3;

            Assert.False(tone.DeviatesFromPrevious);   // 6 from 9, tolerance 7
            Assert.True(tone.DeviatesFromOpposite);    // 6.5 from the left's 9.5, tolerance 5
            Assert.True(narrowband.DeviatesFromTone);  // 11 from the tone, tolerance 10
            Assert.Contains(nameof(CalibrationPointViewModel.DeviatesFromTone), changed);
        }

        [Fact]
        public void WhileShownTheTransducerIsCalibratingAndTheAudiometerInCalibrationMode()
        {
            var audiometer = new FakeAudiometer { Mode = AudiometerMode.Playback };
            // The manager's hardware is the audiometer whose mode the view model switches and
            // later restores.
            m_manager.Hardware = audiometer;
            var vm = Open();

            // Showing starts calibration, and Cancel must end it, restore Playback and save
            // nothing.
            vm.IsShown = true;
            Assert.True(m_transducer.IsCalibrating);
            Assert.Equal(AudiometerMode.Calibration, audiometer.Mode);

            vm.Close(ButtonType.Cancel);
            Assert.False(m_transducer.IsCalibrating);
            Assert.Equal(AudiometerMode.Playback, audiometer.Mode);
            Assert.Null(m_manager.Saved);
        }
    }

    public class CalibrationSetupViewModelTests
    {

        private readonly FakeSettingsManager m_settings = new FakeSettingsManager();

        public CalibrationSetupViewModelTests()
        {
            // The setup tabs' weak handler on an access manager needs a WindowsBase type Mono lacks.
            SeldavexServiceProvider.UnRegister<IAccessManager>();
        }

        [Fact]
        public void CancelPutsBackTheEditsInTheSameObjectsAndTheRoomConditionsAreSavedOnClose()
        {
            var calibration = m_settings.GetSetting<CalibrationSettings>();
            var environment = m_settings.GetSetting<EnvironmentSettings>();
            calibration.OperatorName = "Anna";
            environment.Temperature = 22;
            // The values set before opening are the ones Cancel must restore; the changes below
            // come after the dialog is shown.
            var vm = new CalibrationSetupViewModel(m_settings);
            vm.IsShown = true;

            calibration.OperatorName = "Bert";
            environment.Temperature = 30;
            vm.Close(ButtonType.Cancel);

            // Cancel restores the old values into the same settings object instead of swapping in
            // a copy.
            Assert.Same(calibration, vm.CalibrationSettings);
            Assert.Equal("Anna", calibration.OperatorName);
            Assert.Equal(22, environment.Temperature);
            // The room conditions are saved on close even though the dialog was cancelled.
            Assert.Contains(environment, m_settings.Saved);
        }

        [Fact]
        public void AnotherSplMeterClearsTheStoredEquipmentDetails()
        {
            var equipment = m_settings.GetSetting<CalibrationSettings>().EquipmentSettings;
            equipment.Name = "Meter A";
            equipment.Serial = "A-7";
            equipment.CalibrationDate = new DateTime(2023, 5, 1);
            var meter = new FakeSplMeterManager { Name = "Meter A" };
            SeldavexServiceProvider.Register<ISplMeterManager>(meter);
            try
            {
                // A meter with the stored name leaves the equipment details alone.
                new CalibrationSetupViewModel(m_settings);
                Assert.Equal("A-7", equipment.Serial);

                meter.Name = "Meter B";
                // A different meter name replaces the stored name and clears the serial to empty
                // and the calibration date to null.
                var vm = new CalibrationSetupViewModel(m_settings);
                Assert.True(vm.IsSplManagerAvailable);
                Assert.Equal("Meter B", equipment.Name);
                Assert.Equal(string.Empty, equipment.Serial);
                Assert.Null(equipment.CalibrationDate);
            }
            finally
            {
                // Unregistered in finally, so a failed assertion does not leave the meter
                // registered for other tests.
                SeldavexServiceProvider.UnRegister<ISplMeterManager>();
            }
        }
    }

    public class CalibrateEqualizerViewModelTests
    {
        private readonly FakeAudiometer m_audiometer = new FakeAudiometer();
        /// <summary>
        /// Stored high to low, while the view model lists its points by rising frequency.
        /// </summary>
        private readonly EqPoint[] m_original = { new EqPoint(2000, 3, 0.7071), new EqPoint(500, -2) };
        private readonly FakeEqualization m_equalization = new FakeEqualization();

        private CalibrateEqualizerViewModel Open()
        {
            // Set again on each open, because the view model writes its own array back into the
            // equalization.
            m_equalization.EqualizationPoints = m_original;
            return new CalibrateEqualizerViewModel(m_audiometer, new FakeTransducer { SpeechEqualization = m_equalization });
        }

        [Fact]
        public void AnEditLandsInTheEqualizationAndItsResponseIsReadOnceAfterTheOutermostResume()
        {
            var vm = Open();
            Assert.Equal(new[] { 500, 2000 }, vm.Points.Select(p => p.Frequency));
            var point = vm.Points[1];
            // The equalization now holds the view model's point objects in frequency order, so
            // edits to a point land in it directly.
            Assert.Same(point, m_equalization.EqualizationPoints[1]);

            // Switching to a high-order filter turns the Q of 0.7071 into order 1.
            point.Filter = EqPoint.FilterType.HighPassButterworth;
            Assert.Equal(1, point.Order);

            // Order suspends the audiometer, and Q again inside it; the order is clamped to 48.
            m_audiometer.Suspends = m_audiometer.ResponseReads = 0;
            // 60 is clamped to 48. Setting Q inside the order's suspend gives two suspends, but
            // the depth returns to 0 and the response is read only once.
            point.Order = 60;
            Assert.Equal(48, point.Q);
            Assert.Equal(2, m_audiometer.Suspends);
            Assert.Equal(0, m_audiometer.Depth);
            Assert.Equal(1, m_audiometer.ResponseReads);
            Assert.Same(m_audiometer.Response, vm.Response);
        }

        [Fact]
        public void APointStoredWithABandwidthOnlyShowsTheQOfThatBandwidth()
        {
            // One octave, stored as a bandwidth and no Q: Q 1.414.
            m_equalization.EqualizationPoints = new[] { new EqPoint(1000, 0, 1.0, isCoeffQ: false) };
            var point = new CalibrateEqualizerViewModel(m_audiometer, new FakeTransducer { SpeechEqualization = m_equalization }).Points.Single();

            Assert.Equal(Math.Sqrt(2), point.Q, 6);
            Assert.Equal(1.0, point.Bandwidth, 6);
        }

        [Fact]
        public void CancelPutsBackThePointsTheDialogStartedWith()
        {
            var vm = Open();
            // Edits the 500 Hz point, which is m_original[1] with level -2.
            vm.Points[0].Level = 6;

            vm.Close(ButtonType.Cancel);

            // Cancel puts back the very array the dialog started with and the points' original
            // levels, then updates the audiometer once.
            Assert.Same(m_original, m_equalization.EqualizationPoints);
            Assert.Equal(-2, m_original[1].Level);
            Assert.Equal(1, m_audiometer.Updates);
        }
    }
}
