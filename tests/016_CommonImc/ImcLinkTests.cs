using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Config.TestSettings.Rem;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Imc;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Interfaces.Targets;
using Common.SuiteTools;
using Common.TargetCalculator;
using Himsa.IMC2.DataDefinitions;
using Newtonsoft.Json.Linq;
using Seldavex.Imc.ServerWrapper;
using Seldavex.MvvmTools.Services;
using Tests.CommonSuiteTools;
using Tests.Shims;
using Xunit;

namespace Tests.CommonImc
{
    /// <summary>
    /// The IMC link as the host program drives it: commands through 045's server wrapper to the
    /// IMC control, a REM core measuring on a fake device, and the client's data of the suite.
    /// </summary>
    public class ImcLinkTests : IDisposable
    {
        private const int Ok = (int)IMC2RetParam.OK;
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "Imc_" + Guid.NewGuid().ToString("N"));
        private readonly FakeImcHost m_host = new FakeImcHost();
        private readonly FakeFft m_fft = new FakeFft();
        private readonly ImcRemCore m_core;
        private readonly FakeModuleController m_controller;
        private readonly ImcControl m_control;

        public ImcLinkTests()
        {
            SuiteProps.Configuration = new FakeConfiguration(m_dir);
            var settings = new FakeSettingsManager(new RemSettings(), new FittingSettings());
            SeldavexServiceProvider.Register<ISettingsManager>(settings);
            m_core = new ImcRemCore { Hardware = new FakeHardware(m_fft) };
            m_controller = new FakeModuleController(new FakeHardware { IsSimulated = false }, settings);
            m_control = new ImcControl(m_controller, m_core);

            var wrapper = new ImcServerWrapper();
            Assert.True(wrapper.InitNoahImcServerSide(m_host));
            wrapper.InitImcControlServer(m_control);
            m_host.WaitForServer();
            Assert.Equal(Ok, m_host.Command(IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200));
        }

        public void Dispose()
        {
            // The host's Stop closes the application; its UI-mode branch asks the dispatcher in a
            // form Mono lacks, so the control is left as it is and kept from finalizing (which stops it).
            GC.SuppressFinalize(m_control);
            SeldavexServiceProvider.UnRegister<ISettingsManager>();
            SuiteProps.Configuration = null;
            if (Directory.Exists(m_dir))
                Directory.Delete(m_dir, true);
        }

        private int SetConditions(TSide side)
        {
            object conditions = new MeasurementConditions
            {
                Side = side,
                MeasurementIdentification = TMeasurementIdentification.RealEarUnaidedResponse,
                MeasurementMode = TMeasurementMode.measREUR,
                SignalType = TSignalType.PureTone,
                SignalLevel = 65,
                AveragingTime = -1,
            };
            var result = m_host.Command(IMCCommandEnum.ic_SetMeasurement, 0, ref conditions);
            // REUR is measured as REM and reported back so.
            Assert.Equal(TMeasurementMode.measREM, ((MeasurementConditions)conditions).MeasurementMode);
            return result;
        }

        /// <summary>Blocks of the probe 10 dB (1 kHz) and 15 dB (2 kHz) above the reference, which follows the signal.</summary>
        private void Measure(FakeMeasurement channel, Earside earside)
        {
            for (int i = 0; i < 60 && m_core.IsRunning; i++)
            {
                var reference = m_core.TestSignal.Level - 8 + (i % 2 == 0 ? 0.2 : -0.2);
                channel.Raise(earside, new[] { new ProbePoint(1000, reference, reference + 10), new ProbePoint(2000, reference, reference + 15) });
            }
        }

        [Fact]
        public void AMeasurementTheHostStartsComesBackAsItsCurveAndIsStoredInTheEarsRemSession()
        {
            Assert.Equal(Ok, SetConditions(TSide.Left));
            Assert.Equal(Ok, m_host.Command(IMCCommandEnum.ic_StartMeas));
            Measure(m_fft.Left, Earside.Left);

            var curve = m_host.Next<DataReady>(d => d.Status == DataReadyType.NewCurve);
            m_host.Next<DataReady>(d => d.Status == DataReadyType.MeasurementEnded);
            Assert.False(m_core.IsRunning);
            Assert.Equal(TSide.Left, curve.Side);
            Assert.Equal(new[] { 1000, 2000 }, curve.Data.Select(p => p.Frequency));
            Assert.Equal(new[] { 10.0, 15.0 }, curve.Data.Select(p => Math.Round((double)(p.Output - p.Input), 3)));

            // The same points are the suite's REM curve of the left ear; the right ear has none.
            var sessions = m_controller.TestDatabase.SelectedClient.Sessions;
            var left = (TestSession)sessions.Single(s => s.ModuleId == ModuleId.Rem && s.Earside == Earside.Left);
            var stored = (RemCurveData)((ReXrDataSet)left.Single())[0];
            Assert.Equal(curve.Data.Select(p => (double)p.Output), stored.Points.Select(p => (double)(decimal)p.Output));
            Assert.Equal(65.0, stored.Conditions.SignalLevel);
            Assert.DoesNotContain(sessions, s => s.Earside == Earside.Right && s.Any());

            Assert.Equal(Ok, m_host.Command(IMCCommandEnum.ic_StoreData));
            Assert.Equal(1, left.Saved);
        }

