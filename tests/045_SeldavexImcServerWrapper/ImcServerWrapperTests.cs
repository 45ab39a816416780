using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Himsa.IMC2.DataDefinitions;
using Himsa.Noah.IMC;
using Seldavex.Imc.ServerWrapper;
using Xunit;

namespace Tests.SeldavexImcServerWrapper
{
    public class ImcServerWrapperTests
    {
        /// <summary>The host's side: takes the server it is handed and the messages sent to it.</summary>
        private class FakeHost : IIMCClient
        {
            public readonly ManualResetEventSlim Ready = new ManualResetEventSlim();
            public readonly BlockingCollection<object> Messages = new BlockingCollection<object>();
            public IIMCServerEx Server;

            public void ServerReady(ref object server)
            {
                Server = (IIMCServerEx)server;
                Ready.Set();
            }

            public void DataReady(object data) => Messages.Add(data);

            public object NextMessage()
            {
                Assert.True(Messages.TryTake(out var item, 5000), "no message reached the host");
                return item;
            }
        }

        /// <summary>The control component, recording what the wrapper hands it.</summary>
        private class FakeControl : IImcControlServer
        {
            public IMC2CmdParamProtocolNo? Protocol;
            public ShowMode? ShowMode;
            public MeasurementConditions? Conditions;

            public IMC2RetParam SetProtocolNo(IMC2CmdParamProtocolNo protocolNo)
            {
                Protocol = protocolNo;
                return IMC2RetParam.OK;
            }

            public IMC2RetParam SetShowModule(ShowModuleEX data, out ShowModule returnValue)
            {
                ShowMode = data.ShowMode;
                returnValue = new ShowModule { DisplayMode = data.ShowMode };
                return IMC2RetParam.OK;
            }

            public IMC2RetParam SetMeasurementConditions(ref MeasurementConditions measurementConditions)
            {
                Conditions = measurementConditions;
                measurementConditions.SignalType = TSignalType.nstStationary;
                return IMC2RetParam.NotSupported;
            }

            public void RaiseCurve(IEnumerable<MeasurementPoint> curve, MeasurementConditions conditions) =>
                NewCurveReady?.Invoke(curve, conditions, "");

            public IMC2RetParam GetCouplerCodes(out CouplerCodes couplerCodes) { couplerCodes = null; return IMC2RetParam.OK; }
            public IMC2RetParam GetMeasurementTypes(out MeasurementTypes measurementTypes) { measurementTypes = default; return IMC2RetParam.OK; }
            public IMC2RetParam GetSignalTypes(out SignalProperties signalProperties) { signalProperties = null; return IMC2RetParam.OK; }
            public IMC2RetParam GetUnaveragedData(out IEnumerable<IEnumerable<MeasurementPoint>> unaveragedData) { unaveragedData = null; return IMC2RetParam.OK; }
            public IMC2RetParam GetTargetCurve(out TargetCurve targetCurve) { targetCurve = null; return IMC2RetParam.OK; }
            public IMC2RetParam SetMaxSoundLevel(SoundLevel data, out string returnValue) { returnValue = null; return IMC2RetParam.OK; }
            public IMC2RetParam SetComment(string comment) => IMC2RetParam.OK;
            public IMC2RetParam MeasurementMode(TMeasurementCalibrationMode measurementCalibrationMode) => IMC2RetParam.OK;
            public IMC2RetParam SetTargetCurve(TargetCurve targetCurve) => IMC2RetParam.OK;
            public IMC2RetParam ClearCurve(ClearCurves clearCurves) => IMC2RetParam.OK;
            public IMC2RetParam ShowSide(TSide earSide) => IMC2RetParam.OK;
            public IMC2RetParam StartTubeCalibration(ProbeCalibration probeCalibration) => IMC2RetParam.OK;
            public IMC2RetParam PerformInSituCalibration(int info) => IMC2RetParam.OK;
            public IMC2RetParam PrepareSystem(PrepareSystem prepareSystem) => IMC2RetParam.OK;
            public IMC2RetParam StartMeasurement(int index) => IMC2RetParam.OK;
            public IMC2RetParam StopMeasurement(int index) => IMC2RetParam.OK;
            public IMC2RetParam StoreData() => IMC2RetParam.OK;
            public void Stop() { }
            public IMC2RetParam SuppressInSituCalibration(int info) => IMC2RetParam.OK;
            public void UnhandledByWrapperCommand(int commandId, int info, ref object data, ref int result) { }
            public IMC2RetParam GetSignalProperties(out SignalProperties signalProperties) { signalProperties = null; return IMC2RetParam.OK; }
            public void HandleDataSendError() { }
            public IMC2RetParam CustomCommand(ref object data) => IMC2RetParam.OK;

