/*
 * Collects test sessions and calibration details in memory and turns them into compressed packets
 * for the HBI upload handled by the HBIControl base. CacheSession merges filtered data sets into
 * one shared HBIStudioDataPacket, with one entry per module and ear. CreateDataPackets builds a
 * Sessions packet from it through the CreateReport callback, plus one packet per cached hardware
 * record. Every access to the cached packet takes lock(this), and the cache is cleared only when
 * OnDataProcessed reports a Sessions packet as processed.
 */
using Cores.Core.Aud;
using Common.Config.TestSettings.Aud;
using Common.Interfaces.Configuration;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;
using DatabaseSettings = Common.Config.Suite.DatabaseSettings;

using HearingBI;
using HearingBI.DTO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SelviTix.Studio.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using Common.Data.Helpers;
using Common.Config.Suite;
using Common.Data.Tinnitus;

namespace SelviTix.Studio.Services
{


    class StudioHBIControl : HBIControl
    {
        const string StudioAppId = "YOUR_HBI_APP_ID";
        const string StudioAppSecret = "YOUR_HBI_APP_SECRET";

        AudSettings m_audSettings;
        HBIStudioDataPacket m_data;        
        
        #region Constructors
        /// <summary>
        /// Each call receives every cached session, not just those of one module; a null or empty
        /// result aborts the whole Sessions packet.
        /// </summary>
        public Func<IList<ISession>, ModuleId, string> CreateReport; // a callback to create the report for the sessions

