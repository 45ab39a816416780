using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// Used by <see cref="IPBroadcaster"/> - used to hold information about a server through it's <see cref="IP"/> and <see cref="Name"/>
    /// </summary>
    public class IPBroadcasterAddress
    {
        public string IP;
        public string Name;
    }

    /// <summary>
    /// Used to send/receive broadcasts between the same key
    /// </summary>
    public class IPBroadcaster : PropertyChangeHelper
    {
        /// <summary>
        /// Both ends must use the same key; queries and responses are plain ASCII strings prefixed
        /// with it.
        /// </summary>
        string m_key;
        int m_port;

        UdpClient m_udpClient;

        Thread m_thread;

        bool m_isServer;

        public IPBroadcaster(string key)
        {
            m_key = key;
        }

        /// <summary>
        /// Return if the server is listening for queries (<see cref="StartServer(int)"/>)
        /// </summary>
        public bool IsServerStarted => m_isServer && m_thread != null;

        /// <summary>
        /// Return if it's waiting for responses with a <see cref="Send(int, int)"/>
        /// </summary>
        public bool IsWaiting => !m_isServer && m_thread != null;

        /// <summary>
        /// <see cref="IPAddress.Any"/>
        /// </summary>
        /// <param name="port"></param>
        public void StartServer(int port)
        {
            // One instance runs either a server or one pending query at a time; Stop must be
            // called before reusing it.
            if (m_udpClient != null || m_thread != null)
                throw new Exception("Already running");

            m_isServer = true;
            m_port = port;
            m_thread = new Thread(ListeningProcess);
            m_thread.Start(new Action<string, IPEndPoint>(OnServerData));
            OnPropertyChanged(nameof(IsServerStarted));
        }

        /// <summary>
        /// UdpClient that broadcasts towards <see cref="IPAddress.Broadcast"/> with <see cref="m_key"/> + "_Query" and waits for <see cref="m_key"/> + "_Response" before listing the IP
        /// <para>When that timespan ends <see cref="Stop"/>s, and the list of responses will be returned</para>
        /// </summary>
        /// <param name="port"></param>
        /// <returns>null when exception occurs, else a list of <see cref="IPBroadcasterAddress"/></returns>
        public List<IPBroadcasterAddress> Send(int port, int timeout = 5000)
        {
            List<IPBroadcasterAddress> result = null;
            // Runs the async query on a thread pool thread and blocks the caller until the timeout
            // ends, so the wait does not depend on the caller's synchronization context.
            Task.Factory.StartNew(() =>
            {
                result = SendAsync(port, timeout).Result;
            }).Wait();
            return result;
        }

        /// <summary>
        /// UdpClient that broadcasts towards <see cref="IPAddress.Broadcast"/> with <see cref="m_key"/> + "_Query" and waits for <see cref="m_key"/> + "_Response," before listing the IP
        /// <para>When that timespan ends <see cref="Stop"/>s, and the list of responses will be returned</para>
        /// </summary>
        /// <param name="port"></param>
        /// <returns>null when exception occurs, else a list of <see cref="IPBroadcasterAddress"/></returns>
        public async Task<List<IPBroadcasterAddress>> SendAsync(int port, int timeout = 5000)
        {
            if (m_udpClient != null || m_thread != null)
                throw new Exception("Already running");

            m_port = port;

            List<IPBroadcasterAddress> addresses = null;
            try
            {
                // The client binds to the same port it broadcasts to, so a server running on the
                // same machine and port cannot coexist with a query.
                m_udpClient = new UdpClient(port, AddressFamily.InterNetwork) { EnableBroadcast = true };

                var ep = new IPEndPoint(IPAddress.Broadcast, port);

                StartClient((response, ip) =>
                {
                    var fullResponse = m_key + "_Response";
                    if (!response.StartsWith(fullResponse))
                        return;
                    // Drops the key, "_Response" and the following comma, leaving the host name;
                    // for key "VRA", "VRA_Response,PC1" yields "PC1".
                    response = response.Remove(0, fullResponse.Length + 1);
                    response = response.Trim();

                    // The list is created only on the first response, so no answer within the
                    // timeout returns null, as does any exception.
                    if (addresses == null)
                        addresses = new List<IPBroadcasterAddress>();
                    addresses.Add(new IPBroadcasterAddress { IP = ip.Address.ToString(), Name = response });
                });
                OnPropertyChanged(nameof(IsWaiting));

                var sendBytes = Encoding.ASCII.GetBytes(m_key + "_Query");
                m_udpClient.Send(sendBytes, sendBytes.Length, ep);
                // Replies are gathered for the whole timeout; there is no early return after the
                // first one.
                await Task.Delay(timeout);
                Stop();
            }
            catch (Exception)
            { Stop(); }
            return addresses;
        }

        void StartClient(Action<string, IPEndPoint> onData)
        {
            if (m_thread != null)
                throw new Exception("Already running");

            m_isServer = false;
            m_thread = new Thread(ListeningProcess);
            m_thread.Start(onData);
        }

        void OnServerData(string data, IPEndPoint endPoint)
        {
            if (data == m_key + "_Query")
            {
                // Replies directly to the sender's endpoint with the host name of this machine
                // after a comma.
                var message = m_key + "_Response," + Dns.GetHostName();
                var sendBytes = Encoding.ASCII.GetBytes(message);
                m_udpClient.Send(sendBytes, sendBytes.Length, endPoint);
            }
        }

        public void Stop()
        {
            // Closing the socket first makes a blocking Receive throw, letting the listening
            // thread end before the join; if it doesn't finish within 500 ms, it is aborted.
            if (m_udpClient != null)
                m_udpClient.Close();
            if (m_thread != null)
            {
                if (m_thread.IsAlive && !m_thread.Join(500))
                    m_thread.Abort();
                m_thread = null;
            }
            if (m_udpClient != null)
            {
                m_udpClient.Dispose();
                m_udpClient = null;
            }
            m_isServer = false;
            OnPropertyChanged(nameof(IsServerStarted));
            OnPropertyChanged(nameof(IsWaiting));
        }

        void ListeningProcess(object state)
        {
            Action<string, IPEndPoint> onResponse = state as Action<string, IPEndPoint>;
            try
            {
                if (m_udpClient == null)
                    m_udpClient = new UdpClient(m_port);

                var ep = new IPEndPoint(IPAddress.Any, m_port);

                while (m_udpClient != null)
                {
                    // Receive blocks until a datagram arrives; every error, including the socket
                    // being closed by Stop, silently ends the thread.
                    var data = m_udpClient.Receive(ref ep);
                    if (data == null || data.Length == 0)
                        return;
                    var message = Encoding.ASCII.GetString(data, 0, data.Length);

                    onResponse?.Invoke(message, ep);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
