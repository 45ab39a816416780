using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// Helper to parse command line and to act accordingly.
    /// It parses command line using / and -.
    /// Example:
    /// 
    /// seldavexOffice -help
    /// seldavexOffice /help
    /// seldavexOffice /a
    /// seldavexOffice /a=file.dat
    /// seldavexOffice /a file.dat
    /// 
    /// Example:
    /// Sample code:
    /// CommandLineHelper cmdLine = new CommandLineHelper();
    /// 
    /// cmdLine.Parse(delegate (string arg, string value) {
    /// switch (arg.ToLower()) {
    /// case "?":
    ///   Do something...
    ///   break;
    /// 
    /// case "h":
    /// case "help":
    ///   Do something...
    ///   break;
    /// 
    /// case "prompt":
    ///   Do something...
    ///   break;
    ///               
    /// case "version":
    ///   Do something...
    ///   break;
    ///               
    /// case "-minimal":
    ///   Do something...
    ///   break;
    /// 
    /// case "-verysilent":
    ///   Do something...
    ///   break;
    /// }
    /// 
    /// -----
    /// 
    /// SeldavexOffice /prompt - Write the help into the console window instead of a message box
    /// SeldavexOffice /h      - Help
    /// SeldavexOffice /?      - Help
    /// </summary>
    public class CommandLineHelper
    {
        private static readonly char[] DefaultSeparators = { '/', '-' };
        private static readonly char[] DefaultParamSeparators = { '=', ':' };

        [DllImport("shell32.dll", SetLastError = true)] static extern IntPtr CommandLineToArgvW([MarshalAs(UnmanagedType.LPWStr)] string lpCmdLine, out int pNumArgs);

        /// <summary>
        /// Get the characters used as command line argument separators.
        /// Default: ('/', '-')
        /// </summary>
        public char[] Separators { get; set; } = DefaultSeparators;

        /// <summary>
        /// Get the characters used to separate argument value.
        /// Default: ('=', ':')
        /// </summary>
        public char[] ParamSeparators { get; set; } = DefaultParamSeparators;

        /// <summary>
        /// Default CommandLineHelper constructor. 
        /// </summary>
        public CommandLineHelper()
        {
            // Environment.GetCommandLineArgs puts the executable path first. Parse skips it unless
            // it starts with '/' or '-'.
            Args = Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Constructor using a command line string.
        /// </summary>
        /// <param name="args">Command line string.</param>
        /// <param name="merge">Indicate if the specified command line argument should be merged to the current process command line string.</param>
        public CommandLineHelper(string args, bool merge = false) : this(ParseString(args), merge)
        {
        }

        /// <summary>
        /// Constructor which takes an array of arguments as parameter. 
        /// </summary>
        /// <param name="args">Array of arguments as provide in Windows Main procedure.</param>
        /// <param name="merge">Indicate if the specified command line argument should be merged to the current process command line string.</param>
        public CommandLineHelper(string[] args, bool merge = false)
        {
            // Merging appends the given arguments after the process arguments, and the process
            // arguments still begin with the executable path.
            if (args != null && merge)
            {
                Args = Environment.GetCommandLineArgs().Concat(args).ToArray();
            }
            else
            {
                Args = args ?? Environment.GetCommandLineArgs();
            }
        }

        /// <summary>
        /// Get the list of arguments.
        /// </summary>
        public string[] Args { get; }

        /// <summary>
        /// Parse command line, call the onArgument callback for each argument encountered. (ValueArgument signature: onArgument(string argName, string argValue)).
        /// </summary>
        /// <param name="onArgument">Callback function to call back for each command line argument encountered.</param>
        /// <returns>If the callback return true it continue parsing otherwise it stop here.</returns>
        public Int32? Parse(Func<string, string, Int32?> onArgument) => Parse(Args, onArgument);

        /// <summary>
        /// Parse the specified string as the command line and call the onArgument callback for each argument encountered. (ValueArgument signature: onArgument(string argName, string argValue))
        /// </summary>
        /// <param name="command">Command line to parse.</param>
        /// <param name="onArgument">Callback function to call back for each command line argument encountered.</param>
        /// <returns>If the callback return true it continue parsing otherwise it stop here.</returns>
        public Int32? Parse(string command, Func<string, string, Int32?> onArgument)
        {
            // A separator starts a new piece at the start of the command, after white space, or
            // where the text up to the next separator names a value ("name=value"); any other
            // separator belongs to the value before it, so "/a=my-file.dat" keeps its whole value.
            var separators = string.Concat(Separators.Select(c => $"\\u{(int)c:x4}"));
            var paramSeparators = string.Concat(ParamSeparators.Select(c => $"\\u{(int)c:x4}"));
            var args = Regex.Split(command, $"(?<=^|\\s)[{separators}]|[{separators}](?=[^{separators}]*[{paramSeparators}])")
                .Where(piece => piece.Length > 0).ToArray();
            for (var i = 0; i < args.Length; ++i)
            {
                // Each piece gets the first separator put back in front, so the array overload
                // below sees every piece as a switch. For example "/a=1 -b" splits into "a=1 " and
                // "b", which become "/a=1" and "/b".
                args[i] = Separators[0] + args[i].Trim();
            }
            return Parse(args, onArgument);
        }

        /// <summary>
        /// Parse specified array of argument.
        /// </summary>
        /// <param name="args">An array of command line argument.</param>
        /// <param name="onArgument">Callback function to call back for each command line argument encountered.</param>
        public Int32? Parse(string[] args, Func<string, string, Int32?> onArgument)
        {
            for (var i = 0; i < args.Length; ++i)
            {
                // Only entries that begin with a separator are reported; bare values such as
                // "file.dat" in "/a file.dat" are skipped, not passed as the value of the switch
                // before them.
                if (args[i].IndexOfAny(Separators) == 0)
                {
                    var arg = args[i].Substring(1).Trim();
                    string value = null;
                    // Only the first '=' or ':' splits, so "/a=x:y" gives name "a" and value
                    // "x:y". With no separator the value stays null.
                    var ipos = arg.IndexOfAny(ParamSeparators);
                    if (ipos != -1)
                    {
                        value = arg.Substring(ipos + 1);
                        arg = arg.Substring(0, ipos);
                    }

                    var retn = onArgument(arg, value);
                    // A null return from the callback means keep going. Any non-null return stops
                    // parsing at once and is passed back to the caller.
                    if (retn.HasValue)
                    {
                        return retn;// continue parsing until callback ask to stop
                    }
                }
            }
            // Returns null when the callback never asked to stop, including for an empty argument
            // list.
            return default;
        }

        /// <summary>
        /// Get the argument value associated to the specified key (Shortcut to GetVar(string name) method).
        /// </summary>
        /// <param name="key">Key of the value.</param>
        /// <returns>Value if the argument was found or null otherwise</returns>
        /// <seealso cref="CommandLineHelper.GetVar(string name)"/>
        public string this[string key] => GetVar(key);

        /// <summary>
        /// Get the argument value associated to the specified key.
        /// </summary>
        /// <param name="name">Key of the value.</param>
        /// <returns>Value if the argument was found or null otherwise</returns>
        public string GetVar(string name) => GetVar(Args, name);

        /// <summary>
        /// Same as GetVar but use the specified args instead of the environment command line arguments.
        /// </summary>
        /// <param name="args">Array to search for variables instead of the environment command line arguments.</param>
        /// <param name="name">Key of the value to retrieve.</param>
        /// <returns>Value if the argument was found or null otherwise</returns>
        public string GetVar(string[] args, string name)
        {
            // find the argument having the specified name as argument name ("/name=", "-name=")
            var item = args.FirstOrDefault(x => x.IndexOfAny(Separators) == 0 && ParamSeparators.FirstOrDefault(p => x.IndexOf(name + p, 1, StringComparison.OrdinalIgnoreCase) >= 0) != 0);
            // The value is taken as everything after the first name.Length + 2 characters, which
            // assumes the match starts right after a single leading separator.
            if (item != null)
            {
                return item.Substring(name.Length + 2);// remove separator + name + separator
            }

            // find the argument having the specified name as next entry ("/name", "name")
            for (var i = 0; i < args.Length; i++)
            {
                // The second form compares the entry, with or without one leading separator, to
                // the name, so "name value" and "/name value" both match. The following entry is
                // returned as the value, or null when the name is the last entry.
                if (name.Equals(args[i], StringComparison.OrdinalIgnoreCase) || (args[i].IndexOfAny(Separators) == 0 && name.Equals(args[i].Substring(1), StringComparison.OrdinalIgnoreCase)))
                {
                    return i + 1 < args.Length ? args[i + 1] : null;
                }
            }

            return null; // not found
        }

        /// <summary>
        /// Parse a command line string in MS-DOS way into an array of command line arguments (enclosed " are process as one argument including spaces).
        /// Base on Win32 API CommandLineToArgvW function.
        /// </summary>
        /// <param name="commandLine">A MS-DOS like command line string</param>
        /// <returns>An array of command line arguments</returns>
        public static string[] ParseString(string commandLine)
        {
            if (string.IsNullOrEmpty(commandLine))
            {
                // Null or empty input gives null, which the string constructor treats as "use the
                // process arguments".
                return null;
            }

            var ptr = IntPtr.Zero;

            try
            {
                ptr = CommandLineToArgvW(commandLine, out Int32 argc);
                // A null pointer or a zero count means the shell could not split the string;
                // callers get null instead of an empty array.
                if (ptr == IntPtr.Zero || argc == 0)
                {
                    return null;
                }

                var argv = new string[argc];
                for (var i = 0; i < argv.Length; i++)
                {
                    // The result is an array of pointers to UTF-16 strings, so entry i sits at
                    // byte offset i * IntPtr.Size.
                    var p = Marshal.ReadIntPtr(ptr, i * IntPtr.Size);
                    argv[i] = Marshal.PtrToStringUni(p);
                }

                return argv;
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (ptr != IntPtr.Zero)
                {
                    // The block from CommandLineToArgvW is one allocation, so freeing the base
                    // pointer releases both the pointer array and the strings.
                    Marshal.FreeHGlobal(ptr);
                }
            }
        }
    }// CommandLineHelper class
}
