/*
 * Declares calibration storage: an output map, calibrations added by object and removed by
 * transducer id, and Load and Save that report a bool.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface IAudiometerCalibrationStorage
    {
        bool IsReadOnly { get; }
        ITransducerOutputMap OutputMap { get; set; }
        IEnumerable<ITransducerCalibration> Calibrations { get; }
        void Add(ITransducerCalibration calibration);
        void Remove(string transducerId);
        bool Load();
        bool Save();
        void Clear();
    }

}
