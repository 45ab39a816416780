using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.RemProbeGuide
{
    /// <summary>
    /// Guides the placement of the probe tube. With broadband noise playing, the sound reflected
    /// by the eardrum cancels the incoming sound a quarter wavelength in front of it; this shows
    /// as a notch in the probe level against the reference microphone, and the notch frequency
    /// gives the distance of the tube tip from the eardrum (343 m/s / (4 * 8575 Hz) = 10 mm).
    /// </summary>
    public class RemProbeGuide : PropertyChangeHelper
    {
        /// <summary>Speed of sound [mm/s].</summary>
        private const double SpeedOfSound = 343000;
        private const int MinNotchFrequency = 2000;
        private const int MaxNotchFrequency = 12500;

        private readonly IRemCore m_remCore;
        private SignalType m_previousSignalType;
        private bool m_isActive;
        private bool m_isRunning;
        private Earside m_earside = Earside.Undefined;
        private double? m_distance;

        public RemProbeGuide(IRemCore remCore)
        {
            m_remCore = remCore;
        }

        public bool IsActive { get => m_isActive; private set => SetProperty(value, ref m_isActive); }

        public bool IsRunning => m_isRunning && m_remCore.IsRunning;

        /// <summary>The ear the guide measures, set by <see cref="Start"/>.</summary>
        public Earside Earside { get => m_earside; private set => SetProperty(value, ref m_earside); }

        /// <summary>Distance [mm] of the tube tip from the eardrum; null until a notch was measured.</summary>
        public double? Distance
        {
            get => m_distance;
            private set => SetProperty(value, ref m_distance);
        }

        /// <summary>The tube tip counts as placed within this distance [mm] of the eardrum.</summary>
        public double ValidDistance => 10.0;

        public bool WithinRange => Distance <= ValidDistance;

        /// <summary>The distances [mm] the measured band can tell: the notch at its top and bottom frequency.</summary>
        public (double, double) DistanceRange => (ToDistance(MaxNotchFrequency), ToDistance(MinNotchFrequency));

        public void Activate()
        {
            if (IsActive)
            {
                return;
            }

            m_previousSignalType = m_remCore.TestSignal.SignalType;
            m_remCore.OnProcessData += OnProcessData;
            IsActive = true;
        }

        public void Deactivate()
        {
            if (!IsActive)
            {
                return;
            }

            Stop();
            m_remCore.OnProcessData -= OnProcessData;
            m_remCore.TestSignal.SignalType = m_previousSignalType;
            IsActive = false;
        }

        /// <summary>Plays broadband noise on the ear and measures until <see cref="Stop"/>.</summary>
        public void Start(Earside earside)
        {
            m_remCore.Stop();
            Earside = earside;
            Distance = null;
            m_remCore.TestSignal.SignalType = SignalType.WhiteNoise;
            m_isRunning = true;
            m_remCore.Start(false, earside);
        }

        public void Stop()
        {
            if (!m_isRunning)
            {
                return;
            }

            m_isRunning = false;
            m_remCore.Stop();
        }

        private void OnProcessData(Earside earside, ProbePoint[] points)
        {
            if (!m_isRunning || earside != Earside || points == null)
            {
                return;
            }

            var bands = points.Where(p => p.Frequency >= MinNotchFrequency && p.Frequency <= MaxNotchFrequency).ToArray();
            if (bands.Length == 0)
            {
                return;
            }

            // The notch is the band where the probe lies lowest below the reference.
            var notch = bands.OrderBy(p => p.Gain).First();
            Distance = ToDistance(notch.Frequency);
        }

        private static double ToDistance(double frequency) => SpeedOfSound / (4 * frequency);
    }
}
