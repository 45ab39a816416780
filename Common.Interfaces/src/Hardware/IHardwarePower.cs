/*
 * Declares the supported PowerType values and, for each power type, the OutputType values that
 * require or use it, together with connection and optional voltage queries.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Hardware
{
    public interface IHardwarePower
    {
        PowerType[] SupportedPower { get; }
        IDictionary<PowerType, OutputType[]> RequirePower { get; }
        IDictionary<PowerType, OutputType[]> UsePower { get; }

        bool IsConnected(PowerType power);
        double? GetVoltage(PowerType power);
    }
}
