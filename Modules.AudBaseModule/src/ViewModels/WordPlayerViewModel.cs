using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Playlists;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.AudBaseModule.ViewModels
{
    /// <summary>
    /// Plays the words of the selected word list through the audiometer's wave player. A word is the
    /// span StartTime..StopTime [ms] of the word list's track (TrackIndex) in the speech material's
    /// playlist; playback stops when the player passes the word's stop time.
    /// </summary>
    public class WordPlayerViewModel : PropertyChangeHelper
    {
        private readonly SpeechMaterialViewModel m_speechMaterialViewModel;
        private IAudiometer m_audiometer;
        private IMediaPlayer m_mediaPlayer;
        private IPlaylist m_loadedPlaylist;
        private bool m_isActive;
        private bool m_isPlaying;
        private bool m_isCalibrating;
        private int m_stopTime;

        public Func<bool> CanPlayDelegate;

        public WordPlayerViewModel(SpeechMaterialViewModel speechMaterialViewModel)
        {
            m_speechMaterialViewModel = speechMaterialViewModel;
            m_speechMaterialViewModel.PropertyChanged += OnSpeechMaterialViewModelPropertyChanged;

            PlayWordCommand = new ManualCommand(PlayWord, () => CanPlay);
            StopCommand = new ManualCommand(Stop, () => IsPlaying);
            NextWordCommand = new ManualCommand(() => Advance(1), () => !IsPlaying && SelectedWordList != null);
            PrevWordCommand = new ManualCommand(() => Advance(-1), () => !IsPlaying && SelectedWordList != null);
        }

        public SpeechMaterialViewModel SpeechMaterialViewModel => m_speechMaterialViewModel;

        private ISpeechMaterial SelectedSpeechMaterial => m_speechMaterialViewModel.SelectedSpeechMaterial;
        private IWordList SelectedWordList => m_speechMaterialViewModel.SelectedWordList;
        private IPlaylist Playlist => SelectedSpeechMaterial?.Playlist;

        /// <summary>
        /// The words play through the wave player of this audiometer.
        /// </summary>
        public IAudiometer Audiometer
        {
            get => m_audiometer;
            set
            {
                if (value == m_audiometer)
                    return;
                Stop();
                m_audiometer = value;
                Attach(m_isActive ? m_audiometer?.WavePlayer : null);
                OnPropertyChanged(nameof(Audiometer));
                OnPropertyChanged(nameof(MediaPlayer));
                UpdateCommands();
            }
        }

        public IMediaPlayer MediaPlayer => m_audiometer?.WavePlayer;

        /// <summary>
        /// The wave player is shared with the file player: only while active does the word player
        /// load the material's tracks into it and follow its position.
        /// </summary>
        public bool IsActive
        {
            get => m_isActive;
            set
            {
                if (value == m_isActive)
                    return;
                if (!value)
                    Stop();
                m_isActive = value;
                Attach(m_isActive ? MediaPlayer : null);
                OnPropertyChanged(nameof(IsActive));
                UpdateCommands();
            }
        }

        public bool IsPlaying
        {
            get => m_isPlaying;
            private set
            {
                if (SetProperty(value, ref m_isPlaying))
                    UpdateCommands();
            }
        }

        public bool CanPlay => m_isActive && !m_isPlaying && MediaPlayer != null && Playlist != null && SelectedWordList != null &&
                               m_speechMaterialViewModel.SelectedWord != null && (CanPlayDelegate == null || CanPlayDelegate());

        public string PlayListName => SelectedSpeechMaterial?.Name;
        public string WordListName => SelectedWordList?.Name;

        // The defaults the selected word list asks of the test.
        public bool IsBinaural => SelectedWordList?.IsBinaural == true;
        // A list that names no masking signal asks for none.
        public SignalType DefaultMaskingSignalType =>
            SelectedWordList?.MaskingSignal ?? SignalType.Undefined;
        public bool DefaultMaskingForced => HasMaskingFlag(MaskingFlags.Forced);
        public bool DefaultLevelsLocked => HasMaskingFlag(MaskingFlags.Locked);
        public bool DefaultIsMaskingLevelOffset => HasMaskingFlag(MaskingFlags.LevelIsOffset);

        private bool HasMaskingFlag(MaskingFlags flag) => ((SelectedWordList?.MaskingFlags ?? MaskingFlags.None) & flag) != 0;

        /// <summary>
        /// Plays the selected word of the selected list once.
        /// </summary>
        public void PlayWord()
        {
            if (!CanPlay)
                return;
            var word = m_speechMaterialViewModel.SelectedWord;
            if (!LoadTracks())
                return;
            m_isCalibrating = false;
            m_stopTime = word.StopTime;
            MediaPlayer.Repeat = false;
            MediaPlayer.Index = SelectedWordList.TrackIndex;
            MediaPlayer.Position = word.StartTime;
            IsPlaying = MediaPlayer.Play();
            if (m_isPlaying)
            {
                // A player that opens the track when it starts plays it from its beginning.
                if (MediaPlayer.Position < word.StartTime)
                    MediaPlayer.Position = word.StartTime;
                var wordViewModel = m_speechMaterialViewModel.SelectedWordViewModel;
                if (wordViewModel != null)
                    wordViewModel.IsPlayed = true;
            }
        }

        public void Stop()
        {
            if (!m_isPlaying)
                return;
            MediaPlayer?.Stop();
            m_isCalibrating = false;
            IsPlaying = false;
        }

        /// <summary>
        /// Moves the selection by count words, forward for a positive count and back for a negative
        /// one; crossing into the next or previous list follows the speech material's auto advance.
        /// </summary>
        public void Advance(int count)
        {
            for (var i = 0; i < Math.Abs(count); i++)
                if (!(count > 0 ? m_speechMaterialViewModel.MoveToNextWord() : m_speechMaterialViewModel.MoveToPrevWord()))
                    break;
            UpdateCommands();
        }

        /// <summary>
        /// Plays the calibration track of the speech material, repeated, until StopCalibrationSignal.
        /// </summary>
        public void PlayCalibrationSignal()
        {
            var index = SelectedSpeechMaterial?.CalibrationFileIndex ?? Playlist?.CalibrationTrackIndex;
            if (index == null || MediaPlayer == null || !LoadTracks())
                return;
            Stop();
            m_isCalibrating = true;
            MediaPlayer.Repeat = true;
            MediaPlayer.Index = index.Value;
            MediaPlayer.Position = 0;
            IsPlaying = MediaPlayer.Play();
        }

        public void StopCalibrationSignal()
        {
            if (!m_isCalibrating)
                return;
            Stop();
            if (MediaPlayer != null)
                MediaPlayer.Repeat = false;
        }

        /// <summary>
        /// Gives the wave player the files of the material's playlist, unless it holds them already.
        /// </summary>
        private bool LoadTracks()
        {
            var playlist = Playlist;
            if (playlist == null || MediaPlayer == null)
                return false;
            if (m_loadedPlaylist != playlist || MediaPlayer.PlaylistName != playlist.Name || MediaPlayer.Tracks == null)
            {
                var folder = Path.GetDirectoryName(playlist.FilePath) ?? string.Empty;
                MediaPlayer.PlaylistName = playlist.Name;
                MediaPlayer.Tracks = playlist.AudioTracks.Select(n => Path.Combine(folder, n.FileName)).ToList();
                m_loadedPlaylist = playlist;
            }
            return true;
        }

        private void Attach(IMediaPlayer mediaPlayer)
        {
            if (m_mediaPlayer != null)
                m_mediaPlayer.PropertyChanged -= OnMediaPlayerPropertyChanged;
            m_mediaPlayer = mediaPlayer;
            // Another user of the shared player may have loaded its own tracks meanwhile.
            m_loadedPlaylist = null;
            if (m_mediaPlayer != null)
                m_mediaPlayer.PropertyChanged += OnMediaPlayerPropertyChanged;
        }

        private void OnMediaPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (!m_isPlaying)
                return;
            switch (args.PropertyName)
            {
                case nameof(IMediaPlayer.Position):
                    if (!m_isCalibrating && m_mediaPlayer.Position >= m_stopTime)
                        Stop();
                    break;
                case nameof(IMediaPlayer.IsPlaying):
                    if (!m_mediaPlayer.IsPlaying)
                    {
                        m_isCalibrating = false;
                        IsPlaying = false;
                    }
                    break;
            }
        }

        private void OnSpeechMaterialViewModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SpeechMaterialViewModel.SelectedSpeechMaterial):
                case nameof(SpeechMaterialViewModel.SelectedWordList):
                    Stop();
                    OnPropertyChanged(nameof(PlayListName));
                    OnPropertyChanged(nameof(WordListName));
                    OnPropertyChanged(nameof(IsBinaural));
                    UpdateCommands();
                    break;
                case nameof(SpeechMaterialViewModel.SelectedWord):
                    UpdateCommands();
                    break;
            }
        }

        private void UpdateCommands()
        {
            PlayWordCommand.Update();
            StopCommand.Update();
            NextWordCommand.Update();
            PrevWordCommand.Update();
        }

        public ManualCommand PlayWordCommand { get; }
        public ManualCommand StopCommand { get; }
        public ManualCommand NextWordCommand { get; }
        public ManualCommand PrevWordCommand { get; }
    }
}
