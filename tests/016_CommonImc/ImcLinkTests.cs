using System;
using System.Collections.Generic;
using System.Linq;
using Common.Config.Suite;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Enums;
using Himsa.IMC2.DataDefinitions;
using Tests.Shims;
using Xunit;

namespace Tests.CommonImc
{
    /// <summary>
    /// The IMC link as the Studio's local IMC start (-IMCLOCAL) opens it to the IMC host: the
    /// host's commands reach 016's control through 045's server wrapper, and the REM core
    /// measures on the demo device.
    /// </summary>
    [Collection(StudioStart.Collection)]
    public class ImcLinkTests
    {
        [Fact]
        public void AMeasurementTheHostStartsOnTheDemoDeviceComesBackToItAsTheEarsCurveWhichItClearsFromTheClientsSession()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            // The demo device, chosen for REM and kept as its default (hardware setup), is what the hidden start measures on.
            studio.Start("Demo");
            studio.Configuration.SettingsManager.GetSetting<HardwareSettings>().DefaultRemHardware = studio.Main.GetHardware(ModuleId.Rem);
            studio.LocalImc = true;
            studio.Restart();
            StudioStart.WaitFor(() => host.Server != null);
            // The host's client, chosen in the local start's unconnected database (a start through
            // Noah has Noah's): the measured curve is kept in its REM session.
            var client = studio.Main.Database.CreateClient();
            studio.Main.Database.SelectClient(client);

            Assert.Equal(0, host.Command(IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200));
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
    }
}
