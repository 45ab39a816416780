using System;
using System.Collections.Generic;
using Himsa.IMC2.DataDefinitions;

namespace Seldavex.Imc.ServerWrapper
{
  /// <summary>
  /// Interface: Control 
  /// </summary>
  public interface IImcControlServer
  {
    // Command IMC to server -------
    
    //  oc_SetProtocolNo = 1,
    IMC2RetParam SetProtocolNo(IMC2CmdParamProtocolNo protocolNo);

    //  oc_ShowModule = 2,
    IMC2RetParam SetShowModule(ShowModuleEX data, out ShowModule returnValue);

    /// ic_GetCSCCCodes = 20,
    IMC2RetParam GetCouplerCodes(out CouplerCodes couplerCodes);

    /// ic_GetCMeasTypes = 21,
    IMC2RetParam GetMeasurementTypes(out MeasurementTypes measurementTypes);

    /// ic_GetCSignalTypes = 18,
    IMC2RetParam GetSignalTypes(out SignalProperties signalProperties);

    // ic_GetUnAvDataTypes = 22,
    IMC2RetParam GetUnaveragedData(out IEnumerable<IEnumerable<MeasurementPoint>> unaveragedData);

    // ic_GetTargetCurve
    IMC2RetParam GetTargetCurve(out TargetCurve targetCurve);

    /// ic_SetSignalLevel = 33
    IMC2RetParam SetMaxSoundLevel(SoundLevel data, out String returnValue);

    /// ic_SetMeasurement = 37
    IMC2RetParam SetMeasurementConditions(ref MeasurementConditions measurementConditions);

    /// ic_SetComment
    IMC2RetParam SetComment(String comment);

    /// oc_MeasurementMode
    IMC2RetParam MeasurementMode(TMeasurementCalibrationMode measurementCalibrationMode);

    /// ic_SetTargetCurve = 38
    IMC2RetParam SetTargetCurve(TargetCurve targetCurve);

    /// ic_ClrCurve = 39
    IMC2RetParam ClearCurve(ClearCurves clearCurves);

    /// ic_ShowSide = 40
    IMC2RetParam ShowSide(TSide earSide);

    /// ic_Calibration = 48
    IMC2RetParam StartTubeCalibration(ProbeCalibration probeCalibration);

    /// oc_PerformInSituCalibration
    IMC2RetParam PerformInSituCalibration(int info);

    /// oc_PrepareSystem
    IMC2RetParam PrepareSystem(PrepareSystem prepareSystem);

    /// ic_StartMeas = 49
    IMC2RetParam StartMeasurement(int index);

    /// ic_StopMeas = 50
    IMC2RetParam StopMeasurement(int index);

    /// ic_StoreData = 51
    IMC2RetParam StoreData();

    /// Stop all activities, clean up
    void Stop();
   
    /// oc_SuppressInSituCalibration
    IMC2RetParam SuppressInSituCalibration(int info);

    // Events IMCServerWrapper to Genie ------

    /// IMC Server has calibrated and opened fit.
    event Action<String> InSituCalibrationEnded;
    
    /// Event called at regular interval
    event Action Heartbeat;

    /// New curve with definition in Himsa.IMC2.DataDefinitions
    event Action<IEnumerable<MeasurementPoint>, MeasurementConditions, String> NewCurveReady;

    /// Measurement ended, successfully or not
    event Action<String> MeasurementEnded;

    /// Mic or box power off
    event Action<String> ExternalEventOccured;

    /// Event to report side clearance/calibration changes
    event Action<TSide, String> TubeCalibrationEnded;

    /// Event to report an error message
    event Action<IMCErrorType, String> ErrorOccurred;
    
    /// Event that notifies that IMCServer has PrepareSystem process finished
    /// to report to Genie that IMCServer is available now
    event Action PrepareSystemEnded;

    /// All command not handled above.
    void UnhandledByWrapperCommand(int commandId, int info, ref Object data, ref Int32 result);

    /// <summary>
    /// Called for ic_GetCSignalTypes. GetSignalTypes is not called by the wrapper.
    /// </summary>
    IMC2RetParam GetSignalProperties(out SignalProperties signalProperties);

    // Error reporting from inside wrapper
    void HandleDataSendError();
    /// <summary>
    /// Called for oc_CustomCommand. The data is passed by ref, so the implementation can replace
    /// what goes back to the host.
    /// </summary>
    IMC2RetParam CustomCommand(ref object data);
  }
}
