using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Common.Interfaces.Enums;
using Modules.VROAModule.Base.Remote;
using Tests.VROAModule;
using Xunit;

namespace Tests.VRAClient
{
    /// <summary>
    /// The VRA client's link to the station over the VRA contract, both ends on this computer.
    /// </summary>
    public class VRAClientTests : IDisposable
    {
        private readonly VROAFolder m_folder = new VROAFolder("a.mp4");

        public void Dispose() => m_folder.Dispose();

        /// <summary>
        /// The client's presentation, which the station's commands would reach.
        /// </summary>
        private class Presentation : IVRARemote
        {
            public ScreenSide[] StartVRA() => new[] { ScreenSide.All };
            public void StopVRA() { }
            public void ShowReward(ScreenSide screenSide, string fileName, int rewardLength) { }
            public void LoadReward(string fileName) { }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void TheClientConnectsToTheStationAndFetchesItsRewardsUnlessItIsTooOld()
        {
            // On a thread of its own: Mono's channels leave a finished transaction scope on the
            // threads they are used from.
            Exception failure = null;
            var thread = new System.Threading.Thread(() =>
            {
                try { ConnectAndFetch(); }
                catch (Exception e) { failure = e; }
            });
            thread.Start();
            thread.Join();
            if (failure != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(failure).Throw();
        }

        private static ServiceHost OpenStation(VRARemoteServer station, out int port)
        {
            // The station's control endpoint alone: Mono's net.tcp cannot share one port between
            // the two endpoints that StartServer opens (nor answer the station's calls back, so
            // the commands are not sent here).
            port = FreePort();
            var host = new ServiceHost(station);
            var binding = new NetTcpBinding();
            binding.Security.Mode = SecurityMode.None;
            host.AddServiceEndpoint(typeof(IVRARemoteServer), binding, new Uri($"net.tcp://localhost:{port}/VRARemote"));
            host.Open();
            return host;
        }

        private void ConnectAndFetch()
        {
            // A station of its own for each connect: Mono's net.tcp listener may leave the next
            // connection unanswered after one it refused.
            var client = new VRARemoteClient(new Presentation());
            var refusing = new VRARemoteServer();
            var host = OpenStation(refusing, out var port);
            try
            {
                m_folder.Configuration.Version = new Version(1, 3, 1, 42);
                Assert.ThrowsAny<Exception>(() => client.StartClient("localhost", port).GetAwaiter().GetResult());
                Assert.False(client.IsConnected);
                Assert.Equal(0, refusing.ClientCount);
            }
            finally
            {
                host.Abort();
            }

            var station = new VRARemoteServer();
            host = OpenStation(station, out port);
            try
            {
                m_folder.Configuration.Version = new Version(1, 3, 1, 43);
                client.StartClient("localhost", port).GetAwaiter().GetResult();
                Assert.True(client.IsConnected);
                Assert.Equal(1, station.ClientCount);
                Assert.Equal("a", client.Server.GetFiles().Single().RewardVideoName);

                client.StopClient();
                Assert.False(client.IsConnected);
                Assert.Equal(0, station.ClientCount);
            }
            finally
            {
                client.StopClient();
                host.Abort();
            }
        }
    }
}
