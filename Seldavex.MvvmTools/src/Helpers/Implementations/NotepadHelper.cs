/*
 * Writes text to a new temp file and opens Notepad on it without waiting, deleting the file when
 * Notepad exits. Returns true once the process has started and false if any step throws.
 */
using System.Diagnostics;
using System.IO;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Notepad helper functions
    /// </summary>
    public static class NotepadHelper
    {
        public static bool Show(string text)
        {
            try
            {
                var file = Path.GetTempFileName();

                // With null text the empty file made by GetTempFileName is opened.
                if (text != null) System.IO.File.WriteAllText(file, text);

                var p = new Process();

                p.StartInfo.FileName = "notepad";
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.Arguments = file;

                // Enable event raising when the process ends
                p.EnableRaisingEvents = true;

                // File cleanup after process close
                p.Exited += (s, e) =>
                {
                    try
                    {
                        File.Delete(file);
                    }
                    catch { }
                };

                // The Exited handler is attached before Start so that the exit is not missed.
                p.Start();

                return true;
            }
            catch
            {
            }

            return false;
        }
    }
}
