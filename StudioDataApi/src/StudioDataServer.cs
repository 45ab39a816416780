/*
 * Hosts the studio data service on a local named pipe and reports host state changes through
 * ConnectionChanged. Start decides whether timeouts are lifted for debugging, creates the logger
 * and one StudioDataService bound to this server, sets up fault details and the endpoint, then
 * opens the host. Stop detaches the handlers and closes or aborts the host. The service calls
 * Disconnect when its ping watchdog stops, which raises Closing for the server's owner.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;

using Common.Interfaces.ModuleInterface;

using Microsoft.Win32;

using Seldavex.MvvmTools.Services;

namespace StudioDataApi
  {
  public class StudioDataServer
    {
    #region Private Members

    private ServiceHost m_serviceHost;
    private IStudioDataService m_dataService;
    private TimeSpan m_initTimeout = new TimeSpan (0, 0, 20);
    private TimeSpan m_ioTimeout = new TimeSpan (0, 0, 5);
    private LoggerService m_errorLogger;

    #endregion

    #region Public Events

    public event Action<bool> ConnectionChanged;

    #endregion

    public bool Start ()
      {
      // An attached debugger, or a nonzero DebugInterproc value under the current user's registry
      // key, makes every host and pipe timeout unbounded. That way, pausing at breakpoints does
      // not drop the pipe.
      bool debugInterproc = Debugger.IsAttached;
      if (!debugInterproc)
        {
        var regSelviTix = Registry.CurrentUser.OpenSubKey (@"Software\SelviTix", false);
        var objDebugInterproc = regSelviTix?.GetValue ("DebugInterproc", 0);
        // A missing key, a missing value or a value of another type, such as a string, all count
        // as 0.
        int iDebugInterproc = objDebugInterproc is int ? (int)objDebugInterproc : 0;
        debugInterproc = iDebugInterproc != 0;
        }
      if (debugInterproc)
        {
        m_initTimeout = TimeSpan.MaxValue;
        m_ioTimeout = TimeSpan.MaxValue;
        }
      try
        {
        var moduleController = SeldavexServiceProvider.Resolve<IModuleController> ();
        m_errorLogger = new LoggerService ("StudioDataServer", false, Path.Combine (moduleController.Configuration.ErrorLogPath, "StudioDataServer"));
        // The host receives one ready-made service instance, which matches the service's single
        // instance context mode, so every client call shares that object.
        m_dataService = new StudioDataService (this, moduleController) { };
        // This base address plus the relative endpoint name added below form the pipe address that
        // the client connects to.
        m_serviceHost = new ServiceHost (m_dataService, new Uri ("net.pipe://localhost"))
          {
          OpenTimeout = m_initTimeout,
          CloseTimeout = m_initTimeout
          };
        var serviceDebugBehavior = m_serviceHost.Description.Behaviors.Find<ServiceDebugBehavior> ();
        if (serviceDebugBehavior == null)
          {
          // Fault messages carry exception details, so clients see errors raised on the server
          // side.
          serviceDebugBehavior = new ServiceDebugBehavior { IncludeExceptionDetailInFaults = true };
          m_serviceHost.Description.Behaviors.Add (serviceDebugBehavior);
          }
        else
          {
          serviceDebugBehavior.IncludeExceptionDetailInFaults = true;
          }

        // The receive timeout is unbounded so a client that is idle between calls keeps its
        // session. Liveness is checked instead by the service's ping timer.
        m_serviceHost.AddServiceEndpoint (typeof (IStudioDataService),
                                          new NetNamedPipeBinding
                                            {
                                            OpenTimeout = m_initTimeout,
                                            CloseTimeout = m_initTimeout,
                                            SendTimeout = m_ioTimeout,
                                            ReceiveTimeout = TimeSpan.MaxValue
                                            },
                                          "SelviTixStudioDataService");
        m_serviceHost.Opened += OnServiceHostOpened;
        m_serviceHost.Closed += OnServiceHostClosed;
        m_serviceHost.Faulted += OnServiceHostFaulted;
        m_serviceHost.Open ();
        return true;
        }
      catch (Exception e)
        {
        m_serviceHost = null;
        m_errorLogger.Log (e);
        // The exception is logged and rethrown, so callers see the exception itself rather than a
        // false return.
        throw;
        }
      }

    public void Stop ()
      {
      if (m_serviceHost != null)
        {
        try
          {
          m_serviceHost.Opened -= OnServiceHostOpened;
          m_serviceHost.Closed -= OnServiceHostClosed;
          m_serviceHost.Faulted -= OnServiceHostFaulted;
          // Close is skipped on a faulted host, and a Close that throws falls back to Abort and is
          // logged.
          if (m_serviceHost.State != CommunicationState.Faulted)
            m_serviceHost.Close ();
          }
        catch (Exception e)
          {
          m_serviceHost.Abort ();
          m_errorLogger.Log (e);
          }

        // Both references are cleared so a later Start builds a fresh host and service.
        m_dataService = null;
        m_serviceHost = null;
        }
      }

    public event Action Closing;
    /// <summary>
    /// Only raises Closing while a host exists. It does not stop the host itself; the handler must
    /// call Stop if that is wanted.
    /// </summary>
    public void Disconnect ()
      {
      if (m_serviceHost != null)
        {
        Closing?.Invoke ();
        }
      }

    private void OnServiceHostOpened (object sender, EventArgs args)
      {
      ConnectionChanged?.Invoke (true);
      }

    private void OnServiceHostClosed (object sender, EventArgs args)
      {
      ConnectionChanged?.Invoke (false);
      }

    /// <summary>
    /// A faulted host is reported to listeners as disconnected, the same as a closed one.
    /// </summary>
    private void OnServiceHostFaulted (object sender, EventArgs args)
      {
      ConnectionChanged?.Invoke (false);
      }
    }
  }
