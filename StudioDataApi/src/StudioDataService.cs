/*
 * Implements the service side of the contract as one shared instance. Setting IsConnected to true
 * starts a one-shot timer that each Ping rearms. If the timer fires while connected and not
 * debugging, IsConnected drops to false, which disposes the timer and asks the server, on the
 * module controller's dispatcher, to disconnect. The data calls read and write the legacy byte
 * payload of the first data set in the tinnitus session, with optional debug copies written to the
 * company data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;

using Common.Data;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.Interfaces.Data;
using Common.Interfaces.ModuleInterface;

using Microsoft.Win32;

using Seldavex.MvvmTools.Services;

namespace StudioDataApi
  {
  [ServiceBehavior (InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
  internal partial class StudioDataService : MarshalByRefObject, IStudioDataService
    {
    #region Private Members

    private Timer m_pingTimer;
    /// <summary>
    /// Values are in milliseconds. The client gets 20 s to send its first ping and then 15 s
    /// between pings; with the debug flag set these become 120 s and 300 s.
    /// </summary>
    private int CONNECT_TIMEOUT => m_isDebugging ? 120 * 1000 : 20 * 1000;
    private int PING_TIMEOUT => m_isDebugging ? 300 * 1000 : 15 * 1000;

    /// <summary>
    /// The timer has a due time and an infinite period, so it fires once unless RearmTimeout pushes
    /// it forward.
    /// </summary>
    public void StartPingTimer () => m_pingTimer = new Timer (OnPingTimeOut, null, CONNECT_TIMEOUT, Timeout.Infinite);
    private void StopPingTimer ()
      {
      m_pingTimer.Change (Timeout.Infinite, Timeout.Infinite);
      m_pingTimer.Dispose ();
      m_pingTimer = null;
      Task disconnector = new Task (() =>
        {
        Task.Delay (100);
        // The server's Disconnect runs on the dispatcher thread, because this path can start from
        // a timer callback.
        m_moduleController.Dispatcher.BeginInvoke (new Action(()=>m_server.Disconnect()));
        });

      disconnector.Start ();
      }

    private void OnPingTimeOut (object state)
      {
      if (!m_isConnected) return; // It could happen that we disconnect in between the execution of this method.
      m_errorLogger?.Log ($"Ping timeout, the remote client hasn't called Ping in {PING_TIMEOUT} ms.");
      // While debugging, a timeout is only logged and the connection stays up.
      if (m_isDebugging) return;
      m_errorLogger?.Log ("Ping timeout, client not responding. Closing.");
      IsConnected = false;
      }

    /// <summary>
    /// The null-conditional call means a Ping that arrives before connecting or after disconnecting
    /// does nothing.
    /// </summary>
    private void RearmTimeout () => m_pingTimer?.Change (PING_TIMEOUT, Timeout.Infinite);

    public void Ping () => RearmTimeout ();

    private readonly StudioDataServer m_server;
    private readonly IModuleController m_moduleController;
    private bool m_isConnected;

    internal LoggerService m_errorLogger;
    internal bool m_isDebugging;
    internal bool m_debugData;
    #endregion

    #region SendData

    private readonly Dictionary<Earside, List<AudDataPoint>> m_data = new Dictionary<Earside, List<AudDataPoint>> ();

    #endregion SendData

    #region Dynamic

    #region Construction

    public StudioDataService (StudioDataServer server, IModuleController moduleController)
      {
      m_server = server;
      m_moduleController = moduleController;
      using (var regSelviTix = Registry.CurrentUser.OpenSubKey (@"Software\SelviTix", false))
        {
        // A missing key or a non-integer value reads as false. The key is disposed after both
        // flags are read.
        m_isDebugging = regSelviTix?.GetValue ("DebugInterproc", 0) is int iDebug && iDebug != 0;
        m_debugData = regSelviTix?.GetValue ("DebugInterprocData", 0) is int iDebugData && iDebugData != 0;
        }
      m_errorLogger = new LoggerService ("StudioDataService", false, true, Path.Combine (Configuration.ErrorLogPath, "StudioDataService.log"));
      }

    #endregion

    #region Properties

    private Common.Interfaces.Configuration.IConfiguration Configuration => m_moduleController.Configuration;

    public bool IsConnected
      {
      get { return m_isConnected; }
      set
        {
        // Setting the same value again returns early, so the timer starts or stops only on a real
        // change.
        if (value == m_isConnected) return;
        m_isConnected = value;
        if (m_isConnected) StartPingTimer ();
        else StopPingTimer ();
        }
      }

    /// <summary>
    /// A new snapshot is built on every read. The result is null when no client is selected.
    /// </summary>
    public ClientInfo Client => Database.SelectedClient == null ? null : new ClientInfo (Database.SelectedClient);

    private IDatabase Database => m_moduleController.Database;

    public bool HaveDatabase => Database.DatabaseType != Common.Interfaces.Enums.DatabaseType.Undefined;

    #endregion

    public AudDataPoint GetAudDataPoint ()
      {
      var leftAudiogram = GetAudiogram (Earside.Left);

      // Returns the first left-ear point, or null when that audiogram is empty.
      return leftAudiogram.FirstOrDefault ();
      }

    public bool SendData (byte[] data)
      {
      var session = m_moduleController.Sessions.FirstOrDefault (n => n.ModuleId == Common.Interfaces.Enums.ModuleId.Tinnitus);
      // Without a tinnitus session nothing is stored and false is returned.
      if (session == null) return false;
      // If the session is empty or its first entry is not a tinnitus data set, the session is
      // cleared and a fresh data set becomes its only entry.
      if (!(session?.FirstOrDefault () is TinnitusDataSet dataSet))
        {
        session?.Clear ();
        dataSet = new TinnitusDataSet ();
        session?.Add (dataSet);
        }

      // The array is cloned so later changes to the caller's buffer do not alter the stored data.
      dataSet.LegacyData = (byte[])data.Clone ();
      if (m_debugData)
        {
        string path = Path.Combine (m_moduleController.Configuration.CompanyDataPath, "TinnitusWriteData.txt");
        File.WriteAllBytes (path, data);
        }
      return true;
      }

    public byte[] ReceiveData ()
      {
      var session = m_moduleController.Sessions.FirstOrDefault (n => n.ModuleId == Common.Interfaces.Enums.ModuleId.Tinnitus);
      var dataSet = session?.FirstOrDefault () as TinnitusDataSet;

      if (m_debugData && dataSet?.Data != null)
        {
        string path = Path.Combine (m_moduleController.Configuration.CompanyDataPath, "TinnitusReadData.txt");
        var data = dataSet?.LegacyData;
        File.WriteAllBytes (path, data);
        }

      // Returns null when there is no tinnitus session or its first entry is not a tinnitus data
      // set.
      return dataSet?.LegacyData;
      }

    public bool SendFile (string path)
      {
      // A missing file returns false before anything is stored.
      if (!File.Exists (path)) return false;

      using (var file = File.OpenRead (path))
        {
        var data = new byte[file.Length];
        file.Read (data, 0, (int)file.Length);
        return SendData (data);
        }
      }

    public bool ReceiveFile (string path)
      {
      Stream file;
      try
        {
        // The target file is created or truncated first. If that fails, false is returned without
        // reading any data.
        file = File.Create (path);
        }
      catch (Exception)
        {
        return false;
        }

      var data = ReceiveData ();
      // With no data the new file stays empty and false is returned.
      if (data == null)
        {
        file.Close ();
        return false;
        }
      file.Write (data, 0, data.Length);
      file.Close ();
      return true;
      }

    #endregion Dynamic
    }
  }
