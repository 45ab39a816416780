/*
 * Base for impedance sources that get their results as files dropped into a folder. ReadFiles
 * makes a one-off scan, and a FileSystemWatcher feeds the same ReadDirectory loop. Each file is
 * waited on until it can be opened exclusively, then passed to the derived ProcessFile on the
 * dispatcher thread, and deleted when AutoDelete is set. StartIr points the infrared receive
 * folder at the data path and saves the old registry values, which StopIr or Dispose write back.
 */
using System;
using System.IO;
using Seldavex.MvvmTools.Helpers.Implementations;
using Hardware.Impedance.ImpCommon;
using Microsoft.Win32;

namespace Hardware.Impedance.ImpCommon
{
	public abstract class BaseImpFileSource : BaseImpSource, Common.Interfaces.Core.Impedance.IImpSource, IDisposable
	{
		#region Private Members

		/// <summary>
		/// Built on the first StartFileWatcher call and reused afterwards; StopFileWatcher disposes
		/// it and sets it back to null.
		/// </summary>
		private FileSystemWatcher m_fileSystemWatcher;
		private string m_fileExt;
		/// <summary>
		/// Registry values saved by StartIr so that StopIr can restore them; each is null when the
		/// value was absent.
		/// </summary>
		private object m_savedIrPath;
		private object m_savedIrShowRecvStatus;
		private object m_savedIrAllowSend;
		/// <summary>
		/// Set while the infrared receive folder is redirected; while it is set, the watcher does
		/// not delete the directories it scans.
		/// </summary>
		private bool m_isIrActive;

		#endregion Private Members

		#region Constructors

		public BaseImpFileSource() : base()
		{
		}

		public BaseImpFileSource(System.Windows.Threading.Dispatcher dispatcher) : base(dispatcher)
		{
		}

		#endregion Constructors

		#region Protected Methods

		protected abstract void ProcessFile(string path, bool manualLoad = false);

		/// <summary>
		/// When true, each file is deleted right after ProcessFile returns, and directories raised
		/// by the watcher are removed as well.
		/// </summary>
		protected bool AutoDelete { get;  set; } =true;

		protected string AllowedFileExtension
		{
			get => m_fileExt;
			// Adds a leading dot, so "xml" becomes ".xml"; null or empty is stored as given and
			// means any extension is accepted.
			set
			{
				m_fileExt = value;
				if (!string.IsNullOrEmpty(m_fileExt) && m_fileExt[0] != '.')
					m_fileExt = "." + m_fileExt;
			}
		}
		#endregion Protected Methods

		#region ReadFiles

		/// <summary>
		/// With no filter, an extension of ".xml" gives the pattern "*.xml" and no extension gives
		/// "*.*". Returns false when the folder does not exist.
		/// </summary>
		protected bool ReadFiles(string dirPath = null, string fileFilter = null)
		{
			if (dirPath == null)
				dirPath = DataPath;
			if (!Directory.Exists(dirPath))
				return false;
			if (fileFilter == null)
				fileFilter = AllowedFileExtension == null ? "*.*" : ("*" + AllowedFileExtension);
			return ReadDirectory(dirPath, fileFilter);
		}

		protected virtual bool CanProcessFile(string path)
		{
			return true;
		}

		/// <summary>
		/// Returns true when the pattern matched at least one file. It stops and returns false at
		/// the first file that stays locked or is refused by CanProcessFile, and the remaining
		/// files are not processed.
		/// </summary>
		private bool ReadDirectory(string dirPath, string name)
		{
			bool read = false;
			var files = Directory.GetFiles(dirPath, name);
			foreach (var path in files)
			{
				// The extension is checked again here, exactly and ignoring case, because the
				// search pattern or a caller's filter can admit other names.
				if (AllowedFileExtension == null || ((Path.GetExtension(path).Equals(AllowedFileExtension, StringComparison.InvariantCultureIgnoreCase))))
				{
					if (!WaitForFile(path))
						return false;
					if (!CanProcessFile(path))
						return false;

					// Watcher events arrive on a thread-pool thread, so processing is marshalled
					// to the dispatcher, and Invoke blocks until ProcessFile and the delete
					// finish.
					if (IsSynchronized)
					{
						ProcessFile(path);
						if(AutoDelete)
							DeleteFile(path);
					}
					else
						Dispatcher.Invoke(() =>
						{
							ProcessFile(path);
							if (AutoDelete)
								DeleteFile(path);
						});
				}
				read = true;
			}
			return read;
		}
		#endregion ReadFiles

		#region File System Watcher

		/// <summary>
		/// Only the first call builds the watcher, so dirPath and fileFilter are ignored on later
		/// calls, which just re-enable events. The folder is created first because a
		/// FileSystemWatcher cannot be built on a missing path.
		/// </summary>
		protected void StartFileWatcher(string dirPath = null, string fileFilter = null)
		{
			if (dirPath == null)
				dirPath = DataPath;
			FileHelper.CreateDirectory(dirPath);
			if (m_fileSystemWatcher == null)
			{
				m_fileSystemWatcher = string.IsNullOrEmpty(fileFilter) ? new FileSystemWatcher(dirPath) : new FileSystemWatcher(dirPath, fileFilter);
				m_fileSystemWatcher.Created += OnFileSystemWatcher;
				m_fileSystemWatcher.Changed += OnFileSystemWatcher;
			}
			m_fileSystemWatcher.EnableRaisingEvents = true;
		}

