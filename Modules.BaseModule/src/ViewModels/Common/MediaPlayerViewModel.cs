using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services.Interfaces;

namespace Modules.BaseModule.ViewModels.Common
{
  public class MediaPlayerViewModel : PropertyChangeHelper
  {
    private static readonly string[] DefaultPlaylists = { "Sound Sensations", "Rainbow Passage" };

    private readonly IDialogHelper m_dialogHelper;
    private readonly IPlaylistManager m_playlistManager;
    private readonly SpeechMaterialSettings m_speechMaterialSettings;
    private readonly PlaylistType m_playlistType;
    private IPlaylist m_playlist;
    private IAudioTrack m_selectedTrack;
    private PlaylistSelectorViewModel m_playlistSelectorViewModel;
    private bool m_showChannelSide;
    private bool m_showBothChannels;
    private Earside m_channelSide;
    private bool m_isActive;
    private bool m_repeat;
    private bool m_showPlayControls = true;
    private bool m_showPositionControls = true;
    private bool m_showTiming = true;
    private bool m_showRepeat = true;
    private bool m_isCalibrating;
    private IMediaPlayer m_mediaPlayer;
    private TimeSpan m_position;
    private TimeSpan m_length;
    private IntervalUpdater<int> m_delayedPositionUpdater;

    public Func<bool> CanPlayDelegate;

    public bool StopOnTrackChange { get; set; } = true;

    public MediaPlayerViewModel(PlaylistType playlistType = PlaylistType.Undefined)
    {
      m_playlistType = playlistType;

      PlayCommand = new ManualCommand(Play, () => IsReady && !m_mediaPlayer.IsPlaying);
      StopCommand = new ManualCommand(() => StopPlayer(true), () => IsReady && m_mediaPlayer.IsPlaying);
      PauseCommand = new ManualCommand(() => StopPlayer(false), () => IsReady && m_mediaPlayer.IsPlaying);
      NextTrackCommand = new ManualCommand(JumpToNextFile, () => IsReady && m_playlist.AudioTracks.Count > 1);
      PrevTrackCommand = new ManualCommand(JumpToPrevFile, () => IsReady && m_playlist.AudioTracks.Count > 1);
      JumpPositionCommand = new GenericManualCommand<int>(JumpPosition, CanJumpPosition)
      {
        Converter = o => XmlConvert.ToInt32((string)o)
      };
      EjectCommand = new ManualCommand(() =>
      {
        StopPlayer();
        m_mediaPlayer.Eject();
      });
    }

    public MediaPlayerViewModel(IDialogHelper dialogHelper, IPlaylistManager playlistManager, 
      SpeechMaterialSettings speechMaterialSettings, PlaylistType playlistType = PlaylistType.Undefined) : this(playlistType)
    {
      m_dialogHelper = dialogHelper;
      m_playlistManager = playlistManager;
      m_speechMaterialSettings = speechMaterialSettings;

      // Set playlist based on settings, but also accept playlists with names in DefaultPlaylists.
      Playlist = playlistManager.Playlists.FirstOrDefault(p => p.Name == m_speechMaterialSettings?.LastPlaylistName)
        ?? playlistManager.Playlists.FirstOrDefault(p => p.Name == m_speechMaterialSettings?.LastSpeechMaterialName)
        ?? playlistManager.Playlists.FirstOrDefault(p => DefaultPlaylists.Any(d => d.EqualsNoCase(p.Name)))
        ?? playlistManager.Playlists.FirstOrDefault(p => m_playlistType == PlaylistType.Undefined || p.PlaylistType == m_playlistType);

      // The dereference here is not null-guarded, so this constructor requires non-null settings
      // even though the lookups above tolerate null.
      m_speechMaterialSettings.PropertyChanged += OnSpeechMaterialSettingsPropertyChanged;

      ChangePlayListCommand = new ManualCommand(SelectPlaylist);
      BrowseFolderCommand = new ManualCommand(BrowseFolder);
    }

    private void OnSpeechMaterialSettingsPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      if (args.PropertyName == nameof(SpeechMaterialSettings.LastPlaylistName) && m_playlist?.Name != m_speechMaterialSettings.LastPlaylistName)
      {
        Playlist = m_playlistManager.Playlists.FirstOrDefault(n => n.Name == m_speechMaterialSettings.LastPlaylistName);
      }
    }

