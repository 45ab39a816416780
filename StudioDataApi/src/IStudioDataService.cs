/*
 * Defines the named-pipe contract shared by StudioDataClient and StudioDataService. It covers
 * connection state, database and client queries, audiogram points, and byte or file transfer of
 * the tinnitus session data. Once a client sets IsConnected to true it must keep calling Ping,
 * because the service disconnects when pings stop.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Runtime.Serialization;

namespace StudioDataApi
  {
  [ServiceContract]
  public interface IStudioDataService
    {
    [DataMember]
    bool IsConnected
      {
      [OperationContract]
      get;
      [OperationContract]
      set;
      }

    [DataMember]
    bool HaveDatabase
      {
      [OperationContract]
      get;
      }

    [DataMember]
    ClientInfo Client
      {
      [OperationContract]
      get;
      }

    [OperationContract]
    AudDataPoint GetAudDataPoint ();

    [OperationContract]
    IList<AudDataPoint> GetAudiogram(Earside earside);

    [OperationContract]
    bool SendData (byte[] data);

    [OperationContract]
    byte[] ReceiveData ();

    [OperationContract]
    bool SendFile (string path);

    [OperationContract]
    bool ReceiveFile (string path);

    [OperationContract]
    void Ping ();
    }
  }
