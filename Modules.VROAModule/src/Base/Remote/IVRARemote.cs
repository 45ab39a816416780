/*
 * Declares the WCF contracts between the VRA master and its clients. Clients call IVRARemoteServer
 * to register and list reward files, and they receive commands through the IVRARemoteClient
 * callback. They fetch file contents through the separate IVRARemoteFileStream contract, while
 * IVRARemote is the plain in-process interface the master uses to issue commands.
 */
namespace Modules.VROAModule.Base.Remote
{
    using Common.Interfaces.Enums;
    using Common.Data.VROA;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;

    /*
	 * Client Side interface
	 */
    [ServiceContract(CallbackContract = typeof(IVRARemoteClient))]
    public interface IVRARemoteServer
    {
        /// <summary>
        /// Returns the server's version; VRARemoteServer rejects clients older than its minimum
        /// version.
        /// </summary>
        [OperationContract]
        Version Connect(Guid clientGuid, Version clientVersion);

        [OperationContract]
        void Disconnect(Guid clientGuid);

        [OperationContract]
        RewardVideoDTO[] GetFiles();
    }

    /*
     * Master Side interface
     */
	public interface IVRARemote
	{
        /// <summary>
        /// VRARemoteServer returns the first answering client's screen sides, or null when none
        /// answers.
        /// </summary>
        ScreenSide[] StartVRA();

        void StopVRA();

        void ShowReward(ScreenSide screenSide, string fileName, int rewardLength);

        void LoadReward(string fileName);
    }

    /*
	 * Client Side interface
	 */
    public interface IVRARemoteClient
    {
        [OperationContract]
        ScreenSide[] StartVRA();

        [OperationContract]
        void StopVRA();

        [OperationContract]
        void ServerShutdown();

        [OperationContract]
        void ShowReward(ScreenSide screenSide, string fileName, int rewardLength);

        [OperationContract]
        void LoadReward(string fileName);

        [OperationContract]
        void SyncFiles(IList<string> files);
    }

    [ServiceContract]
    public interface IVRARemoteFileStream
    {
        [OperationContract]
        Stream GetFile(string fileName);
    }
}
