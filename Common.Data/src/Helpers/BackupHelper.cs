/*
 * Keeps encrypted backup files of a session collection and an optional journal in one folder, and
 * restores them. Initialize creates a one-shot timer. While AutoBackup is on, the timer fires
 * after BackupInterval ms and queues Backup on the WPF dispatcher at idle priority. Backup writes
 * each item on a BackgroundWorker, and when that worker completes it re-arms the timer. Each item
 * is written to a .ba2 file first, which then replaces the .bak file. Removing sessions, resetting
 * the collection or emptying the journal deletes the matching files, and LoadBackup reads .ba2
 * files before .bak ones. The lock on this instance is taken around timer changes, file deletion
 * and session loading.
 */
using Common.Interfaces.Data;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;

namespace Common.Data.Helpers
{
    /// <summary>
    /// Helper class to manage backup operations
    /// </summary>
    public partial class BackupHelper : PropertyChangeHelper, IDisposable
    {
        /// <summary>
        /// Tag placed in journal file names and used to pick those files out for deletion.
        /// </summary>
        private const string TagJournal = "Journal";

        /// <summary>
        /// Subscribes to collection changes so that removed sessions lose their backup files; no
        /// timer exists until Initialize runs.
        /// </summary>
        public BackupHelper(IObservableCollection<ISession> sessions, IJournal journal, int backupTimeMs = 10000)
        {
            m_sessions = sessions;
            m_sessions.CollectionChanged += OnSessionsCollectionChanged;
            Journal = journal;
            m_backupInterval = backupTimeMs;
        }

        public BackupHelper(IObservableCollection<ISession> sessions, int backupTimeMs = 10000) : this(sessions, null, backupTimeMs)
        {
        }

        /// <summary>
        /// Calls Initialize right away, so this is the only constructor that creates the timer and
        /// checks for existing files; its default interval is 5000 ms, against 10000 ms for the
        /// others.
        /// </summary>
        public BackupHelper(IObservableCollection<ISession> sessions, string name = "", string path = ".", bool autoBackup = false, int backupTimeMs = 5000) : this(sessions, backupTimeMs)
        {
            Initialize(name, path, autoBackup);
        }

        public IJournal Journal
        {
            get => m_journal;
            // ReplaceProperty receives OnJournalPropertyChanged, the handler that reacts when the
            // journal's HasData changes.
            set => ReplaceProperty(value, ref m_journal, OnJournalPropertyChanged);
        }

        private void OnSessionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Replace:
                    // Each removed or replaced session loses every file whose name contains its
                    // module id between dots, for both ear sides.
                    foreach (ISession session in args.OldItems)
                    {
                        ClearBackup(session.ModuleId);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A reset deletes every backup file except those tagged Journal.
                    ClearBackup(null, TagJournal);
                    break;
                // Added or moved sessions need no cleanup; the next Backup writes them.
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Move:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnJournalPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(IObservableData.HasData):
                    // Only an emptied journal triggers deletion, and only of the files tagged
                    // Journal; session files are kept.
                    if (Journal != null && !Journal.HasData)
                    {
                        ClearBackup(TagJournal, null);
                    }

                    break;
            }
        }

