/*
 * Holds the cached client and per-module session sets that StudioHBIControl serializes into one
 * Sessions packet, along with PTA and HFA frequency lists copied from the audiometry settings.
 */
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using HearingBI;
using HearingBI.DTO;
using System.Collections.Generic;

namespace SelviTix.Studio.Services
{
    public class HBIStudioDataSet
    {
        public ISession Session;
        public string Report;
        public bool SaveAsNew;
        /// <summary>
        /// Filled just before serialization with one HasNewData flag per data set of Session, in
        /// the session's enumeration order.
        /// </summary>
        public List<bool> ModifiedDataSets;
    }
    public class HBIStudioDataPacket : BinaryPacketHeader
    {
        // Database Info
        public IClientData Client;
        public List<HBIStudioDataSet> DataSets;

        // Extra Information
        public List<int> PTAFrequencies;
        public List<int> HFAFrequencies;
    }
}
