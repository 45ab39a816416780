/*
 * Drives the client side of a VRA session: it connects a VRARemoteClient to the configured address
 * and control port, syncs reward videos with the server, and opens reward video windows on the
 * assigned screens. Connection state flows from the remote client's PropertyChanged into
 * IsConnected. Each change of IsConnected restarts or stops a DispatcherTimer that retries a quiet
 * Connect every five seconds while auto-connect is on and no hard stop has disabled it. The remote
 * client is given this instance as its IVRARemote. StartVRA, StopVRA and ShowReward do their work
 * on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;
using SelviTix.VRAClient.ViewModels.Setup;
using SelviTix.VRAClient.Views;
using Common.Data.VROA;
using Modules.VROAModule.Base;
using Modules.VROAModule.Base.Remote;

namespace SelviTix.VRAClient.ViewModels
{
	internal class StudioConnectViewModel : BaseViewModel, IVRARemote
	{
		#region fields

		/// <summary>
		/// Seconds between retry ticks of the timer built in UpdateAudoConnect.
		/// </summary>
		private const int c_AutoConnectSeconds = 5;
		private bool m_isConnected;
		private bool m_isConnecting;
		private bool m_screenAssignmentError;
		private bool m_areScreensAssigned;
		private string m_screenInfoDescription;
		private ConnectionSettings m_connectionSettings;
		private List<RewardVideoViewModel> m_rewardVideoViewModels;
		private bool m_isWaitingForIP;
		private bool m_isSyncingRewards;
		private bool m_isVraStarted;
		/// <summary>
		/// Set by a hard disconnect or by Deactivate; while it is true, UpdateAudoConnect keeps the
		/// retry timer stopped, and ConnectCommand clears it after a manual attempt.
		/// </summary>
		private bool m_disableAutoConnect;
		/// <summary>
		/// Created on demand and set back to null whenever retries should not run.
		/// </summary>
		private DispatcherTimer m_autoConnectTimer;

		#endregion

		#region construction

		public StudioConnectViewModel(MainViewModel mainViewModel)
		{
			MainViewModel = mainViewModel;

			ScreenSettings = MainViewModel.SettingsManager.GetSetting<ScreenSettings>();
			ClientSettings = MainViewModel.SettingsManager.GetSetting<ClientSettings>();
			ConnectionSettings = MainViewModel.SettingsManager.GetSetting<ConnectionSettings>();
			// Watching AutoConnect starts or stops the retry timer as soon as the setting is
			// edited.
			ConnectionSettings.PropertyChanged += OnConnectionSettingsPropertyChanged;

			RemoteClient = new VRARemoteClient(this);
			RemoteClient.PropertyChanged += OnRemoteClientPropertyChanged;

			// The flag is cleared only after the awaited attempt ends, so a manual connect
			// re-enables automatic retries after a hard stop.
			ConnectCommand = new ManualCommand(async () =>
			{
				await Connect();
				m_disableAutoConnect = false;
			});
			// A hard stop from the UI disables auto-connect, so the timer does not reconnect
			// straight away.
			DisconnectCommand = new ManualCommand(() => Disconnect(true));
			ScanIPCommand = new Command(ScanIP);

			// The static client flag is set before the playlist manager instance is constructed.
			VRAPlaylistManager.IsClient = true;
			PlaylistManager = new VRAPlaylistManager(false);

			MainViewModel.PropertyChanged += OnMainViewModelPropertyChanged;

			// At start-up one quiet attempt is queued at once; because IsConnected is still false,
			// UpdateAudoConnect then starts the retry timer too.
			if (ConnectionSettings.AutoConnect)
			{
				AutoConnect();
				UpdateAudoConnect();
			}

			// The first call fills ScreenInfoDescription and IsReady; the second copies the
			// bundled base rewards into the rewards folder when they differ.
			CheckScreenAssignment();
			SyncBaseRewardsWithClient();
		}

		/// <summary>
		/// Queues a quiet Connect on the idle task service when one resolves; otherwise it posts
		/// the attempt to the dispatcher, which starts it on a thread-pool task.
		/// </summary>
		private void AutoConnect()
		{
			var idleTaskManager = SuiteProps.Resolve<IIdleTaskMangerService>();
			if (idleTaskManager != null)
			{
				idleTaskManager.AddTask(new Task(async () => await Connect(true)), null);
				return;
			}
			Application.Current.Dispatcher.BeginInvoke(new Func<Task>(() => Task.Run(() => Connect(true))));
		}

		#endregion

		#region public properties

		public MainViewModel MainViewModel { get; }

		/// <summary>
		/// Reads and writes ClientSettings.IPAddress directly, so a typed or scanned address is
		/// what the next Connect uses; an unchanged value raises no notification.
		/// </summary>
		public string ConnectionPath
		{
			get { return ClientSettings.IPAddress; }
			set
			{
				if (value == ClientSettings.IPAddress) return;
				ClientSettings.IPAddress = value;
				OnPropertyChanged();
			}
		}

		public VRARemoteClient RemoteClient { get; }

		public bool IsConnected
		{
			get { return m_isConnected; }
			set
			{
				// SetProperty returns true only on a real change, so OnConnect and the timer
				// update run once per transition.
				if (SetProperty(value, ref m_isConnected))
					OnConnect(m_isConnected);
			}
		}

		public bool IsConnecting
		{
			get { return m_isConnecting; }
			set { SetProperty(value, ref m_isConnecting); }
		}

		#endregion

		#region methods

		private void OnConnect(bool isConnected)
		{
			UpdateAudoConnect();
		}

		/// <summary>
		/// Returns the input unchanged unless it is a DNS host name, so an IPv4 literal passes
		/// straight through. A host name resolves to its first IPv4 address; an empty result, a
		/// failed lookup, or no IPv4 entry (First then throws) all return null.
		/// </summary>
		private string ResolveDns(string connectionPath)
		{
			if (Uri.CheckHostName(connectionPath) != UriHostNameType.Dns)
				return connectionPath;
			try
			{
				var hostEntry = Dns.GetHostEntry(connectionPath);
				var list = hostEntry?.AddressList;
				if (list == null || (list.Count() == 0))
					return null;
				return list.Where(o => o.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.First().ToString();
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Skips when no address is set or an attempt is already running. A quiet attempt shows no
		/// wait cursor and no error box. After a successful start the reward files are synced on
		/// another task and awaited, so IsConnecting stays true until that sync ends.
		/// </summary>
		private async Task Connect(bool quiet = false)
		{
			try
			{
				if (string.IsNullOrEmpty(ConnectionPath))
					return;
				if (IsConnecting)
					return;
				if (!quiet)
					SuiteProps.StartWaitCursor();
				IsConnecting = true;
				// Refreshes the screen state first, so IsReady reflects the latest assignment.
				CheckScreenAssignment();
				// When ResolveDns returns null, the raw path is tried as given.
				await RemoteClient.StartClient(ResolveDns(ConnectionPath) ?? ConnectionPath, ConnectionSettings.ControlPortNumber);
				// Connection success is read from the client here; later drops arrive through
				// OnRemoteClientPropertyChanged.
				IsConnected = RemoteClient.IsConnected;
				if (IsConnected)
				{
					// Now that we're connected we can sync the files to make that easier later
					await Task.Factory.StartNew(SyncVideoFiles);
				}
			}
			catch (Exception e)
			{
				// Timer attempts fail silently; the timer keeps running, so the next tick retries.
				if (!quiet)
					SuiteProps.WarningMessageBox($"{VRAResources.FailedToConnectToVraServer}\n\n" + e.Message);
			}
			finally
			{
				IsConnecting = false;
			}
		}

		/// <summary>
		/// A hard stop disables auto-connect before the client is stopped. Setting IsConnected to
		/// false then reaches UpdateAudoConnect again. While the flag is set, that call keeps the
		/// timer off. Without a hard stop, and with auto-connect on, the same change starts the
		/// retry timer.
		/// </summary>
		public void Disconnect(bool hardStop = false)
		{
			if (hardStop)
				m_disableAutoConnect = true;
			if (m_disableAutoConnect)
				UpdateAudoConnect();

			RemoteClient?.StopClient();
			IsConnected = false;

			// These get cleared out on disconnect
			StopVRA();

			// IsReady has no backing field, so its change must be raised explicitly.
			OnPropertyChanged(nameof(IsReady));
		}

		private void OnConnectionSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(ConnectionSettings.AutoConnect))
				UpdateAudoConnect();
		}

		/// <summary>
		/// The timer keeps running only while auto-connect is on, not disabled, and not connected;
		/// in every other case it is stopped and discarded. An existing timer is reused, and each
		/// tick queues a quiet AutoConnect.
		/// </summary>
		private void UpdateAudoConnect()
		{
			if (!ConnectionSettings.AutoConnect || m_disableAutoConnect)
			{
				m_autoConnectTimer?.Stop();
				m_autoConnectTimer = null;
				return;
			}
			if (IsConnected)
			{
				m_autoConnectTimer?.Stop();
				m_autoConnectTimer = null;
				return;
			}
			if (m_autoConnectTimer == null)
				m_autoConnectTimer = new DispatcherTimer();
			m_autoConnectTimer.Tick += (s, e) => AutoConnect();
			m_autoConnectTimer.Interval = TimeSpan.FromSeconds(c_AutoConnectSeconds);
			m_autoConnectTimer.Start();
		}

		/// <summary>
		/// Returns null without opening anything while setup is shown. Otherwise it runs on the UI
		/// thread: it builds a reward video view model for each assigned screen, with StopVRA as
		/// its stop callback, and shows every window. A screen that is assigned but not available
		/// still gets a view model but is left out of the returned sides.
		/// </summary>
		public ScreenSide[] StartVRA()
		{
			if (MainViewModel.IsShowingSetup)
				return null;
			m_rewardVideoViewModels = new List<RewardVideoViewModel>();
			ScreenSide[] screens = null;
			Application.Current.Dispatcher.Invoke(() =>
			{
				foreach (var screen in ScreenSettings.Screens)
				{
					if (!screen.IsAssigned())
						continue;
					m_rewardVideoViewModels.Add(new RewardVideoViewModel(screen, StopVRA, PlaylistManager)
					{
						ForceSoftwareRendering = ScreenSettings.ForceSoftwareRendering,
					});
				}
				screens = GetScreens();

				m_rewardVideoViewModels.ForEach(x => { x.RewardVideo.Show(); });
			});
			IsVRAStarted = true;
			return screens;
		}

		/// <summary>
		/// Runs on the UI thread and acts only while VRA is started, so a second call from
		/// Disconnect or from a video's stop callback has no further effect.
		/// </summary>
		public void StopVRA()
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (IsVRAStarted)
				{
					IsVRAStarted = false;
					m_rewardVideoViewModels?.ForEach(x => x.RewardVideo.CloseVideo());
					m_rewardVideoViewModels?.Clear();
					m_rewardVideoViewModels = null;
				}
			});
		}

		public bool IsVRAStarted
		{
			get { return m_isVraStarted; }
			set { SetProperty(value, ref m_isVraStarted); }
		}

		public void LoadReward(string rewardFile)
		{
			PlaylistManager.Select(rewardFile);
		}

		/// <summary>
		/// Ignored unless VRA is started. Every video is stopped first, then the selected file
		/// plays on each view model whose CanPlay accepts the side; for example, a rewardLength of
		/// 10 plays it for ten seconds.
		/// </summary>
		public void ShowReward(ScreenSide screenSide, string rewardFile, int rewardLength)
		{
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (!IsVRAStarted)
					return;
				PlaylistManager.Select(rewardFile);
				if (m_rewardVideoViewModels != null)
				{
					m_rewardVideoViewModels.ForEach(x => x.StopVideo());
					foreach (var rewardVideoViewModel in m_rewardVideoViewModels)
					{
						if (rewardVideoViewModel.CanPlay(screenSide))
							rewardVideoViewModel.PlayVideo(TimeSpan.FromSeconds(rewardLength));
					}
				}
			});
		}

		public VRAPlaylistManager PlaylistManager { get; }

		public ScreenSettings ScreenSettings { get; }

		public ClientSettings ClientSettings { get; }

		public ConnectionSettings ConnectionSettings
		{
			get { return m_connectionSettings; }
			set { SetProperty(value, ref m_connectionSettings); }
		}

		public bool ScreenAssignmentError
		{
			get { return m_screenAssignmentError; }
			set { SetProperty(value, ref m_screenAssignmentError); }
		}

		public bool AreScreensAssigned
		{
			get { return m_areScreensAssigned; }
			set { SetProperty(value, ref m_areScreensAssigned); }
		}

		public string ScreenInfoDescription
		{
			get { return m_screenInfoDescription; }
			set { SetProperty(value, ref m_screenInfoDescription); }
		}

		/// <summary>
		/// Sides of the screens that are both assigned and available, ordered by ScreenSide.
		/// </summary>
		private ScreenSide[] GetScreens()
			=> ScreenSettings.Screens
				.Where(s => s.IsAssigned() && s.IsAvailable)?.OrderBy(s => s.ScreenSide)?.Select(s => s.ScreenSide)?.ToArray();

		/// <summary>
		/// Rebuilds ScreenInfoDescription with one line per assigned and available screen, joined
		/// by newlines; for example, two screens give "Screen 1 -&gt; A" and "Screen 2 -&gt; B" on
		/// separate lines, using the localized label. AreScreensAssigned and ScreenAssignmentError
		/// are always set to opposite values.
		/// </summary>
		private void CheckScreenAssignment()
		{
			ScreenInfoDescription = string.Empty;
			var screenSides = ScreenSettings.Screens.Where(s => s.IsAssigned() && s.IsAvailable).ToList();
			if (screenSides.Count == 0)
			{
				AreScreensAssigned = false;
				ScreenAssignmentError = true;
			}
			else
			{
				AreScreensAssigned = true;
				ScreenAssignmentError = false;
				foreach (var screenInformation in screenSides)
				{
					if (ScreenInfoDescription != string.Empty)
						ScreenInfoDescription += "\n";
					ScreenInfoDescription += $"{Resources.Screen} {screenInformation.FriendlyIndex} -> {screenInformation.FriendlyScreenName}";
				}
			}
			OnPropertyChanged(nameof(IsReady));
		}

		public bool IsReady => (AreScreensAssigned && !ScreenAssignmentError && IsConnected);

		/// <summary>
		/// Screen assignment is rechecked each time setup closes, because screens may have been
		/// reassigned there.
		/// </summary>
		private void OnMainViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(MainViewModel.IsShowingSetup))
			{
				if (!MainViewModel.IsShowingSetup)
					CheckScreenAssignment();
			}
		}

		/// <summary>
		/// Only drops are forwarded here; a successful connect is read directly in Connect.
		/// </summary>
		private void OnRemoteClientPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(RemoteClient.IsConnected))
			{
				if (!RemoteClient.IsConnected)
					IsConnected = false;
			}
		}

		/// <summary>
		/// Unsubscribes from the client and blocks auto-connect before disconnecting, so Disconnect
		/// also stops the retry timer.
		/// </summary>
		public void Deactivate()
		{
			RemoteClient.PropertyChanged -= OnRemoteClientPropertyChanged;
			m_disableAutoConnect = true;
			Disconnect();
		}

		/// <summary>
		/// Broadcasts for a server on the control port and uses only the first reply, and only if
		/// it carries a name. The name is kept when ResolveDns returns a value for it; otherwise
		/// the reply's IP is used. Every failure is ignored, and IsWaitingForIP is always cleared.
		/// </summary>
		private async void ScanIP()
		{
			try
			{
				IsWaitingForIP = true;
				var ipb = new IPBroadcaster("$VRA");
				var addresses = await ipb.SendAsync(ConnectionSettings.ControlPortNumber, 5000);
				if ((addresses != null) && addresses.Any() && !string.IsNullOrEmpty(addresses[0].Name))
				{
					try
					{
						var ip = ResolveDns(addresses[0].Name);
						ConnectionPath = string.IsNullOrEmpty(ip) ? addresses[0].IP : addresses[0].Name;
					}
					catch
					{
						// Don't care
					}
				}
			}
			catch
			{
				// We don't care if any of this works
			}
			finally
			{
				IsWaitingForIP = false;
			}
		}

		/// <summary>
		/// Creates the target directory first; FileMode.Create then overwrites any existing file at
		/// the path.
		/// </summary>
		public static void SaveStreamToFile(Stream stream, string path)
		{
			FileHelper.CreateDirectory(Path.GetDirectoryName(path), false);
			using (var fileStream = new FileStream(path, FileMode.Create))
			{
				stream.CopyTo(fileStream);
				fileStream.Close();
			}
		}

		#region client helpers

		/// <summary> Is the client searching the network for the server's address? </summary>
		public bool IsWaitingForIP
		{
			get { return m_isWaitingForIP; }
			set { SetProperty(value, ref m_isWaitingForIP); }
		}

		/// <summary> Is the client downloading rewards from the server? </summary>
		public bool IsSyncingRewards
		{
			get { return m_isSyncingRewards; }
			set { SetProperty(value, ref m_isSyncingRewards); }
		}

		/// <summary> Download rewards progress 0-100%. </summary>
		public int SyncRewardsProgress { get; private set; }

		/// <summary> Sync the client's RewardsBase folder to the client's Rewards folder. This makes some of the reward calculations agnostic. </summary>
		private void SyncBaseRewardsWithClient()
		{
			try
			{
				// Each listing is a lazy enumeration of .mp4 files, or null when its folder is
				// missing.
				var rewardsFolder = Directory.Exists(VRAPlaylistManager.RewardsFolderPath) ? Directory.EnumerateFiles(VRAPlaylistManager.RewardsFolderPath, "*.mp4") : null;
				var baseRewardsFolder = Directory.Exists(VRAPlaylistManager.BaseRewardsFolderPath) ? Directory.EnumerateFiles(VRAPlaylistManager.BaseRewardsFolderPath, "*.mp4") : null;
				// When rewards already exist, copying is skipped if there is no base video, or if
				// the first reward matches its same-named base file in length. A missing namesake
				// passes null to FilesEqual, which returns false, so everything is copied.
				if ((rewardsFolder != null) && rewardsFolder.Any())
				{
					if ((baseRewardsFolder == null) || !baseRewardsFolder.Any())
						return;
					var path = rewardsFolder.First();
					// Assume that all videos in a folder are the same size. So it's enough to check the first one to be sure all are the same.
					if (FilesEqual(rewardsFolder.First(), baseRewardsFolder.FirstOrDefault(f => Path.GetFileName(f) == Path.GetFileName(path))))
						return;
				}
				// Reached when the rewards folder is empty or missing, or when the lengths differ.
				// Each base file overwrites its namesake, and one failed copy does not stop the
				// rest.
				if (baseRewardsFolder != null)
				{
					foreach (var file in baseRewardsFolder)
					{
						try { File.Copy(file, Path.Combine(VRAPlaylistManager.RewardsFolderPath, Path.GetFileName(file)), true); }
						catch { /* Don't care! We're just helping */}
					}
				}
			}
			catch
			{
				/* Don't care */
			}

		}

		/// <summary> Returns true if the underlying streams are the same length. </summary>
		private Boolean FilesEqual(string filePath1, string filePath2)
		{
			// Compares lengths only; any exception, a null path included, gives false.
			try
			{
				var info1 = new FileInfo(filePath1);
				var info2 = new FileInfo(filePath2);
				return (info1.Length == info2.Length);
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Runs off the UI thread after connecting. Files are matched with Equals in both
		/// directions: local rewards absent on the server are deleted, and server rewards absent
		/// locally are downloaded. Returns true on success and false on an error or an empty server
		/// list.
		/// </summary>
		private bool SyncVideoFiles()
		{
			try
			{
				var localRewards = VRAPlaylistManager.LoadRewardTitles(null, true);
				var serverRewards = RemoteClient.Server?.GetFiles();

				// We should never delete all rewards... Because if all the rewards on the server
				// are archived then removing ALL the rewards will break the reward window.
				if (serverRewards == null || !serverRewards.Any())
					return false;

				// Both queries are lazy and are evaluated again by each Any, Count and foreach
				// below.
				var toDownload = serverRewards.Where(sf => !localRewards.Any(lf => lf.Equals(sf)));
				var toDelete = localRewards.Where(lf => !serverRewards.Any(sf => sf.Equals(lf)));

				if (toDelete != null && toDelete.Any())
				{
					foreach (var file in toDelete)
					{
						VRAPlaylistManager.DeleteReward(file);
					}
				}
				if (toDownload != null && toDownload.Any())
				{
					var total = toDownload.Count();
					var index = 0;

					// updates the progress property upon call
					void UpdateProgress()
					{
						// Integer percent of the files done, e.g. 3 of 4 gives 75; total is at
						// least 1 here, so there is no division by zero.
						SyncRewardsProgress = (100 * index) / total;
						OnPropertyChanged(nameof(SyncRewardsProgress));
					}

					UpdateProgress();
					IsSyncingRewards = true;
					foreach (var file in toDownload)
					{
						// Each download goes to a fresh temp file, whose URI is then passed to
						// AddReward together with the server's reward path.
						var tmpPath = Path.GetTempFileName();
						using (var stream = RemoteClient.FileStream.GetFile(file.RewardVideoPath))
						{
							SaveStreamToFile(stream, tmpPath);
							stream.Close();
						}

						// doing this on the thread so we can modify our own file list. adding reward copies the path :(
						VRAPlaylistManager.AddReward(new RewardVideoDTO { RewardVideoPathUri = new Uri(tmpPath) }, file.RewardVideoPath, false, true);
						index++;
						UpdateProgress();
					}
				}
			}
			catch (Exception e)
			{
				// Sometimes when we're closing the study this shows up... Don't care.
				if (IsConnected && e.HResult != -2146233087) 
					SuiteProps.WarningMessageBox(e.Message);
				// Errors are shown only while still connected and only if they do not carry the
				// one suppressed HResult.
				return false;
			}
			finally
			{
				// Cleared on every exit path, including the early return when the server has no
				// files.
				IsSyncingRewards = false;
			}
			return true;
		}
		#endregion

		#endregion

		#region commands

		public ManualCommand ConnectCommand { get; }

		public ManualCommand DisconnectCommand { get; }

		public Command ScanIPCommand { get; }

		#endregion

		protected override FrameworkElement GenerateView()
		{
			return new StudioConnectView(this);
		}
	}
}
