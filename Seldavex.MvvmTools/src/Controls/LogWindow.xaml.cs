/*
 * Shows log text in a window and, when a path is set, also writes each entry to a file through
 * LoggerService. Write and WriteLine move to the window's dispatcher, append to Log and force a
 * render so each line appears at once. Both do nothing when IsLogging is false or the dispatcher
 * is shutting down, and they swallow failures. Setting LogPath replaces the file logger and starts
 * removing old files with the same extension. SafeClose and Dispose release the logger before
 * closing the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Seldavex.MvvmTools.Interfaces;
using Seldavex.MvvmTools.Services;

namespace Seldavex.MvvmTools.Controls
{
  public partial class LogWindow : Window, ILogWindow, INotifyPropertyChanged, IDisposable
  {
    private const int DaysToKeepLogs = 7;
    private LoggerService m_logger;
    private string m_log;
    private string m_logPath;
    private readonly string m_tag;

    #region Constructors

    public LogWindow()
    {
      // The window is its own DataContext before InitializeComponent, so XAML bindings to Log
      // resolve against it.
      DataContext = this;
      InitializeComponent();
    }
    public LogWindow(string logPath, bool isLogging = true)
      : this()
    {
      LogPath = logPath;
      if (!string.IsNullOrEmpty(logPath))
        m_tag = Path.GetFileNameWithoutExtension(logPath);

      IsLogging = isLogging;
    }

    #endregion

    #region Public properties

    public bool IsLogging { get; set; }

    public string LogPath
    {
      get => m_logPath;
      set
      {
        // Setting the same path keeps the current logger. Null or empty closes it and leaves file
        // logging off.
        if (Equals(m_logPath, value))
          return;

        m_logPath = value;
        CloseLogger();
        if (!string.IsNullOrEmpty(m_logPath))
        {
          // The file logger adds no timestamp itself. Write adds one when this window's
          // AddTimeStamp is set, so the file and the display get the same text.
          m_logger = new LoggerService(m_tag, false, true, m_logPath)
          {
            AddTimeStamp = false,
          };

          // Delete old files - but just this thread
          LoggerService.CleanupAsync(Path.GetDirectoryName(m_logPath), DaysToKeepLogs, "*" + Path.GetExtension(m_logPath));
        }
      }
    }

    public bool AddTimeStamp { get; set; }

    public bool IsShown
    {
      // Reads Visibility, so a hidden window reports false.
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
    #endregion

    #region Public methods

    public void SafeClose()
    {
      // Once shutdown has started nothing happens. A call from another thread re-enters itself on
      // the UI thread through a synchronous Invoke.
      if (!Dispatcher.HasShutdownStarted)
        if (!Dispatcher.CheckAccess())
          Dispatcher.Invoke(SafeClose);
        else
        {
          CloseLogger();
          Close();
        }
    }

    private void CloseLogger()
    {
      // Disposing on the UI thread puts it in sequence with Write, which uses the logger on that
      // same thread.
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
      if (!IsLogging)
        return;

      try
      {
        if (Dispatcher.HasShutdownStarted)
          return;

        if (!Dispatcher.CheckAccess())
          Dispatcher.Invoke(() => Write(entry));
        else
        {
          if (AddTimeStamp)
            entry = LoggerService.AppendTimeStamp(entry);
          m_logger?.Log(entry);

          Log += entry;
          OnPropertyChanged(nameof(Log));
          Refresh();
        }
      }
      catch
      {
        // Ignored
      }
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
          Dispatcher.Invoke(() => WriteLine(text));
        else
        {
          // The CRLF is appended to Log only and never passed to the file logger. A timestamp,
          // when on, goes before the text.
          Write(text);

          Log += "\r\n";
          OnPropertyChanged(nameof(Log));
          Refresh();
        }
      }
      catch
      {
        // Don't mind if this goes wrong
      }
    }

    public void WriteLineEx(string entry = null, [CallerMemberName] string method = null)
    {
      if (!IsLogging)
        return;

      // Example: WriteLineEx("started") called from a method named Load writes "[Load] started". A
      // null or empty entry writes just "[Load]".
      var text = $"[{method}]";
      if (!string.IsNullOrEmpty(entry))
        text += $" {entry}";
      WriteLine(text);
    }

    public string Format(string title = null, params object[] args)
    {
      // Example: Format("Size", 3, 4) gives " Size: 34", with a leading space and the values
      // joined with no separator. With no title the result is the values alone, and null values
      // add nothing.
      string text = string.IsNullOrEmpty(title) ? "" : " " + title;
      if (args.Length != 0 && !string.IsNullOrEmpty(text))
        text += ": ";

      foreach (var obj in args)
        text += obj?.ToString();
      return text;
    }
    public string Format(params object[] args) => Format(null, args);

    private void Refresh()
    {
      // This causes the display to update with latest line - important for a fast refreshing log
      // Doesn't need to be async because it's only shown when the line has been added and it spawns a thread to log
      // the line to a file so would be difficult to show a partial line and to display the line before it's
      // logged - very possible essential information in the log is lost.
      Action action = delegate { };
      // Running an empty delegate synchronously at Render priority makes the dispatcher first
      // process pending work of equal or higher priority, such as binding and rendering, so the
      // new text is drawn before returning.
      LogBox.Dispatcher.Invoke(DispatcherPriority.Render, action);
    }
    #endregion

    /// <summary>
    /// Deletes files in the log's folder that share its extension and were created more than
    /// DaysToKeepLogs days ago. For example, with 7, a file created eight days ago goes. An error
    /// on one file is ignored so the others are still checked.
    /// </summary>
    private void Cleanup()
    {
      try
      {
        var f = Directory.EnumerateFiles(Path.GetDirectoryName(m_logPath), "*" + Path.GetExtension(m_logPath));
        foreach (var fileName in f)
        {
          try
          {
            var info = new FileInfo(fileName);
            if (info.CreationTime < DateTime.Now.AddDays(-DaysToKeepLogs))
              info.Delete();
          }
          catch
          {
            // Ignored
          }
        }
      }
      catch
      {
        // Ignored
      }
    }

    // Implementation of INotifyProperty change
    public event PropertyChangedEventHandler PropertyChanged;

    // Helper function that calls PropertyChanged
    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    #region Dispose helpers

    public void Dispose()
    {
      // Disposing closes the window through SafeClose, which also releases the file logger.
      SafeClose();
    }
    #endregion
  }
}
