// Stand-in for HearingBI.BaseHBIControl / HearingBI.HBIControl, outside code no registry serves.
// Written from its callers (the Studio's StudioHBIControl, setup page, start and shut-down): the
// link to the cloud statistics service. No service can be reached from here, so sign-in is
// refused: the control is never registered and accepts no data; packets saved offline stay queued.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Common.Interfaces.Data;

namespace HearingBI
{
    /// <summary>
    /// The kinds of data packet sent to the service.
    /// </summary>
    public enum DataTypes
    {
        Sessions = 1,
        Hardware = 2,
    }

    /// <summary>
    /// The header every uploaded payload carries.
    /// </summary>
    public class BinaryPacketHeader
    {
        public Guid Guid;
        public DateTime CreatedDate;
        public int DataType;
    }

    /// <summary>
    /// An entity (practice) of the service that the installation can register under.
    /// </summary>
    public class HBIEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public abstract class BaseHBIControl : INotifyPropertyChanged
    {
        protected BaseHBIControl(IHBISettings hbiSettings)
        {
            HBISettings = hbiSettings;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IHBISettings HBISettings { get; }

        public bool IsOpen { get; private set; }

        /// <summary>
        /// Opens the link: only settings that name a server and an API key can be opened.
        /// </summary>
        public virtual bool Open()
        {
            IsOpen = !string.IsNullOrEmpty(HBISettings?.ServerPath) && !string.IsNullOrEmpty(HBISettings?.APIKey);
            return IsOpen;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class HBIControl : BaseHBIControl
    {
        public class BinaryPacket
        {
            public DataTypes DataType { get; set; }
            public byte[] Data { get; set; }
        }

        private readonly List<BinaryPacket> m_offline = new List<BinaryPacket>();
        private bool m_isLoggedIn;
        private bool m_isRegistered;

        public HBIControl(IHBISettings hbiSettings, string appId, string appSecret) : base(hbiSettings)
        {
            AppId = appId;
        }

        public string AppId { get; }

        /// <summary>
        /// Whether offline data is synced by itself after a sign-in.
        /// </summary>
        public bool AutoSyncOfflineData { get; set; } = true;

        public bool IsLoggedIn
        {
            get => m_isLoggedIn;
            private set { m_isLoggedIn = value; OnPropertyChanged(); }
        }

        public bool IsRegistered
        {
            get => m_isRegistered;
            private set { m_isRegistered = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The entities the signed-in account may register under: none without a sign-in.
        /// </summary>
        public IList<HBIEntity> Entities { get; } = new List<HBIEntity>();

        public HBIEntity SelectedEntity { get; set; }

        /// <summary>
        /// Data is accepted only by a registered installation whose sync is on.
        /// </summary>
        public bool CanAcceptData => IsRegistered && HBISettings?.SyncActive == true;

        /// <summary>
        /// The packets saved offline that wait to be sent.
        /// </summary>
        public int OfflineCount { get { lock (m_offline) return m_offline.Count; } }

        /// <summary>
        /// Signs in to the service: refused, as no service can be reached.
        /// </summary>
        public Task<bool> Login()
        {
            IsLoggedIn = false;
            IsRegistered = false;
            return Task.FromResult(false);
        }

        /// <summary>
        /// Registers the installation under an entity: only a signed-in control can.
        /// </summary>
        public Task<bool> RegisterNewEntity(int entityId)
        {
            if (!IsLoggedIn || Entities.All(e => e.Id != entityId))
                return Task.FromResult(false);
            HBISettings.EntityID = entityId;
            IsRegistered = true;
            return Task.FromResult(true);
        }

        public virtual IList<BinaryPacket> CreateDataPackets() => null;

        /// <summary>
        /// Sends the packets: only a signed-in, registered control can; each packet sent is processed.
        /// </summary>
        public bool SendData(IList<BinaryPacket> packets)
        {
            if (packets == null || packets.Count == 0)
                return true;
            if (!IsLoggedIn || !IsRegistered)
                return false;
            foreach (var packet in packets)
                OnDataProcessed(packet);
            return true;
        }

        /// <summary>
        /// Queues the packets for a later sync.
        /// </summary>
        public Task<bool> SaveDataOffline(IList<BinaryPacket> packets)
        {
            if (packets == null)
                return Task.FromResult(false);
            lock (m_offline)
                m_offline.AddRange(packets.Where(p => p?.Data != null));
            return Task.FromResult(true);
        }

        /// <summary>
        /// Sends the queued packets; they stay queued while they can't be sent.
        /// </summary>
        public Task<bool> SyncOfflineData()
        {
            List<BinaryPacket> packets;
            lock (m_offline)
                packets = m_offline.ToList();
            if (!SendData(packets))
                return Task.FromResult(false);
            lock (m_offline)
                m_offline.RemoveAll(packets.Contains);
            return Task.FromResult(true);
        }

        protected virtual void OnDataProcessed(BinaryPacket packet)
        {
        }
    }
}