		private void OnFileSystemWatcher(object sender, FileSystemEventArgs args)
		{
			try
			{
				if (args.ChangeType == WatcherChangeTypes.Deleted)
					return;

				// GetAttributes throws if the entry has already vanished; the empty catch below
				// swallows that and any other failure.
				bool isDirectory = File.GetAttributes(args.FullPath).HasFlag(FileAttributes.Directory);
				string directory = isDirectory ? args.FullPath : (Path.GetDirectoryName(args.FullPath));
				// A new directory is scanned for every allowed file, while a single file is
				// scanned by its own name.
				string filter = isDirectory ? (AllowedFileExtension == null ? "*.*" : ("*" + AllowedFileExtension)) :
					(Path.GetFileName(args.FullPath));

				int count = 0;
				//make sure at least one file is present
				while (Directory.GetFiles(directory, filter).Length == 0)
				{
					System.Threading.Thread.Sleep(100);
					if (++count > 100)
						//wait max 10 seconds
						return;
				}

				ReadDirectory(directory, filter);
				if (isDirectory && AutoDelete && !m_isIrActive)
					DeleteDir(directory);
			}
			catch (Exception)
			{
			}
		}

		protected void StopFileWatcher()
		{
			if (m_fileSystemWatcher != null)
			{
				m_fileSystemWatcher.EnableRaisingEvents = false;
				m_fileSystemWatcher.Created -= OnFileSystemWatcher;
				m_fileSystemWatcher.Changed -= OnFileSystemWatcher;
				m_fileSystemWatcher.Dispose();
				m_fileSystemWatcher = null;
			}
		}
		#endregion File System Watcher

		#region Load File Methods

		protected void DeleteFile(string path, bool withDirectory = false)
		{
			try
			{
				File.Delete(path);
				// Removes the whole parent directory recursively, with any other files in it; all
				// errors are swallowed.
				if (withDirectory)
					Directory.Delete(Path.GetDirectoryName(path), true);
			}
			catch
			{
			}
		}

		protected void DeleteDir(string path)
		{
			try
			{
				// This deletes path itself together with its contents.
				Directory.Delete(path, true);
			}
			catch
			{
			}
		}

		protected FileStream OpenFile(string path)
		{
			// Makes 99 exclusive open attempts 100 ms apart. On success the caller owns the
			// returned stream and must dispose it; otherwise it returns null after about 10
			// seconds.
			int tries = 100;
			while (--tries > 0)
				try
				{
					return File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
				}
				catch
				{
					System.Threading.Thread.Sleep(100);
				}
			return null;
		}

		protected bool WaitForFile(string path, int timeoutMs = 10000)
		{
			int waitMs = 100;
			// With the default 10000 ms this is 100, and the pre-decrement leaves 99 attempts.
			// Success only shows the writer has let go; the handle is closed again at once.
			int tries = timeoutMs / waitMs;
			while (--tries > 0)
				try
				{
					using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None))
					{
						return true;
					}
				}
				catch
				{
					System.Threading.Thread.Sleep(waitMs);
				}
			return false;
		}
		#endregion Load File Methods
		#region IR

		protected void StartIr(string dataPath = null)
		{
			if (m_isIrActive)
				return;
			// The receive settings are under the current user's hive; if the key is missing, IR
			// stays inactive.
			RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Control Panel\Infrared\File Transfer", RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (k == null)
				return;
			m_savedIrPath = k.GetValue("RecvdFilesLocation");
			m_savedIrShowRecvStatus = k.GetValue("ShowRecvStatus");
			m_savedIrAllowSend = k.GetValue("AllowSend");
			k.SetValue("RecvdFilesLocation", dataPath ?? DataPath);
			k.SetValue("ShowRecvStatus", 0);
			k.SetValue("AllowSend", new byte[] { 1 });
			m_isIrActive = true;
		}

		protected void StopIr()
		{
			// Nothing is restored unless StartIr ran and found a receive location to save.
			if (!m_isIrActive || m_savedIrPath == null)
				return;
			RegistryKey k = Registry.CurrentUser.OpenSubKey(@"Control Panel\Infrared\File Transfer", RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (k == null)
				return;
			if (m_savedIrPath != null)
				k.SetValue("RecvdFilesLocation", m_savedIrPath);
			if (m_savedIrShowRecvStatus != null)
				k.SetValue("ShowRecvStatus", m_savedIrShowRecvStatus);
			if (m_savedIrAllowSend != null)
				k.SetValue("AllowSend", m_savedIrAllowSend);
			m_savedIrPath = null;
			m_savedIrShowRecvStatus = null;
			m_savedIrAllowSend = null;
			m_isIrActive = false;
		}
		#endregion IR
		#region IDisposable

		public void Dispose()
		{
			StopIr();
		}

		#endregion IDisposable
	}
}
