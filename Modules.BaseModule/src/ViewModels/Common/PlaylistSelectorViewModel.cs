using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.BaseModule.Views.Common;

using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Playlists;
using Common.Localization.Properties;

namespace Modules.BaseModule.ViewModels.Common
{
    /// <summary>
    /// View model for the playlist selector dialog.
    /// </summary>
    public class PlaylistSelectorViewModel : BaseDialogViewModel
    {
        #region Data members

        private readonly IPlaylistManager m_playlistManager;
        private readonly IObservableCollection<IPlaylist> m_rawPlaylists;
        private readonly IObservableCollection<PlaylistViewModel> m_playlists;
        private IPlaylist m_selectedPlaylist;
        private PlaylistViewModel m_focusedPlaylist;
        private IMediaPlayer m_mediaPlayer;

        private GenericManualCommand<bool> m_showPlaylistCommand;
        private GenericManualCommand<bool> m_showHiddenPlaylistsCommand;

        #endregion

        #region Constructors

        public PlaylistSelectorViewModel(IPlaylistManager playlistManager, IMediaPlayer mediaPlayer = null, 
            Func<IPlaylist, bool> filter = null)
        {
            m_playlistManager = playlistManager;

            // If filter is not provided then assign a filter that doesn't 
            // include a no sound as a valid playlist
            if (filter == null)
                filter = playlist => (playlist.PlaylistType != PlaylistType.NoSound);

            m_mediaPlayer = mediaPlayer;

            // Show open, browse and cancel buttons 
            Buttons = new List<DialogButton>
            {
                new DialogButton(ButtonType.Open, () => (m_focusedPlaylist != null)),
                new DialogButton(ButtonType.Browse), // Adds a Browse button to the dialog, used for adding files
                new DialogButton(ButtonType.Cancel)
            };

            // Create an observable collection that has filtered list of playlists
            m_rawPlaylists = new FilteredObservableCollection<IPlaylist>(m_playlistManager.Playlists, filter);

            // Create a playlist view model collection from the playlist collection
            m_playlists = new ConverterObservableCollection<IPlaylist, PlaylistViewModel>(m_rawPlaylists, 
                pl => new PlaylistViewModel(this, pl));

            // Set title and icon
            Title = Resources.SpeechMaterials_Title;
            Icon = new FolderIcon();

            // Don't show scroll bars on view
            ScrollOnOverflow = false;
        }

        #endregion

        #region Overrides

        public override void Close(ButtonType buttonType = ButtonType.Close)
        {
            switch (buttonType)
            {
                // When the 'Select' or 'Open' button is clicked...
                case ButtonType.OK:
                case ButtonType.Open:
                    // Assign the selected playlist
                    SelectedPlaylist = FocusedPlaylist.Playlist;
                    break;
                
                case ButtonType.Browse:
                    AddCustomPlaylist();
                    // Browse adds a playlist inside the open dialog, so it must not fall through
                    // to base.Close, which would dismiss it.
                    return; // Return here is browse button, to prevent the dialog from closing

                case ButtonType.Remove:
                case ButtonType.Hide:
                    ShowPlaylist(false);
                    return; // Return here is hiding playlist, to prevent the dialog from closing

                case ButtonType.Show:
                    ShowPlaylist(true);
                    return; // Return here is showing playlist, to prevent the dialog from closing
            }

            // For all else, close the dialog
            base.Close(buttonType);
        }

        private void ShowPlaylist(bool show)
        {
            // Hiding an already hidden playlist, or showing a visible one, returns before focus is
            // moved or notifications are raised.
            if ((m_focusedPlaylist == null) || (m_focusedPlaylist.IsHidden == !show)) // If focused playlist is null, or is already shown/not shown, do nothing
                return;

            // Get the index of currently focused playlist before hiding/showing it
            var index = m_playlists.IndexOf(m_focusedPlaylist);

            // Hide the playlist
            m_focusedPlaylist.IsHidden = !show;

            // Once the playlist is hidden or shown, it will not be focused, and get default value which we don't want,
            // instead we want to move focus back to the same spot, if index is not outside of bounds
            if (index >= m_playlists.Count)
                index = m_playlists.Count - 1;

            // The index was read before the change, so it may now point past the end when the
            // collection shrank; clamping keeps focus on the neighbouring row, and an empty list
            // leaves nothing focused.
            FocusedPlaylist = (index >= 0 ? m_playlists[index] : null);

            OnPropertyChanged("HaveHiddenPlaylists");     // When playlist is hidden, playlist manager should have hidden playlists (as long as one is hidden)
            OnPropertyChanged("IsFocusedPlaylistHidden"); // When playlist is hidden, its IsHidden property should be true after the call        
        }
        
