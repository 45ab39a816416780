/*
 * Opens a client channel to the studio data service over a local named pipe and relays the channel
 * factory's Opened and Closed events through ConnectionChanged. Connect builds the factory and
 * proxy once, then sets IsConnected on the server, which starts its ping watchdog. Disconnect
 * clears that flag, unhooks the events, closes or aborts the factory and drops both references, so
 * a later Connect starts fresh.
 */
using System;
using System.ServiceModel;

namespace StudioDataApi
  {
  public class StudioDataClient
    {
    #region Private Members

    private ChannelFactory<IStudioDataService> m_channelFactory;
    private IStudioDataService m_dataService;
    private TimeSpan m_initTimeout = TimeSpan.FromSeconds (20);
    private TimeSpan m_ioTimeout = TimeSpan.FromSeconds (5);
    #endregion

    #region Public Events

    public event Action<bool> ConnectionChanged;

    #endregion
    public IStudioDataService Connect ()
      {
      try
        {
        if (m_channelFactory == null)
          {
          // Sends give up after five seconds, but the receive timeout is unbounded, so an idle
          // channel is not dropped between calls.
          m_channelFactory = new ChannelFactory<IStudioDataService> (new NetNamedPipeBinding
            ()
            {
            OpenTimeout = m_initTimeout,
            CloseTimeout = m_initTimeout,
            SendTimeout = m_ioTimeout,
            ReceiveTimeout = TimeSpan.MaxValue
            }, new EndpointAddress ("net.pipe://localhost/SelviTixStudioDataService"));
          m_channelFactory.Opened += OnPipeFactoryOpened;
          m_channelFactory.Closed += OnPipeFactoryClosed;
          m_dataService = m_channelFactory.CreateChannel ();
          // This is the first remote call on the proxy. On the server it starts the ping timer, so
          // the caller must keep calling Ping from here on.
          m_dataService.IsConnected = true;
          }
        }
      catch (Exception)
        {
        // Any failure while building the channel or making the first call tears everything down,
        // so Connect then returns null.
        Disconnect ();
        }

      return m_dataService;
      }

    public void Disconnect ()
      {
      if (m_channelFactory != null)
        {
        try
          {
          if (m_dataService != null)
            {
            try
              {
              // This notice only helps the server stop its ping timer. A dead pipe here must not
              // block the local cleanup that follows.
              m_dataService.IsConnected = false;
              }
            catch (Exception)
              { }
            }

          m_channelFactory.Opened -= OnPipeFactoryOpened;
          m_channelFactory.Closed -= OnPipeFactoryClosed;
          // Close is skipped for a faulted factory, and a Close that throws falls back to Abort.
          if (m_channelFactory.State != CommunicationState.Faulted) m_channelFactory.Close ();
          }
        catch (Exception)
          {
          m_channelFactory.Abort ();
          }

        m_dataService = null;
        m_channelFactory = null;
        }
      }

    public void Abort ()
      {
      m_channelFactory.Abort ();
      }

    public bool IsOpened => m_channelFactory?.State == CommunicationState.Opened;

    private void OnPipeFactoryOpened (object sender, EventArgs args)
      {
      ConnectionChanged?.Invoke (true);
      }

    private void OnPipeFactoryClosed (object sender, EventArgs args)
      {
      ConnectionChanged?.Invoke (false);
      }
    }
  }
