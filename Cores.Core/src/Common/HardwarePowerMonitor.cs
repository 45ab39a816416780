/*
 * Tracks whether each supported power supply is connected, polling once at construction and then
 * on a timer while IsActive is true. The last seen states sit in one dictionary that Poll writes
 * from the timer's thread-pool thread and IsPowerConnected reads, both under its lock. A supply
 * whose state differs from the previous poll has its outputs from RequirePower and UsePower
 * deduplicated and passed to PowerChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Cores.Core.Common
{
    /// <summary>
    /// Watches the power supplies of a device: while active it polls every supply each
    /// <c>intervalSeconds</c> and reports the outputs whose supply came or went.
    /// </summary>
    public class HardwarePowerMonitor : IHardwarePowerMonitor, IDisposable
    {
        private readonly IHardwarePower m_power;
        private readonly int m_intervalSeconds;
        private readonly Dictionary<PowerType, bool> m_connected = new Dictionary<PowerType, bool>();
        private Timer m_timer;

        public HardwarePowerMonitor(IHardwarePower power, int intervalSeconds)
        {
            m_power = power;
            m_intervalSeconds = intervalSeconds;
            // This first poll only records the states, so PowerChanged is not raised for the
            // initial readings.
            Poll();
        }

        public bool IsSupported => m_power?.SupportedPower?.Length > 0;

        public bool IsActive
        {
            get => m_timer != null;
            set
            {
                if (value == IsActive)
                    return;
                if (value)
                {
                    var period = TimeSpan.FromSeconds(m_intervalSeconds);
                    // The first tick comes one interval after activation; with intervalSeconds 0
                    // the timer fires once right away and never again.
                    m_timer = new Timer(_ => Poll(), null, period, period);
                }
                else
                {
                    // Disposing the timer does not wait for a tick already running, which can
                    // still raise PowerChanged.
                    m_timer.Dispose();
                    m_timer = null;
                }
            }
        }

        public IDictionary<PowerType, OutputType[]> RequirePower => m_power?.RequirePower;

        public IDictionary<PowerType, OutputType[]> UsePower => m_power?.UsePower;

        public event Action<IList<OutputType>> PowerChanged;

        public bool IsPowerConnected(PowerType powerType)
        {
            lock (m_connected)
                return m_connected.TryGetValue(powerType, out var connected) && connected;
        }

        /// <summary>
        /// An output is powered when every supply it requires is connected; an output that
        /// requires none is always powered.
        /// </summary>
        public bool IsOutputPowered(OutputType outputType)
        {
            if (RequirePower == null)
                return true;
            // Only supplies whose list contains the output are checked; if it needs two supplies
            // and one is disconnected or not yet read, the result is false.
            return RequirePower.Where(p => p.Value?.Contains(outputType) == true).All(p => IsPowerConnected(p.Key));
        }

        /// <summary>
        /// Reads every supply once; the outputs that require or use a supply whose state changed
        /// are reported through PowerChanged.
        /// </summary>
        public void Poll()
        {
            if (!IsSupported)
                return;
            var changed = new List<OutputType>();
            foreach (var powerType in m_power.SupportedPower)
            {
                var connected = m_power.IsConnected(powerType);
                // The hardware is read outside the lock, so a slow read does not hold up
                // IsPowerConnected.
                lock (m_connected)
                {
                    if (m_connected.TryGetValue(powerType, out var was) && was == connected)
                        continue;
                    var first = !m_connected.ContainsKey(powerType);
                    m_connected[powerType] = connected;
                    if (first)
                        continue;
                }
                // An output listed under both maps, or under several changed supplies, is added
                // repeatedly here and deduplicated before the event.
                changed.AddRange(Outputs(RequirePower, powerType));
                changed.AddRange(Outputs(UsePower, powerType));
            }

            if (changed.Count > 0)
                PowerChanged?.Invoke(changed.Distinct().ToList());
        }

        private static IEnumerable<OutputType> Outputs(IDictionary<PowerType, OutputType[]> map, PowerType powerType)
        {
            // A null map, an unlisted supply or a null output list all yield no outputs.
            return map != null && map.TryGetValue(powerType, out var outputs) && outputs != null ? outputs : Enumerable.Empty<OutputType>();
        }

        public void Dispose()
        {
            IsActive = false;
        }
    }
}
