using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Data.VROA;
using Common.Localization.Properties;
using Common.SuiteTools;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// The reward videos (the .mp4 files of the rewards folder) and the playlists made of them
    /// (one JSON file each in the playlists folder), with the video selected to play next.
    /// </summary>
    public class VRAPlaylistManager : PropertyChangeHelper
    {
        private const string VideoPattern = "*.mp4";
        private const string PlaylistExtension = ".json";

        private VRAPlaylist m_selectedPlaylist;
        private Uri m_selectedPath;
        private string m_nextVideo;
        private string m_lastVideo;

        /// <summary>
        /// The VRA client has no playlists of its own: it plays every reward it holds, chosen by
        /// the file name the station sends.
        /// </summary>
        public static bool IsClient { get; set; }

        /// <summary>
        /// The reward videos of this computer, which the station serves to its clients.
        /// </summary>
        public static string RewardsFolderPath => Path.Combine(SuiteProps.Configuration.DataPath, "Rewards");

        /// <summary>
        /// The reward videos installed with the program (its RewardsBase folder).
        /// </summary>
        public static string BaseRewardsFolderPath => Path.Combine(SuiteProps.Configuration.InstallPath, "RewardsBase");

        private static string PlaylistsFolderPath => Path.Combine(SuiteProps.Configuration.DataPath, "Playlists");

        /// <param name="load">Loads the playlists at once (the setup dialog); otherwise on <see cref="Load"/>.</param>
        public VRAPlaylistManager(bool load)
        {
            if (load)
            {
                Load();
            }
        }

        #region Playlists

        public ObservableCollection<VRAPlaylist> Playlists { get; } = new ObservableCollection<VRAPlaylist>();

        /// <summary>
        /// Selecting a playlist starts it from its first video.
        /// </summary>
        public VRAPlaylist SelectedPlaylist
        {
            get => m_selectedPlaylist;
            set
            {
                if (SetProperty(value, ref m_selectedPlaylist))
                {
                    var first = m_selectedPlaylist?.RewardVideos?.FirstOrDefault();
                    SelectedPath = first?.RewardVideoPathUri;
                    NextVideo = first?.RewardVideoName ?? "-";
                    LastVideo = "-";
                }
            }
        }

        /// <summary>
        /// The video that plays on the next reward.
        /// </summary>
        public Uri SelectedPath
        {
            get => m_selectedPath;
            set => SetProperty(value, ref m_selectedPath);
        }

        public string NextVideo
        {
            get => m_nextVideo;
            set => SetProperty(value, ref m_nextVideo);
        }

        public string LastVideo
        {
            get => m_lastVideo;
            set => SetProperty(value, ref m_lastVideo);
        }

        /// <summary>
        /// Reads the playlists; with none stored (and always on the client) the one playlist holds
        /// every reward video. The first playlist is selected.
        /// </summary>
        public void Load()
        {
            Playlists.Clear();
            if (!IsClient && Directory.Exists(PlaylistsFolderPath))
            {
                foreach (var path in Directory.EnumerateFiles(PlaylistsFolderPath, "*" + PlaylistExtension).OrderBy(p => p))
                {
                    try
                    {
                        var playlist = JsonConvert.DeserializeObject<VRAPlaylist>(File.ReadAllText(path));
                        if (playlist == null)
                        {
                            continue;
                        }
                        playlist.FileName = Path.GetFileNameWithoutExtension(path);
                        foreach (var reward in playlist.RewardVideos)
                        {
                            if (!string.IsNullOrEmpty(reward.RewardVideoPath))
                            {
                                reward.RewardVideoPathUri = new Uri(Path.Combine(RewardsFolderPath, reward.RewardVideoPath));
                            }
                        }
                        playlist.IsDirty = false;
                        Playlists.Add(playlist);
                    }
                    catch (Exception e)
                    {
                        ErrorLogger.Log("VRAPlaylistManager", e);
                    }
                }
            }

            if (Playlists.Count == 0)
            {
                var all = new VRAPlaylist { PlaylistName = VRAResources.VideoList };
                foreach (var reward in LoadRewardTitles())
                {
                    all.RewardVideos.Add(reward);
                }
                all.IsDirty = false;
                Playlists.Add(all);
            }

            m_selectedPlaylist = null;
            SelectedPlaylist = Playlists.FirstOrDefault();
        }

        /// <summary>
        /// Loads again, keeping the selected playlist when it still exists.
        /// </summary>
        public void Reload()
        {
            var name = SelectedPlaylist?.PlaylistName;
            Load();
            var playlist = Playlists.FirstOrDefault(p => p.PlaylistName == name);
            if (playlist != null)
            {
                SelectedPlaylist = playlist;
            }
        }

        /// <summary>
        /// Drops the playlists and the selection until the next <see cref="Load"/>.
        /// </summary>
        public void Reset()
        {
            SelectedPlaylist = null;
            Playlists.Clear();
        }

        public void SavePlaylist(VRAPlaylist playlist)
        {
            if (string.IsNullOrEmpty(playlist.FileName))
            {
                playlist.FileName = FileHelper.GetSafeFileName(playlist.PlaylistName, false);
            }
            Directory.CreateDirectory(PlaylistsFolderPath);
            File.WriteAllText(Path.Combine(PlaylistsFolderPath, playlist.FileName + PlaylistExtension), JsonConvert.SerializeObject(playlist, Formatting.Indented));
            playlist.IsDirty = false;
        }

        public void DeletePlaylist(VRAPlaylist playlist)
        {
            if (playlist == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(playlist.FileName))
            {
                var path = Path.Combine(PlaylistsFolderPath, playlist.FileName + PlaylistExtension);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            Playlists.Remove(playlist);
            if (SelectedPlaylist == playlist)
            {
                SelectedPlaylist = Playlists.FirstOrDefault();
            }
        }

        /// <summary>
        /// The playlist keeps its file; it is written with the other changes of the dialog.
        /// </summary>
        public void RenamePlaylist(VRAPlaylist playlist, string name)
        {
            playlist.PlaylistName = name;
        }

        /// <summary>
        /// Selects the reward by its place in the selected playlist, as the VROA program numbers
        /// the titles it was sent.
        /// </summary>
        public void Select(int rewardId)
        {
            var rewards = SelectedPlaylist?.RewardVideos;
            if (rewards == null || rewardId < 0 || rewardId >= rewards.Count)
            {
                return;
            }
            Select(rewards[rewardId]);
        }

        /// <summary>
        /// Selects the reward of that file name, as the station names it to its clients.
        /// </summary>
        public void Select(string rewardFile)
        {
            if (string.IsNullOrEmpty(rewardFile))
            {
                return;
            }
            var fileName = Path.GetFileName(rewardFile);
            var reward = SelectedPlaylist?.RewardVideos?.FirstOrDefault(r =>
                string.Equals(Path.GetFileName(r.RewardVideoPathUri?.LocalPath ?? r.RewardVideoPath), fileName, StringComparison.InvariantCultureIgnoreCase));
            if (reward != null)
            {
                Select(reward);
                return;
            }
            var path = Path.Combine(RewardsFolderPath, fileName);
            if (File.Exists(path))
            {
                LastVideo = NextVideo;
                NextVideo = Path.GetFileNameWithoutExtension(path);
                SelectedPath = new Uri(path);
            }
        }

        private void Select(RewardVideoDTO reward)
        {
            LastVideo = NextVideo;
            NextVideo = reward.RewardVideoName;
            SelectedPath = reward.RewardVideoPathUri;
        }

        #endregion

        #region Reward videos

        /// <summary>
        /// One entry per video file of the folder (the rewards folder when none is given): its
        /// name is the file name without extension, its path the file name.
        /// </summary>
        /// <param name="withFileSize">Fills the file sizes, which tell two copies of a video apart.</param>
        public static IList<RewardVideoDTO> LoadRewardTitles(string folderPath = null, bool withFileSize = false)
        {
            var folder = folderPath ?? RewardsFolderPath;
            var rewards = new List<RewardVideoDTO>();
            if (!Directory.Exists(folder))
            {
                return rewards;
            }
            foreach (var path in Directory.EnumerateFiles(folder, VideoPattern).OrderBy(p => p))
            {
                rewards.Add(new RewardVideoDTO
                {
                    RewardVideoName = Path.GetFileNameWithoutExtension(path),
                    RewardVideoPath = Path.GetFileName(path),
                    RewardVideoPathUri = new Uri(path),
                    FileSize = withFileSize ? new FileInfo(path).Length : (long?)null,
                });
            }
            return rewards;
        }

        /// <summary>
        /// Opens a reward video of the rewards folder for reading.
        /// </summary>
        public static Stream OpenFile(string fileName)
        {
            return File.OpenRead(Path.Combine(RewardsFolderPath, Path.GetFileName(fileName)));
        }

        /// <summary>
        /// Copies the reward's video into the rewards folder, under the given file name or one made
        /// from the reward's name, and points the reward at the copy.
        /// </summary>
        /// <param name="showErrors">Shows a failure to the user; otherwise it is thrown.</param>
        /// <param name="moveFile">Removes the source once copied (a downloaded temporary file).</param>
        public static bool AddReward(RewardVideoDTO reward, string fileName = null, bool showErrors = true, bool moveFile = false)
        {
            try
            {
                var source = reward.RewardVideoPathUri.LocalPath;
                fileName = Path.GetFileName(fileName ?? FileHelper.GetSafeFileName(reward.RewardVideoName, false) + Path.GetExtension(source));
                var target = Path.Combine(RewardsFolderPath, fileName);
                Directory.CreateDirectory(RewardsFolderPath);
                if (!string.Equals(Path.GetFullPath(source), Path.GetFullPath(target), StringComparison.InvariantCultureIgnoreCase))
                {
                    File.Copy(source, target, true);
                    if (moveFile)
                    {
                        File.Delete(source);
                    }
                }
                reward.RewardVideoName = reward.RewardVideoName ?? Path.GetFileNameWithoutExtension(fileName);
                reward.RewardVideoPath = fileName;
                reward.RewardVideoPathUri = new Uri(target);
                return true;
            }
            catch (Exception e) when (showErrors)
            {
                SuiteProps.ErrorMessageBox(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Takes in an edited reward: a video chosen from elsewhere replaces the stored one, and a
        /// new name renames the file.
        /// </summary>
        public static bool ChangeReward(RewardVideoDTO reward)
        {
            var stored = Path.Combine(RewardsFolderPath, reward.RewardVideoPath);
            if (reward.RewardVideoPathUri != null && File.Exists(reward.RewardVideoPathUri.LocalPath)
                && !string.Equals(Path.GetFullPath(reward.RewardVideoPathUri.LocalPath), Path.GetFullPath(stored), StringComparison.InvariantCultureIgnoreCase))
            {
                if (!AddReward(reward, reward.RewardVideoPath))
                {
                    return false;
                }
            }

            var fileName = FileHelper.GetSafeFileName(reward.RewardVideoName, false) + Path.GetExtension(stored);
            if (!string.Equals(fileName, reward.RewardVideoPath, StringComparison.InvariantCultureIgnoreCase))
            {
                var target = Path.Combine(RewardsFolderPath, fileName);
                try
                {
                    File.Move(stored, target);
                }
                catch (Exception e)
                {
                    SuiteProps.ErrorMessageBox(e.Message);
                    return false;
                }
                reward.RewardVideoPath = fileName;
                reward.RewardVideoPathUri = new Uri(target);
            }
            return true;
        }

        /// <summary>
        /// Removes the reward's video from the rewards folder; true when it is gone.
        /// </summary>
        public static bool DeleteReward(RewardVideoDTO reward)
        {
            var path = Path.Combine(RewardsFolderPath, Path.GetFileName(reward.RewardVideoPath ?? reward.RewardVideoPathUri?.LocalPath ?? string.Empty));
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("VRAPlaylistManager", e);
            }
            return !File.Exists(path);
        }

        /// <summary>
        /// A reward needs a name and a video file, and neither may be another reward's; the user is
        /// told what is wrong.
        /// </summary>
        public bool ValidateReward(RewardVideoDTO reward, IEnumerable<RewardVideoDTO> allRewards)
        {
            if (string.IsNullOrWhiteSpace(reward?.RewardVideoName) || reward.RewardVideoPathUri == null)
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRAVideoNamePathEmptyError);
                return false;
            }
            if (!File.Exists(reward.RewardVideoPathUri.LocalPath))
            {
                SuiteProps.ErrorMessageBox(VRAResources.InvalidReward);
                return false;
            }
            var others = allRewards?.Where(r => r != reward).ToList() ?? new List<RewardVideoDTO>();
            if (others.Any(r => string.Equals(r.RewardVideoName, reward.RewardVideoName, StringComparison.InvariantCultureIgnoreCase)))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicateVideoNameError);
                return false;
            }
            if (others.Any(r => r.RewardVideoPathUri == reward.RewardVideoPathUri))
            {
                SuiteProps.ErrorMessageBox(VRAResources.VRADuplicateVideoPathError);
                return false;
            }
            return true;
        }

        #endregion
    }
}
