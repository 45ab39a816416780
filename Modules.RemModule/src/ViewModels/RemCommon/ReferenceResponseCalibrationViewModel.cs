/*
 * Runs one reference calibration on the hit core and stores the result. Start subscribes to the
 * core's PropertyChanged and starts the core. The handler waits for the core's IsRunning to turn
 * false, then calls Stop and, if a result is ready, Store. IsRunning tracks this dialog's own run
 * rather than the core's, and it drives the enabled state of both commands. Deactivate calls Stop,
 * so a dialog closed mid-measurement leaves no handler on the core.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Reference response calibration: with the probe placed at the reference microphone, one
    /// stable measurement gives the reference microphone's response against the probe (reference
    /// less probe per band), which is stored as the ear's reference curve in the device's
    /// microphone calibration.
    /// </summary>
    public class ReferenceResponseCalibrationViewModel : BaseDialogViewModel
    {
        private readonly IRemHitCore m_core;
        private readonly Earside m_earside;
        private bool m_isRunning;

        public ReferenceResponseCalibrationViewModel(IRemHitCore core, Earside earside = Earside.Both)
        {
            m_core = core;
            m_earside = earside;
            m_title = Resources.Calibration;
            // Start is enabled only while idle and while the core reports CanStart; the IsRunning
            // setter calls Update on both commands so these conditions are checked again.
            StartCommand = new ManualCommand(Start, () => !m_isRunning && m_core.CanStart);
            StopCommand = new ManualCommand(Stop, () => m_isRunning);
        }

        public Earside Earside => m_earside;

        public GainPoint[] LeftReferenceCurve => m_core.ProbeCalibration?.GetReferenceCurve(Earside.Left);

        public GainPoint[] RightReferenceCurve => m_core.ProbeCalibration?.GetReferenceCurve(Earside.Right);

        public bool IsRunning
        {
            get => m_isRunning;
            private set
            {
                if (SetProperty(value, ref m_isRunning))
                {
                    StartCommand.Update();
                    StopCommand.Update();
                }
            }
        }

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        private void Start()
        {
            // The handler is attached before the core starts, so a run that ends during Start
            // still reaches it.
            m_core.PropertyChanged += OnCorePropertyChanged;
            IsRunning = true;
            // If the start fails, Stop detaches the handler again and a warning shows the core's
            // exception message, or a generic failure text when no exception was given.
            if (!m_core.Start(out Exception exception, true, m_earside))
            {
                Stop();
                SuiteProps.WarningMessageBox(exception?.Message ?? Resources.CalibrationFailed);
            }
        }

        private void Stop()
        {
            m_core.PropertyChanged -= OnCorePropertyChanged;
            if (m_core.IsRunning)
                m_core.Stop();
            IsRunning = false;
        }

        protected override void Deactivate()
        {
            Stop();
            base.Deactivate();
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the core's change to not running matters; other property changes, and changes
            // while it still runs, are ignored.
            if (args.PropertyName != nameof(IRemHitCore.IsRunning) || m_core.IsRunning)
                return;

            var ready = m_core.IsResultReady;
            Stop();
            // The curves are stored only when the core reports a ready result; a run stopped
            // without one leaves the stored curves unchanged.
            if (ready)
                Store();
        }

        private void Store()
        {
            var calibration = m_core.ProbeCalibration;
            if (calibration == null)
                return;

            foreach (var side in new[] { Earside.Left, Earside.Right }.Where(s => m_earside.Includes(s)))
            {
                // An ear with no result or an empty point list is skipped and keeps its previous
                // curve.
                var points = m_core.GetResult(side)?.Points;
                if (points == null || points.Length == 0)
                    continue;
                // Each band's RGain becomes the curve's gain at that frequency; for example, a
                // point at 1000 Hz with RGain 2.5 is stored as GainPoint(1000, 2.5).
                calibration.SetReferenceCurve(side, points.Select(p => new GainPoint(p.Frequency, p.RGain)).ToArray());
                calibration.Save(side);
            }

            OnPropertyChanged(nameof(LeftReferenceCurve));
            OnPropertyChanged(nameof(RightReferenceCurve));
        }

        protected override FrameworkElement GenerateView() => new ReferenceResponseCalibrationView(this);
    }
}
