// Stand-in for the Noah record types (Himsa.Noah.Modules), outside code no registry serves:
// a patient, its sessions (one a day) and their actions (one measurement or note each, with the
// public data every module reads and the private data only its maker reads).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Himsa.Noah.Modules
{
    public class Patient
    {
        internal readonly List<Session> SessionList = new List<Session>();

        public int Id { get; internal set; }
        public Guid Guid { get; set; }
        public string Number { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public int Gender { get; set; }
        public DateTime? BirthDate { get; set; }
        public string SSNumber { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreateDate { get; internal set; }
        public int Active { get; set; } = 1;
        public string HomeTelephone { get; set; }
        public string MobileTelephone { get; set; }
        public string Email { get; set; }
        public string Physician { get; set; }

        public IEnumerable<Session> Sessions => SessionList;
    }

    public class Session
    {
        internal Session(DateTime createDate)
        {
            CreateDate = createDate;
            Actions = new ActionCollection(new List<Action>(), 0, null);
        }

        /// <summary>The same session as seen by a connected module, which adds actions as itself.</summary>
        internal Session(Session session, int moduleId, User user)
        {
            CreateDate = session.CreateDate;
            Actions = new ActionCollection(session.Actions.Items, moduleId, user);
        }

        public DateTime CreateDate { get; }

        public ActionCollection Actions { get; }
    }

    public class ActionCollection : IEnumerable<Action>
    {
        internal readonly List<Action> Items;
        private readonly int m_moduleId;
        private readonly User m_user;

        internal ActionCollection(List<Action> items, int moduleId, User user)
        {
            Items = items;
            m_moduleId = moduleId;
            m_user = user;
        }

        /// <summary>Stores a copy of the action, stamped by the host, and returns its new id.</summary>
        public int Add(Action action)
        {
            var stored = action.Copy();
            lock (HostStore.Lock)
            {
                stored.Id = HostStore.NextId();
                stored.ActionGUID = Guid.NewGuid();
                stored.ModuleId = m_moduleId;
                stored.CreateDate = stored.LastModifiedDate = DateTime.Now;
                stored.UserInitials = m_user?.Initials;
                stored.UserGUID = m_user?.UserGUID ?? Guid.Empty;
                Items.Add(stored);
            }
            return stored.Id;
        }

        public IEnumerator<Action> GetEnumerator()
        {
            lock (HostStore.Lock)
                return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DataType
    {
        public short Code { get; set; }
        public short Format { get; set; }
        public short FormatExt { get; set; }
    }

    public class Action
    {
        private byte[] m_publicData;
        private byte[] m_privateData;

        public int Id { get; internal set; }
        public Guid ActionGUID { get; internal set; }
        /// <summary>The module that made the action: manufacturer in the high 16 bits.</summary>
        public int ModuleId { get; internal set; }
        public DataType DataType { get; set; }
        public string Description { get; set; }
        public short DeviceType { get; set; }
        public DateTime ActionGroup { get; set; }
        public DateTime CreateDate { get; internal set; }
        public DateTime LastModifiedDate { get; internal set; }
        public string UserInitials { get; internal set; }
        public Guid UserGUID { get; internal set; }

        public byte[] GetPublicData() => m_publicData?.ToArray();

        public void SetPublicData(byte[] data)
        {
            m_publicData = data?.ToArray();
            Touch();
        }

        public byte[] GetPrivateData() => m_privateData?.ToArray();

        public void SetPrivateData(byte[] data)
        {
            m_privateData = data?.ToArray();
            Touch();
        }

        /// <summary>
        /// A copy of the action in another data format. Converting public data between formats is
        /// the host's own converters' work, which this stand-in does not have: only the action's
        /// own format is answered.
        /// </summary>
        public Action ConvertData(short format)
        {
            if (format != DataType?.Format)
                throw new NotSupportedException($"No converter from format {DataType?.Format} to {format}.");
            return Copy();
        }

        /// <summary>The host refuses an action without public data.</summary>
        public void ValidateData()
        {
            if (m_publicData == null || m_publicData.Length == 0)
                throw new InvalidOperationException("The action holds no public data.");
        }

        internal Action Copy()
        {
            var copy = (Action)MemberwiseClone();
            copy.DataType = DataType == null ? null : new DataType { Code = DataType.Code, Format = DataType.Format, FormatExt = DataType.FormatExt };
            copy.m_publicData = m_publicData?.ToArray();
            copy.m_privateData = m_privateData?.ToArray();
            return copy;
        }

        /// <summary>A stored action records when it last changed.</summary>
        private void Touch()
        {
            if (Id != 0)
                LastModifiedDate = DateTime.Now;
        }
    }
}
