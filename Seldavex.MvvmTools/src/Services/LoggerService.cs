using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Seldavex.MvvmTools.Services
{
    /// <summary>
    /// Writes log entries, one a line, to a file. Without autoFlush the entries reach the file
    /// when FLush or Dispose is called, or when the writer's buffer fills.
    /// </summary>
    public class LoggerService : IDisposable
    {
        private readonly object m_lock = new object();
        private StreamWriter m_writer;

        public LoggerService(string tag, bool append, string filePath)
            : this(tag, append, false, filePath)
        {
        }

        public LoggerService(string tag, bool append, bool autoFlush, string filePath)
        {
            Tag = tag;
            var folder = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            var stream = new FileStream(filePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
            m_writer = new StreamWriter(stream, Encoding.UTF8) { AutoFlush = autoFlush };
        }

        public string Tag { get; }

        /// <summary>
        /// Each entry is prefixed with the time it was logged.
        /// </summary>
        public bool AddTimeStamp { get; set; } = true;

        public void Log(string entry)
        {
            lock (m_lock)
            {
                m_writer?.WriteLine(AddTimeStamp ? AppendTimeStamp(entry) : entry);
            }
        }

        public void Log(Exception exception)
        {
            Log(exception?.ToString());
        }

        public void FLush()
        {
            lock (m_lock)
            {
                m_writer?.Flush();
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_writer?.Dispose();
                m_writer = null;
            }
        }

        public static string AppendTimeStamp(string entry)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + entry;
        }

        /// <summary>
        /// Deletes, in the background, the files of the folder matching the pattern that were last
        /// written more than the given number of days ago.
        /// </summary>
        public static Task CleanupAsync(string folder, int days, string searchPattern)
        {
            return Task.Run(() =>
            {
                if (!Directory.Exists(folder))
                    return;
                var limit = DateTime.Now.AddDays(-days);
                foreach (var file in new DirectoryInfo(folder).GetFiles(searchPattern).Where(f => f.LastWriteTime < limit))
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (IOException)
                    {
                        // A file still open elsewhere stays until the next cleanup.
                    }
                }
            });
        }
    }
}
