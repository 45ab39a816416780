using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Aud
{
    /// <summary>
    /// Which transducer sits on which output of the device. It is kept as lines "output=transducer
    /// id", and read back through the transducer manager's ids.
    /// </summary>
    public class TransducerOutputMap : PropertyChangeHelper, ITransducerOutputMap
    {
        private readonly Func<string, ITransducer> m_findTransducer;
        private readonly Dictionary<OutputType, ITransducer> m_outputMap = new Dictionary<OutputType, ITransducer>();

        public TransducerOutputMap(Func<string, ITransducer> findTransducer)
        {
            m_findTransducer = findTransducer;
        }

        public IDictionary<OutputType, ITransducer> OutputMap => m_outputMap;

        public byte[] ToBinary()
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", m_outputMap.Select(p => $"{p.Key}={p.Value?.Id}")));
        }

        /// <summary>
        /// Replaces the map; data with a line that names no output or no known transducer leaves
        /// it as it was.
        /// </summary>
        public bool FromBinary(byte[] data)
        {
            if (data == null)
                return false;
            var map = new Dictionary<OutputType, ITransducer>();
            foreach (var line in Encoding.UTF8.GetString(data).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = line.Split('=');
                ITransducer transducer;
                if (pair.Length != 2 || !Enum.TryParse(pair[0], out OutputType output) || (transducer = m_findTransducer(pair[1])) == null)
                    return false;
                map[output] = transducer;
            }

            m_outputMap.Clear();
            foreach (var pair in map)
                m_outputMap[pair.Key] = pair.Value;
            OnPropertyChanged(nameof(OutputMap));
            return true;
        }

        public void Export(string path)
        {
            File.WriteAllBytes(path, ToBinary());
        }

        public bool Import(string path)
        {
            return File.Exists(path) && FromBinary(File.ReadAllBytes(path));
        }
    }
}