        public void Initialize(string name = "", string path = ".", bool autoBackup = false)
        {
            // Turning AutoBackup off first stops a running timer before the name and path change;
            // it is turned back on at the end only when requested.
            AutoBackup = false;
            m_name = name;
            m_path = path;
            lock (this)
            {
                if (m_backupTimer is null)
                {
                    // Created with only a callback, the timer does not fire until Change gives it
                    // a due time. Its callback runs on a pool thread and hands Backup to the
                    // dispatcher at ApplicationIdle, so writes start when the UI is idle.
                    m_backupTimer = new System.Threading.Timer(cb =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() => { Backup(); }), DispatcherPriority.ApplicationIdle);
                    });
                }

                try
                {
                    // The pattern *.ba? matches both .bak and .ba2 files. If the folder can't be
                    // read, the exception is ignored and the flag keeps its previous value; the
                    // field is set directly, so no change notification is raised.
                    m_hasBackup = Directory.Exists(path) && Directory.EnumerateFiles(path, "*.ba?").Any();
                }
                catch
                {
                    // ignored
                }

                if (autoBackup)
                {
                    AutoBackup = autoBackup;
                }
            }
        }

        /// <summary>
        /// Disposing the timer ends automatic backup; files stay on disk unless clearBackup is
        /// true.
        /// </summary>
        public void Close(bool clearBackup = false)
        {
            lock (this)
            {
                if (m_backupTimer is not null)
                {
                    m_backupTimer.Dispose();
                    m_backupTimer = null;
                }

                if (clearBackup)
                {
                    ClearBackup();
                }
            }
        }

        /// <summary>
        /// Runs the writes on a BackgroundWorker, so Backup returns at once. For name "S", a
        /// session goes to "S.&lt;ModuleId&gt;.&lt;Earside&gt;.ba2" and the journal to
        /// "S.Journal.ba2". Only after that file is written and closed is the old .bak deleted and
        /// the new file renamed to .bak, so the previous .bak stays if writing throws. An exception
        /// stops the loop for the rest of the collection and is logged.
        /// </summary>
        private void WriteAsync<T>(IList<T> collection) where T : IObservableData, IBackupable
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.DoWork += (s, a) =>
            {
                try
                {
                    FileHelper.CreateDirectory(m_path);
                    foreach (T data in collection)
                    {
                        string basepath;
                        if (data is ISession session)
                        {
                            basepath = Path.Combine(m_path, $"{m_name}.{session.ModuleId.ToString()}.{session.Earside.ToString()}");
                        }
                        else if (data is IJournal journal)
                        {
                            basepath = Path.Combine(m_path, $"{m_name}.{TagJournal}");
                        }
                        else
                        {
                            throw new Exception("BackupHelper: Unknown object");
                        }

                        var f = $"{basepath}.ba2";
                        // Data is encrypted with the configured EncryptorTransform on its way to
                        // disk.
                        using (Stream stream = new CryptoStream(new FileStream(f, FileMode.Create, FileAccess.Write), SuiteProps.Configuration.EncryptorTransform, CryptoStreamMode.Write))
                        {
                            data.SaveBackup(stream, false);
                            stream.Close();
                            HasBackup = true;
                        }

                        File.Delete(basepath + ".bak");
                        File.Move(basepath + ".ba2", basepath + ".bak");
                    }
                }
                catch (Exception e)
                {
                    ErrorLogger.Log("Recovery", e.ToString());
                }
            };
            // The timer is one-shot, so it is re-armed only here, after a write completes and
            // while AutoBackup is on. With a journal, both workers re-arm it and the later one
            // sets the due time; the null check covers a timer already disposed by Close.
            backgroundWorker.RunWorkerCompleted += (s, a) =>
            {
                lock (this)
                {
                    if (m_autoBackup)
                    {
                        m_backupTimer?.Change(m_backupInterval, -1);
                    }
                }
            };
            backgroundWorker.RunWorkerAsync();
        }

        public void Backup()
        {
            // Sessions and journal are written by two separate workers that may run at the same
            // time.
            WriteAsync(m_sessions);
            if (Journal != null)
            {
                WriteAsync(new[] { Journal });
            }
        }

        /// <summary>
        /// Deletes every .ba? file in the folder, but only when HasBackup is true; with the flag
        /// false, files on disk are left alone.
        /// </summary>
        public void ClearBackup()
        {
            try
            {
                lock (this)
                {
                    if (HasBackup)
                    {
                        foreach (var f in Directory.EnumerateFiles(m_path, "*.ba?"))
                        {
                            File.Delete(f);
                        }

                        HasBackup = false;
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Recovery", e.ToString());
            }
        }

        /// <summary>
        /// Runs only when HasBackup is true. It deletes files whose name contains ".tagInclude."
        /// (every file when that is null) unless the name also contains ".tagExclude.", matched
        /// case-insensitively. For example, tagInclude null and tagExclude "Journal" removes
        /// "S.&lt;ModuleId&gt;.&lt;Earside&gt;.bak" but keeps "S.Journal.bak". The flag is cleared
        /// first and set again for each kept file, through the field and without notification.
        /// </summary>
        private void ClearBackup(string tagInclude, string tagExclude = null)
        {
            try
            {
                lock (this)
                {
                    if (HasBackup)
                    {
                        m_hasBackup = false;
                        foreach (var f in Directory.EnumerateFiles(m_path, "*.ba?"))
                        {
                            bool delete = tagInclude is null || Path.GetFileName(f).IndexOf($".{tagInclude}.", StringComparison.CurrentCultureIgnoreCase) >= 0;
                            if (delete && tagExclude is not null)
                            {
                                delete = Path.GetFileName(f).IndexOf($".{tagExclude}.", StringComparison.CurrentCultureIgnoreCase) < 0;
                            }

                            if (delete)
                            {
                                File.Delete(f);
                            }
                            else
                            {
                                m_hasBackup = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Recovery", e.ToString());
            }
        }

        public void ClearBackup(Interfaces.Enums.ModuleId moduleId)
        {
            ClearBackup(moduleId.ToString(), null);
        }

        /// <summary>
        /// Names are split on '.', so the second part must parse as a ModuleId and the third as an
        /// Earside; this matches the written names only when the backup name has no dot. A pair
        /// already in loadedData is skipped, which keeps a .bak from overwriting data already
        /// loaded from a .ba2. Returns true when a file matched a session, whether or not it
        /// loaded. An exception ends the scan for this mask and is logged.
        /// </summary>
        private bool LoadBackup(IList<ISession> sessions, string fileMask, List<(Interfaces.Enums.ModuleId moduleId, Interfaces.Enums.Earside earside)> loadedData)
        {
            bool isFilesFound = false;

            try
            {
                foreach (string filePath in Directory.EnumerateFiles(m_path, fileMask))
                {
                    string[] elem = Path.GetFileName(filePath)?.Split('.');
                    if (elem is not null && 1 < elem.Length && Enum.TryParse(elem[1], out Interfaces.Enums.ModuleId moduleId) && 2 < elem.Length && Enum.TryParse(elem[2], out Interfaces.Enums.Earside earside) && !loadedData.Contains((moduleId, earside)))
                    {
                        var session = sessions.FirstOrDefault(n => n.ModuleId == moduleId && n.Earside == earside);
                        if (!(session is null))
                        {
                            using Stream stream = new CryptoStream(new FileStream(filePath, FileMode.Open, FileAccess.Read), SuiteProps.Configuration.DecryptorTransform, CryptoStreamMode.Read);
                            if (session.LoadBackup(stream))
                            {
                                loadedData.Add((moduleId, earside));
                            }

                            // Lets not delete whole backup if one file was not loaded
                            isFilesFound = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Recovery", e.ToString());
            }

            return isFilesFound;
        }

        /// <summary>
        /// Loads every file matching the mask into the same journal in turn; the result reflects
        /// only the last file tried.
        /// </summary>
        private bool LoadBackup(IJournal journal, string fileMask)
        {
            if (journal is null)
            {
                return false;
            }

            bool isFileLoaded = false;

            try
            {
                foreach (string filePath in Directory.EnumerateFiles(m_path, fileMask))
                {
                    string[] elem = Path.GetFileName(filePath)?.Split('.');
                    if (elem is not null && 1 < elem.Length)
                    {
                        using Stream stream = new CryptoStream(new FileStream(filePath, FileMode.Open, FileAccess.Read), SuiteProps.Configuration.DecryptorTransform, CryptoStreamMode.Read);
                        isFileLoaded = journal.LoadBackup(stream);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogger.Log("Recovery", e.ToString());
            }

            return isFileLoaded;
        }

        /// <summary>
        /// The .ba2 pass runs first, then the .bak pass fills in only the pairs it did not load;
        /// the result is true when either pass found a file for a session.
        /// </summary>
        public bool LoadBackup(IList<ISession> sessions)
        {
            lock (this)
            {
                bool hasDataLoaded = false;
                // Executive method to load various file extensions with one call
                var modulesLoaded = new List<(Interfaces.Enums.ModuleId moduleId, Interfaces.Enums.Earside earside)>();
                if (LoadBackup(sessions, "*.ba2", modulesLoaded))
                {
                    hasDataLoaded = true;
                }

                if (LoadBackup(sessions, "*.bak", modulesLoaded))
                {
                    hasDataLoaded = true;
                }

                return hasDataLoaded;
            }
        }

        /// <summary>
        /// The .bak file is read only when no .ba2 file loaded.
        /// </summary>
        public bool LoadBackup(IJournal journal)
        {
            bool hasDataLoaded = false;
            if (journal is not null)
            {
                if (LoadBackup(journal, "*.Journal.ba2"))
                {
                    hasDataLoaded = true;
                }

                if (!hasDataLoaded && LoadBackup(journal, "*.Journal.bak"))
                {
                    hasDataLoaded = true;
                }
            }

            return hasDataLoaded;
        }

        public bool HasBackup
        {
            get => m_hasBackup;
            // The private setter raises change notification; code that sets m_hasBackup directly
            // does not.
            private set => SetProperty(value, ref m_hasBackup);
        }

        public int BackupInterval
        {
            get => m_backupInterval;
            // A new interval takes effect at the next Change call, not on a timer already counting
            // down.
            set => SetProperty(value, ref m_backupInterval);
        }

        public bool AutoBackup
        {
            get => m_autoBackup;
            set
            {
                // SetProperty returns true only when the value changed; the one-shot timer is then
                // armed with the interval or stopped with -1. The timer must already exist, which
                // Initialize ensures.
                if (SetProperty(value, ref m_autoBackup))
                {
                    m_backupTimer.Change(m_autoBackup ? m_backupInterval : -1, -1);
                }
            }
        }

        public void Dispose()
        {
            // Stops the timer but keeps the backup files.
            Close();
        }

        private string m_name;
        private string m_path;
        private bool m_hasBackup;
        private System.Threading.Timer m_backupTimer;
        private bool m_autoBackup;
        private readonly IObservableCollection<ISession> m_sessions;
        private IJournal m_journal;
        /// <summary>
        /// Every constructor overwrites this default.
        /// </summary>
        private int m_backupInterval = 10000;
    }
}
