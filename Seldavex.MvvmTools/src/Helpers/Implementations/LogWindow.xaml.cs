/*
 * Window that shows accumulated log text bound to its own Log property and, while LogPath is
 * non-empty, also passes each entry to a LoggerService file logger. Write and WriteLine do nothing
 * while IsLogging is false or after dispatcher shutdown has begun. They rerun themselves on the
 * window's thread when called from elsewhere, and they swallow any exception. After each append
 * they force a render pass so the text is drawn at once. SafeClose and Dispose dispose the file
 * logger before closing the window.
 */
using Seldavex.MvvmTools.Helpers.Interfaces;
using Seldavex.MvvmTools.Services;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : Window, ILogWindow, INotifyPropertyChanged, IDisposable
    {
        private const int DaysToKeepLogs = 7;
        private LoggerService m_logger;
        private string m_log;
        private string m_logPath;
        private readonly string m_tag;

        public LogWindow()
        {
            // The window is its own binding source, so XAML bindings to Log read this instance.
            DataContext = this;
            InitializeComponent();
        }

        public LogWindow(string logPath, bool isLogging = true) : this()
        {
            LogPath = logPath;
            if (!string.IsNullOrEmpty(logPath))
                m_tag = Path.GetFileNameWithoutExtension(logPath);
            IsLogging = isLogging;
        }

        public bool IsLogging { get; set; }

        public string LogPath
        {
            get => m_logPath;
            set 
            {
                // Reassigning the same path keeps the open logger. A new path closes the current
                // logger first, and a null or empty path leaves only the window text.
                if (Equals(m_logPath, value))
                    return;
                m_logPath = value;
                CloseLogger();
                if (!string.IsNullOrEmpty(m_logPath))
                {
                    // The file logger adds no timestamp itself; any timestamp comes from
                    // AddTimeStamp in Write, so file and window text match.
                    m_logger = new LoggerService(m_tag, false, true, m_logPath) {AddTimeStamp = false};
                    // The cleanup pattern comes from the log's extension, so app.log gives *.log
                    // in the log's folder, with DaysToKeepLogs as the day limit.
                    LoggerService.CleanupAsync(Path.GetDirectoryName(m_logPath), DaysToKeepLogs,
                        "*" + Path.GetExtension(m_logPath));
                }
            }
        }

        public bool AddTimeStamp { get; set; }

        public bool IsShown
        {
            get => Visibility == Visibility.Visible;
            set
            {
                if (value)
                    Show();
                else
                    Hide();
            }
        }
        
        public string Log
        {
            get => m_log;
            set
            {
                if (Equals(value, m_log))
                    return;
                m_log = value;
                OnPropertyChanged();
            }
        }

        public void SafeClose()
        {
            // Once dispatcher shutdown has begun the call does nothing; from another thread it is
            // rerun synchronously on the window's thread.
            if (!Dispatcher.HasShutdownStarted)
            {
                if (!Dispatcher.CheckAccess())
                    Dispatcher.Invoke(SafeClose);
                else
                {
                    CloseLogger();
                    Close();
                }
            }
        }

        private void CloseLogger()
        {
            if (!Dispatcher.CheckAccess())
                Dispatcher.Invoke(CloseLogger);
            else
            {
                if (m_logger != null)
                {
                    m_logger.Dispose();
                    m_logger = null;
                }
            }
        }

        public void Write(string entry)
        {
            if(!IsLogging)
                return;
            try
            {
                if (Dispatcher.HasShutdownStarted)
                    return;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => { Write(entry); });
                    return;
                }

                if (AddTimeStamp)
                    entry = LoggerService.AppendTimeStamp(entry);
                m_logger?.Log(entry);
                Log += entry;
                OnPropertyChanged(nameof(Log));
                Refresh();
            }
            catch { }
        }

        public void WriteLine(string text)
        {
            if (!IsLogging)
                return;
            try
            {
                if (Dispatcher.HasShutdownStarted)
                    return;
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => { WriteLine(text); });
                    return;
                }

                // The line break is added to the window text only; the file logger receives just
                // the entry Write logged.
                Write(text);
                Log += "\r\n";
                OnPropertyChanged(nameof(Log));
                Refresh();
            }
            catch { }
        }

        public void WriteLineEx(string entry = null, [CallerMemberName] string method = null)
        {
            if (!IsLogging)
                return;
            // Example: WriteLineEx("started") called from Load logs "[Load] started", and without
            // an entry just "[Load]".
            var message = $"[{method}]";
            if (!string.IsNullOrEmpty(entry))
                message += $" {entry}";
            WriteLine(message);
        }

        public string Format(string title = null, params object[] args)
        {
            // Example: Format("Size", 3, "px") returns " Size: 3px" with a leading space; with no
            // title the args are simply concatenated.
            var message = string.IsNullOrEmpty(title) ? "" : $" {title}";
            if (args.Length > 0 && !string.IsNullOrEmpty(message))
                message += ": ";
            foreach (var arg in args) 
                message += $"{arg}";
            return message;
        }

        public string Format(params object[] args)
        {
            return  Format(null, args);
        }

        private void Refresh()
        {
            // Invoking an empty delegate at Render priority makes the dispatcher run pending work
            // down to that priority, including layout and rendering, before returning.
            Action emptyDelegate = delegate { };
            LogBox.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, emptyDelegate);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            SafeClose();
        }
    }
}
