using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Data.Aud.Audiometry;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Himsa.IMC2.DataDefinitions;
using Modules.BaseModule;
using Modules.RemModule.ViewModels;
using Modules.RemModule.ViewModels.ReXr;
using Newtonsoft.Json.Linq;
using Tests.RemModule;
using Tests.Shims;
using Xunit;

namespace Tests.CommonImc
{
    /// <summary>
    /// The IMC link as the Studio's local IMC start (-IMCLOCAL) opens it to the IMC host: the
    /// host's commands reach Common.Imc's control through Seldavex.Imc.ServerWrapper's server wrapper, and the REM core
    /// measures on the demo device.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class ImcLinkTests
    {
        /// <summary>
        /// The hidden start for the host, on the demo device (chosen for REM and kept as its default in the
        /// hardware setup), the host's client chosen in the local start's unconnected database (a start
        /// through Noah has Noah's), the host speaking V2200.
        /// </summary>
        private static IClient StartLocalImc(StudioStart studio, FakeImcHost host)
        {
            studio.Start("Demo");
            studio.Configuration.SettingsManager.GetSetting<HardwareSettings>().DefaultRemHardware = studio.Main.GetHardware(ModuleId.Rem);
            studio.Main.AccessManager.AccessSettings.AutoLogin = true;
            studio.LocalImc = true;
            studio.Restart();
            StudioStart.WaitFor(() => host.Server != null);
            var client = studio.Main.Database.CreateClient();
            studio.Main.Database.SelectClient(client);
            Assert.Equal(0, host.Command(IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200));
            return client;
        }

        [Fact]
        public void AMeasurementTheHostStartsOnTheDemoDeviceComesBackToItAsTheEarsCurveWhichItClearsFromTheClientsSession()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            // The measured curve is kept in the client's REM session.
            var client = StartLocalImc(studio, host);
            Assert.Equal(0, host.Command(IMCCommandEnum.ic_SetMeasurement, 0, new MeasurementConditions
            {
                Side = TSide.Left,
                MeasurementIdentification = TMeasurementIdentification.RealEarUnaidedResponse,
                MeasurementMode = TMeasurementMode.measREUR,
                SignalType = TSignalType.GliscoSpeech,
                SignalLevel = 65,
                AveragingTime = -1,
            }));
            Assert.Equal(0, host.Command(IMCCommandEnum.ic_StartMeas));
            var curve = host.Next<DataReady>(d => d.Status == DataReadyType.NewCurve);
            host.Next<DataReady>(d => d.Status == DataReadyType.MeasurementEnded);

            // The open demo ear hears the 65 dB signal spread evenly over its bands.
            Assert.Equal(TSide.Left, curve.Side);
            Assert.Single(curve.Data.Select(p => p.Output).Distinct());
            Assert.Equal(65, 10 * Math.Log10(curve.Data.Sum(p => Math.Pow(10, (double)p.Output / 10))), 0);
            // The host clears the measured REUR: the data set it was kept in is empty again.
            Func<ReXrDataSet> kept = () => client.Sessions.SingleOrDefault(s => s.ModuleId == ModuleId.Rem && s.Earside == Earside.Left)?.OfType<ReXrDataSet>().SingleOrDefault();
            StudioStart.WaitFor(() => kept()?.Count == 1);
            var clear = new ClearCurves { Curves = new List<Tuple<int, TCurveTypeCode>> { Tuple.Create(0, TCurveTypeCode.ctMeasuredREUR) } };
            Assert.Equal(0, host.Command(IMCCommandEnum.ic_ClrCurve, 0, clear));
            Assert.Empty(kept());
            // The local start's database is the unconnected one, which stores nothing: the host keeps the curve.
            Assert.Equal((int)IMC2RetParam.Busy, host.Command(IMCCommandEnum.ic_StoreData));
            // A clear with no list clears every test: the ear's REM session is left empty.
            Assert.Equal(0, host.Command(IMCCommandEnum.ic_ClrCurve));
            Assert.Empty(client.Sessions.Single(s => s.ModuleId == ModuleId.Rem && s.Earside == Earside.Left));
        }

        /// <summary>The UI shown as the host shows it, which opens REM, the REIG test chosen in it.</summary>
        private static ReXrTestViewModel ShowReig(StudioStart studio, FakeImcHost host, out RemViewModel rem)
        {
            Assert.Equal(0, host.Command(IMCCommandEnum.oc_ShowModule, 0, new ShowModuleEX { ShowMode = ShowMode.FullUI }));
            rem = (RemViewModel)((Module)studio.Main.SelectedModule).ViewModel;
            return RemModuleTests.Select(rem, TestId.REIG);
        }

