/*
 * Links a VRA client to the station over two WCF net.tcp channels. One is a duplex control channel
 * whose callbacks land on this object and are forwarded to the IVRARemote; the other is a streamed
 * channel used to download reward videos. StartClient tears down any old link on a pool thread,
 * opens the control channel and calls Connect with this client's guid and version; only after that
 * succeeds are Server, FileStream and IsConnected set. StopClient reverses these steps, sending
 * Disconnect only over an open channel. A fault or close of the channel clears IsConnected while
 * leaving Server set.
 */
namespace Modules.VROAModule.Base.Remote
{
    using Common.Data.VROA;
    using Common.Interfaces.Enums;
    using Common.SuiteTools;
    using Seldavex.MvvmTools.Helpers.Implementations;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading.Tasks;

    /// <summary>
    /// The VRA client's end of the link to the station's <see cref="VRARemoteServer"/>: connects to
    /// it, and hands the station's commands to the client's <see cref="IVRARemote"/>.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class VRARemoteClient : PropertyChangeHelper, IVRARemoteClient
    {
        private readonly IVRARemote m_remote;
        /// <summary>
        /// A new guid per instance identifies this client to the station in both Connect and
        /// Disconnect.
        /// </summary>
        private readonly Guid m_clientGuid = Guid.NewGuid();
        private readonly TimeSpan m_timeout = TimeSpan.FromSeconds(10);
        private DuplexChannelFactory<IVRARemoteServer> m_serverFactory;
        private ChannelFactory<IVRARemoteFileStream> m_fileStreamFactory;
        private bool m_isConnected;

        public VRARemoteClient(IVRARemote remote)
        {
            m_remote = remote;
        }

        /// <summary>
        /// The station, while connected.
        /// </summary>
        public IVRARemoteServer Server { get; private set; }

        /// <summary>
        /// The station's reward videos, while connected.
        /// </summary>
        public IVRARemoteFileStream FileStream { get; private set; }

        /// <summary>
        /// The station's version, as it answered the connect.
        /// </summary>
        public Version ServerVersion { get; private set; }

        /// <summary>
        /// The value can be set from a pool thread or a WCF thread, so change notifications may be
        /// raised off the UI thread.
        /// </summary>
        public bool IsConnected
        {
            get => m_isConnected;
            private set => SetProperty(value, ref m_isConnected);
        }

        /// <summary>
        /// Connects to the station at the address and control port; a failure is thrown.
        /// </summary>
        public Task StartClient(string address, int port)
        {
            // Opening and connecting block for up to the 10-second timeout, so they run on the
            // pool; a failure surfaces when the task is awaited.
            return Task.Run(() =>
            {
                // Tearing down first means a second StartClient replaces the earlier factories
                // instead of leaving them open.
                StopClient();

                var serverUri = new Uri($"net.tcp://{address}:{port}/VRARemote");
                // An infinite receive timeout stops an idle control session from faulting while
                // the station sends nothing.
                var binding = new NetTcpBinding
                {
                    OpenTimeout = m_timeout,
                    CloseTimeout = m_timeout,
                    SendTimeout = m_timeout,
                    ReceiveTimeout = TimeSpan.MaxValue,
                };
                binding.Security.Mode = SecurityMode.None;
                // Passing this object in the InstanceContext makes it the callback target, so the
                // station's calls land in the IVRARemoteClient members below.
                m_serverFactory = new DuplexChannelFactory<IVRARemoteServer>(new InstanceContext(this), binding, new EndpointAddress(serverUri));

                // Streamed mode with no size limit lets a video of any length arrive as a stream
                // instead of being buffered whole.
                var streamBinding = new NetTcpBinding
                {
                    TransferMode = TransferMode.Streamed,
                    OpenTimeout = m_timeout,
                    CloseTimeout = m_timeout,
                    SendTimeout = m_timeout,
                    ReceiveTimeout = TimeSpan.MaxValue,
                    MaxReceivedMessageSize = long.MaxValue,
                };
                streamBinding.Security.Mode = SecurityMode.None;
                m_fileStreamFactory = new ChannelFactory<IVRARemoteFileStream>(streamBinding, new EndpointAddress(new Uri(serverUri, "VRAFileStream")));

                var server = m_serverFactory.CreateChannel();
                var channel = (ICommunicationObject)server;
                channel.Faulted += OnChannelLost;
                channel.Closed += OnChannelLost;
                try
                {
                    channel.Open();
                    // Connect is the first call over the link, and the station answers it with its
                    // version.
                    ServerVersion = server.Connect(m_clientGuid, SuiteProps.Configuration.Version);
                }
                catch
                {
                    // Server has not been assigned yet, so StopClient does not touch this channel;
                    // closing its factory closes the channel instead.
                    channel.Faulted -= OnChannelLost;
                    channel.Closed -= OnChannelLost;
                    StopClient();
                    throw;
                }

                // These are assigned only after Connect succeeds, so a failed connect leaves both
                // of them null.
                Server = server;
                // No network traffic happens here: a WCF channel opens on its first call.
                FileStream = m_fileStreamFactory.CreateChannel();
                IsConnected = true;
            });
        }

        /// <summary>
        /// Tells the station goodbye when connected, and drops the link.
        /// </summary>
        public void StopClient()
        {
            // Taking the channel and clearing the properties first means later callers already see
            // no server while the teardown runs.
            var server = Server;
            Server = null;
            FileStream = null;
            if (server is ICommunicationObject channel)
            {
                channel.Faulted -= OnChannelLost;
                channel.Closed -= OnChannelLost;
                try
                {
                    // Disconnect is sent only over an open channel, and any error is swallowed so
                    // that the factories still get closed.
                    if (channel.State == CommunicationState.Opened)
                    {
                        server.Disconnect(m_clientGuid);
                    }
                }
                catch (Exception)
                {
                }
            }
            Close(m_fileStreamFactory);
            Close(m_serverFactory);
            m_fileStreamFactory = null;
            m_serverFactory = null;
            IsConnected = false;
        }

        /// <summary>
        /// Close on a faulted object throws, so Abort is the fallback that still releases it.
        /// </summary>
        private static void Close(ICommunicationObject communicationObject)
        {
            if (communicationObject == null)
            {
                return;
            }
            try
            {
                communicationObject.Close();
            }
            catch (Exception)
            {
                communicationObject.Abort();
            }
        }

        /// <summary>
        /// Both Faulted and Closed end up here; Server is left set, so StopClient can still detach
        /// the handlers and close the link.
        /// </summary>
        private void OnChannelLost(object sender, EventArgs e)
        {
            IsConnected = false;
        }

        #region IVRARemoteClient

        /// <summary>
        /// This is called on a WCF thread, because the callback behaviour does not use the
        /// synchronisation context.
        /// </summary>
        public ScreenSide[] StartVRA() => m_remote.StartVRA();

        public void StopVRA() => m_remote.StopVRA();

        /// <summary>
        /// The station is closing: the link is dropped and the presentation stopped.
        /// </summary>
        public void ServerShutdown()
        {
            // No goodbye to a station that is going.
            Server = null;
            // Server is already null, so StopClient sends no Disconnect to the station and does
            // not detach the handlers.
            Task.Run(() =>
            {
                StopClient();
                m_remote.StopVRA();
            });
        }

        public void ShowReward(ScreenSide screenSide, string fileName, int rewardLength) => m_remote.ShowReward(screenSide, fileName, rewardLength);

        public void LoadReward(string fileName) => m_remote.LoadReward(fileName);

        /// <summary>
        /// Fetches the station's videos of the list that this computer lacks.
        /// </summary>
        public void SyncFiles(IList<string> files)
        {
            // Matching is done by bare file name, ignoring case, so a station entry
            // Videos\fish.MP4 matches a local Fish.mp4 and is skipped.
            var local = VRAPlaylistManager.LoadRewardTitles().Select(r => r.RewardVideoPath).ToList();
            foreach (var file in files.Where(f => !local.Contains(Path.GetFileName(f), StringComparer.InvariantCultureIgnoreCase)))
            {
                // GetTempFileName creates an empty file, which File.Create below then overwrites.
                var tmpPath = Path.GetTempFileName();
                // FileStream is the station's stream channel, which is null when not connected, so
                // this method needs a live link.
                using (var stream = FileStream.GetFile(file))
                using (var fileStream = File.Create(tmpPath))
                {
                    stream.CopyTo(fileStream);
                }
                // Errors are thrown rather than shown, and the temporary file is deleted once it
                // is copied. Because the name is null, AddReward derives it from the station's
                // file name, dropping the folder part.
                VRAPlaylistManager.AddReward(new RewardVideoDTO { RewardVideoPathUri = new Uri(tmpPath) }, file, false, true);
            }
        }

        #endregion
    }
}
