/*
 * Adapts the audiometer's wave player to the bindable media player interface. Each member reads
 * through to the player, which is fetched from the audiometer on every access. Index, Position and
 * IsPlaying write straight to the player and rely on the player's own change events for
 * notifications. The tracks, loop and single-track setters go through SetProperty. Player and
 * service events are re-raised under this object's property names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace StudioAudiometerApi
{
   internal class AudiometerMediaPlayer : PropertyChangeHelper, IAudiometerMediaPlayer
   {
      private readonly AudiometerService m_audService;
      private readonly IAudiometer m_audiometer;

      public AudiometerMediaPlayer(AudiometerService audService, IAudiometer audiometer)
      {
         m_audService = audService;
         m_audiometer = audiometer;

         m_audService.PropertyChanged += OnAudiometerPropertyChanged;
         // The player must already exist here, since its events are subscribed without a null
         // check.
         Player.PropertyChanged += OnPlayerPropertyChanged;
      }

      public IList<string> Tracks
      {
         // Reads null when the audiometer has no wave player.
         get => Player?.Tracks;
         set
         {
            SetProperty(value, Tracks, () => { Player.Tracks = value; });
         }
      }

      public int Index
      {
         get => Player.Index;
         set => Player.Index = value;
      }

      public double Length => Player.Length;

      public double Position
      {
         get => Player.Position;
         set => Player.Position = value;
      }

      /// <summary>
      /// Both a null and an empty track list make playing impossible.
      /// </summary>
      public bool CanPlay => m_audiometer.IsActive && Tracks != null && Tracks.Count != 0;

      public bool IsPlaying
      {
         get => Player.IsPlaying;
         set
         {
            // True calls Play and false calls Stop. CanPlay is not consulted.
            if (value) Player.Play();
            else Player.Stop();
         }
      }

      public bool IsLoop
      {
         get => Player.Repeat;
         set
         {
            SetProperty(value, IsLoop, () => { Player.Repeat = value; });
         }
      }

      public bool IsSingleTrack
      {
         get => Player.SingleTrack;
         set
         {
            SetProperty(value, IsSingleTrack, () => { Player.SingleTrack = value; });
         }
      }

      private IMediaPlayer Player => m_audiometer?.WavePlayer;

      private void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         switch (args.PropertyName)
         {
            case "IsPlaying":
               OnPropertyChanged(nameof(IsPlaying));
               break;
            case "Index":
               OnPropertyChanged(nameof(Index));
               break;
            case "Position":
               OnPropertyChanged(nameof(Position));
               break;
            case "Length":
               OnPropertyChanged(nameof(Length));
               break;
            // A track change is reported only as CanPlay, because that depends on the list's
            // count.
            case "Tracks":
               OnPropertyChanged(nameof(CanPlay));
               break;
         }
      }

      private void OnAudiometerPropertyChanged(object sender, PropertyChangedEventArgs args)
      {
         switch (args.PropertyName)
         {
            case "IsActive":
               OnPropertyChanged(nameof(CanPlay));
               break;
         }
      }
   }
}
