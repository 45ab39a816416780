/*
 * Runs the dialog for managing reward videos. It loads the saved reward titles through the
 * playlist manager into RewardVideos and exposes commands that add, edit or delete entries. Adding
 * and editing open a VRAVideoDetailsViewModel dialog that is given the same manager and the
 * RewardVideos collection. Deleting asks for confirmation and removes the entry only after the
 * manager reports success. Closing with the Save button calls Save before the base close.
 */
using System.Windows;
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.VROAModule.Base;
using Common.Data.VROA;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.ViewModels.Setup;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels
{
    public class VRAVideoSetupViewModel : BaseDialogViewModel
    {
        private readonly VRAPlaylistManager m_playlistManager;
        private RewardVideoDTO m_selectedReward;

        public ObservableCollection<RewardVideoDTO> RewardVideos { get; set; } = new ObservableCollection<RewardVideoDTO>();

        public VRAVideoSetupViewModel(VRAPlaylistManager playlistManager)
        {
            m_playlistManager = playlistManager;
            AddVideoCommand = new Command(AddVideo);
            // Edit and delete receive the video as the command parameter instead of reading
            // SelectedRewardVideo.
            EditVideoCommand = new GenericManualCommand<RewardVideoDTO>(EditVideo);
            DeleteVideoCommand = new GenericManualCommand<RewardVideoDTO>(DeleteVideo);

            // Load rewards
            var rewards = VRAPlaylistManager.LoadRewardTitles();
            foreach (var reward in rewards)
            {
                RewardVideos.Add(reward);
            }

            Title = VRAResources.VRARewardVideoSetup;
            Icon = new VoVideoIcon();
        }

        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoSetupView(this);
        }

        public VRAPlaylistManager VRAPlaylistManager => m_playlistManager;

        public RewardVideoDTO SelectedRewardVideo
        {
            get => m_selectedReward;
            set => SetProperty(value, ref m_selectedReward);
        }

        private void AddVideo()
        {
            var vm = new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos);
            // Only an OK result selects the video the details dialog reports; any other result
            // leaves the selection unchanged.
            if (SuiteProps.Dialog.ShowDialog(vm).IsOK())
            {
                SelectedRewardVideo = vm.VideoReward;
            }
        }

        private void EditVideo(RewardVideoDTO reward)
        {
            var vm = new VRAVideoDetailsViewModel(m_playlistManager, RewardVideos, reward);
            // The dialog result is not checked here.
            SuiteProps.Dialog.ShowDialog(vm);
        }

        private void DeleteVideo(RewardVideoDTO reward)
        {
            // The prompt fills the remove message with the video's name and appends the continue
            // question after a blank line.
            if (SuiteProps.QuestionMessageBox($"{string.Format(VRAResources.VRARemoveRewardVideoMessage, reward.RewardVideoName)}\n\n{Resources.Continue_Question}"))
            {
                var deleted = VRAPlaylistManager.DeleteReward(reward);
                // If the manager reports failure, the entry stays in the list.
                if (deleted)
                {
                    RewardVideos.Remove(reward);
                }
            }
        }

        private void Save()
        {
        }

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            // Only the Save button runs Save, and every button, Save included, then reaches
            // base.Close.
            if (buttonType == ButtonType.Save)
            {
                Save();
            }

            base.Close(buttonType);
        }

        public Command AddVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> EditVideoCommand { get; }
        public GenericManualCommand<RewardVideoDTO> DeleteVideoCommand { get; }
    }
}
