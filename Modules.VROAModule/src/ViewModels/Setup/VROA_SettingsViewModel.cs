/*
 * Defines the user-specific VRA test settings and the view models for the reward-video playlist
 * dialogs. The settings class exposes setup values through attributes that drive the generated
 * settings GUI, with derived availability flags refreshed whenever the properties they depend on
 * change. The playlist setup dialog creates one VRAPlaylistManager and passes it to the naming and
 * video-selection dialogs it opens, so all of them work on the same playlists and the same
 * selected playlist. Adds, removes, renames of list contents and reordering happen in memory, and
 * playlists flagged IsDirty are saved only when the setup dialog closes with OK.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Common.Data.VROA;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views.Setup;
using Newtonsoft.Json;

namespace Modules.VROAModule.ViewModels.Setup;

/// <summary>
/// Holds VRA setup information.
/// </summary>
[UserSpecific]
[SettingFlags(ModuleId.UI, SettingFlags.None)]
public class VROASettings : RootSettings
{
    #region members

    /// <summary>
    /// These initial values are what a new settings object starts with; the 2 matches the first
    /// entry of StimulusLength's listed values (2, 4).
    /// </summary>
    private double m_stimulusLength = 2;
    private int m_responseWindow = 1;
    private int m_rewardLength = 5;
    private int m_rewardResponseTimer = 5;
    /// <summary>
    /// The default of 10 is one of the percentages offered in NoSoundTrialsPercent's combo box, so
    /// the GUI can show it as selected.
    /// </summary>
    private int m_noSoundTrialsPercent = 10;
    private bool m_autoRecord = true;
    private VRARewardOrder m_rewardOrder = VRARewardOrder.Random;
    private bool m_enableLogging;
    private bool m_enablePuppet;
    private bool m_enableNST;
    private ShownTestSettings m_shownTestSettings;
    private Rect m_logWindowPosition;

    #endregion

    #region public properties

    /// <summary>
    /// The length of the vowel and lip sounds.
    /// </summary>
    [DoNotShow]
    [Group("VROATestSettings")]
    [Label("VRASettingsStimulusLength")]
    [View(ViewType.ListBox)]
    [AvailableValuesList(2, 4)]
    public double StimulusLength
    {
        get => m_stimulusLength;
        set => SetProperty(value, ref m_stimulusLength);
    }

    /// <summary>
    /// Response window in seconds.
    /// </summary>
    [DoNotShow]
    [Group("VROATestSettings")]
    [Label("VRASettingsResponseWindow")]
    [View(ViewType.Slider, 1, 6, 1)]
    public int ResponseWindow { get => m_responseWindow; set => SetProperty(value, ref m_responseWindow); }

    /// <summary>
    /// Reward duration.
    /// </summary>
    [Group("VROATestSettings")]
    [Label("VRASettingsRewardLength")]
    [View(ViewType.Slider, 3, 20, 1, 1, false)]
    public int RewardLength { get => m_rewardLength; set => SetProperty(value, ref m_rewardLength); }

    /// <summary>
    /// The reward order.
    /// </summary>
    [Group("VROATestSettings")]
    [View(ViewType.ComboBox)]
    [AvailableValuesList(VRARewardOrder.Consecutive, VRARewardOrder.Random, VRARewardOrder.Alternate)]
    [Label("VRASettingsRewardOrder")]
    public VRARewardOrder RewardOrder
    {
        get => m_rewardOrder;
        set => SetProperty(value, ref m_rewardOrder);
    }

    /// <summary>
    /// Determines if the response shed should automatically start a new trial after video passed.
    /// </summary>
    [Group("VROATestSettings")]
    [Label("AutoRecored_Desc")]
    public bool AutoRecord
    {
        get => m_autoRecord;
        set
        {
            // SetProperty's result guards the extra notification, so IsRewardTimerAvailable is
            // only re-raised on a real change; it is computed from AutoRecord and EnableLogging,
            // and without this the visibility binding on RewardResponseTimer would not refresh.
            if (SetProperty(value, ref m_autoRecord))
            {
                OnPropertyChanged("IsRewardTimerAvailable");
            }
        }
    }

    /// <summary>
    /// Amount of time a response shed is able to record after video is finished and after which a new trial starts.
    /// </summary>
    [Group("VROATestSettings")]
    [Label("VRASettingsRewardAutoTimer")]
    [VisibilityBinding("IsRewardTimerAvailable")]
    [View(ViewType.Slider, 3, 7, 1, 1, false)]
    public int RewardResponseTimer
    {
        get => m_rewardResponseTimer;
        set => SetProperty(value, ref m_rewardResponseTimer);
    }

    /// <summary>
    /// Flag that indicates if auto reward start check box should be available in GUI
    /// Used by GUI only, no calculation done
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    public bool IsRewardTimerAvailable => AutoRecord && EnableLogging;

    /// <summary>
    /// Flag that indicates if NST is used. If true, NST setting should be available in setup.
    /// Used by GUI only, no calculation done
    /// </summary>
    [DoNotShow]
    [JsonIgnore]
    public bool IsNSTAvailable => EnableLogging && EnableNST;

    /// <summary>
    /// Enables logging and response shed GUI.
    /// </summary>
    [Group("Logging_Group")]
    [Label("VRASettingsEnableLogging")]
    public bool EnableLogging
    {
        get => m_enableLogging;
        set
        {
            // EnableLogging feeds both derived flags, IsRewardTimerAvailable and IsNSTAvailable,
            // so both are raised when it changes.
            if (SetProperty(value, ref m_enableLogging))
            {
                OnPropertyChanged("IsRewardTimerAvailable");
                OnPropertyChanged("IsNSTAvailable");
            }
        }
    }

    /// <summary>
    /// Enables external/puppet response shed.
    /// </summary>
    [Group("Logging_Group")]
    [Label("VRASettingsEnableExternalResponse")]
    [VisibilityBinding("EnableLogging")]
    public bool EnablePuppet { get => m_enablePuppet; set => SetProperty(value, ref m_enablePuppet); }

    /// <summary>
    /// Enables/disables NSTs.
    /// </summary>
    [Group("Logging_Group")]
    [Label("VRASettingsNoSoundTrials")]
    [VisibilityBinding("EnableLogging")]
    public bool EnableNST
    {
        get => m_enableNST;
        set
        {
            // EnableNST only affects IsNSTAvailable, which controls whether NoSoundTrialsPercent
            // is visible.
            if (SetProperty(value, ref m_enableNST))
            {
                OnPropertyChanged("IsNSTAvailable");
            }
        }
    }

    /// <summary>
    /// Every n-th rx sound will have a sound delta = 0
    /// Available only if logging is enabled.
    /// </summary>
    [Group("Logging_Group")]
    [VisibilityBinding("IsNSTAvailable")]
    [AvailableValuesList(5, 10, 15, 20, 30, 50)]
    [AvailableValueNames("5%", "10%", "15%", "20%", "30%", "50%")]
    [View(ViewType.ComboBox)]
    [Label("VRASettingsNonStimulusRate")]
    public int NoSoundTrialsPercent
    {
        get => m_noSoundTrialsPercent;
        set => SetProperty(value, ref m_noSoundTrialsPercent);
    }

    /// <summary>
    /// Every n-th rx sound will have a sound delta = 0
    /// Available only if logging is enabled.
    /// </summary>
    [Obsolete]
    [DoNotShow]
    public int NoSoundTrials
    {
        // Write-only setter that converts an old "every n-th trial" count into the nearest offered
        // percentage, 100 / n. Example: 3 gives 33.3, whose distances to 5, 10, 15, 20, 30, 50 are
        // 28.3, 23.3, 18.3, 13.3, 3.3 and 16.7, so 30 is chosen. Mapping 0 to 10 first also keeps
        // the division from dividing by zero.
        set
        {
            // Old config files stored the NST count as '0' (average); it now maps to the default of 10%.
            if (value == 0) { value = 10; }
            // This list repeats the AvailableValuesList of NoSoundTrialsPercent; the two must
            // match or the result may not be selectable in the combo box.
            var percentOptions = new[] { 5, 10, 15, 20, 30, 50 };
            var closest = 0;
            // The first option is the starting best match; the loop below only replaces it when
            // another option is strictly closer.
            var minDiff = Math.Abs((100.0 / value) - percentOptions[0]);
            for (var i = 1; i < percentOptions.Length; ++i)
            {
                var newDiff = Math.Abs((100.0 / value) - percentOptions[i]);
                // Strict less-than means ties keep the earlier, smaller option: 8 gives 12.5,
                // equally far from 10 and 15, and 10 is kept.
                if (newDiff < minDiff)
                {
                    minDiff = newDiff;
                    closest = i;
                }
            }
            NoSoundTrialsPercent = percentOptions[closest];
        }
    }

    /// <summary>
    /// Settings from values to show set.
    /// </summary>
    [DoNotShow]
    public ShownTestSettings ShownTestSettings
    {
        // Lazily created on first read with VROA and TraditionalVRA, so the getter never returns
        // null; assigning null just causes a fresh default object on the next read.
        get => m_shownTestSettings ?? (m_shownTestSettings = new ShownTestSettings(TestId.VROA,
                                      TestId.TraditionalVRA));
        set => m_shownTestSettings = value;
    }

    /// <summary>
    /// Runs after deserialization; reading through the getter ensures a non-null object, so only an
    /// empty TestsToShow list needs the defaults restored.
    /// </summary>
    [OnDeserialized]
    internal void OnDeserialized(StreamingContext context)
    {
        // Add default test ID list for VRA - attempt for the old config files
        if (ShownTestSettings.TestsToShow.Count == 0)
        {
            ShownTestSettings.TestsToShow.AddRange([TestId.VROA, TestId.TraditionalVRA]);
        }
    }

    /// <summary>
    /// Log window position.
    /// </summary>
    [DoNotShow]
    public Rect LogWindowPosition { get => m_logWindowPosition; set => SetProperty(value, ref m_logWindowPosition); }

    #endregion
}

/// <summary>
/// Reward video playlist setup dialog view model.
/// </summary>
public class VRAPlaylistSetupViewModel : BaseDialogViewModel
{
    #region members

    /// <summary>
    /// Backing field for the video the user has selected in the current playlist; UpDown moves this
    /// item.
    /// </summary>
    RewardVideoDTO m_selectedReward;

    #endregion

    public VRAPlaylistSetupViewModel()
    {
        // This single manager is handed to every child dialog opened from here, so they all see
        // and change the same playlists.
        VRAPlaylistManager = new VRAPlaylistManager(true);

        // Up uses -1 to move toward index 0 and Down uses +1 to move toward the end of the list.
        UpCommand = new ManualCommand(() => UpDown(-1));
        DownCommand = new ManualCommand(() => UpDown(1));

        AddPlaylistCommand = new ManualCommand(AddPlaylist);
        EditPlaylistCommand = new ManualCommand(EditPlaylist);
        DeletePlaylistCommand = new ManualCommand(DeletePlaylist);

        AddVideoFromListCommand = new Command(AddVideoFromList);
        AddNewVideoCommand = new Command(AddNewVideo);
        DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);

        // Dialog properties
        Title = VRAResources.VRAPlaylistSetup;
        Icon = new VoVideoIcon();

        Buttons =
        [
            new DialogButton(ButtonType.OK),
            new DialogButton(ButtonType.Cancel),
        ];
    }

    public VRAPlaylistManager VRAPlaylistManager { get; }

    /// <summary>
    /// The methods other than UpDown use this without a null check, so they expect a playlist to be
    /// selected when their commands run.
    /// </summary>
    VRAPlaylist SelectedPlaylist => VRAPlaylistManager.SelectedPlaylist;

    public RewardVideoDTO SelectedReward { get => m_selectedReward; set => SetProperty(value, ref m_selectedReward); }

    /// <summary>
    /// -1 when there is no selected playlist, it has no video list, or SelectedReward is not in it;
    /// UpDown treats -1 as nothing to move.
    /// </summary>
    int Index => VRAPlaylistManager.SelectedPlaylist?.RewardVideos?.IndexOf(SelectedReward) ?? -1;

    /// <summary>
    /// Bounds checks stop moves past either end. Example with three videos: index 2 with +1 returns
    /// unchanged, while index 2 with -1 calls Move(2, 1).
    /// </summary>
    void UpDown(int direction)
    {
        var index = Index;
        if (index == -1)
        { return; }

        if (index == 0 && direction == -1)
        { return; }

        if (index == SelectedPlaylist.RewardVideos.Count() - 1 && direction == 1)
        { return; }

        // Move relocates the existing item instead of removing and re-adding it, so SelectedReward
        // still refers to the moved video.
        SelectedPlaylist.RewardVideos.Move(index, index + direction);
    }

    void AddPlaylist()
    {
        var playlistViewModel = new VRAPlaylistViewModel(VRAPlaylistManager)
        {
            Title = VRAResources.AddNewPlaylist,
            Icon = new LogIcon(),
            Buttons =
            [
                new DialogButton(ButtonType.OKReject, Resources.Add),
                new DialogButton(ButtonType.Close),
            ],
        };

        // The naming dialog appends the new playlist to the end of Playlists, which is why
        // LastOrDefault selects the one just added.
        if (SuiteProps.Dialog.ShowDialog(playlistViewModel).IsOK())
        {
            VRAPlaylistManager.SelectedPlaylist = VRAPlaylistManager.Playlists.LastOrDefault();
        }
    }

    void EditPlaylist()
    {
        // The YesNo button acts as Rename here; passing the current playlist lets the
        // duplicate-name check skip it, so its own name does not count as a clash.
        var playlistViewModel = new VRAPlaylistViewModel(VRAPlaylistManager)
        {
            Title = VRAResources.EditPlaylist,
            Icon = new LogIcon(),
            Buttons =
            [
                new DialogButton(ButtonType.YesNo, Resources.Rename),
                new DialogButton(ButtonType.Close),
            ],
            PlaylistName = SelectedPlaylist.PlaylistName,
            Playlist = SelectedPlaylist,
        };

        SuiteProps.Dialog.ShowDialog(playlistViewModel);
    }

    void DeletePlaylist()
    {
        var question = VRAResources.VRARemovePlaylistMessage + "\n\n"
                     + VRAPlaylistManager.SelectedPlaylist.PlaylistName + "\n\n" + Resources.Continue_Question;

        // Deletion is attempted only after a Yes answer, and any exception from the manager is
        // shown as a warning rather than closing the dialog.
        if (SuiteProps.QuestionMessageBox(question, null, MessageBoxButton.YesNo))
        {
            try
            {
                VRAPlaylistManager.DeletePlaylist(VRAPlaylistManager.SelectedPlaylist);
            }
            catch (Exception e)
            {
                SuiteProps.WarningMessageBox(e.Message);
            }
        }
    }

    void AddVideoFromList()
    {
        // The selected playlist is passed explicitly, so the selector edits the same list shown in
        // this dialog.
        var viewModel = new VRARewardVideoSelectorViewModel(VRAPlaylistManager, SelectedPlaylist);

        SuiteProps.Dialog.ShowDialog(viewModel);
    }

    void AddNewVideo()
    {
        var viewModel = new VRAVideoDetailsViewModel(VRAPlaylistManager);
        if (SuiteProps.Dialog.ShowDialog(viewModel).IsOK())
        {
            // The new video is added to the playlist in memory only; it is written when the dialog
            // is closed with OK.
            SelectedPlaylist.RewardVideos.Add(viewModel.VideoReward);
            // Selecting the new video lets Up and Down act on it right away.
            SelectedReward = viewModel.VideoReward;
        }
    }

    void DeleteVideo(RewardVideoDTO videoDetails)
    {
        var question = string.Format(VRAResources.VRARemoveRewardVideoMessage, videoDetails.RewardVideoName)
            + "\n\n" + Resources.Continue_Question;
        if (SuiteProps.QuestionMessageBox(question, null, MessageBoxButton.YesNo))
        {
            // Removal is in memory only; it is written when the dialog closes with OK, if the
            // playlist reports IsDirty.
            SelectedPlaylist.RewardVideos.Remove(videoDetails);
        }
    }

    public override void Close(ButtonType buttonType = ButtonType.Cancel)
    {
        // Only OK writes changes; any other button closes without saving the in-memory edits.
        if (buttonType == ButtonType.OK)
        {
            // Write dirty playlists immediately in case something was edited or added.
            foreach (var playlist in VRAPlaylistManager.Playlists)
            {
                if (playlist.IsDirty)
                { VRAPlaylistManager.SavePlaylist(playlist); }
            }
        }

        // Saving happens before the base close so any exception from SavePlaylist surfaces while
        // the dialog is still open.
        base.Close(buttonType);
    }

    #region Command

    #region Playlist commands

    public ManualCommand UpCommand { get; }

    public ManualCommand DownCommand { get; }

    public ManualCommand AddPlaylistCommand { get; }

    public ManualCommand EditPlaylistCommand { get; }

    public ManualCommand DeletePlaylistCommand { get; }

    #endregion

    #region Reward video commands

    public Command AddVideoFromListCommand { get; }

    public Command AddNewVideoCommand { get; }

    public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }

    #endregion

    #endregion

    /// <inheritdoc />
    protected override FrameworkElement GenerateView()
    {
        return new VRAPlaylistSetupView(this);
    }
}

/// <summary>
/// Playlist name dialog view model.
/// </summary>
public class VRAPlaylistViewModel : BaseDialogViewModel
{
    #region members

    readonly VRAPlaylistManager m_playlistManager;
    string m_playlistName;
    VRAPlaylist m_playlist;

    #endregion

    public VRAPlaylistViewModel(VRAPlaylistManager playlistManager)
    {
        // Kept so Close can rename, add or delete playlists in the shared manager.
        m_playlistManager = playlistManager;
    }

    public string PlaylistName { get => m_playlistName; set => SetProperty(value, ref m_playlistName); }

    public VRAPlaylist Playlist { get => m_playlist; set => SetProperty(value, ref m_playlist); }

    /// <summary>
    /// Each button type maps to one action: YesNo renames, OKReject adds and Delete deletes. A
    /// failed validation returns before base.Close, keeping the dialog open for correction. Other
    /// buttons just close it.
    /// </summary>
    public override void Close(ButtonType buttonType = ButtonType.Cancel)
    {
        switch (buttonType)
        {
            case ButtonType.YesNo:
                if (!PlaylistValidation())
                { return; }

                m_playlistManager.RenamePlaylist(Playlist, PlaylistName);
                break;
            case ButtonType.OKReject:
                if (!PlaylistValidation())
                { return; }

                // Appending at the end is what AddPlaylist relies on when it selects
                // Playlists.LastOrDefault().
                m_playlistManager.Playlists.Add(new VRAPlaylist { PlaylistName = PlaylistName });
                break;
            case ButtonType.Delete:
                // Deletion skips name validation because the name is not used.
                m_playlistManager.DeletePlaylist(Playlist);
                break;
        }

        base.Close(buttonType);
    }

    bool PlaylistValidation()
    {
        if (string.IsNullOrEmpty(PlaylistName))
        {
            SuiteProps.ErrorMessageBox(VRAResources.VRAPlaylistNamePathEmptyError);
            return false;
        }

        // Case-insensitive invariant comparison excluding the playlist being edited: an existing
        // "Cartoons" rejects a new "cartoons", while renaming "Cartoons" to "CARTOONS" passes.
        // When adding, Playlist is null, so every existing playlist is compared.
        if (m_playlistManager.Playlists.Where(x => x != Playlist).Any(x =>
                x.PlaylistName.Equals(PlaylistName, StringComparison.InvariantCultureIgnoreCase)))
        {
            SuiteProps.ErrorMessageBox(VRAResources.VRADuplicatePlaylistNameError);
            return false;
        }

        return true;
    }

    /// <inheritdoc />
    protected override FrameworkElement GenerateView()
    {
        return new VRAPlaylistView();
    }
}

/// <summary>
/// Adds a selection flag to a reward video so the selector dialog can show the available videos as
/// a checklist.
/// </summary>
public class RewardVideoDTOViewModel : RewardVideoDTO
{
    #region members

    bool m_isSelected;

    #endregion

    #region public properties

    public bool IsSelected { get => m_isSelected; set => SetProperty(value, ref m_isSelected); }

    #endregion
}

public class VRARewardVideoSelectorViewModel : BaseDialogViewModel
{
    #region members

    readonly VRAPlaylist m_playlist;
    readonly ObservableCollection<RewardVideoDTOViewModel> m_rewardVideos;

    #endregion

    public VRARewardVideoSelectorViewModel(VRAPlaylistManager playlistManager, VRAPlaylist playlist = null)
    {
        m_rewardVideos = [];

        // Falls back to the manager's selected playlist when none is passed in.
        m_playlist = playlist ?? playlistManager.SelectedPlaylist;

        // Every available reward video is listed, not only those already in the playlist.
        var rewards = VRAPlaylistManager.LoadRewardTitles();

        foreach (var reward in rewards)
        {
            var rewardVm = new RewardVideoDTOViewModel();
            // Copied into a wrapper so each entry carries IsSelected; the playlist is later
            // matched by RewardVideoName, not by object reference.
            reward.Copy(rewardVm);
            RewardVideos.Add(rewardVm);

            // Videos already in the playlist, matched by name, start checked.
            rewardVm.IsSelected = m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName);
        }

        // The command can run only when at least one video is listed.
        SelectDeselectAllCommand =
            new Command(SelectDeselectAllVideos, () => RewardVideos.Count > 0);

        // Dialog attributes
        Title = VRAResources.VRASelviTixVideoFolder;
        Icon = new VoVideoIcon();

        Buttons =
        [
            new DialogButton(ButtonType.OK),
            new DialogButton(ButtonType.Close),
        ];
    }

    public ObservableCollection<RewardVideoDTOViewModel> RewardVideos => m_rewardVideos;

    #region Commands

    void SelectDeselectAllVideos()
    {
        // Toggle rule: if any video is checked all are cleared, otherwise all are checked.
        // Example: with 1 of 5 checked, one run clears all five.
        var hasCheckedVideos = RewardVideos.Any(x => x.IsSelected);

        foreach (var reward in RewardVideos)
        {
            reward.IsSelected = !hasCheckedVideos;
        }
    }

    #endregion

    /// <inheritdoc />
    public override void Close(ButtonType buttonType = ButtonType.Cancel)
    {
        if (buttonType.IsOK())
        {
            // Notifications are suppressed for the batch of adds and removes below and switched
            // back on once the loop ends.
            m_playlist.RewardVideos.SuppressNotifications(true);

            foreach (var reward in RewardVideos)
            {
                if (reward.IsSelected)
                {
                    // The check by name keeps a video from being added twice; the added object is
                    // the wrapper itself.
                    if (!m_playlist.RewardVideos.Any(r => r.RewardVideoName == reward.RewardVideoName))
                    { m_playlist.RewardVideos.Add(reward); }
                }
                else
                {
                    // Found by name because the playlist entry may be a different instance from
                    // the wrapper shown in this dialog.
                    var rewardInList = m_playlist.RewardVideos.FirstOrDefault(r => r.RewardVideoName == reward.RewardVideoName);
                    if (rewardInList != null)
                    { m_playlist.RewardVideos.Remove(rewardInList); }
                }
            }

            m_playlist.RewardVideos.SuppressNotifications(false);
        }

        // With any non-OK button the playlist is left untouched.
        base.Close(buttonType);
    }

    /// <inheritdoc />
    protected override FrameworkElement GenerateView()
    {
        return new VRARewardVideoSelectorView();
    }

    #region Commands

    /// <summary>
    /// Bound to the select/deselect-all control; its can-execute condition is set in the
    /// constructor.
    /// </summary>
    public Command SelectDeselectAllCommand { get; }

    #endregion
}
