/*
 * Builds the IMC server wrapper in one of two ways, either attached to a Noah IMC client or
 * started standalone, and attaches an IMC control server only after that connection succeeds. Both
 * factory methods return null when the connection fails, so callers must check the untyped result.
 * A separate internal helper builds the REM core from the module controller's settings and
 * hardware.
 */
using Cores.Core.Rem;
using Common.Interfaces.ModuleInterface;
using Seldavex.Imc.ServerWrapper;
using Himsa.Noah.IMC;

namespace Common.Imc
{
    public class ImcCreator : Interfaces.Data.IImcCreator
    {
        public object CreateImcServerWrapper(object imcClient, IModuleController moduleController)
        {
            var imcServerWrapper = new ImcServerWrapper();
            // A client that is not an IIMCClient reaches the init call as null through the "as"
            // cast.
            var noahConnected = imcServerWrapper.InitNoahImcServerSide(imcClient as IIMCClient);

            if (noahConnected)
            {
                // Since the IMC control interface is slightly dependent on NOAH as well, if the IMC server 
                // is not properly set up with Noah, we should not initialize the control server. 
                imcServerWrapper.InitImcControlServer(new ImcControl(moduleController));
            }
            else
            {
                // Dropping the half-initialised wrapper makes the caller see null rather than an
                // object whose control server was never set up.
                imcServerWrapper = null;
            }
            return imcServerWrapper;
        }

        public object CreateStandaloneImcServerWrapper(IModuleController moduleController)
        {
            var imcServerWrapper = new ImcServerWrapper();
            // Unlike the Noah path, this one needs no client, and the control server is still
            // attached only when the host starts.
            var imcHostStarted = imcServerWrapper.ConnectStandalone();

            if (imcHostStarted)
            {
                imcServerWrapper.InitImcControlServer(new ImcControl(moduleController));
            }
            else
            {
                imcServerWrapper = null;
            }
            return imcServerWrapper;
        }

        internal static Interfaces.Core.Rem.IRemCore CreateRemCore(IModuleController moduleController, Config.TestSettings.Rem.RemSettings remSettings)
        {
            // A null argument makes the method read the REM settings from the settings manager, so
            // callers may pass null to use the stored settings.
            if (remSettings == null)
            {
                remSettings = moduleController.SettingsManager.GetSetting<Config.TestSettings.Rem.RemSettings>();
            }

            // Dispatcher stays null when no WPF Application is running, and UseProbeLEDs defaults
            // to true when no hardware settings are stored.
            var remCore = new RemCore((int)Interfaces.Enums.ModuleId.Rem)
            {
                MeasurementSettings = remSettings.MeasurementSettings,
                GeneralRemSettings = remSettings.GeneralRemSettings,
                PlaylistManager = new Playlists.PlaylistManager("REM"),
                Hardware = moduleController.GetHardware(Interfaces.Enums.ModuleId.Rem),
                Dispatcher = System.Windows.Application.Current?.Dispatcher,
                UseProbeLEDs = moduleController.SettingsManager.GetSetting<Config.Suite.HardwareSettings>()?.ShowEarsideOnLed ?? true,
            };

            return remCore;
        }
    }
}
