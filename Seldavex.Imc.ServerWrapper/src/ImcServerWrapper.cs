using System;
using System.Collections.Generic;
using Himsa.IMC2.DataDefinitions;
using Himsa.Noah.IMC;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Seldavex.Imc.ServerWrapper
{
  /// <summary>
  /// Bridges the host's IMC client to an IImcControlServer. Call an Init or Connect method first,
  /// because InitImcControlServer and InitLogging write into the server object those methods
  /// create.
  /// </summary>
  public class ImcServerWrapper : IImcServerWrapper
  {
    private NoahImcServer noahImcServerSide;
    public bool InitNoahImcServerSide(IIMCClient imcClient)
    {
      // A new server object is created on every call, even when imcClient is null, so a later
      // InitImcControlServer always has a target.
      noahImcServerSide = new NoahImcServer();
      if (imcClient != null)
      {
        noahImcServerSide.ConnectToClient(imcClient);
        return(true);
      }
      else
        return(false);
    }

    /// <summary>
    /// Reaches a host already listening on the local machine over .NET Remoting and connects to its
    /// client object.
    /// </summary>
    public bool ConnectStandalone()
    {
      System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider provider = 
        new System.Runtime.Remoting.Channels.BinaryServerFormatterSinkProvider();
      // The Low filter level limits which types the binary formatter will deserialize from
      // incoming calls.
      provider.TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
      System.Collections.Hashtable channelSettings = new System.Collections.Hashtable();
      // Port 0 lets the system choose a free port. The channel only needs to exist so the host can
      // call back into this process.
      channelSettings["port"] = 0;
      channelSettings["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
      // Requests from other machines are refused, so only local callers can reach the registered
      // channel.
      channelSettings["rejectRemoteRequests"] = true;
      System.Runtime.Remoting.Channels.Tcp.TcpChannel oChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(
        channelSettings, null, provider);
      // Registering the same channel twice in one process throws, so this method is meant to be
      // called once.
      System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(oChannel, false);
      // GetObject only builds a proxy and never contacts the host. A host that is not running
      // shows up on the first call, not here.
      IIMCClient oIMCHost = (IIMCClient) Activator.GetObject(typeof(IIMCClient), "tcp://localhost:11162/GalmeriaImcClient");
      return (InitNoahImcServerSide(oIMCHost));
    }

    public void InitImcControlServer(IImcControlServer imcControl)
    {
      // Throws a NullReferenceException if neither InitNoahImcServerSide nor ConnectStandalone has
      // run yet.
      noahImcServerSide.ImcControlServer = imcControl;
    }

    public void InitLogging(ILogger logger)
    {
      noahImcServerSide.Logger = logger;
    }
  }


  /// <summary>
  /// Server side of the IMC link. Host commands go to the control component, and control events are
  /// queued and sent back to the host on a single background task.
  /// </summary>
  internal class NoahImcServer : MarshalByRefObject, IIMCServerEx, IIMCServer
  {
    /// <summary>
    /// Starts in the older TIG protocol. CommandEx leaves it for good once oc_SetProtocolNo arrives
    /// with the V2200 value, and nothing switches it back.
    /// </summary>
    private bool _isRunningProtocol1 = true;
    private IIMCClient _imcClient;
    private IImcControlServer _imcControl;
    /// <summary>
    /// Unbounded queue. Add never blocks, so a slow host makes the queue grow rather than stall the
    /// event source.
    /// </summary>
    private readonly System.Collections.Concurrent.BlockingCollection<Object> _dataReadyItems = new System.Collections.Concurrent.BlockingCollection<object>();
    private System.Threading.Tasks.Task _task;
    
    internal ILogger Logger;

    private readonly JsonSerializerSettings _options;

    public NoahImcServer()
    {
      _options = new JsonSerializerSettings
      {
        Formatting = Formatting.Indented,
        TypeNameHandling = TypeNameHandling.None
      };
      // Enums are written as names, and ShowModuleEX as a two-element array, so the debug log
      // stays readable.
      _options.Converters.Add(new StringEnumConverter());
      _options.Converters.Add(new ShowModuleExConverter());
    }

    /// <summary>
    /// Process messages from IMC_Control
    /// </summary>
    public IImcControlServer ImcControlServer
    {
      set
      {
        // Handlers from an earlier control object are never detached. Assigning a second object
        // leaves the first one still raising events into this server.
        _imcControl = value;
        if (_imcControl != null)
        {
          _imcControl.Heartbeat += ImcControlHeartbeat;
          _imcControl.InSituCalibrationEnded += ImcControlCalibrateOpenFitEnded;
          _imcControl.NewCurveReady += ImcControlOnNewCurveReady;
          _imcControl.TubeCalibrationEnded += ImcControlOnTubeCalibrationEnded;
          _imcControl.ErrorOccurred += ImcControlErrorOccurred;
          _imcControl.MeasurementEnded += ImcControlOnMeasurementEnded;
          _imcControl.PrepareSystemEnded += ImcControlPrepareSystemEnded;
          _imcControl.ExternalEventOccured += ImcExternalEvent;
          
          // ServerReady runs on a separate thread so this setter returns before the host calls
          // back. It reads _imcClient, so ConnectToClient must already have been called.
          var serverReadyThread = new System.Threading.Thread(SetServerReady);
          serverReadyThread.Start();
        }
      }
    }

    // In its own — mostly to give the commands time to be set
    private void SetServerReady()
    {
      object gotserverready = this;
      try
      {
        _imcClient.ServerReady(ref gotserverready);
      }
      catch (Exception ex)
      {
        Logger?.LogError(ex, "ServerReady could not be delivered to the IMC client.");
      }
    }

    /// <summary>
    /// Logs the item, then queues it. Throws before queuing if no client is connected.
    /// </summary>
    private void SendDataReady(object data)
    {
      var result = -1;
      Log("ToGenie", 255, -1, ref data, ref result);
      CheckIfImcClientOk();
      _dataReadyItems.Add(data);
      // Events may arrive on several threads, and this check is not locked, so two first calls at
      // once could each start a sender task.
      if (_task == null)
      {
        _task = System.Threading.Tasks.Task.Factory.StartNew(() => { SendDataTask(); });
      }
    }

    /// <summary>
    /// Sends queued items in order on one task. Any failure ends the loop for good. _task is not
    /// cleared afterwards, so later items are queued but never sent.
    /// </summary>
    private void SendDataTask()
    {
      try
      {
        // CompleteAdding is never called on this queue, so the loop only ends when an exception is
        // thrown.
        while (!_dataReadyItems.IsCompleted)
        {
          // Loop will wait on the Take() method until an item is available or
          // until the blocking collection has been marked as complete for adding.
          object item = _dataReadyItems.Take();
          _imcClient.DataReady(item);
        }
      }
      catch (Exception)
      {
        // Also runs if _imcClient was set to null by Stop while the task was waiting, because
        // DataReady then throws.
        _imcControl.HandleDataSendError();
      }
    }

    private DataReady CreateDataReady(IEnumerable<MeasurementPoint> data, DataReadyType type, string optionalStatusText)
    {
      return new DataReady
      {
        Data = data,
        Status = type,
        StatusText = optionalStatusText ?? ""
      };
    }

    private DataReady CreateDataReady(IEnumerable<MeasurementPoint> data, DataReadyType type,
      MeasurementConditions measurementConditions, string optionalStatusText)
    {
      var result = CreateDataReady(data, type, optionalStatusText);
      // measurementConditions must not be null. Only curve events carry a side taken from the
      // conditions.
      result.Side = measurementConditions.Side;
      return result;
    }

    private void CheckIfImcClientOk()
    {
      if (_imcClient == null)
        throw new NullReferenceException("IMC client is uninitialized.");
    }

    public void ConnectToClient(IIMCClient imcClient)
    {
      _imcClient = imcClient;
    }

    // ReSharper disable once UnusedMember.Global
    public override object InitializeLifetimeService()
    {
      // A null lease keeps this remoted object alive for the whole process, instead of it expiring
      // after the default lease time.
      return null;
    }

    private void ImcControlCalibrateOpenFitEnded(string optionalStatusText)
    {
      SendDataReady(CreateDataReady(null, DataReadyType.InSituCalibationEnded, optionalStatusText));
    }

    private void ImcControlHeartbeat()
    {
      SendDataReady(CreateDataReady(null, DataReadyType.HeartBeat, ""));
    }

    private void ImcExternalEvent(string statusText)
    {
      SendDataReady(CreateDataReady(null, DataReadyType.ExternalEventOccurred, statusText));
    }

    private void ImcControlOnMeasurementEnded(string optionalStatusText)
    {
      SendDataReady(CreateDataReady(null, DataReadyType.MeasurementEnded, optionalStatusText));
    }

    private void ImcControlOnTubeCalibrationEnded(TSide earSide, string optionalStatusText)
    {
      // The ear side is set after creation because this event carries the side separately, not in
      // measurement conditions.
      var data = CreateDataReady(null, DataReadyType.CalibrationTubeCalibratonEnded, optionalStatusText);
      data.Side = earSide;
      SendDataReady(data);
    }

    private void ImcControlErrorOccurred(IMCErrorType errorType, string optionalText)
    {
      // Errors are queued as ErrorInfo, not DataReady, so the host must check the item type.
      var data = new ErrorInfo
      {
        ErrorType = errorType,
        StatusText = optionalText
      };
      SendDataReady(data);
    }

    private void ImcControlOnNewCurveReady(IEnumerable<MeasurementPoint> curve,
      MeasurementConditions measurementConditions, string optionalStatusText)
    {
      SendDataReady(CreateDataReady(curve, DataReadyType.NewCurve, measurementConditions, optionalStatusText));
    }

    private void ImcControlPrepareSystemEnded()
    {
      SendDataReady(CreateDataReady(null, DataReadyType.PrepareSystemEnded, ""));
    }

    // ReSharper disable once UnusedParameter.Local
    public Int32 Command(Int32 commandId, Int32 info, out Object data)
    {
      // Plain IIMCServer callers only get a fixed string, and their command id is echoed back as
      // the result.
      data = "Hello World from IMCServer";
      return commandId; 
    }

    /// <summary>
    /// The data is serialized even when debug logging is off, so every command pays the cost of
    /// serialization.
    /// </summary>
    private void Log(string type, int commandId, int info, ref object data, ref int result)
    {
      var dataJson = String.Empty;
      try
      {
        dataJson = 
          JsonConvert.SerializeObject(data, _options);
      }
      catch (Exception)
      {
        // If data is null, SerializeObject returns "null" and does not throw, so GetType here only
        // runs on a non-null value.
        dataJson = "Can not serialize object of type " + data.GetType().Name;
      }
      if (Logger != null && Logger.IsEnabled(LogLevel.Debug))
        Logger.LogDebug("{0}: {1}, info: {2}, result: {3}{4}", 
          type, (IMCCommandEnum) commandId, info, result, dataJson);
    }
    
    /// <summary>
    /// Entry point for host commands. Protocol selection happens first, so the oc_SetProtocolNo
    /// command that switches protocols is itself handled in the new mode.
    /// </summary>
    public void CommandEx(Int32 commandId, Int32 info, ref Object data, ref Int32 result)
    {
      Log("Start", commandId, info, ref data, ref result);
      // Only this exact pair of command and info values leaves protocol 1. Any other protocol
      // number keeps the old dispatch.
      if (commandId == (int) IMCCommandEnum.oc_SetProtocolNo 
          && info == ((int) IMC2CmdParamProtocolNo.V2200))
      {
        // Reset if switching back to SW-protocol after command meas-mode2/3 
        _isRunningProtocol1 = false;
      }

      if (_isRunningProtocol1)
      {
        CommandEx1(commandId, info, ref data, ref result);
      }
      else
      {
        if (_imcControl != null)
        {
          try
          {
            // Command ids are read as IMCCommandEnum here, and as TIGCmdNo in CommandEx1. The same
            // number can mean different commands in the two protocols.
            IMCCommandEnum imcCommand = (IMCCommandEnum) commandId;
            switch (imcCommand)
            {
              case IMCCommandEnum.ic_Calibration:
                // Casts throw InvalidCastException when the host sends the wrong data type. The
                // catch below turns that into ocer_NotSupported plus an error event.
                ProbeCalibration probeCalibration = (ProbeCalibration) data;
                result = (int) _imcControl.StartTubeCalibration(probeCalibration);
                break;
              case IMCCommandEnum.ic_ClrCurve:
                result = (int) _imcControl.ClearCurve((ClearCurves)data);
                break;
              case IMCCommandEnum.ic_SetComment:
                result = (int) _imcControl.SetComment((String) data);
                break;
              // Hard coding the interfaces — trust the IMC
              case IMCCommandEnum.ic_GetCMeasTypes:
                result = (int) _imcControl.GetMeasurementTypes(out var measurement);
                data = measurement;
                break;
              case IMCCommandEnum.ic_GetCouplerCode:
                result = (int) _imcControl.GetCouplerCodes(out var coupler);
                data = coupler;
                break;
              case IMCCommandEnum.ic_GetCSignalTypes:
                result = (int) _imcControl.GetSignalProperties(out var signal);
                data = signal;
                break;
              case IMCCommandEnum.ic_GetUnAvData:
                result = (int) _imcControl.GetUnaveragedData(out var unAveraged);
                data = unAveraged;
                break;
              case IMCCommandEnum.ic_GetTargetCurve:
                result = (int) _imcControl.GetTargetCurve(out var targetCurve);
                data = targetCurve;
                break;
              case IMCCommandEnum.oc_MeasurementMode:
                result = (int)_imcControl.MeasurementMode((TMeasurementCalibrationMode)data);
                break;
              case IMCCommandEnum.ic_SetSignalLevel:
                result = (int)_imcControl.SetMaxSoundLevel((SoundLevel) data, out var errorMessage);
                data = errorMessage;
                break;
              case IMCCommandEnum.ic_SetMeasurement:
                var measurementConditions = (MeasurementConditions) data;
                result = (int) _imcControl.SetMeasurementConditions(ref measurementConditions);
                data = measurementConditions;
                break;
              case IMCCommandEnum.ic_SetTargetCurve:
                result = (int) _imcControl.SetTargetCurve((TargetCurve) data);
                break;
              case IMCCommandEnum.ic_ShowSide:
                result = (int) _imcControl.ShowSide((TSide) data);
                break;
              case IMCCommandEnum.ic_StartMeas:
                result = (int) _imcControl.StartMeasurement(info);
                break;
              case IMCCommandEnum.ic_StopMeas:
                result = (int) _imcControl.StopMeasurement(info);
                break;
              case IMCCommandEnum.ic_StoreData:
                result = (int) _imcControl.StoreData();
                break;
              case IMCCommandEnum.oc_SuppressInSituCalibration:
                result = (int) _imcControl.SuppressInSituCalibration(info);
                break;
              
              case IMCCommandEnum.oc_SetProtocolNo:
                result = (int) _imcControl.SetProtocolNo((IMC2CmdParamProtocolNo) info);
                break;
              case IMCCommandEnum.oc_ShowModule:
                // If data is not a ShowModuleEX, result keeps the caller's value and data is
                // replaced by a default ShowModule.
                ShowModule showModuleReturnValue = default(ShowModule);
                if (data is ShowModuleEX)
                {
                  result = (int) _imcControl.SetShowModule((ShowModuleEX) data, out showModuleReturnValue);
                }
                data = showModuleReturnValue;
                break;
              case IMCCommandEnum.oc_PerformInSituCalibration:
                result = (int) _imcControl.PerformInSituCalibration(info);
                break;
              case IMCCommandEnum.oc_PrepareSystem:
                result = (int) _imcControl.PrepareSystem((PrepareSystem) data);
                break;
              case IMCCommandEnum.oc_CustomCommand:
                result = (int) _imcControl.CustomCommand(ref data);
                break;
              default:
                // and now backpedal
                _imcControl.UnhandledByWrapperCommand(commandId, info, ref data, ref result);
                break;
            }
            Log("End", commandId, info, ref data, ref result);
          }
          catch (Exception ex)
          {
            result = (int) TIGResult.ocer_NotSupported;
            // A failed command is also reported to the host as an error event, through the same
            // queue as other events.
            ImcControlErrorOccurred(IMCErrorType.UnableToGetDataFromDFM, ex.Message);
            Log("Error", commandId, info, ref data, ref result);
          }
        }
        else
        {
          // Returned as a raw value when no control object has been set.
          result = 2;
        }
      }
    }

    /// <summary>
    /// Events raised after this point make SendDataReady throw, because the client reference is
    /// gone.
    /// </summary>
    public void Stop()
    {
      _imcControl.Stop();
      _imcClient = null;
    }

    /// <summary>
    /// Older TIG dispatch. Only three commands are handled, and every other id becomes ocer_Other.
    /// </summary>
    public void CommandEx1(Int32 commandId, Int32 info, ref Object data, ref Int32 result)
    {
      if (_imcControl == null)
      {
        result = (int) TIGResult.ocer_NotSupported;
        return;
      }
      try
      {
        TIGCmdNo tigCommand = (TIGCmdNo) commandId;
        switch (tigCommand)
        {
          case TIGCmdNo.oc_SetProtocolNo:
            result = (int) _imcControl.SetProtocolNo((IMC2CmdParamProtocolNo) info);
            break;
          case TIGCmdNo.oc_ShowModule:
            // Protocol 1 carries no module data, so a Show request is always built here.
            var showModule = new ShowModuleEX
            {
              ShowMode = ShowMode.FullUI
            };
            if (_imcControl.SetShowModule(showModule, out var showModuleReturnValue) == IMC2RetParam.OK)
            {
              // 1 stands for success in this protocol. Any return value other than OK is mapped
              // to ocer_NotSupported.
              result = 1;
            }
            else
            {
              result = (int) TIGResult.ocer_NotSupported;
            }
            break;
          case TIGCmdNo.ic_StoreData:
            result = (int) _imcControl.StoreData();
            break;
          default:
            throw new ArgumentOutOfRangeException();
        }
      }
      catch (Exception)
      {
        result = (int) TIGResult.ocer_Other;
      }
    }

    #region Protocol 1 SW
    // From Noah.IMCServer

    public enum TIGCmdNo
    {
	    /**
	    * Sets actual used IMC protocol.
	    *	Parameter info: IN IMC2CmdParamProtocolNo SW = 1
	    *	Parameter *data:
	    *		IN NULL
	    *		OUT NULL
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNotSupported contradictens for actual configuration of IMC
	    **/
	    oc_SetProtocolNo = 1,

	    /**
	    * Shows/hides hardware dependent modules (MED & MEM).
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN ShowModule SW = 2
	    *		OUT ShowModule SW= 2 returns status after "action"
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNotSupported contradictens for actual configuration of IMC
	    **/
	    oc_ShowModule = 2,

	    /**
	    * returns the signal line SW= 17
	    *         type possibilities 
	    *         maximum sound level
	    *         
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN pointer to SoundLevel
	    *		OUT pointer to SoundLevel returned value
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCSignalLevel = 17,

	    /**
	    * returns the signal line SW= 18
	    * type possibilities
	    *         Chirp
	    *         Click
	    *         
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN not used 
	    *		OUT SignalProperties
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCSignalTypes = 18,

	    /**
	    * returns the frequency range SW= 19
	    * not used in SW currently, SW uses always 800-4000
	    * 
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN FrequencyRange  
	    *		OUT FrequencyRange  
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCSFreqRange = 19,

	    /**
	    * returns the coupler codes SW= 20
	    * possibilities are
	    *         code       name      explanation
	    *         JT          None      measurement coupler or no codes read  
	    *         P2          P2        P2 coupler 
	    *         AU          AA        Code From Audible For IHP 
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN not used   
	    *		OUT CouplerCodes   
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCSCCodes = 20,

	    /**
	    * returns the measurement types ss a C-string  SW= 21
	    * type possibilities:
	    * 	MT_None=0,
	    *   MT_CMesAnHear=1,
	    *   MT_AcuWave3=2,
	    *   MT_BioMicSweep=3,
	    *   MT_BioMicWide=4,
	    *   MT_BioMicSingleStep=5,
	    *   MT_InSitu=6
    
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN not used   
	    *		OUT MeasurementTypes   
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCMeasTypes = 21,

	    /**
	    * @brief returns the signtured Name SW= 22
	    * 	
	    *	Parameter info: interpretation as SignatureLoad2 enum "Feature Flags"
	    *					or SignatureLoad2 info payload
	    *	Parameter *data:
	    *			NULL
	    *
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_GetCSignalName = 22,

	    /**
	    * sets the signature level SW= 33
	    * possibilities are
	    *         male      male (70-75 dB)  
	    *         female      female (65-70dB)  
	    * 
	    *	Parameter info: IN not used  
	    *	Parameter *data:
	    *		IN type of SoundLevel  * 	
	    *		OUT SoundLevel
	    *	Return Values -> IMC2RetParam:
    *		IMCOk
	    *		IMCWarning if sensitivity changed (data = errormessage)
	    *		IMCNVError if invalid values (data = errormessage)
	    **/
	    ic_SetSignalLevel = 33,

	    /**
	    * Sets type of signature SW= 34
	    * possibilities are
	    *         chirp      chirp signature  
	    *         click      click signature  
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN type of SignalType
	    *		OUT SignalType -> chirp
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_SetSignalType = 34,


	    /**
	    * Sets range of frequencies for Chirp Signature SW= 35
	    * 
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN pointer to FrequencyRange
	    *		OUT pointer to FrequencyRange
	    *	Return Values -> IMC2RetParam:
	    *		IMCOK if leaks are ok
	    *		IMCWarning if leaks are not ok
	    *		IMCNVError if invalid value
	    **/
	    ic_SetFreqRange = 35,

	    /**
	    * Sets Coupler type SW= 36
	    * possibilities are
	    *         code       name      explanation
	    *         JT          None      measurement coupler or no codes read  
	    *         P2          P2        P2 coupler 
	    *         AU          AA        Code From Audible For IHP 
	    * 
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN pointer to SetCouplerCode
	    *		OUT pointer to error message
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCWarning if the new pressure leaks the last test
	    *		IMCNVError if invalid value
	    **/
	    ic_SetCouplerCode = 36,

	    /**
	    * Sets Measurement Procedure and parameters SW=37
    
	    * 
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *		IN measurement parameters IMCMeasurement
	    *		OUT sMeaErrorMessage error message  
	    *	Return Values -> IMC2RetParam:
	    *		IMCOk
	    *		IMCNVError if invalid value
	    **/
	    ic_SetMeasurement = 37,

	    /**
	    * Sets Target file name
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *			IN    pointer to IMCTargets
	    *			OUT  pointer to string containing error message  
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk
	    *          IMCNVError  on invalid parameter
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_SetTargetCurve = 38,

	    /**
	    * clear Post Curve from Curve Memory
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *			IN    pointer to BoolClr
	    *			OUT  pointer to string containing error message  
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk
	    *          IMCNVError  on invalid parameter
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_ClrCurve = 39,

	    /**
	    * set side
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data:
	    *			IN    pointer to IMCSide
	    *			OUT  result of operation
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk
	    *          IMCNVError  on invalid parameter
	    *	        IMCNotSupported if not available for actual configuration
	    */
	    ic_ShowSide = 40,

	    /**
	    * start calibration   SW=48
	    * 
	    *	Parameter info: IN not used
	    *	Parameter *data: 
	    *			IN    NULL 
	    *			OUT  NULL
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk running
	    *          IMCError error
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_Calibration = 48,

	    /**
	    * Starts Measurement SW = 49
	    * 
	    *	Parameter info: measurement index to use  
	    *
	    *	Parameter *data: IN
	    *			NULL 
	    *			OUT  NULL
	    *
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk running
	    *          IMCError error
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_StartMeas = 49,

	    /**
	    * Stiops Measurment SW = 50
	    * 
	    *	Parameter info: measurement index to use  
	    *
	    *	Parameter *data: 
	    *			IN NULL 
	    *			OUT NULL
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk 
	    *          IMCError error
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_StopMeas = 50,

	    /**
	    * Store data SW = 51
	    * 
	    *	Parameter info: Meas. index to use
	    *	Parameter *data: 
	    *			IN NULL 
	    *			OUT NULL
	    *
	    *	@return: 
	    *	Return Values -> IMC2RetParam:
	    *		 	IMCOk 
	    *	       IMCNotSupported if not available for actual configuration
	    */
	    ic_StoreData = 51,

        ic_Reserved = 255
    }

    public enum TIGResult
    {
      ocer_Running		 = 3,

      ocer_NotSupported= 4,

      ocer_Communication= 5,

      ocer_Other= 6
    }

    #endregion
  }

  /// <summary>
  /// Write-only converter, used only for log output. Deserializing a ShowModuleEX through it
  /// throws.
  /// </summary>
  public class ShowModuleExConverter : JsonConverter<ShowModuleEX>
  {
    public override void WriteJson(JsonWriter writer, ShowModuleEX value, JsonSerializer serializer)
    {
      writer.WriteStartArray();
      writer.WriteValue(value.ModulePosition.ToString());
      writer.WriteValue(value.ShowMode.ToString());
      writer.WriteEndArray();
    }

    public override ShowModuleEX ReadJson(JsonReader reader, Type objectType, ShowModuleEX existingValue,
      bool hasExistingValue,
      JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }
  }
}
