/*
 * Writes error reports to log files under the configured error-log folder through LoggerService,
 * and also sends each entry to telemetry when an ITelemetryControl can be resolved. Every report
 * starts with an environment summary from ErrorInfo: Windows version, hardware facts and program
 * details. The static constructor runs once, before the class is first used. It starts a cleanup
 * of the log folder and fills the three hardware strings on a pool thread, under the same lock
 * that ErrorInfo takes. The static Log and LogWithTime helpers each create a short-lived instance,
 * write one entry and dispose it at the end of the call.
 */
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Services;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Common.SuiteTools
{
    public class ErrorLogger : IDisposable
    {
        /// <summary>
        /// Guards m_systemModel, m_processor and m_memory, which the background task writes and
        /// ErrorInfo reads.
        /// </summary>
        static readonly object m_lock = new();
        private const int MonthsToKeepErrorLogs = 1;
        private LoggerService? m_logger;
        private static string? m_systemModel;
        private static string? m_processor;
        private static string? m_memory;

        static ErrorLogger()
        {
            LoggerService.CleanupAsync(LogPath, 30, "*.*");
            // The hardware queries run on a pool thread, so the thread that first touches the
            // class does not wait for them. Until that task takes the lock, ErrorInfo sees null
            // fields, and these concatenate as empty text.
            Task.Run(() =>
            {
                lock (m_lock)
                {
                    m_systemModel = WmiManagement.SystemModel;
                    var mem = WmiManagement.PhysicalMemory;
                    // A zero result leaves m_memory null. For example, 17,179,869,184 bytes
                    // divided by 1,073,741,824 gives 16, shown as "16 GB RAM".
                    if(mem != 0)
                        m_memory = $"{mem / 1_073_741_824.0:N0} GB RAM";
                    m_processor = WmiManagement.ProcessorName;
                }
            });
        }

        /// <summary>
        /// A null or empty name becomes "Error". The logger's tag is the name without its
        /// extension, and MakePath supplies the full file path.
        /// </summary>
        public ErrorLogger(string? fileName, bool useTime = false, bool append = false)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = "Error";

            m_logger = new LoggerService(Path.GetFileNameWithoutExtension(fileName), append,
                                        MakePath(fileName, useTime));
        }

        public void Log(string? error)
        {
            // Calling Log after Dispose throws, because m_logger is then null.
            m_logger!.Log(error);
            var tc = SuiteProps.Resolve<ITelemetryControl>();
            if (tc != null)
            {
                // The tag is read before Task.Run, so the queued work never touches m_logger. The
                // static helpers dispose the logger as soon as Log returns, possibly before the
                // task runs.
                var tag = m_logger.Tag;
                Task.Run(() =>
                {
                    tc.Trace("Error", error, new List<(string name, object value)>(1) { ("logTag", tag) });
                    tc.Flush();
                });
            }
        }  
        
        public void Log(Exception? e, params string?[] errors)
        {
            // Each extra message is stored in the caller's exception as Data["Error[0]"],
            // Data["Error[1]"] and so on. ExceptionToString then prints these entries ahead of the
            // exception text.
            if(e is not null && errors is not null)
            {
                for (int i = 0; i < errors.Length; i++)
                    e.Data[$"Error[{i}]"] = errors[i];
            }
            // The messages are already in e.Data, so an empty array is passed here and
            // ToErrorString adds no entries of its own.
            m_logger!.Log(ToErrorString(e, Array.Empty<string>()));
            var tc = SuiteProps.Resolve<ITelemetryControl>();
            if(tc is not null)
            {
                var tag = m_logger.Tag;
                Task.Run(() =>
                {
                    tc.Exception(e, new List<(string name, object value)>(1) { ("logTag", tag) });
                });
            }
        }

        /// <summary>
        /// Prints Data entries as "key: value" lines, then e.ToString(), then recurses into
        /// InnerException, so each nested level gets its own Data block. A null exception gives an
        /// empty string.
        /// </summary>
        public static string ExceptionToString(Exception? e)
        {
            string str = string.Empty;
            if (e is null)
                return str;
            if(e.Data?.Count > 0)
            {
                foreach(DictionaryEntry d in e.Data)
                    str += $"{d.Key}: {d.Value}\n";
            }
            str += e.ToString();
            if(e.InnerException is not null)
                str += "\nInnerException:\n" + ExceptionToString(e.InnerException);
            return str;
        }

        public static string ToErrorString(Exception? e, params string?[] errors)
        {
            string str = ErrorInfo;
            if (e is not null && errors is not null)
            {
                for (int i = 0; i < errors.Length; i++)
                    e.Data[$"Error[{i}]"] = errors[i];
            }
            str += ExceptionToString(e);
            return str;
        }

        /// <summary>
        /// Appends "_" and the local time as yyyy-MM-dd_HH-mm. A null name yields a result that
        /// starts with the underscore, and calls within the same minute produce the same name.
        /// </summary>
        public static string TimedName(string? name) => (name ?? string.Empty) + "_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm");

        public static void Log(bool append, string? fileName, params string?[] errors)
        {
            using var el = new ErrorLogger(fileName, false, append);
            // A null errors array leaves only the environment summary.
            string str = ErrorInfo + "\n";
            if (errors != null)
                str += string.Join("\n",errors);
            el.Log(str);
        }

        public static void Log(bool append, string? fileName, Exception? e, params string?[] errors)
        {
            using var el = new ErrorLogger(fileName, false, append);
            el.Log(e,errors);
        }

        public static void Log(string? fileName, params string?[] errors) => Log(false, fileName, errors);
        public static void Log(string? fileName, Exception? e) => Log(false, fileName, e, Array.Empty<string>());
        public static void Log(string? fileName, Exception? e, params string?[] errors) => Log(false, fileName, e, errors);
        
        /// <summary>
        /// Passes useTime as true, so the file name carries a minute stamp. append keeps its
        /// default of false.
        /// </summary>
        public static void LogWithTime(string? fileName, Exception? e, params string?[] errors) 
        {
            using var el = new ErrorLogger(fileName, true);
            el.Log(e, errors);
        }

        public static void LogWithTime(string? fileName, params string?[] errors)
        {
            using var el = new ErrorLogger(fileName, true);
            string str = "\n" + ErrorInfo;
            if (errors != null)
                str += "\n" + string.Join("\n",errors);
            el.Log(str);
        }

        public void Flush() => m_logger!.FLush();

        /// <summary>
        /// For example, "crash.txt" becomes LogPath\crash.txt, "Error" becomes LogPath\Error.log,
        /// and with useTime "Error" becomes LogPath\Error_&lt;stamp&gt;.log. When LogPath is empty,
        /// Path.Combine returns the bare file name.
        /// </summary>
        private string MakePath(string? fileName, bool useTime)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            if(string.IsNullOrEmpty(ext)) ext = ".log";
            if (!useTime)
                return Path.Combine(LogPath, name + ext);
            return Path.Combine(LogPath, TimedName(name) + ext);
        }

        /// <summary>
        /// Can be called more than once: the second call finds m_logger null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (m_logger is not null)
            {
                m_logger.Dispose();
                m_logger = null;
            }
        }

        /// <summary>
        /// Empty when no configuration is set.
        /// </summary>
        private static string LogPath => SuiteProps.Configuration?.ErrorLogPath ?? string.Empty;

        public static string ErrorInfo
        {
            get
            {
                // Holding the lock keeps this read from interleaving with the background task that
                // fills the hardware strings.
                lock (m_lock)
                {
                    string str = WindowsVersion + ", " + m_systemModel + ", " + m_processor + ", " + m_memory + "\n";
                    // Without a configuration, only the first line (Windows and hardware) is
                    // returned. The program and version, command line and device lines are
                    // omitted.
                    if (SuiteProps.Configuration is null)
                        return str;
                    str += SuiteProps.Configuration.ProgramName + ": " + SuiteProps.Configuration.VersionTextFull + "\n";
                    if (!string.IsNullOrEmpty(Environment.CommandLine))
                        str += Environment.CommandLine + "\n";

                    var hardwareManager = SuiteProps.Resolve<Interfaces.Hardware.IHardwareManager>();
                    if (hardwareManager?.AvailableDevices is not null)
                    {
                        var available = string.Empty;
                        foreach (var h in hardwareManager.AvailableDevices)
                        {
                            // Skips simulated devices but keeps entries whose Device is null. The
                            // "Hardware:" line is added only if at least one name remains.
                            if (h.Device?.IsSimulated == true) continue;
                            if (!string.IsNullOrEmpty(available)) available += ", ";
                            available += h.Name;
                        }
                        if (!string.IsNullOrEmpty(available))
                            str += "Hardware: " + available + "\n";
                    }

                    return str;
                }
            }
        }

        /// <summary>
        /// Builds "ProductName DisplayVersion CurrentBuild.UBR" from the registry, leaving out any
        /// part whose value is missing or not a string. Returns empty if the key cannot be opened.
        /// </summary>
        public static string WindowsVersion
        {
            get
            {
                string ret = string.Empty;
                var winver = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion");
                if (winver is null)
                    return ret;
                var str = winver.GetValue("ProductName") as string;
                if (str is not null) ret += str;
                str = winver.GetValue("DisplayVersion") as string;
                if (str is not null) ret += " " + str;
                str = winver.GetValue("CurrentBuild") as string;
                if (str is not null)
                {
                    ret += " " + str;
                    // UBR defaults to -1 when absent. It is appended only when CurrentBuild exists
                    // and UBR is a positive int.
                    object rtn = winver.GetValue("UBR", -1);
                    if(rtn is int)
                    {
                        var ubr = (int)rtn;
                        if (ubr > 0)
                            ret += string.Format(".{0}", ubr);
                    }
                }
                return ret;
            }
        }
    }
}