        #endregion

        #region Properties

        public bool HaveHiddenPlaylists
        {
            get { return m_playlistManager.HaveHiddenPlaylists; } 
        }

        public bool ShowHiddenPlaylists
        {
            get { return m_playlistManager.ShowHiddenPlaylists; } 

            set
            {
                if (value == m_playlistManager.ShowHiddenPlaylists)
                    return;

                // Save a copy of the currently focused playlist and its index
                var focusedPlaylist = m_focusedPlaylist;
                // The index is captured before the manager switches mode, because after the switch
                // the old focused item may no longer be in the filtered collection and IndexOf
                // would return -1.
                var index = m_playlists.IndexOf(focusedPlaylist);

                // Assign new value to show hidden playlists value
                m_playlistManager.ShowHiddenPlaylists = value;

                // Try to focus back onto the focused playlist before the change - 
                // but only if focus is currently lost
                if (m_focusedPlaylist == null)
                {
                    // If the playlist exists in the new collection, make it focused
                    if (m_playlists.Any(x => (x == focusedPlaylist)))
                    {
                        FocusedPlaylist = focusedPlaylist;
                    }
                    // Otherwise focus on the same index in the collection as before, or if that 
                    // playlist doesn't exist either, look for the last playlist
                    else
                    {
                        if (index >= m_playlists.Count)
                            index = m_playlists.Count - 1;

                        // Falls back to the same position, clamped to the last item, and to no
                        // focus when the list is now empty.
                        FocusedPlaylist = (index >= 0) ? m_playlists[index] : null;
                    }
                }

                OnPropertyChanged("ShowHiddenPlaylists");     // This property is obviously changed
                OnPropertyChanged("IsFocusedPlaylistHidden"); // Focused playlist might be changed when switching hidden playlist value, so always update this

                // Some or all playlists might have been hidden or shown, update the command accordingly
                if (m_showPlaylistCommand != null)
                    m_showPlaylistCommand.Update();
            }
        }

        public bool IsFocusedPlaylistHidden
        {
            get { return (m_focusedPlaylist != null && m_focusedPlaylist.IsHidden); }
        }

        public void UnhideAllPlaylists()
        {
            m_playlistManager.UnhideAllPlaylists();

            OnPropertyChanged("HaveHiddenPlaylists");     // After unhiding all, hidden playlist flag should turn off
            OnPropertyChanged("ShowHiddenPlaylists");     // In some cases also change show hidden playlist mode
            OnPropertyChanged("IsFocusedPlaylistHidden"); // Focused playlist might have changed, IsHidden property might be affected
        }

        #endregion

        #region Browsing and Adding

        /// <summary>
        /// Invokes browse folder, which is bound to browse dialog, and used to add a new playlist file
        /// </summary>
        public void BrowseFolder(string defaultDir = null)
        {
            // Call a method to add a custom playlist from file that may be located outside of the default playlist folder
            AddCustomPlaylist(defaultDir);
        }

        private void AddCustomPlaylist(string defaultDir = null)
        {
            // For open dialog to allow any file types, actual type checks will happen at playlist manager side
            var filter = "";

            // Add playlists first
            if (m_playlistManager != null)
                filter += $"{Resources.File_PlayLists} ({m_playlistManager.FileFilter})|{m_playlistManager.FileFilter.Replace(',', ';')}";

            // Add audiofiles second
            if (m_mediaPlayer != null)
            {
                // Filter entries are joined by a pipe, so a separator is needed only when
                // something precedes this entry.
                if (filter.Length > 0)
                    filter += "|";

                filter += $"{Resources.File_AudioFiles} ({m_mediaPlayer.FileFilter})|{m_mediaPlayer.FileFilter.Replace(',', ';')}";
            }

            // Finally add an "all files" filter by default
            if (filter.Length > 0)
                filter += "|";

            filter += $"{Resources.File_AllFiles} (*.*)|*.*";

            // If default folder is provided, use it, but only if it actually exists
            var defaultFolder = String.IsNullOrEmpty(defaultDir) ? m_playlistManager.LastUsedFolderPath : defaultDir;

            if (!Directory.Exists(defaultFolder))
                defaultFolder = m_playlistManager.DefaultFolderPath;

            var fileDialog = new OpenFileDialog { Filter = filter, InitialDirectory = defaultFolder };

            if (fileDialog.ShowDialog() == true)
            {
                // The manager performs the type checks and returns null when the file cannot be
                // added; focus is then cleared rather than left on a stale item.
                var playlist = m_playlistManager.AddPlaylist(fileDialog.FileName);

                if (playlist != null) // Focus on the playlist if it's added
                    FocusedPlaylist = m_playlists.FirstOrDefault(x => (playlist == x.Playlist));
                else
                    FocusedPlaylist = null;
            }        
        }

