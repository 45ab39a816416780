/*
 * Repeats the core's measurement a set number of times at TargetLevel and keeps, per side, the
 * band-wise maximum over the stable blocks. Start subscribes to the core's stable data and
 * property changes. Each time the core stops with a result ready, one run is counted off and the
 * next starts, the last ending with Finished(true). A stop without a result, or IsActive set to
 * false, unsubscribes, stops the core and raises Finished(false).
 */
using System;
using System.ComponentModel;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Cores.Core.RemHit;

namespace Cores.Core.Rem
{
    /// <summary>
    /// MPO measurement of the REM core: the core measures runCount times at TargetLevel, and the
    /// highest level of each band over the runs is the MPO of a side. A run stopped before its
    /// result, or switched off, ends the MPO as cancelled.
    /// </summary>
    public class MpoControl : IMpoControl
    {
        private readonly RemHitCore m_core;
        private readonly ProbePoint[][] m_mpo = new ProbePoint[2][];
        /// <summary>
        /// Runs still to do, the current one included; above zero means active.
        /// </summary>
        private int m_runsLeft;

        public MpoControl(RemHitCore core)
        {
            m_core = core;
        }

        public event Action<Earside, ProbePoint[]> DataAvailable;

        public event Action<bool> Finished;

        /// <summary>
        /// True while the runs go on; setting it starts them or cancels them.
        /// </summary>
        public bool IsActive
        {
            get => m_runsLeft > 0;
            set
            {
                if (value == IsActive)
                    return;
                if (value)
                    Start();
                else
                    End(false);
            }
        }

        public int ReferenceOffset { get; set; }

        public int TargetLevel { get; set; } = 90;

        public bool IsDataAvailable => m_mpo[0] != null || m_mpo[1] != null;

        /// <summary>
        /// Returns the stored array itself, whose entries later blocks of the same series keep
        /// raising.
        /// </summary>
        public ProbePoint[] MakeMpo(Earside earside) => m_mpo[earside.SingleOrDefault().Index()];

        public void Clear()
        {
            m_mpo[0] = m_mpo[1] = null;
        }

        public void Start(int runCount = 2)
        {
            Clear();
            // Subscribes only when idle, so calling Start during a series restarts the count
            // without a second subscription.
            if (!IsActive)
            {
                m_core.OnStableData += OnStableData;
                m_core.PropertyChanged += OnCorePropertyChanged;
            }
            m_runsLeft = runCount;
            Run();
        }

        private void Run()
        {
            m_core.Level = TargetLevel;
            m_core.Start(true);
        }

        private void End(bool completed)
        {
            // Unsubscribing before Stop keeps the core's own stop from reaching
            // OnCorePropertyChanged and being handled as the end of a run.
            m_runsLeft = 0;
            m_core.OnStableData -= OnStableData;
            m_core.PropertyChanged -= OnCorePropertyChanged;
            m_core.Stop();
            Finished?.Invoke(completed);
        }

        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            var index = earside.SingleOrDefault().Index();
            var mpo = m_mpo[index];
            // A side's first block, or one with another band count, replaces the stored copy;
            // otherwise each band keeps the higher value, e.g. stored output 110 and new 112 give
            // 112.
            if (mpo == null || mpo.Length != points.Length)
            {
                mpo = m_mpo[index] = (ProbePoint[])points.Clone();
            }
            else
            {
                for (int i = 0; i < points.Length; i++)
                {
                    mpo[i].Input = Math.Max(mpo[i].Input, points[i].Input);
                    mpo[i].Output = Math.Max(mpo[i].Output, points[i].Output);
                }
            }
            DataAvailable?.Invoke(earside, mpo);
        }

        private void OnCorePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the core turning to not running matters; other property changes are ignored.
            if (e.PropertyName != nameof(RemHitCore.IsRunning) || m_core.IsRunning)
                return;
            // A stop with no ready result, such as one from outside, cancels the whole series.
            if (!m_core.IsResultReady)
                End(false);
            else if (--m_runsLeft > 0)
                Run();
            else
                End(true);
        }
    }
}
