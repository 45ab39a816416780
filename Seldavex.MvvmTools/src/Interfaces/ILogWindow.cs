/*
 * Contract for a log window: a log file path, logging and visibility flags, the accumulated Log
 * text, write methods, Format helpers and SafeClose.
 */
using System.Runtime.CompilerServices;

namespace Seldavex.MvvmTools.Interfaces;

public interface ILogWindow
{
    string  LogPath           { get; set; } 
    bool    IsLogging         { get; set; }
    bool    IsShown           { get; set; }
    string  Log               { get; }

    void    Write(    string entry);           
    void    WriteLine(string entry);           
    /// <summary>
    /// When method is not passed, the compiler fills it with the calling member's name through
    /// CallerMemberName.
    /// </summary>
    void    WriteLineEx(string entry=null, [CallerMemberName] string method = null);

    string  Format(string title = null, params object[] args);
    string  Format(                     params object[] args);

    void    SafeClose();
}
