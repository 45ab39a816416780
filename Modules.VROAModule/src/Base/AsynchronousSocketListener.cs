/*
 * Runs a TCP server on port 11000 on all IPv4 interfaces, with its accept loop on a dedicated
 * thread that keeps one accept pending at a time and waits on a shared static ManualResetEvent
 * before issuing the next. Each accepted socket joins a locked list and is read asynchronously
 * into a StringBuilder until the text contains "<EOF>". The text before the marker is then split
 * on commas into a method name and parameters, and "StudioVideoSync" calls are parsed as JSON. The
 * whole received text is echoed back, and the socket is shut down once that send completes. A
 * 15-second dispatcher timer prunes dead sockets, and ClientCount and Connected change
 * notifications are raised whenever the list changes.
 */
using System;
using System.Collections;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Common.Data.Helpers;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.VROA;
using Modules.VROAModule.Base.Remote;
using Newtonsoft.Json;

namespace Modules.VROAModule.Base
{
    // State object for reading client data asynchronously  
    public class StateObject
    {
        // Client  socket.  
        public Socket workSocket;
        // Size of receive buffer.  
        public const int BufferSize = 1024;
        // Receive buffer.  
        public byte[] buffer = new byte[BufferSize];
        // Received data string.  
        public StringBuilder sb = new StringBuilder();
    }
    public class AsynchronousSocketListener : PropertyChangeHelper
    {
        public AsynchronousSocketListener()
        {
            // The timer is bound to Application.Current.Dispatcher, so a WPF Application must
            // exist when this is constructed, and ticks run on the UI thread at idle priority.
            m_connectionCheckTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(15), DispatcherPriority.ApplicationIdle, OnConnectionCheckTimer, Application.Current.Dispatcher);
            m_connectionCheckTimer.Start();
        }
        public void Start()
        {
            // The flag is set before the thread starts so the loop condition already holds on its
            // first check.
            m_isStarted = true;

            // Start listening for connections.  
            m_socketThread = new Thread(ListeningProcess);
            m_socketThread.Start();
        }
        public void ListeningProcess(object state)
        {
            var localEndPoint = new IPEndPoint(IPAddress.Any, 11000);

            // Create a TCP/IP socket.  
            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Bind the socket to the local endpoint and listen for incoming connections.  
            try
            {
                m_socket.Bind(localEndPoint);
                // Up to 100 connections may wait in the backlog while the loop is blocked between
                // accepts.
                m_socket.Listen(100);

                // Each pass resets the event and issues one BeginAccept, then blocks until
                // OnAcceptConnection or Stop sets the event, so the loop re-checks m_isStarted
                // only between connections.
                while (m_isStarted)
                {
                    // Set the event to nonsignaled state.  
                    m_doneEvent.Reset();

                    m_socket.BeginAccept(OnAcceptConnection, m_socket);
                    // Wait until a connection is made before continuing.  
                    m_doneEvent.WaitOne();
                }

            }
            catch (Exception)
            {

            }
        }

        public void OnAcceptConnection(IAsyncResult ar)
        {
            Socket handler;
            try
            {
                // The lock is needed because this callback runs on a thread-pool thread while the
                // timer, SendData and ClientCount use the same list.
                lock (m_workerSocketList)
                {
                    // Get the socket that handles the client request.
                    handler = ((Socket)ar.AsyncState).EndAccept(ar);
                    // The Contains check keeps a socket from being listed twice.
                    if (!m_workerSocketList.Contains(handler))
                    {
                        m_workerSocketList.Add(handler);
                        UpdateClientCount();
                    }
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException || ex is SocketException)
            {
                // Signal the main thread to continue.  
                m_doneEvent.Set();
                // Closing the listener in StopListening makes EndAccept throw here, and setting
                // the event releases the loop so it can see m_isStarted is false and exit.
                return;
            }


            // Create the state object.  
            StateObject state = new StateObject
            {
                workSocket = handler
            };
            try
            {
                // Starts the receive chain with up to 1024 bytes, and OnSocketRead keeps passing
                // the same StateObject back until the marker arrives.
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, OnSocketRead, state);
            }
            catch (SocketException)
            {
            }

            // Signal the main thread to continue.  
            m_doneEvent.Set();
        }

