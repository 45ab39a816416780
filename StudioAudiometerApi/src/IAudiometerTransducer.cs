/*
 * Read-only view of a transducer: identity, type, subtype and flags, short and long names, serial
 * number per ear, calibration time, and RETSPL values as (frequency, level) pairs.
 */
using System;
using System.Collections.Generic;

namespace StudioAudiometerApi
{
    public interface IAudiometerTransducer
    {
        string Id { get; }

        TransducerType Type { get; }
        TransducerSubType SubType { get; }
        TransducerFlags Flags { get; }

        string Name { get; }
        string LongName { get; }

        string GetSerialNumber(Earside earside);
        DateTime CalibrationTime { get; }

        IList<(int frequency, double splAtFreq)> RETSPLs { get; }
    }
}
