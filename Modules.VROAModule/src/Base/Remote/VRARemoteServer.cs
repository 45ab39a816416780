/*
 * Hosts the VRA remote service over net.tcp and relays master commands to connected clients.
 * StartServer builds one ServiceHost on this single instance with a duplex control endpoint and a
 * streamed file endpoint, then opens it in the background. The host's Opened, Closed and Faulted
 * events drive IsServerStarted. Clients register through Connect and leave through Disconnect, and
 * m_clients holds their callback channels under a lock on itself. The IVRARemote methods forward
 * through SendRequest, which drops clients whose calls throw, and StopServer notifies the
 * remaining clients before tearing the host down.
 */
namespace Modules.VROAModule.Base.Remote
{
    using Common.Interfaces.Enums;
    using Common.SuiteTools;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using Common.Data.VROA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.Threading.Tasks;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, UseSynchronizationContext = false)]
    public class VRARemoteServer: PropertyChangeHelper, IVRARemoteServer, IVRARemoteFileStream, IVRARemote
	{
        private static readonly Version MinClientVersion = new Version(1, 3, 1, 43);

        /*
		 * Constructor
		 */
		public VRARemoteServer()
		{
		}

        /*
		 * Service Host Stuff
		 */
		private ServiceHost m_serviceHost;
		private bool m_isStarted = false;
        private readonly Dictionary<Guid, IVRARemoteClient> m_clients = new Dictionary<Guid, IVRARemoteClient>();
        /// <summary>
        /// Used for opening and closing both the host and the bindings, while m_ioTimeout bounds
        /// each send.
        /// </summary>
        private TimeSpan m_initTimeout = TimeSpan.FromSeconds(10);
        private TimeSpan m_ioTimeout = TimeSpan.FromSeconds(10);
        public void StartServer(int port, string hostName)
		{
			// Check if already started
			if (m_serviceHost != null)
			{
                // Only StopServer or a failed start sets m_serviceHost back to null, so a host
                // that closed by itself still blocks a restart until StopServer runs.
                throw new Exception("Service Host already started");
            }

            try
            {
                Uri serverUri = new Uri(string.Format("net.tcp://{0}:{1}/VRARemote", hostName, port));
                // Passing this instance requires the singleton InstanceContextMode set on the
                // class.
                m_serviceHost = new ServiceHost(this)
                {
                    CloseTimeout = m_initTimeout,
                    OpenTimeout = m_initTimeout
                };

                m_serviceHost.Opened += OnConnectionOpened;
                m_serviceHost.Closed += OnConnectionClosed;
                m_serviceHost.Faulted += OnConnectionFaulted;

                ServiceDebugBehavior behavior = m_serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                if (behavior == null)
                {
                    m_serviceHost.Description.Behaviors.Add(new ServiceDebugBehavior()
                    {
                        IncludeExceptionDetailInFaults = true
                    });
                }
                else
                {
                    behavior.IncludeExceptionDetailInFaults = true;
                }

                ServiceThrottlingBehavior throttle = new ServiceThrottlingBehavior()
                {
                    MaxConcurrentInstances = 2000,
                    MaxConcurrentCalls = 2000,
                    MaxConcurrentSessions = 2000
                };
                m_serviceHost.Description.Behaviors.Add(throttle);

                // An infinite ReceiveTimeout keeps idle duplex sessions open, and SendTimeout caps
                // each callback at 10 seconds, which matters because callbacks run while m_clients
                // is locked.
                NetTcpBinding binding = new NetTcpBinding()
                {
                    OpenTimeout = m_initTimeout,
                    CloseTimeout = m_initTimeout,
                    SendTimeout = m_ioTimeout,
                    ReceiveTimeout = TimeSpan.MaxValue,
                };
                binding.Security.Mode = SecurityMode.None;

                m_serviceHost.AddServiceEndpoint(typeof(IVRARemoteServer), binding, serverUri);
                
                // File transfers get their own streamed binding so large videos are not buffered
                // whole.
                binding = new NetTcpBinding()
                {
                    TransferMode = TransferMode.Streamed,
                    OpenTimeout = m_initTimeout,
                    CloseTimeout = m_initTimeout,
                    SendTimeout = m_ioTimeout,
                    ReceiveTimeout = TimeSpan.MaxValue,
                };
                binding.Security.Mode = SecurityMode.None;

                m_serviceHost.AddServiceEndpoint(typeof(IVRARemoteFileStream), binding, new Uri(serverUri, "VRAFileStream"));

                GC.Collect();
                GC.WaitForPendingFinalizers();

                // Open runs on a task, so exceptions it raises stay with that task instead of
                // reaching the catch below; IsServerStarted turns true only when Opened fires.
                Task.Factory.StartNew(() => { m_serviceHost.Open(); });
            }
            catch (Exception e)
            {
                ErrorLogger.Log("VRARemoteServer", e);
                SuiteProps.WarningMessageBox(e.Message, null);

                // Discards a partly built host so a later StartServer call is not refused.
                if (m_serviceHost != null)
                {
                    try
                    {
                        m_serviceHost.Close();
                    }
                    catch { }

                    m_serviceHost = null;
                }
            }
        }

        public void StopServer()
		{
			if (m_serviceHost != null)
			{
				try
				{
                    lock (m_clients)
                    {
                        foreach (var client in m_clients.ToList())
                        {
                            try
                            {
                                // Failures are ignored so one unreachable client cannot stop the
                                // others from being told.
                                client.Value.ServerShutdown();
                            }
                            catch { }
                        }

                        m_clients.Clear();
                    }

                    UpdateClientCount();
                    IsServerStarted = false;
                }
                catch (Exception) { }
				finally
				{
					// Abort drops open sessions without waiting; clearing the field lets
					// StartServer run again.
					m_serviceHost.Abort();
					m_serviceHost.Close();

					m_serviceHost = null;
				}
			}
		}

        public bool IsServerStarted
        {
            get { return m_isStarted; }
            set => SetProperty(value, ref m_isStarted);
        }

        private void OnConnectionOpened(object sender, EventArgs args)
        {
            IsServerStarted = true;
        }

        private void OnConnectionClosed(object sender, EventArgs args)
        {
            // A closed host invalidates every callback channel, so all registrations are dropped.
            lock (m_clients)
            {
                m_clients.Clear();
            }

            UpdateClientCount();
            IsServerStarted = false;
        }

        private void OnConnectionFaulted(object sender, EventArgs args)
        {
            lock (m_clients)
            {
                m_clients.Clear();
            }

            UpdateClientCount();
            IsServerStarted = false;
        }

        public int ClientCount
        {
            get
            {
                if (m_clients == null)
                {
                    return 0;
                }

                lock (m_clients)
                {
                    return m_clients.Count;
                }
            }
        }

        private void UpdateClientCount()
        {
            OnPropertyChanged(nameof(ClientCount));
        }

        /*
		 * IVRARemoteServer
		 */
        public Version Connect(Guid clientGuid, Version clientVersion)
        {
            try
            {
                // The channel belongs to the calling session and is what later commands are sent
                // through.
                IVRARemoteClient client = OperationContext.Current.GetCallbackChannel<IVRARemoteClient>();
                if(clientVersion < MinClientVersion)
                {
                    throw new Exception("Obsolete VRAClient version. Please update.");
                }

                lock (m_clients)
                {
                    // A reconnect with the same Guid replaces the earlier channel instead of
                    // adding a second entry.
                    m_clients[clientGuid] = client;
                }

                UpdateClientCount();

                return SuiteProps.Configuration.Version;
            }
            catch(Exception e)
            {
                ErrorLogger.Log("VRARemoteServer", e);
                // Rethrowing sends the fault to the client, with details because
                // IncludeExceptionDetailInFaults is on.
                throw;
            }
        }

        public void Disconnect(Guid clientGuid)
        {
            lock (m_clients)
            {
                m_clients.Remove(clientGuid);
            }

            UpdateClientCount();
        }

        /*
		 * IVRARemote
		 */
        private TResult SendRequest<TResult>(Func<IVRARemoteClient, TResult> func)
        {
            // Calls clients in turn and returns the first successful result, so at most one client
            // answers a request. A client whose call throws is removed and the next is tried; with
            // no clients, or when every call fails, default(TResult) is returned. The loop walks a
            // copy of m_clients, so entries can be removed mid-iteration.
            lock (m_clients)
            {
                List<Guid> dead = null;
                foreach (var client in m_clients.ToList())
                {
                    try
                    {
                        return func(client.Value);
                    }
                    catch (Exception)
                    {
                        if (dead == null)
                        {
                            dead = new List<Guid>();
                        }

                        dead.Add(client.Key);
                    }

                    if (dead != null)
                    {
                        foreach(var key in dead)
                        {
                            m_clients.Remove(key);
                        }

                        UpdateClientCount();
                    }
                }
            }

            return default(TResult);
        }

        /// <summary>
        /// Unlike the generic overload, this one calls every client rather than stopping at the
        /// first success, removing any that throw.
        /// </summary>
        private void SendRequest(Action<IVRARemoteClient> action)
        {
            lock (m_clients)
            {
                List<Guid> dead = null;
                foreach (var client in m_clients.ToList())
                {
                    try
                    {
                        action(client.Value);
                    }
                    catch (Exception)
                    {
                        if (dead == null)
                        {
                            dead = new List<Guid>();
                        }

                        dead.Add(client.Key);
                    }

                    if (dead != null)
                    {
                        foreach (var key in dead)
                        {
                            m_clients.Remove(key);
                        }

                        UpdateClientCount();
                    }
                }
            }
        }

        public ScreenSide[] StartVRA()
        {
            // Returns null when no client answers.
            return SendRequest((client) => client.StartVRA());
        }

        public void StopVRA()
        {
            SendRequest((client) => client.StopVRA());
        }

        public void ShowReward(ScreenSide screenSide, string fileName, int rewardLength)
        {
            SendRequest((client) => client.ShowReward(screenSide, fileName, rewardLength));
        }

        public void LoadReward(string fileName)
        {
            SendRequest((client) => client.LoadReward(fileName));
        }

        public RewardVideoDTO[] GetFiles()
        {
            // Serves the reward list from VRAPlaylistManager to clients.
            return VRAPlaylistManager.LoadRewardTitles(null, true).ToArray();
        }

        public System.IO.Stream GetFile(string fileName)
        {
            // The stream is returned over the streamed VRAFileStream endpoint.
            return VRAPlaylistManager.OpenFile(fileName);
        }
    }
}
