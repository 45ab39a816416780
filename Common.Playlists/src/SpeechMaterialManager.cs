/*
 * Builds one list of speech materials from two sources. First it reads *.sm JSON files found by
 * walking the cached audio tracks folder. Then it parses *.cdf and *.qscdf files directly in the
 * audio tracks folder with AvantSpeechMaterialParser, marking .qscdf results as QuickSin. By
 * default this runs on a background task, and the first read of SpeechMaterials waits for it. A
 * failing file is logged and skipped; any other error is logged and ends that load.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Common.Interfaces.Playlists;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Playlists
{
    public class SpeechMaterialManager : ISpeechMaterialManager
    {
        private readonly IPlaylistManager m_playlistManager;
        private readonly ErrorLogger m_errorLogger;
        private readonly List<ISpeechMaterial> m_speechMaterials = new List<ISpeechMaterial>();
        /// <summary>
        /// Non-null while the constructor's background load may still be filling m_speechMaterials.
        /// </summary>
        private Task m_loadTask;

        public SpeechMaterialManager(IPlaylistManager playlistManager, bool loadAsync = true)
        {
            m_errorLogger = new ErrorLogger("WordLists", false, false);
            m_playlistManager = playlistManager;
            if (loadAsync)
                m_loadTask = Task.Run(Load);
            else
                Load();
        }

        public IPlaylistManager PlaylistManager => m_playlistManager;

        public IList<ISpeechMaterial> SpeechMaterials
        {
            get
            {
                if(m_loadTask != null)
                {
                    // Blocks the caller until the background load ends; nulling the task
                    // afterwards lets later reads skip the wait.
                    m_loadTask.Wait();
                    m_loadTask = null;
                }
                return m_speechMaterials;
            }
        }

        /// <summary>
        /// Reloads on the calling thread, after waiting for any background load that may still be
        /// running and filling the same list.
        /// </summary>
        public void Refresh()
        {
            var loadTask = m_loadTask;
            if (loadTask != null)
                loadTask.Wait();
            // Load only appends, so the list is cleared first to avoid duplicates.
            m_speechMaterials.Clear();
            Load();
        }

        private void Load()
        {
            try
            {
                var folder = SuiteProps.Configuration.CachedAudioTracksPath;
                if (Directory.Exists(folder))
                {
                    FileHelper.WalkDirectory(folder, dirPath =>
                    {
                        foreach (var file in Directory.EnumerateFiles(dirPath, "*.sm"))
                        {
                            try
                            {
                                // Each file gets its own try, so one bad .sm file does not stop
                                // the rest.
                                m_speechMaterials.Add(new SpeechMaterial(m_playlistManager, file));
                            }
                            catch (System.Exception e)
                            {
                                m_errorLogger.Log("Error loading: " + file + "\n" + e.Message);
                            }
                        }
                    });
                }
                folder = SuiteProps.Configuration.AudioTracksPath;
                var cacheFolder = new DirectoryInfo(SuiteProps.Configuration.CachedAudioTracksPath).Name;
                // A missing audio tracks folder still leaves any .sm materials loaded above.
                if (!Directory.Exists(folder)) return;
                // EnumerateFiles without a search option looks only at the top folder, unlike the
                // recursive walk above.
                foreach (var file in Directory.EnumerateFiles(folder, "*.cdf"))
                {
                    try
                    {
                        // Items are added one by one, so a parser error part way keeps the
                        // materials already added from that file.
                        foreach (SpeechMaterial test in AvantSpeechMaterialParser.Parse(m_playlistManager, file))
                            m_speechMaterials.Add(test);
                    }
                    catch (System.Exception e)
                    {
                        m_errorLogger.Log("Error converting: " + file + "\n" + e.Message);
                    }
                }

                foreach (var file in Directory.EnumerateFiles(folder, "*.qscdf"))
                {
                    try
                    {
                        foreach (SpeechMaterial qsSm in AvantSpeechMaterialParser.Parse(m_playlistManager, file))
                        {
                            // The parser output is the same as for .cdf; only the type marks these
                            // as QuickSin.
                            qsSm.Type = SpeechMaterialType.QuickSin;
                            m_speechMaterials.Add(qsSm);
                        }
                    }
                    catch (System.Exception e)
                    {
                        m_errorLogger.Log("Error converting: " + file + "\n" + e.Message);
                    }
                }
            }
            catch (System.Exception e)
            {
                m_errorLogger.Log(e.ToString());
            }
        }
    }
}