    private void OnPlaylistSelectorViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // The chosen playlist is applied only when the selector dialog closes, not while the user
      // browses it.
      if (args.PropertyName == nameof(PlaylistSelectorViewModel.IsShown) && !m_playlistSelectorViewModel.IsShown)
      {
        Playlist = m_playlistSelectorViewModel.SelectedPlaylist;
      }
    }

    public bool IsReady => m_mediaPlayer != null && m_selectedTrack != null && m_mediaPlayer.Length != 0 && (CanPlayDelegate == null || CanPlayDelegate());

    private bool CanJumpPosition(int arg)
    {
      if (!IsReady)
      {
        return false;
      }

      // Position and Length are in milliseconds. From 4000 ms in a 5000 ms track, a jump of +1000
      // is allowed and +1500 is not.
      var pos = m_mediaPlayer.Position + arg;
      return pos >= 0 && pos <= m_mediaPlayer.Length;
    }

    private void JumpPosition(int jump)
    {
      if (!IsReady)
      {
        return;
      }

      // The player is stopped before seeking and then restarted, so a jump always ends up playing
      // even when it was paused.
      StopPlayer();
      m_mediaPlayer.Position += jump;
      m_mediaPlayer.Play();
    }

    private void JumpToPrevFile()
    {
      if (!IsReady)
      {
        return;
      }

      // Pressing previous more than 1000 ms into a track restarts it; only within the first second
      // does it move to the previous track, wrapping to the last one from the first.
      if (Position > 1000)
      {
        SetPosition(0);
        return;
      }

      int ind = m_playlist.AudioTracks.IndexOf(m_selectedTrack);
      SelectedTrack = ind - 1 >= 0 ? m_playlist.AudioTracks[ind - 1] : m_playlist.AudioTracks.LastOrDefault();
    }

    private void JumpToNextFile()
    {
      if (!IsReady)
      {
        return;
      }

      int ind = m_playlist.AudioTracks.IndexOf(m_selectedTrack);
      // Past the last track this wraps to the first. With an index of -1 (selected track not in
      // the list) it picks the first track.
      SelectedTrack = ind + 1 < m_playlist.AudioTracks.Count ? m_playlist.AudioTracks[ind + 1] : m_playlist.AudioTracks.FirstOrDefault();
    }

    public void Play()
    {
      if (IsReady)
      {
        m_mediaPlayer.Play();
      }
    }


    public bool IsPlaying => m_mediaPlayer?.IsPlaying ?? false;

    public void StopPlayer(bool resetTime = false)
    {
      if (resetTime)
      {
        // Stop(0) resets the pending position so a queued slider value cannot undo the reset to
        // zero done below.
        m_delayedPositionUpdater?.Stop(0);
      }
      else
      {
        m_delayedPositionUpdater?.Stop();
      }

      m_mediaPlayer?.Stop();
      if (resetTime)
      {
        SetPosition(0);
      }
    }

    private void SetPosition(int position)
    {
      if (m_mediaPlayer != null)
      {
        m_mediaPlayer.Position = position;
        Position = position;
      }
    }

    public void SelectPlaylist()
    {
      StopPlayer();
      if (m_playlistSelectorViewModel == null)
      {
        m_playlistSelectorViewModel = new PlaylistSelectorViewModel(m_playlistManager);
        m_playlistSelectorViewModel.PropertyChanged += OnPlaylistSelectorViewModelPropertyChanged;
      }
      m_playlistSelectorViewModel.MediaPlayer = m_mediaPlayer;
      m_playlistSelectorViewModel.SelectedPlaylist = m_playlist;
      m_dialogHelper.ShowDialog(m_playlistSelectorViewModel);
    }

    private void BrowseFolder()
    {
      StopPlayer();
      if (m_playlistSelectorViewModel == null)
      {
        m_playlistSelectorViewModel = new PlaylistSelectorViewModel(m_playlistManager);
        m_playlistSelectorViewModel.PropertyChanged += OnPlaylistSelectorViewModelPropertyChanged;
      }
      m_playlistSelectorViewModel.MediaPlayer = m_mediaPlayer;
      m_playlistSelectorViewModel.SelectedPlaylist = m_playlist;
      m_playlistSelectorViewModel.BrowseFolder();
    }

    private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
      // While calibrating, all player notifications are ignored, so tracks, index, timing and
      // command states are not refreshed until the next change arrives.
      if (m_isCalibrating)
      {
        return;
      }

      switch (args.PropertyName)
      {
        case nameof(MediaPlayer.Tracks):
          if (MediaPlayer.IsTrackProvider)
          {
            Playlist = new SimplePlaylist(MediaPlayer.TracksId, MediaPlayer.Name, MediaPlayer.Tracks);
            if (Playlist?.AudioTracks != null)
            {
              // Any index at or beyond the track count clears the selection instead of throwing.
              SelectedTrack = m_mediaPlayer.Index >= 0 && m_mediaPlayer.Index < m_playlist.AudioTracks.Count ? m_playlist.AudioTracks[m_mediaPlayer.Index] : null;
            }
          }
          break;
        case nameof(MediaPlayer.IsPlaying):
          UpdateCommands();
          OnPropertyChanged(nameof(IsPlaying));
          break;
        case nameof(MediaPlayer.Length):
          // Length and Position arrive as milliseconds and are cast to int for the TimeSpan, which
          // limits them to about 24.8 days.
          LengthTime = new TimeSpan(0, 0, 0, 0, (int)m_mediaPlayer.Length);
          UpdateCommands();
          break;
        case nameof(MediaPlayer.Position):
          PositionTime = new TimeSpan(0, 0, 0, 0, (int)m_mediaPlayer.Position);
          UpdateCommands();
          break;
        case nameof(MediaPlayer.Index):
          if (m_playlist?.AudioTracks != null)
          {
            SelectedTrack = m_mediaPlayer.Index >= 0 && m_mediaPlayer.Index < m_playlist.AudioTracks.Count ? m_playlist.AudioTracks[m_mediaPlayer.Index] : null;
          }
          break;
      }
    }

    public IMediaPlayer MediaPlayer
    {
      get => m_mediaPlayer;
      set
      {
        if (value == m_mediaPlayer)
        {
          return;
        }

        if (m_mediaPlayer != null)
        {
          m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
          if (m_isActive)
          {
            StopPlayer(true);
          }
        }

        m_mediaPlayer = value;
        // Player events are only subscribed while active. An inactive view model takes the player
        // silently and Activate wires it up later.
        if (m_mediaPlayer != null && m_isActive)
        {
          m_mediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
          if (m_mediaPlayer.IsTrackProvider)
          {
            Playlist = new SimplePlaylist(MediaPlayer.TracksId, MediaPlayer.Name, MediaPlayer.Tracks);
          }
          else if (m_playlist != null)
          {
            m_mediaPlayer.PlaylistName = m_playlist.Name;
            // Like Playlist and Activate, this joins file names to the playlist folder.
            m_mediaPlayer.Tracks = m_playlist.AudioTracks.Select(n => Path.Combine(Path.GetDirectoryName(m_playlist.FilePath), n.FileName)).ToList();
            m_mediaPlayer.Index = m_playlist.AudioTracks.IndexOf(m_selectedTrack);
          }
        }

        OnPropertyChanged(nameof(MediaPlayer));
        OnPropertyChanged(nameof(CanEject));
        OnPropertyChanged(nameof(CanLoad));
        OnPropertyChanged(nameof(IsReady));
      }
    }

    public IPlaylist Playlist
    {
      get => m_playlist;
      set
      {
        if (value == m_playlist)
        {
          return;
        }

        m_playlist = value;
        if (m_mediaPlayer != null)
        {
          StopPlayer();
          if (!m_mediaPlayer.IsTrackProvider)
          {
            m_mediaPlayer.PlaylistName = m_playlist?.Name;
            // Track file names are relative to the playlist file's folder, so they are joined to
            // its directory. A track provider supplies its own tracks and is never given a list.
            m_mediaPlayer.Tracks = m_playlist?.AudioTracks?.Select(n => Path.Combine(Path.GetDirectoryName(m_playlist.FilePath), n.FileName)).ToList();
          }
        }

        // Changing the playlist always selects its first track, or null for an empty or missing
        // list; with StopOnTrackChange set this also rewinds to zero.
        SelectedTrack = m_playlist?.AudioTracks?.FirstOrDefault();

        UpdateCommands();

        if (m_playlist != null && m_speechMaterialSettings != null)
        {
          // Storing the name raises the settings change handler, which skips the lookup when the
          // name matches the current playlist.
          m_speechMaterialSettings.LastPlaylistName = m_playlist.Name;
        }

        OnPropertyChanged(nameof(Playlist));
      }
    }

    public bool CanEject => m_mediaPlayer?.CanEject ?? false;
    public bool CanLoad => m_mediaPlayer?.CanLoad ?? false;

    public IAudioTrack SelectedTrack
    {
      get => m_selectedTrack;
      set
      {
        if (value == m_selectedTrack)
        {
          return;
        }

        m_selectedTrack = value;

        // Rewinding happens before the new index is sent, so the player starts the next track at
        // zero.
        if (StopOnTrackChange)
        {
          StopPlayer(true);
        }

        if (m_mediaPlayer != null && m_playlist != null)
        {
          m_mediaPlayer.Index = m_playlist.AudioTracks.IndexOf(value);
        }

        UpdateCommands();

        OnPropertyChanged(nameof(SelectedTrack));
        OnPropertyChanged(nameof(IsReady));
      }
    }

    public double Length
    {
      get => m_length.TotalMilliseconds;
      private set
      {
        // Length and Position setters compare in milliseconds and truncate fractions, so 1500.7 is
        // stored as 1500 ms.
        if (value == Length)
        {
          return;
        }

        m_length = new TimeSpan(0, 0, 0, 0, (int)value);
        OnPropertyChanged(nameof(Length));
        OnPropertyChanged(nameof(LengthTime));
      }
    }

    public TimeSpan LengthTime
    {
      get => m_length;
      private set
      {
        if (SetProperty(value, ref m_length))
        {
          OnPropertyChanged(nameof(Length));
        }
      }
    }

    public double Position
    {
      get => m_position.TotalMilliseconds;
      set
      {
        if (value == Position)
        {
          return;
        }

        m_position = new TimeSpan(0, 0, 0, 0, (int)value);
        // Position requires Activate to have run first, since the updater is created there. The
        // value goes through the updater, which applies it to the player on a 50 ms interval, so
        // dragging a slider does not seek the device on every change.
        m_delayedPositionUpdater.Value = (int)value;

        OnPropertyChanged(nameof(Position));
        OnPropertyChanged(nameof(PositionTime));
      }
    }

    public TimeSpan PositionTime
    {
      get => m_position;
      set
      {
        if (SetProperty(value, ref m_position))
        {
          OnPropertyChanged(nameof(Position));
        }
      }
    }

    public void Activate(bool reset = true)
    {
      StopPlayer();

      if (m_mediaPlayer != null)
      {
        // Unsubscribing before subscribing keeps the handler attached exactly once when Activate
        // runs twice without Deactivate.
        m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
        m_mediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;

        if (m_mediaPlayer.IsTrackProvider)
        {
          Playlist = new SimplePlaylist(MediaPlayer.TracksId, MediaPlayer.Name, MediaPlayer.Tracks);
        }
        else
        {
          try
          {
            if (m_playlist != null)
            {
              // With reset false the player keeps the tracks it already holds, unless it has none
              // yet.
              if (reset || m_mediaPlayer.Tracks == null)
              {
                m_mediaPlayer.PlaylistName = m_playlist.Name;
                m_mediaPlayer.Tracks = m_playlist.AudioTracks.Select(n => Path.Combine(Path.GetDirectoryName(m_playlist.FilePath), n.FileName)).ToList();
              }
            }
          }
          catch (Exception e)
          {
            ErrorLogger.Log("MediaPlayer", e);
            SuiteProps.ErrorMessageBox(m_playlist.Name + "\n\n", e.Message);
            // The field is cleared directly, not through Playlist, so settings keep the last name
            // and no change notification is raised.
            m_playlist = null;
          }
        }

        if (m_playlist != null)
        {
          // IndexOf gives -1 when no track is selected or the track is not in this playlist, and
          // that -1 is passed to the player unchanged.
          m_mediaPlayer.Index = m_playlist.AudioTracks.IndexOf(m_selectedTrack);
        }
      }

      // The updater is created only once and reused across activations. Its callback drops
      // positions while inactive, so a queued update arriving after Deactivate does not move the
      // player.
      m_delayedPositionUpdater = m_delayedPositionUpdater ?? new IntervalUpdater<int>(pos =>
      {
        if (m_isActive)
        {
          SetPosition(pos);
        }
      }, 0, 50);
      UpdateCommands();
      IsActive = true;
    }

    public void Deactivate()
    {
      StopPlayer();
      if (m_mediaPlayer != null)
      {
        m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
      }
      UpdateCommands();
      IsActive = false;
    }

    public bool IsActive
    {
      get => m_isActive;
      protected set => SetProperty(value, ref m_isActive);
    }

    public Earside ChannelSide
    {
      get => m_channelSide;
      set => SetProperty(value, ref m_channelSide);
    }

    public bool ShowChannelSide
    {
      get => m_showChannelSide;
      set => SetProperty(value, ref m_showChannelSide);
    }

    public bool ShowBothChannels
    {
      get => m_showBothChannels;
      set => SetProperty(value, ref m_showBothChannels);
    }

    public bool ShowPlayControls
    {
      get => m_showPlayControls;
      set => SetProperty(value, ref m_showPlayControls);
    }
    
    public bool ShowPositionControls
    {
      get => m_showPositionControls;
      set => SetProperty(value, ref m_showPositionControls);
    }

    public bool ShowControls
    {
      get => m_showPlayControls || m_showPositionControls;
      set
      {
        var allShown = m_showPlayControls && m_showPositionControls;
        var anyShown = m_showPlayControls || m_showPositionControls;
        // Setting true shows both groups when either is hidden; setting false hides both when
        // either is shown. Otherwise nothing changes and no notification is raised.
        if ((value && !allShown) || (!value && anyShown))
        {
          m_showPlayControls = m_showPositionControls = value;

          OnPropertyChanged(nameof(ShowControls));
          OnPropertyChanged(nameof(ShowPlayControls));
          OnPropertyChanged(nameof(ShowPositionControls));
        }
      }
    }

    public bool ShowTiming
    {
      get => m_showTiming;
      set => SetProperty(value, ref m_showTiming);
    }

    public bool ShowRepeat
    {
      get => m_showRepeat;
      set => SetProperty(value, ref m_showRepeat);
    }

    public bool Repeat
    {
      get => m_repeat;
      set
      {
        if (value == m_repeat)
        {
          return;
        }

        m_repeat = value;
        if (m_mediaPlayer != null)
        {
          m_mediaPlayer.Repeat = m_repeat;
        }

        OnPropertyChanged(nameof(Repeat));
      }
    }

    public bool IsCalibrating
    {
      get => m_isCalibrating;
      set => SetProperty(value, ref m_isCalibrating);
    }

    private void UpdateCommands()
    {
      PlayCommand.Update();
      StopCommand.Update();
      PauseCommand.Update();
      JumpPositionCommand.Update();
      NextTrackCommand.Update();
      PrevTrackCommand.Update();
    }

    public ManualCommand PlayCommand { get; set; }
    public ManualCommand StopCommand { get; set; }
    public ManualCommand PauseCommand { get; set; }
    public ManualCommand ChangePlayListCommand { get; set; }
    public ManualCommand BrowseFolderCommand { get; set; }
    public ManualCommand NextTrackCommand { get; set; }
    public ManualCommand PrevTrackCommand { get; set; }
    public ManualCommand EjectCommand { get; set; }
    public GenericManualCommand<int> JumpPositionCommand { get; set; }
  }

  public class PlaylistViewModel : PropertyChangeHelper
  {
    private readonly PlaylistSelectorViewModel m_selectorVm;
    private readonly IPlaylistManager m_playlistManager;
    private readonly IPlaylist m_playlist;

    public PlaylistViewModel(PlaylistSelectorViewModel vm, IPlaylist pl)
    {
      m_selectorVm = vm;
      m_playlistManager = vm.PlaylistManager;
      m_playlist = pl;
    }

    public IPlaylist Playlist => m_playlist;
    public string Name => Playlist.Name;

    public bool IsHidden
    {
      get => m_playlistManager.IsPlaylistHidden(m_playlist);
      set
      {
        if (value == IsHidden)
        {
          return;
        }

        m_playlistManager.ShowPlaylist(m_playlist, !value);
        OnPropertyChanged(nameof(IsHidden));
      }
    }

    public bool IsFocused
    {
      get => m_selectorVm.FocusedPlaylist == this;
      set
      {
        if (value == IsFocused)
        {
          return;
        }

        m_selectorVm.FocusedPlaylist = this;
        OnPropertyChanged(nameof(IsFocused));
      }
    }
  }
}
