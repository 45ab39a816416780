using System;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// A <see cref="ProbePoint"/> contains a frequency and input and output gain values in dB and allows calculation of actual gain value. 
    /// </summary>
    public struct ProbePoint : IProbePoint
    {
        private int m_frequency;
        private double m_input;
        private double m_output;

        /// <summary>
        /// Creates a <see cref="ProbePoint"/> instance.
        /// </summary>
        public ProbePoint(int frequency, double input = 0, double output = 0)
        {
            m_frequency = frequency;
            m_input = input;
            m_output = output;
        }
        /// <summary>
        /// Creates a <see cref="ProbePoint"/> instance from another probe point for copying.
        /// </summary>
        public ProbePoint(ref ProbePoint p)
        {
            m_frequency = p.Frequency;
            m_input = p.Input;
            m_output = p.Output;
        }

        public ProbePoint(int frequency, ref ProbePoint p)
        {
            m_frequency = frequency;
            m_input = p.Input;
            m_output = p.Output;
        }
        /// <summary>
        /// Output takes the gain and input is 0, so Gain round-trips unchanged.
        /// </summary>
        public ProbePoint(ref GainPoint p)
        {
            m_frequency = p.Frequency;
            m_input = 0.0;
            m_output = p.Gain;
        }
        public ProbePoint(int frequency, ref GainPoint p)
        {
            m_frequency = frequency;
            m_input = 0.0;
            m_output = p.Gain;
        }

        public enum Type
        {
            Output,
            Input,
            Gain,
            RGain,
            ProbeInput,
            InGain
        }

        /// <summary>
        /// Gets and sets the frequency.
        /// </summary>
        public int Frequency { get => m_frequency;
            set => m_frequency = value; }

        /// <summary>
        /// Gets and sets input gain in dB
        /// </summary>
        [JsonConverter(typeof(NumberPrecisionConverter), 2)]
        public double Input { get => m_input;
            set => m_input = value; }

        /// <summary>
        /// Gets and sets output gain in dB
        /// </summary>
        [JsonConverter(typeof(NumberPrecisionConverter), 2)]
        public double Output { get => m_output;
            set => m_output = value; }

        [JsonIgnore]
        [CloneIgnore]
        public double Reference { get => Input; set => Input = value; }
        [JsonIgnore]
        [CloneIgnore]
        public double Probe { get => Output; set => Output = value; }

        /// <summary>
        /// Gain in dB is output minus input, e.g. 90 out and 60 in gives 30.
        /// </summary>
        [JsonIgnore]
        public double Gain => Output - Input;
        [JsonIgnore]
        public double RGain => Input - Output;

        [JsonIgnore]
        public bool IsEmpty => Frequency == 0;

        public double GetValue(Type type)
        {
            switch(type)
            {
                case Type.Output: return Output;
                case Type.Input:  return Input;
                case Type.Gain:   return Gain;
                case Type.RGain:  return RGain;
            }
            // Unknown types fall back to Output.
            return Output;
        }

        public ref ProbePoint CopyTo(ref ProbePoint p)
        {
            p.Frequency = Frequency;
            p.Input = Input;
            p.Output = Output;
            return ref p;
        }
        public override string ToString()
        {
            // Shows frequency, input and output to one decimal, e.g. "1000:60.0:90.0".
            return $"{Frequency}:{Input:F1}:{Output:F1}";
        }
    }
}
