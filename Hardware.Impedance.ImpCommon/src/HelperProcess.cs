/*
 * Starts an external helper program unless a process with the same name is already running, and
 * records whether this instance launched it. Stop and Dispose only end a process this instance
 * started; they ask its main window to close before killing it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Hardware.Impedance.ImpCommon
{
	public class HelperProcess : IDisposable
	{
		#region Private Members

		private Process m_process;
		private bool m_ownHelperProcess = false;

		#endregion Private Members

		#region Constructors

		public HelperProcess()
		{

		}
		public HelperProcess(string filePath, string arguments = null, string workingDir = null, Action onProcessEnded = null)
		{
			Start(filePath, arguments, workingDir, onProcessEnded);
		}

		#endregion Constructors

		#region Protected Properties

		protected bool IsRunning => m_process != null && !m_process.HasExited;

		#endregion Protected Properties

		#region Protected Methods

		public bool IsProcessRunning(string filePath)
		{
			// Matches by file name without extension, so C:\Tools\helper.exe matches any running
			// process named helper, whatever its folder.
			return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(filePath)).Any();
		}
		protected bool Start(string filePath, string arguments = null, string workingDir = null, Action onProcessEnded = null)
		{
			if (!IsProcessRunning(filePath))
			{
				if (!File.Exists(filePath))
					throw new System.IO.FileNotFoundException(null, Path.GetFileName(filePath));

				m_process = new Process();
				m_process.StartInfo.FileName = filePath;
				if (workingDir != null)
					m_process.StartInfo.WorkingDirectory = workingDir;
				if (arguments != null)
					m_process.StartInfo.Arguments = arguments;
				if (onProcessEnded != null)
				{
					m_process.EnableRaisingEvents = true;
					// Exited is raised on a thread-pool thread, so the callback must marshal any
					// UI work itself.
					m_process.Exited += (s, e) => onProcessEnded();
				}
				if (m_process.Start())
				{
					m_ownHelperProcess = true;
					return true;
				}
				return false;
			}
			// An instance that is already running is left alone; m_process keeps its old value and
			// Stop will not touch it.
			m_ownHelperProcess = false;
			return true;
		}

		public void Stop()
		{
			if (m_ownHelperProcess && m_process != null)
			{
				try
				{
					if (IsRunning)
					{
						if (m_process.CloseMainWindow())
						{
							// The program gets 250 ms to exit after the close request before it is
							// killed.
							m_process.WaitForExit(250);
							if (IsRunning)
								m_process.Kill();
						}
						else
							m_process.Kill();
					}
				}
				catch
				{
				}
				m_process.Close();
				m_process = null;
			}
		}

		#endregion Protected Methods

		#region IDisposable

		public void Dispose()
		{
			if (m_process != null)
				Stop();
		}

		#endregion IDisposable
	}
}
