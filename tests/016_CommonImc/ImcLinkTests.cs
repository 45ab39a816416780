using System;
using System.Linq;
using Common.Config.Suite;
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
        public void AMeasurementTheHostStartsOnTheDemoDeviceComesBackToItAsTheEarsCurve()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart();
            // The demo device, chosen for REM and kept as its default (hardware setup), is what the hidden start measures on.
            studio.Start("Demo");
            studio.Configuration.SettingsManager.GetSetting<HardwareSettings>().DefaultRemHardware = studio.Main.GetHardware(ModuleId.Rem);
            studio.LocalImc = true;
            studio.Restart();
            StudioStart.WaitFor(() => host.Server != null);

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
            // The local start's database is the unconnected one, without a client: the host keeps the curve.
            Assert.Equal((int)IMC2RetParam.Busy, host.Command(IMCCommandEnum.ic_StoreData));
        }
    }
}
