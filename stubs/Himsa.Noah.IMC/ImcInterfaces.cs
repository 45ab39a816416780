// Stand-in for the Noah IMC interfaces (Himsa.Noah.IMC), outside code no registry serves.
// Declarations only, written from their callers: the host program (the IMC client) calls the
// server object through IIMCServer/IIMCServerEx, the server answers through IIMCClient.
using System;

namespace Himsa.Noah.IMC
{
    /// <summary>The host side of the link, as the server reaches it.</summary>
    public interface IIMCClient
    {
        /// <summary>The server hands itself to the host once it can take commands.</summary>
        void ServerReady(ref object server);

        /// <summary>One message (curve, status, error) from the server to the host.</summary>
        void DataReady(object data);
    }

    /// <summary>First form of the server contract.</summary>
    public interface IIMCServer
    {
        int Command(int commandId, int info, out object data);
    }

    /// <summary>Extended server contract: commands with data in and out, and closing down.</summary>
    public interface IIMCServerEx
    {
        void CommandEx(int commandId, int info, ref object data, ref int result);

        void Stop();
    }
}