            public event Action<string> InSituCalibrationEnded;
            public event Action Heartbeat;
            public event Action<IEnumerable<MeasurementPoint>, MeasurementConditions, string> NewCurveReady;
            public event Action<string> MeasurementEnded;
            public event Action<string> ExternalEventOccured;
            public event Action<TSide, string> TubeCalibrationEnded;
            public event Action<IMCErrorType, string> ErrorOccurred;
            public event Action PrepareSystemEnded;
        }

        private static IIMCServerEx Connect(FakeHost host, FakeControl control)
        {
            var wrapper = new ImcServerWrapper();
            Assert.True(wrapper.InitNoahImcServerSide(host));
            wrapper.InitImcControlServer(control);
            Assert.True(host.Ready.Wait(5000), "the server never reported ready");
            return host.Server;
        }

        private static int Send(IIMCServerEx server, IMCCommandEnum command, int info, ref object data)
        {
            var result = -1;
            server.CommandEx((int)command, info, ref data, ref result);
            return result;
        }

        [Fact]
        public void HostCommandsReachTheControlAndCurvesReachTheHost()
        {
            var host = new FakeHost();
            var control = new FakeControl();
            var server = Connect(host, control);

            // Protocol 1 (TIG): show module carries no data, the wrapper asks to show the full UI.
            object data = null;
            Assert.Equal(1, Send(server, IMCCommandEnum.oc_ShowModule, 0, ref data));
            Assert.Equal(ShowMode.FullUI, control.ShowMode);

            // Switching to the IMC2 protocol is itself handled in the new mode.
            Assert.Equal((int)IMC2RetParam.OK,
                Send(server, IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200, ref data));
            Assert.Equal(IMC2CmdParamProtocolNo.V2200, control.Protocol);

            // Conditions go in by value, the control's corrections come back in data.
            data = new MeasurementConditions { Side = TSide.Right, SignalLevel = 65, SignalType = TSignalType.PulsedTone };
            Assert.Equal((int)IMC2RetParam.NotSupported, Send(server, IMCCommandEnum.ic_SetMeasurement, 0, ref data));
            Assert.Equal(65, control.Conditions.Value.SignalLevel);
            Assert.Equal(TSignalType.nstStationary, ((MeasurementConditions)data).SignalType);

            var curve = new List<MeasurementPoint>
            {
                new MeasurementPoint { Frequency = 1000, Input = 65m, Output = 80.5m },
                new MeasurementPoint { Frequency = 2000, Input = 65m, Output = 78m }
            };
            control.RaiseCurve(curve, control.Conditions.Value);

            var message = Assert.IsType<DataReady>(host.NextMessage());
            Assert.Equal(DataReadyType.NewCurve, message.Status);
            Assert.Equal(TSide.Right, message.Side);
            Assert.Equal("", message.StatusText);
            Assert.Equal(new[] { 80.5m, 78m }, message.Data.Select(p => p.Output));
        }

        [Fact]
        public void CommandWithWrongDataIsRefusedAndReportedToTheHost()
        {
            var host = new FakeHost();
            var server = Connect(host, new FakeControl());
            object data = null;
            Send(server, IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200, ref data);

            data = "not a side";
            var result = Send(server, IMCCommandEnum.ic_ShowSide, 0, ref data);

            Assert.Equal(4, result); // ocer_NotSupported
            var error = Assert.IsType<ErrorInfo>(host.NextMessage());
            Assert.Equal(IMCErrorType.UnableToGetDataFromDFM, error.ErrorType);
            Assert.False(string.IsNullOrEmpty(error.StatusText));
        }
    }
}
