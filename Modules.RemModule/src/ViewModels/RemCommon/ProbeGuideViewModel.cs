using System;
using System.Linq;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Modules.RemModule.Views.RemCommon;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Guides the probe tube in: while it runs, the open-ear gain the probe measures is watched for
    /// the notch the standing wave between probe tip and eardrum makes. The notch lies at a quarter
    /// wavelength, so its frequency gives the tip's distance from the eardrum; the tube is in far
    /// enough when no notch is left below MinNotchFrequency.
    /// </summary>
    public class ProbeGuideViewModel : BaseDialogViewModel
    {
        /// <summary>Speed of sound, mm/s.</summary>
        private const double c_speedOfSound = 343000.0;

        private readonly IRemCore m_remCore;
        private Earside m_earside;
        private bool m_isRunning;
        private int? m_notchFrequency;
        private GainPoint[] m_gain;

        public ProbeGuideViewModel(IRemCore remCore, Earside earside)
        {
            m_remCore = remCore;
            m_earside = earside.IsSingleSide() ? earside : Earside.Left;
            m_title = Resources.ProbeGuide_Desc;
            StartCommand = new ManualCommand(Start, () => !m_isRunning);
            StopCommand = new ManualCommand(Stop, () => m_isRunning);
        }

        /// <summary>Notches above this frequency put the tip within about 5 mm of the eardrum.</summary>
        public int MinNotchFrequency { get; set; } = 6000;

        public Earside Earside
        {
            get => m_earside;
            set
            {
                if (!value.IsSingleSide() || !SetProperty(value, ref m_earside))
                    return;
                if (m_isRunning)
                {
                    Stop();
                    Start();
                }
            }
        }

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

        /// <summary>The open-ear gain of the last measurement.</summary>
        public GainPoint[] Gain
        {
            get => m_gain;
            private set => SetProperty(value, ref m_gain);
        }

        /// <summary>The frequency of the deepest notch above 2 kHz; null when there is none.</summary>
        public int? NotchFrequency
        {
            get => m_notchFrequency;
            private set
            {
                if (SetProperty(value, ref m_notchFrequency))
                {
                    OnPropertyChanged(nameof(DistanceToEardrum));
                    OnPropertyChanged(nameof(IsPlacementOk));
                }
            }
        }

        /// <summary>Millimetres from the probe tip to the eardrum, from the notch.</summary>
        public double? DistanceToEardrum => m_notchFrequency.HasValue ? c_speedOfSound / (4.0 * m_notchFrequency.Value) : (double?)null;

        public bool IsPlacementOk => m_gain != null && (m_notchFrequency ?? int.MaxValue) >= MinNotchFrequency;

        public ManualCommand StartCommand { get; }

        public ManualCommand StopCommand { get; }

        private void Start()
        {
            m_remCore.ProcessImmediateData = true;
            m_remCore.OnImmediateData += OnImmediateData;
            IsRunning = true;
            try
            {
                m_remCore.Start(false, m_earside);
            }
            catch (Exception e)
            {
                Stop();
                SuiteProps.WarningMessageBox(e.Message);
            }
        }

        private void Stop()
        {
            m_remCore.OnImmediateData -= OnImmediateData;
            m_remCore.ProcessImmediateData = null;
            if (m_remCore.IsRunning)
                m_remCore.Stop();
            IsRunning = false;
        }

        protected override void Deactivate()
        {
            Stop();
            base.Deactivate();
        }

        private void OnImmediateData(Earside earside, ProbePoint[] points)
        {
            if (earside != m_earside || points == null)
                return;

            Gain = points.Select(p => new GainPoint(p.Frequency, p.Gain)).ToArray();
            NotchFrequency = FindNotch(m_gain);
        }

        /// <summary>
        /// The deepest local minimum above 2 kHz that lies at least 3 dB below both its neighbours.
        /// </summary>
        private static int? FindNotch(GainPoint[] gain)
        {
            int? notch = null;
            double depth = 0;
            for (int i = 1; i < gain.Length - 1; i++)
            {
                if (gain[i].Frequency < 2000)
                    continue;
                var dip = Math.Min(gain[i - 1].Gain, gain[i + 1].Gain) - gain[i].Gain;
                if (dip >= 3 && dip > depth)
                {
                    depth = dip;
                    notch = gain[i].Frequency;
                }
            }
            return notch;
        }

        protected override FrameworkElement GenerateView() => new ProbeGuideView(this);
    }
}
