using System.Linq;
using Himsa.IMC2.DataDefinitions;
using Tests.CommonImc;
using Tests.Shims;
using Xunit;

namespace Tests.SeldavexImcServerWrapper
{
    /// <summary>The server wrapper that the Studio's local IMC start puts between the IMC host and Common.Imc's control.</summary>
    [Collection(StudioStart.Collection)]
    public class ImcServerWrapperTests
    {
        [Fact]
        public void HostCommandsReachTheStudiosControlInTheSwitchedProtocolAndAnswersAndRefusalsReachTheHost()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart { LocalImc = true };
            studio.Start();
            StudioStart.WaitFor(() => host.Server != null);

            // The older protocol, spoken until the host switches, knows no signal types (ocer_Other).
            Assert.Equal(6, host.Command(IMCCommandEnum.ic_GetCSignalTypes));
            Assert.Equal(0, host.Command(IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200));

            // The control's signals come back in the command's data: those the suite plays, each in its range.
            object data = null;
            Assert.Equal(0, host.Command(IMCCommandEnum.ic_GetCSignalTypes, 0, ref data));
            var signals = ((SignalProperties)data).Properties;
            Assert.Contains(signals, s => s.SignalType == TSignalType.GliscoSpeech);
            Assert.DoesNotContain(signals, s => s.SignalType == TSignalType.nstStationary);
            Assert.All(signals, s => Assert.Equal((125, 12500, 30, 90), (s.FrequencyMin, s.FrequencyMax, s.LevelSplMin, s.LevelSplMax)));

            // Data of the wrong kind is refused (ocer_NotSupported) and reported to the host.
            Assert.Equal(4, host.Command(IMCCommandEnum.ic_ShowSide, 0, "not a side"));
            Assert.Equal(IMCErrorType.UnableToGetDataFromDFM, host.Next<ErrorInfo>(e => true).ErrorType);
        }

        [Fact]
        public void ACommandTheWrapperDoesNotDispatchIsAnsweredByTheControlInTheSwitchedProtocol()
        {
            using var host = new FakeImcHost();
            using var studio = new StudioStart { LocalImc = true };
            studio.Start();
            StudioStart.WaitFor(() => host.Server != null);
            Assert.Equal(0, host.Command(IMCCommandEnum.oc_SetProtocolNo, (int)IMC2CmdParamProtocolNo.V2200));

            // A command number the wrapper has no case for goes to the control, whose NotSupported reaches the host.
            Assert.Equal((int)IMC2RetParam.NotSupported, host.Command((IMCCommandEnum)99));
        }
    }
}