        [Fact]
        public void GetTargetGivesTheHostTheReigTestsNalNl2TargetOfTheClientsAudiogram()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            StartLocalImc(studio, host);
            RemModuleTests.AddAudiogram(studio, (250, 30), (500, 40), (1000, 50), (2000, 60), (4000, 70));

            var reply = host.Call("GetTarget", new
            {
                rationale = "NAL_NL2", side = "right", level = 65, clientType = "Adult", languageTonality = "NonTonal", hearingAidExperience = "Experienced",
                circuitType = "Linear", widebandCompressionThreshold = 52, wideBandCompressionSpeed = "fast", limiting = "off", programType = "Quiet",
                verificationSignal = "ists", referencePosition = "head", referenceOrientation = 0
            });
            Assert.True(reply["error"] == null, (string)reply["error"]?["message"]);
            var points = reply["result"]["curve"]["points"].Select(p => (double)p["output"]).ToArray();

            var reig = ShowReig(studio, host, out var rem);
            RemModuleTests.Target(rem, TestId.REIG, FittingPrescriptionType.NalNl2);
            Assert.NotEmpty(points);
            Assert.Equal(RemModuleTests.RightTarget(reig).Levels.Select(l => Math.Round(l, 1, MidpointRounding.AwayFromZero)), points);
        }

        [Fact]
        public void AnAudiogramTheHostSetsWithRemShownGivesTheReigItsNalNl2TargetThoughTheAudModuleWasNeverOpened()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            StartLocalImc(studio, host);
            host.Call("SetPrescription", new { supportedRationales = new[] { "HostFit" }, supportedLevels = new[] { 65 }, supportedTargetTypes = new[] { "InsertionGain" } });
            var reig = ShowReig(studio, host, out var rem);

            // The host's right and left air-conduction thresholds and UCLs, with its target.
            var frequencies = new[] { 250, 500, 1000, 2000, 4000 };
            object Curve(params double[] levels) => new { points = frequencies.Select((f, i) => new { Frequency = f, Output = levels[i] }) };
            var audiograms = new[] { "Right", "Left" }.Select(side => new { side, ac = Curve(30, 40, 50, 60, 70), ucl = Curve(100, 100, 100, 100, 100) });
            host.Call("SetTarget", new { rationale = "HostFit", targetType = "InsertionGain", targets = new[] { new { level = 65, side = "Right", curve = Curve(10, 15, 20, 25, 30) } }, audiograms });
            StudioStart.WaitFor(() => studio.Main.Sessions.Single(s => s.ModuleId == ModuleId.Aud).OfType<AudiometryDataSet>().SingleOrDefault()?.Count == 4);

            RemModuleTests.Target(rem, TestId.REIG, FittingPrescriptionType.NalNl2);
            Assert.True(RemModuleTests.RightTarget(reig).IsCalculated);
            Assert.NotEmpty(RemModuleTests.RightTarget(reig).Levels);
        }

        [Fact]
        public void APrescriptionTheHostSetsIsOfferedInTheReigTestWhichDrawsTheInsertionGainTargetTheHostSendsWhenAsked()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            StartLocalImc(studio, host);
            host.Call("SetPrescription", new { supportedRationales = new[] { "HostFit" }, supportedLevels = new[] { 65 }, supportedTargetTypes = new[] { "InsertionGain" } });

            // Shown, the REIG test offers the host's prescription, chosen for it, and its target is asked of the host.
            var reig = ShowReig(studio, host, out var rem);
            Assert.Contains("HostFit", rem.FittingSidePanelViewModel.FittingPrescriptions);
            Assert.Equal("HostFit", rem.FittingSidePanelViewModel.FittingPrescription);
            rem.FittingSidePanelViewModel.AddTargetCommand.Execute(null);
            var asked = host.Next<DataReady>(d => d.Status == DataReadyType.ExternalEventOccurred && d.StatusText.Contains("RequestTarget") && d.StatusText.Contains("Right"));
            var request = JObject.Parse(asked.StatusText)["params"]["data"];
            Assert.Equal(("HostFit", "InsertionGain", 65), ((string)request["rationale"], (string)request["targetType"], (int)request["levels"][0]));

            // The host's answer is what the test draws.
            var gains = new double[] { 10, 15, 20, 25, 30 };
            var frequencies = new[] { 250, 500, 1000, 2000, 4000 };
            var points = frequencies.Select((f, i) => new { Frequency = f, Output = gains[i] });
            host.Call("SetTarget", new { rationale = "HostFit", targetType = "InsertionGain", targets = new[] { new { level = 65, side = "Right", curve = new { points } } } });
            StudioStart.WaitFor(() => RemModuleTests.RightTarget(reig).IsCalculated);
            Assert.Equal(gains, RemModuleTests.RightTarget(reig).Levels);
            Assert.Equal(frequencies.Select(f => (double)f), RemModuleTests.RightTarget(reig).Frequencies);
        }
    }
}