        [Fact]
        public void AProbeLevelAboveTheHostsLimitStopsTheMeasurementWithAnErrorAndStoresNothing()
        {
            object limit = new SoundLevel
            {
                Side = TSide.Right,
                MeasurePoints = new List<MeasurementPoint> { new MeasurementPoint { Frequency = 1000, Output = 60 } }
            };
            Assert.Equal(Ok, m_host.Command(IMCCommandEnum.ic_SetSignalLevel, 0, ref limit));
            Assert.Equal(Ok, SetConditions(TSide.Right));
            Assert.Equal(Ok, m_host.Command(IMCCommandEnum.ic_StartMeas));

            m_fft.Right.Raise(Earside.Right, new[] { new ProbePoint(1000, 58, 68) });

            Assert.Equal(IMCErrorType.USER_CLOSED, m_host.Next<ErrorInfo>(e => true).ErrorType);
            m_host.Next<DataReady>(d => d.Status == DataReadyType.MeasurementEnded);
            Assert.False(m_core.IsRunning);
            Assert.DoesNotContain(m_controller.TestDatabase.SelectedClient.Sessions, s => s.Any());
        }

        [Fact]
        public void TheHostsTargetIsTheSuitesTargetOfThatEarAndAMissingLevelIsAskedBack()
        {
            const string rationale = "FVM.FittingRationale.Adult";
            object request = "{\"jsonrpc\":\"2.0\",\"id\":\"7\",\"method\":\"SetPrescription\",\"params\":{\"version\":\"1.0.0\",\"data\":" +
                "{\"supportedRationales\":[\"" + rationale + "\"],\"supportedLevels\":[50,65,80],\"supportedTargetTypes\":[\"InsertionGain\"]}}}";
            Assert.Equal((int)IMC2RetParam.Data, m_host.Command(IMCCommandEnum.oc_CustomCommand, 0, ref request));
            Assert.Equal("7", (string)JObject.Parse((string)request)["id"]);

            // What SetTarget queues on the UI dispatcher: a right-ear insertion gain at 65 dB.
            ImcExternalTargetCalculator.ProcessImcTargets(new ImcRpcExternalTarget
            {
                rationale = rationale,
                targetType = "InsertionGain",
                targets = new[]
                {
                    new ImcRpcTarget
                    {
                        level = 65, side = "Right",
                        curve = new ImcRpcRemCurve { points = new List<IpcRemPoint>
                        {
                            new IpcRemPoint { Frequency = 990, Output = 12 },
                            new IpcRemPoint { Frequency = 2030, Output = 20 },
                            new IpcRemPoint { Frequency = 2600, Output = 22 },
                            new IpcRemPoint { Frequency = 4000, Output = 25 },
                        } }
                    }
                }
            });

            // Known rationales are shown under a friendly name; points far from the audiometric
            // frequencies (2600 Hz) are left out, and 66 dB takes the 65 dB target.
            var calculator = ImcExternalTargetCalculator.TargetManager.CreateCalculator("Proprietary Rationale", Earside.Right);
            var target = calculator.CalculateTarget(FittingCurveType.PrescribedTarget, 66);
            Assert.Equal(new[] { 990, 2030, 4000 }, target.Select(p => p.Frequency));
            Assert.Equal(new[] { 12.0, 20.0, 25.0 }, target.Select(p => p.Gain));

            Assert.Null(calculator.CalculateTarget(FittingCurveType.PrescribedTarget, 80));
            var asked = JObject.Parse(m_host.Next<DataReady>(d => d.Status == DataReadyType.ExternalEventOccurred).StatusText);
            Assert.Equal("RequestTarget", (string)asked["method"]);
            var data = asked["params"]["data"];
            Assert.Equal(rationale, (string)data["rationale"]);
            Assert.Equal(new[] { 80 }, data["levels"].ToObject<int[]>());
            Assert.Equal(new[] { "Right" }, data["sides"].ToObject<string[]>());
            Assert.Equal("InsertionGain", (string)data["targetType"]);
        }
    }
}
