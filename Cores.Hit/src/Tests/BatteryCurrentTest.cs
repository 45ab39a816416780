using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;

namespace Cores.Hit.Tests
{
    /// <summary>
    /// Battery current the aid draws from the battery pill, against the frequency the signal plays:
    /// each averaged block of the core reads the current [mA] at the signal frequency, so a swept
    /// tone gives the current over the sweep and a steady tone one point.
    /// </summary>
    class BatteryCurrentTest : FrequencyTest, IBatteryCurrentTest
    {
        private readonly SortedDictionary<int, double> m_currents = new SortedDictionary<int, double>();

        public BatteryCurrentTest(HitControl hitControl)
            : base(hitControl)
        {
        }

        /// <summary>
        /// Detects the pill on each call, so a pill put in after activation counts.
        /// </summary>
        public bool IsBatteryPillAvailable => BatteryPill != null && BatteryPill.Detect() != BatteryPillType.Undefined;

        public IHitBatteryPill BatteryPill => HitControl.BatteryPill;

        /// <summary>
        /// The current [mA] as the output of each frequency; null before any was read.
        /// </summary>
        public override ProbePoint[] ResultData => m_currents.Count == 0 ? null : m_currents.Select(c => new ProbePoint(c.Key, 0, c.Value)).ToArray();

        protected override void OnStart()
        {
            m_currents.Clear();
            base.OnStart();
        }

        protected override bool ProcessResult()
        {
            return m_currents.Count > 0;
        }

        protected override void OnResultData(Earside earside, ProbePoint[] points)
        {
            var batteryPill = BatteryPill;
            if (batteryPill == null)
                return;
            m_currents[HitCore.TestSignal.Frequency] = batteryPill.GetCurrent();
            if (NeedLiveData)
                ProcessLiveData(ResultData);
        }
    }
}
