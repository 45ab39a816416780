/*
 * Backs the dialog for adding a reward video or editing an existing one. The constructor picks the
 * reward to edit from the shared reward list and snapshots its path and name. BrowseFolder sets a
 * new file path on that reward. Close then either validates and stores the reward through
 * VRAPlaylistManager, or, when an edit is cancelled, puts the snapshot back on the reward.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Icons;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Microsoft.Win32;
using Modules.VROAModule.Base;
using Common.Data.VROA;
using Modules.VROAModule.Base.Remote;
using Modules.VROAModule.Views.Setup;

namespace Modules.VROAModule.ViewModels.Setup
{
    public class VRAVideoDetailsViewModel : BaseDialogViewModel
    {
        #region Private Fields
        private readonly VRAPlaylistManager m_playlistManager;
        private RewardVideoDTO m_reward;
        /// <summary>
        /// The list used to check the reward in Close; a new reward is appended to it once it has
        /// been added.
        /// </summary>
        private IList<RewardVideoDTO> m_allVideoRewards;
        /// <summary>
        /// Snapshot taken at construction and restored on cancel, because edits are made directly
        /// on the shared reward object.
        /// </summary>
        private Uri m_savedVideoPath;
        private string m_savedVideoName;
        #endregion

        #region Constructor
        public VRAVideoDetailsViewModel(VRAPlaylistManager playlistManager, IList<RewardVideoDTO> allRewards = null, RewardVideoDTO editReward = null)
        {
            m_playlistManager = playlistManager;
            IsNew = editReward == null;
            // Without a caller-supplied list, the titles are loaded here, so the dialog can still
            // check against the existing rewards.
            m_allVideoRewards = allRewards ?? VRAPlaylistManager.LoadRewardTitles();
            if (editReward != null)
                m_reward = m_allVideoRewards.First(r => r.Equals(editReward));
            else
                m_reward = new RewardVideoDTO();
            m_savedVideoPath = m_reward.RewardVideoPathUri;
            m_savedVideoName = m_reward.RewardVideoName;


            BrowseFolderCommand = new ManualCommand(BrowseFolder);

            Title = VRAResources.VRAAddNewVideo;
            Icon = new VoVideoIcon();
            // A new video and an existing one get OK and Cancel.
            Buttons = new List<DialogButton>
            {
                new DialogButton(ButtonType.OK),
                new DialogButton(ButtonType.Cancel)
            };
        } 
        #endregion

        #region Public Properties

        public bool IsNew { get; }

        public RewardVideoDTO VideoReward
        {
            get => m_reward;
            set => SetProperty(value, ref m_reward);
        }



        #endregion

        #region Public Methods

        public override void Close(ButtonType buttonType = ButtonType.Cancel)
        {
            if (buttonType.IsOK())
            {
                // A failed check returns before base.Close, so the dialog stays open and the user
                // can correct the entry.
                if (!m_playlistManager.ValidateReward(m_reward, m_allVideoRewards))
                    return;
                if (IsNew)
                {
                    VRAPlaylistManager.AddReward(m_reward);
                    m_allVideoRewards.Add(m_reward);
                }
                else
                {
                    VRAPlaylistManager.ChangeReward(m_reward);
                    // Only the path snapshot is updated after a successful change.
                    m_savedVideoPath = m_reward.RewardVideoPathUri;
                }
            }
            else if (!IsNew)
            {
                m_reward.RewardVideoPathUri = m_savedVideoPath;
                m_reward.RewardVideoName = m_savedVideoName;
            }
            base.Close(buttonType);
        }
        #endregion

        #region Commands

        public ManualCommand BrowseFolderCommand { get; }

        private void BrowseFolder()
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".mp4",
                Filter = VRAResources.VRAVideoFilesString+" (*.mp4)|*.mp4",
                CheckFileExists = true,
                Title = VRAResources.VRASelectFile
            };
            if (openFileDialog.ShowDialog() == true)
            {
                var info = new FileInfo(openFileDialog.FileName);
                // A file over 10,000,000 bytes asks for confirmation first; for example, a
                // 12,000,000-byte file is kept only if the user says yes, and otherwise the path
                // stays unchanged.
                if (info.Length > 10000000 && !SuiteProps.QuestionMessageBox($"{VRAResources.VRANewVideoFileSizeError}\n\n{Resources.ContinueAnyway_Question}"))
                    return;
                // Only the path is set here; RewardVideoName is left as it was.
                VideoReward.RewardVideoPathUri = new Uri(openFileDialog.FileName);
            }
        }


        #endregion

        #region Private Methods

        [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
        protected override FrameworkElement GenerateView()
        {
            return new VRAVideoDetailsView(this);
        }
        #endregion
    }
}
