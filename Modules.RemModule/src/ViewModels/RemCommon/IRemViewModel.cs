using Common.Config.TestSettings.Rem.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Interfaces.Playlists;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.RemHit;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// What a REM core test needs of the module that owns it (the REM module, or the HIT module for
    /// its REM-like tests): the core, the signals, the settings and the hardware.
    /// </summary>
    public interface IRemViewModel : IModuleViewModel
    {
        IRemHitCore RemHitCore { get; }
        ISignalsViewModel SignalsViewModel { get; }
        IPlaylistManager PlaylistManager { get; }
        GeneralRemSettings GeneralRemSettings { get; }
        IHardware Hardware { get; }
    }
}
