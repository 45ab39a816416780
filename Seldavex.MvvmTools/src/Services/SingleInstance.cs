/*
 * Lets only one copy of a WPF application run, using a named system mutex, and passes command-line
 * arguments from later copies to the first copy over a named pipe with the same identifier. The
 * constructor tries to take the mutex. The first instance calls
 * ListenForArgumentsFromSuccessiveInstances, which starts a background loop that accepts pipe
 * clients, reads one argument per line, raises ArgumentsReceived and brings the main window
 * forward. Later instances call PassArgumentsToFirstInstance. Dispose sets the shared closing flag
 * and connects a short-lived client to wake the blocked listener so its loop can end.
 */
namespace Seldavex.MvvmTools.Services
{
    using System;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;

    /// <inheritdoc />
    public class SingleInstance : Interfaces.ISingleAplicationArgumentProvider, IDisposable
    {
        #region Fields

        /// <summary>
        /// True only when this process created the mutex and holds its initial ownership; it stays
        /// false if creating the mutex throws.
        /// </summary>
        private readonly bool m_ownMutex;
        private Mutex m_mutex;
        private readonly string m_identifier;
        private bool m_closing;
        private NamedPipeServerStream m_server;

        #endregion

        #region Events

        /// <inheritdoc />
        public event Action<string[]> ArgumentsReceived = a =>
        {
        };

        #endregion

        #region Constructors

        /// <inheritdoc />
        public SingleInstance(string id)
        {
            // Gives the mutex a name in the global kernel namespace, so "MyApp" becomes
            // "Global\MyApp"; the same string also names the pipe.
            this.m_identifier = id.StartsWith("Global\\") ? id : "Global\\" + id;

            // create the mutex and see if we are first instance
            try
            {
                // The out value reports whether this call created the mutex and so owns it.
                this.m_mutex = new Mutex(true, this.m_identifier, out this.m_ownMutex);
            }
            catch
            {
                // Any failure to create or open the mutex means this instance is treated as not
                // the first.
                this.m_ownMutex = false;
            }
        }

        #endregion

        #region Public members

        /// <inheritdoc />
        public bool IsFirstInstance => this.m_ownMutex;

        /// <inheritdoc />
        public void Dispose()
        {
            // Must be set before the wake-up connection below, so that the listener sees it once
            // WaitForConnection returns.
            this.m_closing = true;

            // Clean up the mutex 
            if (this.m_mutex != null)
            {
                this.m_mutex.Dispose();
                this.m_mutex = null;
            }

            // Clean up the pipe
            if (this.m_server != null)
            {
                // A brief connection releases the listener blocked in WaitForConnection; Connect
                // gives up after 50 ms.
                using (var client = new NamedPipeClientStream(this.m_identifier))
                {
                    client.Connect(50);
                }

                this.m_server = null;
            }
        }

        /// <inheritdoc />
        public void PassArgumentsToFirstInstance(string[] args)
        {
            try
            {
                using var client = new NamedPipeClientStream(this.m_identifier);
                using var writer = new StreamWriter(client, Encoding.UTF8);
                // Waits up to 1000 ms; a timeout throws and the catch below ignores it.
                client.Connect(1000);

                // Null entries are skipped and each argument is written as one line, so an
                // argument that contains a line break arrives as several.
                foreach (var argument in args.Where(argument => argument != null))
                {
                    writer.WriteLine(argument);
                }
            }
            catch
            {
                // Couldn't connect to first instance but just continue
            }
        }

        /// <inheritdoc />
        public void ListenForArgumentsFromSuccessiveInstances()
        {
            Task.Factory.StartNew(() =>
            {
                // This single server stream is reused for each new connection and is disposed when
                // the task ends.
                using var server = new NamedPipeServerStream(this.m_identifier);
                using var reader = new StreamReader(server, Encoding.UTF8);
                // Publishing the stream lets Dispose know that a listener exists and needs waking.
                this.m_server = server;

                while (!this.m_closing)
                {
                    try
                    {
                        // Wait for connection
                        server.WaitForConnection();

                        if (this.m_closing)
                        {
                            // WaitFor... triggered by disconnect pipe
                            server.Disconnect();
                            this.m_server = null;
                            return;
                        }

                        // Read in arguments 
                        var arguments = new System.Collections.Generic.List<string>();
                        // Keeps reading until the client closes its end; at end of stream ReadLine
                        // returns null, which is not added.
                        while (this.m_server.IsConnected)
                        {
                            var argument = reader.ReadLine();
                            if (argument != null)
                            {
                                arguments.Add(argument);
                            }
                        }

                        // Invoke ArgumentsReceived event
                        this.InvokeArgumentsReceived(arguments.ToArray());

                        // Disconnect from calling process
                        this.m_server.Disconnect();

                        // Bring window to foreground
                        Application.Current?.Dispatcher?.BeginInvoke((Action)this.BringWindowToTop);
                    }
                    catch
                    {
                        // Ignore errors
                        try
                        {
                            server.Disconnect();
                        }
                        catch
                        {
                            // Pipe was not connected
                        }
                    }
                }

                this.m_server = null;
            });
        }

        /// <inheritdoc />
        public void InvokeArgumentsReceived(string[] args) => this.ArgumentsReceived?.Invoke(args);

        #endregion

        #region Private methods

        /// <summary>
        /// Runs on the UI dispatcher and only acts on a visible main window.
        /// </summary>
        private void BringWindowToTop()
        {
            try
            {
                var window = Application.Current?.MainWindow;

                if (window is not null && window.IsVisible)
                {
                    window.Activate();
                    if (!window.Topmost)
                    {
                        // Setting Topmost on and then off raises the window above others without
                        // leaving it pinned on top.
                        window.Topmost = true;
                        window.Topmost = false;
                    }

                    window.Focus();
                }
            }
            catch
            {
                // Ignore errors
            }
        }

        #endregion
    }
}
