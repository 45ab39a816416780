using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading.Tasks;
using Himsa.IMC2.DataDefinitions;
using Himsa.Noah.IMC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Tests.Shims;

namespace Tests.CommonImc
{
    /// <summary>
    /// The IMC host program: listens where the Studio's local IMC start looks for it, takes the
    /// server when it is ready and collects what it sends.
    /// </summary>
    internal class FakeImcHost : MarshalByRefObject, IIMCClient, IDisposable
    {
        private readonly BlockingCollection<object> m_received = new BlockingCollection<object>();
        private readonly TcpChannel m_channel = new TcpChannel(new Hashtable { ["name"] = "ImcHost", ["port"] = 11162 }, null,
            new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full });

        public FakeImcHost()
        {
            ChannelServices.RegisterChannel(m_channel, false);
            RemotingServices.Marshal(this, "GalmeriaImcClient");
        }

        public IIMCServerEx Server { get; private set; }

        public void ServerReady(ref object server) => Server = (IIMCServerEx)server;

        public void DataReady(object data) => m_received.Add(data);

        public override object InitializeLifetimeService() => null;

        /// <summary>A command sent as the host sends it (on its own thread), with the data the server hands back.</summary>
        public int Command(IMCCommandEnum command, int info, ref object data)
        {
            var result = -1;
            var inOut = data;
            var call = Task.Run(() => Server.CommandEx((int)command, info, ref inOut, ref result));
            StudioStart.WaitFor(() => call.IsCompleted);
            data = inOut;
            return result;
        }

        public int Command(IMCCommandEnum command, int info = 0, object data = null) => Command(command, info, ref data);

        /// <summary>A JSON-RPC method sent as the host sends it (a custom command), with the server's reply.</summary>
        public JObject Call(string method, object data)
        {
            object json = JsonConvert.SerializeObject(new { jsonrpc = "2.0", id = "1", method, @params = new { version = "1.0.0", data } });
            Command(IMCCommandEnum.oc_CustomCommand, 0, ref json);
            return JObject.Parse((string)json);
        }

        /// <summary>The next message of this kind that matches, skipping the others (heartbeats).</summary>
        public T Next<T>(Func<T, bool> match) where T : class
        {
            T found = null;
            StudioStart.WaitFor(() =>
            {
                while (found == null && m_received.TryTake(out var item))
                    found = item is T t && match(t) ? t : null;
                return found != null;
            });
            return found;
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(this);
            ChannelServices.UnregisterChannel(m_channel);
        }
    }
}
