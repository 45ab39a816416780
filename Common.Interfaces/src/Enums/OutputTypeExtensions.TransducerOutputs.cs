using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Interfaces.Enums
{
    public static partial class OutputTypeExtensions
    {
        /// <summary>
        /// Every output a transducer list is kept for: each OutputType value without side bits
        /// (TDH, CanalCL, AC1, BC, ...), each once, Undefined left out.
        /// </summary>
        public static IList<OutputType> GetTransducerOutputs() =>
            Enum.GetValues(typeof(OutputType)).Cast<OutputType>()
                .Where(o => o != OutputType.Undefined && o.Side() == OutputType.Undefined)
                .Distinct()
                .ToList();
    }
}
