/*
 * Contract implemented by LogWindow: a log sink that can be shown or hidden and switched off
 * through IsLogging. It is written to by entry or by line and closed with SafeClose.
 */
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Helpers.Interfaces
{
    public interface ILogWindow
    {
        string LogPath { get; set; }
        bool IsLogging { get; set; }
        bool IsShown { get; set; }
        string Log { get; }
        void Write(string entry);
        void WriteLine(string entry);
        void WriteLineEx(string entry = null, [CallerMemberName] string method = null);
        string Format(string title = null, params object[] args);
        string Format(params object[] args);
        void SafeClose();
    }
}
