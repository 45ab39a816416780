// Stand-in for the IMC2 data definitions (Himsa.IMC2.DataDefinitions), outside code no registry
// serves. The data holders and messages that cross between the host and the module, with the
// members their callers use. They are serializable because they travel over .NET Remoting.
using System;
using System.Collections.Generic;

namespace Himsa.IMC2.DataDefinitions
{
    /// <summary>One point of a curve: level in and out at a frequency.</summary>
    [Serializable]
    public class MeasurementPoint
    {
        public int Frequency { get; set; }
        public decimal Input { get; set; }
        public decimal Output { get; set; }
        public TPointStatus Status { get; set; }
        public decimal Percentile1 { get; set; }
        public decimal Percentile2 { get; set; }
        public decimal Percentile3 { get; set; }
    }

    /// <summary>How a measurement is to be made, or was made.</summary>
    [Serializable]
    public struct MeasurementConditions
    {
        public TSide Side { get; set; }
        public DateTime Date { get; set; }
        public TMeasurementIdentification MeasurementIdentification { get; set; }
        public TMeasurementMode MeasurementMode { get; set; }
        public TMeasurementResolution MeasurementResolution { get; set; }
        public TReferenceMicrophonePosition ReferenceMicrophonePostion { get; set; }
        public TSignalType SignalType { get; set; }
        public TSignalOutput SignalOutput { get; set; }
        public TTransducerType TransducerType { get; set; }
        public TCouplerType CouplerType { get; set; }
        public TCouplerAdapter CouplerAdapter { get; set; }
        public TAveragingType AveragingType { get; set; }
        /// <summary>Milliseconds; -1 for none.</summary>
        public int AveragingTime { get; set; }
        public TVocalEffort VocalEffort { get; set; }
        public int SignalLevel { get; set; }
        public int SignalDuration { get; set; }
        public int[] Percentiles { get; set; }
    }

    /// <summary>A message from the server to the host: a curve, or the end of a step.</summary>
    [Serializable]
    public class DataReady
    {
        public IEnumerable<MeasurementPoint> Data { get; set; }
        public DataReadyType Status { get; set; }
        public string StatusText { get; set; }
        public TSide Side { get; set; }
    }

    /// <summary>An error reported from the server to the host.</summary>
    [Serializable]
    public class ErrorInfo
    {
        public IMCErrorType ErrorType { get; set; }
        public string StatusText { get; set; }
    }

    /// <summary>Request to show or hide the module.</summary>
    [Serializable]
    public struct ShowModuleEX
    {
        public ShowMode ShowMode { get; set; }
        public int ModulePosition { get; set; }
    }

    /// <summary>The module's display state after a show request.</summary>
    [Serializable]
    public struct ShowModule
    {
        public ShowMode DisplayMode { get; set; }
    }

    [Serializable]
    public class CouplerCodes
    {
        public List<TCouplerType> Codes { get; set; }
    }

    [Serializable]
    public struct MeasurementTypes
    {
        public List<TMeasurementType> MeasTypes { get; set; }
    }

    /// <summary>One test signal the module offers, with its ranges.</summary>
    [Serializable]
    public class SignalProperty
    {
        public TSignalType SignalType { get; set; }
        public string SignalName { get; set; }
        public int FrequencyMin { get; set; }
        public int FrequencyMax { get; set; }
        public int LevelSplMin { get; set; }
        public int LevelSplMax { get; set; }
    }

    [Serializable]
    public class SignalProperties
    {
        public List<SignalProperty> Properties { get; set; }
    }

    /// <summary>Maximum levels for one side: one point at frequency 0 for a broadband limit.</summary>
    [Serializable]
    public class SoundLevel
    {
        public TSide Side { get; set; }
        public List<MeasurementPoint> MeasurePoints { get; set; }
    }

    /// <summary>Curves to clear: measurement index and curve type.</summary>
    [Serializable]
    public class ClearCurves
    {
        public List<Tuple<int, TCurveTypeCode>> Curves { get; set; }
    }

    [Serializable]
    public class ProbeCalibration
    {
        public TSide Side { get; set; }
    }

    [Serializable]
    public class TargetCurve
    {
    }

    [Serializable]
    public class PrepareSystem
    {
    }
}