        /// <summary>
        /// A zero-byte read, meaning the peer closed, ends the chain without removing the socket,
        /// and the timer prunes it later. Bytes are decoded as ASCII, so non-ASCII bytes do not
        /// survive.
        /// </summary>
        public void OnSocketRead(IAsyncResult ar)
        {
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;
            try
            {
                string content = string.Empty;
                // Read data from the client socket.
                int bytesRead = handler.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // There  might be more data, so store the data received so far.  
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    // Check for end-of-file tag. If it is not there, read 
                    // more data.  
                    content = state.sb.ToString();
                    if (content.IndexOf("<EOF>") > -1)
                    {
                        // All the data has been read from the 
                        // client.  
                        var index = content.IndexOf("<EOF>", StringComparison.Ordinal);
                        // Requiring index > 0 means a message that starts with "<EOF>" is not
                        // dispatched but is still echoed.
                        if (index > 0)
                        {
                            // For example, "StudioVideoSync,[{...}]<EOF>" gives the name
                            // "StudioVideoSync" with the JSON pieces as parameters.
                            var (methodName, parameters) = SplitData(content.Substring(0, index));
                            if (methodName == "StudioVideoSync" && parameters != null)
                            {
                                StudioVideoSync(parameters);
                            }
                        }

                        // Echoes the full buffer, including "<EOF>" and anything after it.
                        // OnSocketSend then closes the socket, which stays listed until the timer
                        // removes it.
                        Send(handler, content);
                    }
                    else
                    {
                        // Not all data received. Get more.  
                        handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, SocketFlags.None, OnSocketRead, state);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
                System.Diagnostics.Debugger.Log(0, "1", "\nOnDataReceived: Socket has been closed\n");
            }
            catch (SocketException exc)
            {
                // Only a connection reset removes the socket at once; other socket errors leave it
                // to the timer.
                if (exc.ErrorCode == (int)SocketError.ConnectionReset)
                {
                    lock (m_workerSocketList)
                    {
                        if (m_workerSocketList.Contains(handler))
                        {
                            m_workerSocketList.Remove(handler);
                            UpdateClientCount();
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// SplitData cut the JSON at every comma, so joining with "," rebuilds it: "[{"a":1}" and
        /// "{"b":2}]" become "[{"a":1},{"b":2}]". Empty segments were dropped, so consecutive
        /// commas come back as one.
        /// </summary>
        private void StudioVideoSync(string[] parameters)
        {
            var setting = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            };
            setting.Converters.Add(new UriConverter());

            JsonConvert.DeserializeObject<ObservableCollection<RewardVideoDTO>>(string.Join(",", parameters), setting);
        }

        /// <summary>
        /// Parameters stay null when the text holds only a name, which is why the caller checks
        /// them before dispatching.
        /// </summary>
        private static (string methodName, string[] parameters) SplitData(object dataReceived)
        {
            string[] parameters = null;
            char[] delimiters = { ',' };
            var data = dataReceived.ToString().Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            if (data.Length > 1)
            {
                parameters = data.Skip(1).ToArray();
            }

            return (data[0], parameters);
        }


        /// <summary>
        /// The socket is passed as the async state so OnSocketSend can finish the send and close
        /// it.
        /// </summary>
        private static void Send(Socket handler, string data)
        {
            // Convert the string data to byte data using ASCII encoding.  
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.  
            handler.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, OnSocketSend, handler);
        }

        private static void OnSocketSend(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                handler.EndSend(ar);

                // Each connection gets exactly one reply. The socket is shut down and closed here,
                // and any exception is swallowed.
                handler.Shutdown(SocketShutdown.Both);
                handler.Close();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The event is static, so it is shared by every listener instance.
        /// </summary>
        public static ManualResetEvent m_doneEvent = new ManualResetEvent(false);

        /// <summary>
        /// Holds the accepted client sockets. All access locks on the list itself, and elements are
        /// cast back to Socket when enumerated.
        /// </summary>
        private readonly ArrayList m_workerSocketList = new ArrayList();

        /// <summary>
        /// Stops the listening.
        /// </summary>
        public void Stop()
        {
            // The order matters: clear the flag, close the sockets so the pending accept fails,
            // release WaitOne, then join. Start must have run first, because m_socketThread is
            // only assigned there.
            m_isStarted = false;
            StopListening();
            m_doneEvent.Set();
            if (!m_socketThread.Join(500))
            {
                m_socketThread.Abort();
            }
        }

        /// <summary>
        /// Sockets are closed but not removed from the list, so ClientCount stays unchanged until
        /// the timer finds them disconnected.
        /// </summary>
        public void StopListening()
        {
            if (m_socket != null)
            {
                if (m_socket.Connected)
                {
                    m_socket.Disconnect(true);
                }
                m_socket.Close();
            }

            lock (m_workerSocketList)
            {
                foreach (Socket workerSocket in m_workerSocketList)
                {
                    if (workerSocket != null)
                    {
                        workerSocket.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Sends synchronously to each connected client while holding the lock. The first
        /// SocketException ends the broadcast for the remaining sockets and is shown in a message
        /// box.
        /// </summary>
        public void SendData(object data)
        {
            try
            {
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(data.ToString());
                lock (m_workerSocketList)
                {
                    foreach (Socket workerSocket in m_workerSocketList)
                    {
                        if (workerSocket.Connected)
                        {
                            workerSocket.Send(bytes);
                        }
                    }
                }
            }

            catch (SocketException se)
            {
                MessageBox.Show(se.Message);
            }
        }
        /// <summary>
        /// Both properties are raised because Connected is derived from ClientCount.
        /// </summary>
        void UpdateClientCount()
        {
            OnPropertyChanged("ClientCount");
            OnPropertyChanged("Connected");
        }
        public int ClientCount
        {
            get
            {

                lock (m_workerSocketList)
                {
                    return m_workerSocketList.Count;
                }
            }
        }
        public bool Connected
        {
            get { return ClientCount > 0; }
        }

        private readonly DispatcherTimer m_connectionCheckTimer;
        /// <summary>
        /// The timer is stopped while scanning so ticks cannot overlap. ToArray takes a snapshot so
        /// sockets can be removed while iterating.
        /// </summary>
        private void OnConnectionCheckTimer(object sender, EventArgs e)
        {
            if (sender is DispatcherTimer)
            {
                m_connectionCheckTimer.Stop();
                lock (m_workerSocketList)
                {
                    foreach (Socket socket in m_workerSocketList.ToArray())
                    {
                        if (!socket.IsConnected() && m_workerSocketList.Contains(socket))
                        {

                            m_workerSocketList.Remove(socket);
                            UpdateClientCount();
                        }
                    }
                }
                m_connectionCheckTimer.Start();
            }
        }

        private Thread m_socketThread;
        private Socket m_socket;
        private bool m_isStarted;
    }

    static class SocketExtensions
    {
        /// <summary>
        /// Poll with a 1-microsecond wait reports readable when the peer has closed. Readable with
        /// zero bytes available therefore means disconnected, and closed or faulting sockets also
        /// count as disconnected.
        /// </summary>
        public static bool IsConnected(this Socket socket)
        {
            try
            {
                return !(socket.Poll(1, SelectMode.SelectRead) && socket.Available == 0);
            }
            catch (SocketException) { return false; }
            catch (ObjectDisposedException) { return false; }
        }
    }
}