        #endregion

        #region Focused, Selected And Custom Properties

        public PlaylistViewModel FocusedPlaylist
        {
            get { return m_focusedPlaylist; }
            
            set
            {
                if (value == m_focusedPlaylist) 
                    return;

                m_focusedPlaylist = value;
                // Update is called before the notifications so the Open button's enabled state
                // follows the new focus.
                Update();

                OnPropertyChanged("FocusedPlaylist");
                OnPropertyChanged("IsFocusedPlaylistHidden");

                // Focused playlist is changed, update commands accordingly
                if (m_showPlaylistCommand != null)
                    m_showPlaylistCommand.Update();
            }
        }

        public IPlaylist SelectedPlaylist
        {
            get { return m_selectedPlaylist; }

            set
            {
                if (value == m_selectedPlaylist)
                    return;

                m_selectedPlaylist = value;

                // Selecting also moves focus onto the matching row, or clears focus when the
                // playlist is filtered out of the list.
                FocusedPlaylist = m_playlists.FirstOrDefault(pl =>
                    (pl.Playlist == m_selectedPlaylist));

                OnPropertyChanged("SelectedPlaylist");
            }
        }

        public IPlaylistManager PlaylistManager
        {
            get { return m_playlistManager; }
        }

        public IObservableCollection<PlaylistViewModel> Playlists
        {
            get { return m_playlists; }
        }

        public IMediaPlayer MediaPlayer
        {
            set { m_mediaPlayer = value; }
        }

        #endregion

        #region Commands

        public ManualCommand SelectPlaylistsCommand
        {
            get
            {
                // A new command is created on every read; it does nothing when no playlist is
                // focused.
                return new ManualCommand(() =>
                {
                    if (FocusedPlaylist != null)
                        SelectedPlaylist = FocusedPlaylist.Playlist;
                });
            }
        }

        public ManualCommand BrowseCommand
        {
            get { return new ManualCommand(() => { BrowseFolder(); }); }
        }

        public ManualCommand BrowseDefaultFolderCommand
        {
            get { return new ManualCommand(() => { BrowseFolder(m_playlistManager.DefaultFolderPath); }); }
        }

        public ICommand ShowPlaylistCommand
        {
            get
            {
                // Created once and cached, because the view model calls Update on this instance
                // whenever focus or the hidden mode changes.
                return m_showPlaylistCommand ?? (m_showPlaylistCommand =
                    new GenericManualCommand<bool>(show => ShowPlaylist(show), x => (m_focusedPlaylist != null)));
            }
        }

        public ICommand ShowHiddenPlaylistsCommand
        {
            get
            {
                return m_showHiddenPlaylistsCommand ?? (m_showHiddenPlaylistsCommand =
                    new GenericManualCommand<bool>(show => ShowHiddenPlaylists = show));
            }
        }

        public ICommand UnhideAllPlaylistsCommand
        {
            get { return new ManualCommand(UnhideAllPlaylists); }
        }
        
        public ICommand ToggleShowHiddenPlaylistsCommand // Used for menu option
        {
            get { return new Command(() => { ShowHiddenPlaylists = !ShowHiddenPlaylists; }); }
        }

        public ICommand SelectAndCloseCommand
        {
            get { return new Command(() => Close(ButtonType.Open)); } // Used for double click to select playlist and close this dialog
        }

        #endregion

        #region View

        protected override FrameworkElement GenerateView()
        {
            return new PlaylistSelectorView(this);
        }

        #endregion
    }
}
