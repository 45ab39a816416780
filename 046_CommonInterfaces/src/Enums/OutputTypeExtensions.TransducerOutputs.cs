using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Interfaces.Enums
{
    public static partial class OutputTypeExtensions
    {
        /// <summary>
        /// Every transducer output (AC, BC or FF) without its side bits, each value once.
        /// </summary>
        public static IList<OutputType> GetTransducerOutputs() =>
            Enum.GetValues(typeof(OutputType)).Cast<OutputType>()
                .Where(o => o.Side() == OutputType.Undefined && o.IsTransducer())
                .Distinct()
                .ToList();
    }
}
