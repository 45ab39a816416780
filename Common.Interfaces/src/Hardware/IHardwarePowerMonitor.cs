/*
 * Declares power monitoring that can be switched on and off, maps power types to the outputs that
 * require or use them, answers per-power and per-output queries, and raises PowerChanged with a
 * list of outputs.
 */
using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IHardwarePowerMonitor
    {
        bool IsSupported { get; }

        bool IsActive { get; set; }

        IDictionary<PowerType, OutputType[]> RequirePower { get; }
        IDictionary<PowerType, OutputType[]> UsePower { get; }

        bool IsPowerConnected(PowerType powerType);

        bool IsOutputPowered(OutputType outputType);

        event Action<IList<OutputType>> PowerChanged;
    }
}