        public StudioHBIControl(IHBISettings hbiSettings)
            : base(hbiSettings, StudioAppId, StudioAppSecret)
        {
        }
        public override bool Open()
        {
            if (!base.Open())
                return false;

            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Loaded from the suite settings on first use and cached; CreateDataPacket reads its PTA
        /// and HFA frequencies.
        /// </summary>
        public AudSettings AudSettings => m_audSettings ?? (m_audSettings = SuiteProps.GetSetting<AudSettings>());
        /// <summary>
        /// C# locks are reentrant, so this can be called inside an existing lock(this) on the same
        /// thread; true only with a client and at least one data set.
        /// </summary>
        public bool HasData { get { lock (this) { return m_data != null && m_data.DataSets != null && m_data.Client != null && m_data.DataSets.Count > 0; } } }

        #endregion

        #region Public Methods
        public override IList<BinaryPacket> CreateDataPackets()
        {
            List<BinaryPacket> packets = null;

            // The list is created only for the first non-null packet, so the method returns null,
            // not an empty list, when there is nothing to send.
            void _Add(BinaryPacket packet) { if (packet != null) { if (packets == null) packets = new List<BinaryPacket>(); packets.Add(packet); } }

            _Add(CreateDataPacket());
            var packet = HBIHardwareData.CreateDataPackets();
            if (packet != null)
            {
                foreach (var p in packet)
                {
                    // Each hardware packet's payload is wrapped in a HardwarePacketDTO and
                    // replaced by its compressed serialization, the same encoding the Sessions
                    // packet uses.
                    var HardwarePacketDTO = new HardwarePacketDTO { HardwareDTO = p.Data };
                    p.Data = MakeBinaryPackage(HardwarePacketDTO, DataTypes.Hardware);
                    _Add(p);
                }
            }
            // Cached sessions are kept until their packet is processed; only an empty cache is
            // discarded here.
            lock (this)
            {
                if (!HasData)
                    m_data = null;
            }

            return packets;
        }

        BinaryPacket CreateDataPacket()
        {
            lock (this)
            {
                if (!HasData)
                    return null;

                // Example: a session with three data sets where only the second has new data
                // records false, true, false.
                foreach(var dataset in m_data.DataSets)
                {
                    if(dataset.Session?.Any() == true)
                    {
                        dataset.ModifiedDataSets = new List<bool>();
                        foreach (var d in dataset.Session)
                            dataset.ModifiedDataSets.Add(d.HasNewData);
                    }
                }


                var sessions = m_data.DataSets.Select(d => d.Session).ToList();

                // GroupBy keeps first-seen order, so a module's report lands on whichever of its
                // entries was cached first; for left and right Aud sessions, the other ear's entry
                // keeps a null Report.
                foreach (var group in m_data.DataSets.GroupBy(x=> x.Session.ModuleId))
                {
                    var first = group.FirstOrDefault();
                    var report = CreateReport?.Invoke(sessions, group.Key);

                    // Returning here drops the packet but keeps the cache, since HasData is still
                    // true in CreateDataPackets, so the sessions remain for the next call.
                    if (string.IsNullOrEmpty(report))
                        return null;

                    first.Report = report;
                };

                m_data.PTAFrequencies = AudSettings.AudiometryGeneralSettings.PTAFrequencies.ToList();
                m_data.HFAFrequencies = AudSettings.AudiometryGeneralSettings.HFAFrequencies.ToList();

                // We don't need to create the HBIHardwareData package here because 
                // there is not enough information about the equipment to create it. 
                // Instead, we start the process in the generates packets to create the binary package here.
                
                return new BinaryPacket { DataType = DataTypes.Sessions, Data = MakeBinaryPackage(m_data, DataTypes.Sessions) };
            }
        }
        /// <summary>
        /// Mutates the header, so the same object gets a new Guid, the local time and the type code
        /// on each call; it is then serialized with base-class members first and compressed.
        /// </summary>
        byte[] MakeBinaryPackage(BinaryPacketHeader data, DataTypes dataType)
        {
            data.Guid = Guid.NewGuid();
            data.CreatedDate = DateTime.Now;
            data.DataType = (int)dataType;

            var jsonSerializer = SessionSerializerHelper.GetSerializer();
            jsonSerializer.ContractResolver = JsonTools.BaseClassFirstContractResolver;

            byte[] bsonData;
            JsonTools.Save(data, out bsonData, jsonSerializer, null, null);
            bsonData = bsonData.CompressData();
            return bsonData;
        }
        /// <summary>
        /// Returns the hardware packets without the DTO wrapping and compression that
        /// CreateDataPackets applies.
        /// </summary>
        public IList<BinaryPacket> CreateHardwarePackets()
        {
            return HBIHardwareData.CreateDataPackets();
        }
        /// <summary>
        /// Only a processed Sessions packet clears the cache; hardware packets leave it untouched.
        /// </summary>
        protected override void OnDataProcessed(BinaryPacket packet)
        {
            lock (this)
            {
                if (packet.DataType == DataTypes.Sessions)
                {
                    m_data?.DataSets?.Clear();
                    m_data = null;
                }
            }
        }
        public void CacheSession(ISession session, bool asNew)
        {
            // Checked before taking the lock; when the base accepts no data, the session is
            // dropped rather than queued.
            if (CanAcceptData == false)
                return;

            lock (this)
            {
                if (session.HasNewData == false)
                    return;

                if (m_data == null)
                    m_data = new HBIStudioDataPacket();

                // The first cached session's client is kept, and later sessions do not replace it.
                m_data.Client = m_data.Client ?? session.Client.Clone(); // assume non-null
                HBIStudioDataSet dataSet = null;
                ISession s = null;

                // Check the list for data that we already have
                m_data.DataSets = m_data.DataSets ?? new List<HBIStudioDataSet>();
                // At most one entry per module and ear: a second session for the same pair is
                // merged into the existing one.
                dataSet = m_data.DataSets?.Where(d => d.Session.ModuleId == session.ModuleId && d.Session.Earside == session.Earside).FirstOrDefault();
                s = dataSet?.Session;

                // Ignore these modules because they will always be temporary because we aren't going to save them to the database.
                switch (session.ModuleId)
                {
                    // Only these modules are cached; for any other module the switch does nothing,
                    // though m_data and its client may already have been created above.
                    case ModuleId.Aud:
                    case ModuleId.Rem:
                    case ModuleId.NbAud:
                    case ModuleId.BiAud:
                    case ModuleId.Dual:
                    case ModuleId.Hit:
                    case ModuleId.Tinnitus:
                    case ModuleId.Imp:
                        // Filtering runs on the result of Clone, not on session: data sets without
                        // data and those rejected by FilterDataSet are removed.
                        var test = (ISession)session.Clone();
                        foreach (var dataSetToRemove in test.Where(d => d.HasData == false || !FilterDataSet(d)).ToList())
                            test.Remove(dataSetToRemove);
                        
                        if (!test.HasData)
                            return;

                        if (s != null) // if data already cached
                        {
                            // Merges by TestId, skipping data sets without new data; e.g. cached
                            // tests A and B plus a new A leaves B followed by the new A.
                            foreach (var newDataSet in test)
                            {
                                // data to cache
                                if (newDataSet.HasNewData)
                                {
                                    // Remove previous model
                                    var previousSet = s.Where(d => d.TestId == newDataSet.TestId).FirstOrDefault();
                                    if (previousSet != null)
                                        s.Remove(previousSet);

                                    // Insert a new model data
                                    s.Add(newDataSet);
                                }
                            }

                            // SaveAsNew only ever turns on here; a later call with asNew false
                            // leaves it set.
                            if (asNew)
                                dataSet.SaveAsNew = asNew;
                        }
                        else
                        {
                            // first data to cache
                            m_data.DataSets.Add(new HBIStudioDataSet { Session = test, SaveAsNew = asNew });
                        }
                        break;
                }

            }       
        }
        /// <summary>
        /// Rejects Tinnitus data sets that carry LegacyData and passes all others.
        /// </summary>
        private bool FilterDataSet(IDataSet dataSet)
        {
            TinnitusDataSet temp;
            if ((temp = dataSet as TinnitusDataSet) != null && temp.LegacyData != null)
                return false;

                return true;
        }
        public void CacheHardware(ModuleId moduleId, IHardware hardware)
        {
            // A missing device counts as simulated, so neither case is cached.
            if (hardware.Device?.IsSimulated ?? true)
                return;

            // Dispatches on the module whose hardware is needed but passes the original moduleId
            // on.
            switch (moduleId.HardwareNeeded())
            {
                case ModuleId.Aud:
                    CacheHardware(moduleId, hardware, Cores.Core.Aud.AudCore.Current.TransducerManager.Transducers);
                    break;
                case ModuleId.Rem:
                case ModuleId.Hit:
                    // If the device lacks IRemHitCalibration, null is passed and the overload
                    // below caches nothing.
                    CacheHardware(moduleId, hardware, hardware.Device?.GetInterface<IRemHitCalibration>());
                    break;
                case ModuleId.Oae:
                default:
                    break;
            }
        }
        /// <summary>
        /// Picks the DTO builder from the runtime type of data, checked in order; a calibration box
        /// still uses the AudCore transducer list, and any other type, including null, caches
        /// nothing.
        /// </summary>
        public void CacheHardware(ModuleId moduleId, IHardware hardware, object data, bool force = false)
        {
            if (hardware.Device?.IsSimulated ?? true)
                return;

            HardwareDTO packet = null;

            if (data is IList<ITransducer> transducers)
            {
                packet = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, transducers);
            }
            else if (data is ITransducerCalibration calBox)
            {
                packet = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, Cores.Core.Aud.AudCore.Current.TransducerManager.Transducers);
            }
            else if (data is IRemHitCalibration remHit)
            {
                packet = HBIHardwareData.MakeHardwareDTO(moduleId, hardware, remHit);
            }

            if (packet != null)
                HBIHardwareData.CacheHardwareDTO(packet, force);
        }
        public void CacheHardware(ModuleId moduleId, string id, string name, string serial, DateTime? calibrationTime = null, object data = null)
        {
            // Unlike the other overloads, this one skips the simulated-device check.
            HBIHardwareData.CacheHardwareDTO(HBIHardwareData.MakeHardwareDTO(moduleId, id, name, serial, calibrationTime));
        }

        #endregion
    }
}
