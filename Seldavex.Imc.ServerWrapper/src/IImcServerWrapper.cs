/*
 * Declares the setup calls that connect an IMC server to its client, control server and logger.
 */
using Himsa.Noah.IMC;
using Microsoft.Extensions.Logging;

namespace Seldavex.Imc.ServerWrapper
{
  public interface IImcServerWrapper
  {
    bool InitNoahImcServerSide(IIMCClient imcClient);
    bool ConnectStandalone();

    /// <summary>
    /// Call only after InitNoahImcServerSide or ConnectStandalone, which create the inner server
    /// this call uses.
    /// </summary>
    void InitImcControlServer(IImcControlServer imcControl);

    void InitLogging(ILogger logger);
  }
}
