using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers.Calc;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Imc
{
    /// <summary>
    /// Keeps, for each ear, a sorted history of the reference and probe level of every band, so
    /// the percentiles of the readings since activation can be read by rank. The REM module's
    /// processor of the same name keeps one ear; the IMC link measures both ears at once.
    /// </summary>
    internal class PercentileProcessor
    {
        private readonly List<double>[][] m_inputs = new List<double>[2][];
        private readonly List<double>[][] m_outputs = new List<double>[2][];
        private readonly ProbePoint[][] m_sums = new ProbePoint[2][];
        private readonly int[] m_counts = new int[2];
        private IList<int> m_percentages;
        private bool m_isActive;

        public bool ProcessLtas { get; set; } = true;

        public IList<int> Percentages
        {
            get => m_percentages;
            set
            {
                m_percentages = value;
                // A new percentage set starts the collection from scratch.
                Reset();
            }
        }

        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (value != m_isActive)
                {
                    m_isActive = value;
                    // Switching on or off discards the collected readings.
                    Reset();
                }
            }
        }

        public void Reset()
        {
            for (int i = 0; i < 2; i++)
            {
                m_inputs[i] = null;
                m_outputs[i] = null;
                m_sums[i] = null;
                m_counts[i] = 0;
            }
        }

        public void Process(Earside earside, ProbePoint[] points)
        {
            // While inactive or with no percentages set, readings are ignored.
            if (!m_isActive || m_percentages == null || points == null || !earside.IsSingleSide())
            {
                return;
            }

            var side = earside.Index();
            // A change in the number of bands makes the history of that ear unusable.
            if (m_inputs[side] == null || m_inputs[side].Length != points.Length)
            {
                m_inputs[side] = points.Select(p => new List<double>()).ToArray();
                m_outputs[side] = points.Select(p => new List<double>()).ToArray();
                m_sums[side] = points.Select(p => new ProbePoint(p.Frequency)).ToArray();
                m_counts[side] = 0;
            }

            for (int i = 0; i < points.Length; i++)
            {
                Insert(m_inputs[side][i], points[i].Reference);
                Insert(m_outputs[side][i], points[i].Probe);
                if (ProcessLtas)
                {
                    m_sums[side][i].Input += Calc.Db2Pow(points[i].Reference);
                    m_sums[side][i].Output += Calc.Db2Pow(points[i].Probe);
                }
            }

            m_counts[side]++;
        }

        /// <summary>
        /// Null while inactive or before the ear had a reading. A percentage p of n readings is
        /// the reading at rank p / 100 * n (e.g. 50 % of 10 readings is the sixth lowest).
        /// </summary>
        public PercentileDataPoint[] GetPercentiles(Earside earside)
        {
            if (!m_isActive || m_percentages == null || !earside.IsSingleSide())
            {
                return null;
            }

            var side = earside.Index();
            var count = m_counts[side];
            if (count == 0)
            {
                return null;
            }

            var ranks = m_percentages.Select(n => System.Math.Min(count - 1, (int)(n / 100.0 * count))).ToArray();
            return m_sums[side].Select((sum, i) => new PercentileDataPoint
            {
                Frequency = sum.Frequency,
                Percentages = m_percentages.ToArray(),
                InputLtas = ProcessLtas ? Calc.Pow2Db(sum.Input / count) : (double?)null,
                OutputLtas = ProcessLtas ? Calc.Pow2Db(sum.Output / count) : (double?)null,
                InputPercentiles = ranks.Select(r => m_inputs[side][i][r]).ToArray(),
                OutputPercentiles = ranks.Select(r => m_outputs[side][i][r]).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Inserts after the readings that are lower or equal, so the list stays ascending.
        /// </summary>
        private static void Insert(List<double> list, double value)
        {
            var index = list.BinarySearch(value);
            list.Insert(index < 0 ? ~index : index, value);
        }
    }
}
