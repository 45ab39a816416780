/*
 * Collects a stream of per-frequency readings and reports, for each frequency point, chosen
 * percentiles of the reference and probe levels, plus optionally their long-term average. Each
 * Process call inserts every point's two values into sorted linked lists and adds them to running
 * sums. GetPercentiles then reads ranks out of those lists and divides the sums by the reading
 * count. A processor built with a measurement feeds itself from that measurement's event and
 * raises NewRemPointsAvailable with fresh results. One built for ears forwards the ear-named calls
 * to a child processor per ear.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.RemCommon
{
    public class PercentileProcessor : IDisposable
    {
        private readonly IMeasurement m_measurement;
        /// <summary>
        /// One sorted list per frequency point, holding every reference value seen since the last
        /// reset; m_outputs does the same for probe values.
        /// </summary>
        private readonly List<LinkedList<float>> m_inputs = new List<LinkedList<float>>();
        private readonly List<LinkedList<float>> m_outputs = new List<LinkedList<float>>();
        public bool ProcessLtas { get; set; } = true;
        private IList<int> m_percentages;
        /// <summary>
        /// Per-point running sums, not yet divided by m_count; null until the first Process after a
        /// reset.
        /// </summary>
        private ProbePoint[] m_averages;
        /// <summary>
        /// Readings accepted since the last reset, and so the length of each sorted list.
        /// </summary>
        private int m_count;
        private bool m_isActive;
        /// <summary>
        /// For a processor made for ears: one processor per ear (index 0 left, 1 right), null for an
        /// ear it was not made for. The calls that name an ear go to that ear's processor.
        /// </summary>
        private readonly PercentileProcessor[] m_sides;

        /// <summary>
        /// Starts inactive with no percentages, so Process does nothing until both are set.
        /// </summary>
        public PercentileProcessor()
        {
            m_isActive = false;
        }

        public PercentileProcessor(IList<int> percentages, bool isActive = true)
        {
            m_percentages = percentages;
            m_isActive = isActive;
        }

        /// <summary>
        /// Subscribes to the measurement's data event; Dispose removes that subscription.
        /// </summary>
        public PercentileProcessor(IMeasurement measurement, IList<int> percentages,
            bool isActive = true) : this(percentages, isActive)
        {
            m_measurement = measurement;
            if (m_measurement != null)
                m_measurement.NewDataAvailable += OnMeasurementNewDataAvailable;
        }

        public PercentileProcessor(IList<int> percentages, Earside earside, bool isActive = true) : this(percentages, isActive)
        {
            // Child processors share this percentage list and active flag; the ear-named calls
            // never touch this processor's own lists.
            m_sides = new PercentileProcessor[2];
            for (var i = 0; i < 2; i++)
                if (earside.Includes(i.ToEarside()))
                    m_sides[i] = new PercentileProcessor(percentages, isActive);
        }

        public IList<int> Percentages
        {
            get => m_percentages;
            set
            {
                // Assigning percentages, even the same list, clears the history here and in each
                // ear processor, because the child setter resets too.
                m_percentages = value;
                if (m_sides != null)
                    foreach (var side in m_sides.Where(s => s != null))
                        side.Percentages = value;
                Reset();
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                // Only a real change clears the history; the ear processors keep their own flag.
                if (value != m_isActive)
                {
                    m_isActive = value;
                    Reset();
                }
            }
        }

        private void OnPercentileSettingsChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (m_percentages == null)
                Reset();
        }

        public void Reset()
        {
            // With the lists cleared, the next Process with a non-empty array rebuilds them
            // because their count no longer matches; ear processors are not cleared here.
            m_inputs.Clear();
            m_outputs.Clear();
            m_averages = null;
            m_count = 0;
        }

        public void Reset(Earside earside)
        {
            // Only the named ears are cleared; the others keep their readings.
            for (var i = 0; i < 2; i++)
                if (earside.Includes(i.ToEarside()))
                    m_sides?[i]?.Reset();
        }

        /// <summary>
        /// Does nothing when the processor was not made for ears or not for this ear.
        /// </summary>
        public void Process(Earside earside, ProbePoint[] points) => m_sides?[earside.Index()]?.Process(points);

        /// <summary>
        /// False both when that ear has no processor and when it has no readings yet.
        /// </summary>
        public bool GetPercentiles(Earside earside, ref PercentileDataPoint[] points) =>
            m_sides?[earside.Index()]?.GetPercentiles(ref points) == true;

        private IEnumerable<LinkedListNode<float>> ListNodes(LinkedList<float> list)
        {
            for (var node = list.First; node != null; node = node.Next)
                yield return node;
        }

        private void Insert(LinkedList<float> list, double value)
        {
            // Finds the first node not less than the new value and inserts before it, keeping the
            // list ascending. For [1, 3, 5], inserting 3 gives [1, 3, 3, 5] with the new 3 first;
            // inserting 7 finds nothing and appends. Each insert is a linear scan.
            var lowerOrEqual = ListNodes(list).FirstOrDefault(n => n.Value >= value);
            if (lowerOrEqual == null)
            {
                list.AddLast((float) value);
                return;
            }

            list.AddBefore(lowerOrEqual, (float) value);
        }

        /// <summary>
        /// Walks forward from the caller's node and position; an index below that position starts
        /// the walk again from the first node.
        /// </summary>
        private double GetValue(ref LinkedListNode<float> fromNode, ref int fromIndex, int index)
        {
            // The index must stay below the list's count; GetPercentiles keeps it there by capping
            // at m_count - 1.
            if (index < fromIndex)
            {
                fromNode = fromNode.List.First;
                fromIndex = 0;
            }

            while (fromIndex < index)
            {
                fromNode = fromNode.Next;
                fromIndex++;
            }

            return fromNode.Value;
        }

        public void Process(ProbePoint[] points)
        {
            if (!m_isActive || m_percentages == null)
                return;
            // A change in point count, or the first call after a reset, drops all history, since
            // the old lists would not line up with the new points.
            if (m_outputs.Count != points.Length)
            {
                Reset();
                for (var i = 0; i < points.Length; i++)
                {
                    m_inputs.Add(new LinkedList<float>());
                    m_outputs.Add(new LinkedList<float>());
                }

                m_averages = new ProbePoint[points.Length];
                // Each sum starts at zero power, with the frequency of its point, which
                // GetPercentiles later reads.
                for (var i = 0; i < points.Length; i++) m_averages[i] = new ProbePoint(points[i].Frequency);
            }

            for (var i = 0; i < points.Length; i++)
            {
                // Levels go through Calc.Db2Pow before summing; GetPercentiles divides by m_count
                // and converts back with Pow2Db.
                if (ProcessLtas)
                {
                    m_averages[i].Reference += Calc.Db2Pow(points[i].Reference);
                    m_averages[i].Probe += Calc.Db2Pow(points[i].Probe);
                }

                Insert(m_inputs[i], points[i].Reference);
                Insert(m_outputs[i], points[i].Probe);
            }

            m_count++;
        }

        public bool GetPercentiles(ref PercentileDataPoint[] points)
        {
            // No readings since the last reset: points is left untouched.
            if (m_count == 0)
                return false;
            // The caller's array is reused when its length fits; otherwise a new one is handed
            // back through the ref.
            if (points == null || points.Length != m_averages.Length)
                points = new PercentileDataPoint[m_averages.Length];
            for (var i = 0; i < m_averages.Length; i++)
            {
                points[i] = new PercentileDataPoint
                {
                    Frequency = m_averages[i].Frequency,
                    Percentages = Percentages.ToArray()
                };
                if (ProcessLtas)
                {
                    points[i].InputLtas = Calc.Pow2Db(m_averages[i].Input / m_count);
                    points[i].OutputLtas = Calc.Pow2Db(m_averages[i].Output / m_count);
                }

                var percs = points[i].Percentages.Length;
                points[i].InputPercentiles = new double[percs];
                points[i].OutputPercentiles = new double[percs];
                // The node iterators and their positions carry over between the percentages of one
                // point and start again at each point.
                var inputNodesIter = m_inputs[i].First;
                var outputNodesIter = m_outputs[i].First;
                var percentileIndex = 0;
                var inputNodeIndex = 0;
                var outputNodeIndex = 0;
                // Converts each percentage to a rank in the sorted list. For example, 50 percent
                // of 10 readings gives index 5; 100 percent gives the last one, index 9. The
                // percentages are walked in the order given, so ascending ones take a single
                // forward pass over each list.
                foreach (var index in Percentages.Select(n => Math.Min(m_count - 1, (int) (n / 100.0 * m_count))))
                {
                    points[i].InputPercentiles[percentileIndex] = GetValue(ref inputNodesIter, ref inputNodeIndex, index);
                    points[i].OutputPercentiles[percentileIndex] = GetValue(ref outputNodesIter, ref outputNodeIndex, index);
                    percentileIndex++;
                }
            }

            return true;
        }

        public PercentileDataPoint[] GetPercentiles()
        {
            // The active check matters because GetPercentiles(ref) ignores the flag and would
            // return results left from before deactivation.
            if (!m_isActive || m_averages == null || m_averages.Length == 0)
                return null;
            var points = new PercentileDataPoint[m_averages.Length];
            return GetPercentiles(ref points) ? points : null;
        }

        private void OnMeasurementNewDataAvailable(Earside earside, ProbePoint[] points)
        {
            // With no subscriber the reading is dropped rather than accumulated, so the history
            // only covers time when someone listened.
            if (NewRemPointsAvailable == null)
                return;
            // The earside plays no part in processing; it is only passed on with the result.
            Process(points);
            var percentilePoints = GetPercentiles();
            if (percentilePoints != null)
                NewRemPointsAvailable(earside, percentilePoints);
        }

        public event Action<Earside, PercentileDataPoint[]> NewRemPointsAvailable;

        public void Dispose()
        {
            // Only this processor's own measurement subscription is removed; the ear processors
            // never subscribe to one.
            if (m_measurement != null)
                m_measurement.NewDataAvailable -= OnMeasurementNewDataAvailable;
        }
    }
}
