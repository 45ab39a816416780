/*
 * Represents one tone decay measurement at a frequency. The point is itself a collection of
 * ToneDecayTimePoint samples and also carries a level, a masking level and a status. Each setter
 * ignores writes while IsReadOnly is set and raises PropertyChanged only when the value actually
 * changes. Clone copies these values and a clone of every sample.
 */
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.Aud.ToneDecay
{
    public class ToneDecayDataPoint : AsyncObservableDataCollection<ToneDecayTimePoint>
    {
        private int? m_level;
        private int? m_maskingLevel;
        private int m_frequency;
        private AudStatus m_status;

        public ToneDecayDataPoint()
        {

        }

        internal ToneDecayDataPoint(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public int? Level
        {
            get => m_level;
            // A write made while read-only is dropped silently, and no exception reports it.
            set
            {
                if (IsReadOnly)
                {
                    return;
                }
                if (m_level != value)
                {
                    m_level = value;
                    OnPropertyChanged(nameof(Level));
                }
            }
        }

        public int Frequency
        {
            get => m_frequency;
            set
            {
                if (IsReadOnly)
                {
                    return;
                }
                if (m_frequency != value)
                {
                    m_frequency = value;
                    OnPropertyChanged(nameof(Frequency));
                }
            }
        }

        /// <summary>
        /// Derived from whether MaskingLevel has a value and left out of JSON, so after loading it
        /// follows the stored MaskingLevel; ToneDecayCurveData.Add uses it to order points that
        /// share a frequency.
        /// </summary>
        [JsonIgnore]
        public bool IsMasked => m_maskingLevel.HasValue;

        public AudStatus Status
        {
            get => m_status;
            set
            {
                if (IsReadOnly)
                {
                    return;
                }
                if (!m_status.Equals(value))
                {
                    m_status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public int? MaskingLevel
        {
            get => m_maskingLevel;
            set
            {
                if (IsReadOnly)
                {
                    return;
                }
                if (m_maskingLevel != value)
                {
                    m_maskingLevel = value;
                    OnPropertyChanged(nameof(MaskingLevel));
                }
            }
        }

        public override object Clone()
        {
            var newDataPoint = new ToneDecayDataPoint(this.Dispatcher)
            {
                Level = m_level,
                Frequency = m_frequency,
                MaskingLevel = m_maskingLevel,
                Status = m_status
            };

            // The samples are copied into a list first, so the loop walks a fixed snapshot rather
            // than the live collection.
            List<ToneDecayTimePoint> items = this.ToList();
            foreach (var item in items)
            {
                // Each sample goes through its own Clone instead of being added as the same
                // instance.
                newDataPoint.Add((ToneDecayTimePoint)item.Clone());
            }

            return newDataPoint;
        }
    }
}
