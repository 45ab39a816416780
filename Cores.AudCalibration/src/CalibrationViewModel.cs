/*
 * Builds one CalibrationPointViewModel per calibrated signal and frequency of a transducer for a
 * single ear side. The construction order links each narrowband point to the tone point of its
 * frequency. Activate and Deactivate mark the transducer as calibrating and switch the audiometer
 * into calibration mode and back. OK is refused while any point is outside the standard's
 * tolerance. Otherwise OK writes the levels, time, impedance, standard and room conditions into
 * the transducer's calibration and saves it through the transducer manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;

using Common.Config.Suite;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// Calibrates one transducer on one output: the levels of each calibrated signal and frequency
    /// are edited for the ear side, and OK stores them in the transducer's calibration with the
    /// date, impedance, standard and room conditions, and saves it through the manager. The
    /// audiometer is in calibration mode while the dialog is shown.
    /// </summary>
    public class CalibrationViewModel : BaseDialogViewModel
    {
        readonly ITransducerManager m_transducerManager;
        readonly ITransducer m_transducer;
        readonly ISettingsManager m_settingsManager;
        readonly CalibrationSettings m_calibrationSettings;
        readonly IAudiometer m_audiometer;
        readonly ObservableCollection<CalibrationPointViewModel> m_points = new ObservableCollection<CalibrationPointViewModel>();
        /// <summary>
        /// Saved by Activate so that Deactivate can put the audiometer back in its earlier mode.
        /// </summary>
        AudiometerMode m_previousMode;

        public CalibrationViewModel(ITransducerManager transducerManager, Earside earside, OutputType outputType, ITransducer transducer,
                                    int? impedance, ISettingsManager settingsManager)
        {
            m_transducerManager = transducerManager;
            m_transducer = transducer;
            m_settingsManager = settingsManager;
            m_calibrationSettings = settingsManager.GetSetting<CalibrationSettings>();
            // This is null when there is no hardware, no device or no audiometer interface, and
            // then the mode switching is skipped.
            m_audiometer = transducerManager.Hardware?.Device?.GetInterface<IAudiometer>();
            Earside = earside;
            OutputType = outputType;
            Impedance = impedance;

            // The signals are those the standard gives values for; without any, the preferred tone.
            var signals = transducer.StandardCalibration?.Keys.ToList() ?? new List<SignalType>();
            // With no standard values at all, the dialog still calibrates the preferred tone
            // signal at every frequency.
            if (!signals.Any())
            {
                signals.Add(m_calibrationSettings.PreferredToneSignal);
            }
            var calibration = transducer.Calibration;
            var tones = new Dictionary<int, CalibrationPointViewModel>();
            // The key is false for every signal except Narrowband, so narrowband sorts last and
            // stable ordering keeps the rest in place. For example, [Narrowband, Tone] is built as
            // Tone and then Narrowband, so each tone point exists before the narrowband point that
            // needs it.
            foreach (var signal in signals.OrderBy(s => s == SignalType.Narrowband))
            {
                foreach (var frequency in transducer.Frequencies)
                {
                    // This leaves the tone null when no tone point exists for the frequency, for
                    // example when Tone is not among the signals.
                    tones.TryGetValue(frequency, out var tone);
                    // The opposite-side level is looked up only for a single ear side. The stored
                    // levels are null when the transducer has no calibration yet.
                    var point = new CalibrationPointViewModel(signal, frequency,
                        calibration?.TryGetLevel(earside, signal, frequency),
                        transducer.GetStandardCalibraton(signal, frequency),
                        earside.IsSingleSide() ? calibration?.TryGetLevel(earside.Opposite(), signal, frequency) : null,
                        m_calibrationSettings,
                        signal == SignalType.Narrowband ? tone : null);
                    if (signal == SignalType.Tone)
                    {
                        tones[frequency] = point;
                    }
                    m_points.Add(point);
                }
            }

            Title = $"{transducer.LongLocalName} {SuiteProps.ResourceString("Calibration")}";

            Buttons.Clear();
            AddButton(ButtonType.OK);
            AddButton(ButtonType.Cancel);
        }

        public ITransducer Transducer => m_transducer;

        public Earside Earside { get; }

        public OutputType OutputType { get; }

        public int? Impedance { get; }

        public IObservableCollection<CalibrationPointViewModel> Points => m_points;

        protected override void Activate()
        {
            // The transducer stays in calibrating state for the whole time the dialog is active.
            m_transducer.IsCalibrating = true;
            if (m_audiometer != null)
            {
                m_previousMode = m_audiometer.Mode;
                m_audiometer.Mode = AudiometerMode.Calibration;
            }
        }

        protected override void Deactivate()
        {
            m_transducer.IsCalibrating = false;
            if (m_audiometer != null)
            {
                m_audiometer.Mode = m_previousMode;
            }
        }

        /// <summary>
        /// Refused while a level is out of the standard's limits.
        /// </summary>
        protected override bool OnOK()
        {
            // Only the standard's tolerance blocks OK; deviations from the previous level, the
            // opposite side or the tone only warn.
            if (m_points.Any(p => p.IsOutOfLimits))
            {
                return false;
            }

            var calibration = m_transducer.Calibration;
            foreach (var point in m_points)
            {
                // Only this ear side's levels are written, so the other side's calibration stays
                // as it was.
                calibration.SetLevel(Earside, point.Signal, point.Frequency, point.Level);
            }
            calibration.SetTime(Earside, DateTime.Now);
            calibration.Impedance = Impedance;
            // If the settings leave the standard Undefined, the transducer manager's standard is
            // stored instead.
            calibration.Standard = m_calibrationSettings.AudStandard == AudStandard.Undefined ? m_transducerManager.Standard : m_calibrationSettings.AudStandard;

            // The room conditions of the environment settings go with the calibration; the
            // settings hold the humidity in percent, the calibration as a ratio.
            var environmentSettings = m_settingsManager.GetSetting<EnvironmentSettings>();
            var environment = calibration.GetEnvironment(Earside, true);
            environment.Temperature = environmentSettings.Temperature;
            // Dividing by 100.0 keeps the fraction, so 45 gives 0.45.
            environment.Humidity = environmentSettings.Humidity / 100.0;
            environment.Pressure = environmentSettings.Pressure;
            calibration.SetEnvironment(Earside, environment);

            // Saved only after every field above is set, so the saved calibration is complete.
            m_transducerManager.SaveCalibration(calibration);
            return true;
        }

        protected override FrameworkElement GenerateView()
        {
            return new Views.CalibrationView(this);
        }
    }
}
