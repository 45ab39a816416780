/*
 * Backs the HLS/MHA module screen, which holds three tests and selects the first, a simple
 * audiometry test. It also hands the shared playback hardware to a file player and, when a CD-ROM
 * exists, a CD player. Activate takes hardware from the module, and the Hardware setter passes the
 * wave and CD players to the player view models. It then sets output equalization for both ears
 * and activates playback, logging any exception rather than letting it stop activation. Deactivate
 * stops playback before the base deactivation. Single or dual plot commands are handled here only
 * while setup is not shown.
 */
using System;
using Common.Config.Suite;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Simulators;
using Common.Config.TestSettings.Simulators.Hls;
using Common.Config.TestSettings.Simulators.Mha;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.Interfaces.Playlists;
using Common.Playlists;
using Common.SuiteTools;
using Cores.Core.Aud;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.BaseModule.ViewModels.Aud;
using Modules.BaseModule.ViewModels.Common;
using Modules.HlsMhaModule.ViewModels.Hls;
using Modules.HlsMhaModule.ViewModels.Mha;

namespace Modules.HlsMhaModule.ViewModels
{
	public class HlsMhaViewModel : BaseModuleViewModel
    {
		private IHardware m_hardware;
	    private readonly GeneralSettings m_generalSettings;
		private SimSettings m_simSettings;
		private AudSettings m_audSettings;
		private PlaylistManager m_playlistManager;
		private MediaPlayerViewModel m_filePlayerViewModel;
		private MediaPlayerViewModel m_cdPlayerViewModel;

        #region ctor
        public HlsMhaViewModel(Module module) : base(module)
        {
			AudCore.Register();

	        m_generalSettings = m_moduleController.SettingsManager.GetSetting<GeneralSettings>();

			m_simSettings = m_moduleController.SettingsManager.GetSetting<SimSettings>();

			Tests.Add(new SimpleAudTestViewModel(m_moduleController));
            // The HLS and MHA tests receive this view model as well as the controller.
            Tests.Add(new HlsTestViewModel(m_moduleController, this));
	        Tests.Add(new MhaTestViewModel(m_moduleController, this));

            ShownTestSettings = null;

	        // Tests[0] is the simple audiometry test added first above.
	        SelectedTest = Tests[0];
        }
        #endregion
		#region Properties

		public override IHardware Hardware
		{
			get => m_hardware;
			protected set
			{
				// Assigning the same hardware again neither rewires the players nor raises a
				// change notification.
				if (value == m_hardware)
					return;

				m_hardware = value;

				// When set to null, the players keep whatever media player they were given before,
				// and only the notification below is raised.
				if (m_hardware != null)
				{
                    var playbackControl = m_hardware.Device.GetInterface<IPlaybackControl>();
					// The CD player is only attached when the device has one; the file player
					// gets the wave player whenever playback control is present.
					if (playbackControl != null)
						FilePlayerViewModel.MediaPlayer = playbackControl.WavePlayer;
					if (playbackControl?.CdPlayer != null)
					{
						// The CD drive name from the hardware settings is set on the CD player
						// before it is handed to the view model.
						playbackControl.CdPlayer.Path = m_moduleController.SettingsManager.GetSetting<HardwareSettings>().CdDriveName;
						// CdPlayerViewModel is null when no CD-ROM is available, so the CD player
						// is only attached when a drive exists.
						if (CdPlayerViewModel != null)
						{
							CdPlayerViewModel.MediaPlayer = playbackControl.CdPlayer;
						}
					}
				}

				OnPropertyChanged();
			}
		}

	    public bool IsCdRomAvailable => m_moduleController.HardwareManager.IsCdRomAvailable;

        /// <summary>
        /// Created on first use under the name "MhaHls" and shared with the file player below.
        /// </summary>
        public PlaylistManager PlaylistManager => m_playlistManager ?? (m_playlistManager = new PlaylistManager("MhaHls"));

	    /// <summary>
	    /// Built on first access, at the latest when the Hardware setter attaches the wave player.
	    /// </summary>
	    public MediaPlayerViewModel FilePlayerViewModel => m_filePlayerViewModel ??
	                                                       (m_filePlayerViewModel =
		                                                        new MediaPlayerViewModel(base.ModuleController.DialogHelper, PlaylistManager,
		                                                                                 m_simSettings.SpeechMaterialSettings,
		                                                                                 PlaylistType.Wilde));

	    /// <summary>
	    /// Availability is checked on every read: the cached player is returned while a CD-ROM is
	    /// available and null otherwise, even if it was created earlier.
	    /// </summary>
	    public MediaPlayerViewModel CdPlayerViewModel => IsCdRomAvailable
		                                                     ? m_cdPlayerViewModel ??
		                                                       (m_cdPlayerViewModel = new MediaPlayerViewModel(PlaylistType.Wilde))
		                                                     : null;

	    #endregion
		#region Overridden Base class methods

		public override void Activate()
		{
			// Going through the property rather than the field attaches the players before the
			// equalization below.
			Hardware = m_module.TryGetHardware();

			if (m_hardware != null)
			{
				try
				{
					// The module only keeps hardware that offers playback control, so this lookup
					// is expected to succeed; any exception from these calls is logged under
					// "HlsMha" and activation carries on.
					var playbackControl = m_hardware.Device.GetInterface<IPlaybackControl>();
					playbackControl.SetOutputEqualization(null, Earside.Both);
					playbackControl.Activate();
				}
				catch (Exception exception)
				{
					ErrorLogger.Log("HlsMha", exception);
				}
			}

            // Runs whether or not the playback setup above succeeded.
            base.Activate();
        }

        public override void Deactivate()
		{
			// Playback is deactivated before the base class, and the call is skipped when no
			// hardware was found.
			m_hardware?.Device.GetInterface<IPlaybackControl>().Deactivate();

			base.Deactivate();
        }

		/// <summary>
		/// Fetched from the settings manager on first use and cached after that.
		/// </summary>
		private AudSettings AudSettings => m_audSettings ??
		                                   (m_audSettings =
			                                    m_moduleController.SettingsManager.GetSetting<AudSettings>());

		protected override bool CommandExecuter(Commands commands)
		{
			// While setup is shown, the plot commands are not handled here and go to the base
			// class.
			if (!IsShowingSetup)
			{
				switch (commands)
				{
					case Commands.UseSinglePlot:
						AudSettings.AudiometryViewSettings.UseDualPlot = false;
						return true;
					case Commands.UseDualPlot:
						AudSettings.AudiometryViewSettings.UseDualPlot = true;
						return true;
					case Commands.ToggleSingleDualPlot:
						// Flips the current mode, e.g. dual plot (true) becomes single plot
						// (false).
						AudSettings.AudiometryViewSettings.UseDualPlot = !AudSettings.AudiometryViewSettings.UseDualPlot;
						return true;
				}
			}
			return base.CommandExecuter(commands);
		}
		#endregion
	}
}
