/*
 * Presents one patient record as an IClient, with nearly every client property reading through to
 * the matching field of the patient given at construction. Sessions are loaded lazily: the first
 * read of Sessions creates a cached collection and fills it through OtoAccessSession.LoadSessions.
 * Journals are filled through OtoAccessSession.LoadJournals whenever their collection is read
 * while empty. Load clears both cached collections and refills sessions into the same instance,
 * and Add attaches a session to this client before appending it.
 */
using System;
using System.Linq;
using Common.Interfaces.Data;
using Newtonsoft.Json;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.SuiteTools;
using Common.Data.Common;
using SELDAVEX.Common.DatabaseInterface;
using ISession = Common.Interfaces.Data.ISession;
using SuppressCollectionNotifications = Seldavex.MvvmTools.Collections.SuppressCollectionNotifications;

namespace OtoAccess.Common
{
    /// <summary>
    /// Represents a client in the OtoAccess system, implementing the IClient interface.
    /// </summary>
    internal class OtoAccessClient : PropertyChangeHelper, IClient
    {
        /// <summary>
        /// Stays null until Sessions is first read. After that, Load clears and refills this same
        /// instance rather than replacing it, so anything holding a reference to it keeps seeing
        /// current contents.
        /// </summary>
        private AsyncObservableCollection<ISession> m_sessions;
        /// <summary>
        /// Created once and never replaced. Because the Journals getter reloads whenever this
        /// collection is empty, a patient with no journals causes a new load on every read.
        /// </summary>
        private readonly AsyncObservableCollection<IJournal> m_journals = new AsyncObservableCollection<IJournal>();

        /// <summary>
        /// Initializes a new instance of the OtoAccessClient class with the specified patient.
        /// </summary>
        /// <param name="otoAccessPatient">The OtoAccess patient object</param>
        public OtoAccessClient(IPatient otoAccessPatient)
        {
            // The patient is the single source for all delegated properties. OtoAccessPatient has
            // no setter, so a client stays bound to the patient it was built with.
            OtoAccessPatient = otoAccessPatient;
        }

        /// <summary>
        /// JsonIgnore keeps Newtonsoft.Json from writing the patient object when the client is
        /// serialized.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public IPatient OtoAccessPatient { get; }

        #region Implementation of IClient

        public Guid Guid
        {
            // Identity comes from the patient's UniqueId, so two clients built from patients with
            // the same UniqueId report the same Guid.
            get { return OtoAccessPatient.UniqueId; }
            set { throw new NotImplementedException(); }
        }

        #endregion

        #region Implementation of IClientData

        public int? ClientId
        {
            get
            {
                // Passes the patient's Id through unchanged, including null.
                return OtoAccessPatient.Id;
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string FirstName
        {
            get
            {
                return OtoAccessPatient.FirstName;
            }
            set { throw new NotImplementedException(); }
        }

        public string LastName
        {
            get
            {
                return OtoAccessPatient.LastName;
            }
            set { throw new NotImplementedException(); }
        }

        public string MiddleName
        {
            get
            {
                return OtoAccessPatient.Middlename;
            }

            set { throw new NotImplementedException(); }
        }

        public Gender Gender
        {
            get
            {
                return OtoAccessPatient.Gender;
            }

            set { throw new NotImplementedException(); }
        }

        public DateTime? DateOfBirth
        {
            get
            {
                return OtoAccessPatient.BirthDate;
            }

            set { throw new NotImplementedException(); }
        }

        public string SSN
        {
            get
            {
                return OtoAccessPatient.SocialSecurityNumber;
            }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Unlike most properties, this value is not read from the patient. It is stored only in
        /// this instance and starts as null.
        /// </summary>
        public string CreatedBy { get; set; }

        public DateTime CreatedDate
        {
            get
            {
                return OtoAccessPatient.CreateDate;
            }
            set { throw new NotImplementedException(); }
        }

        public bool IsActive
        {
            get
            {
                // A missing Active flag counts as inactive: null gives false, true gives true and
                // false gives false.
                return OtoAccessPatient.Active ?? false;
            }

            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Like CreatedBy, this is held locally rather than taken from the patient.
        /// </summary>
        public string Number { get; set; }

        public string Physician
        {
            get
            {
                return OtoAccessPatient.Physician;
            }

            set { throw new NotImplementedException(); }
        }

        public string Comment
        {
            get
            {
                return OtoAccessPatient.Remarks;
            }
            set { throw new NotImplementedException(); }
        }

        public IObservableCollection<ISession> Sessions
        {
            get
            {
                // The null check limits the load to the first read. Later reads return the cached
                // collection even if it is empty.
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();

                    // The collection is assigned to the field before loading, so a reentrant read
                    // of Sessions during the load gets this same instance.
                    OtoAccessSession.LoadSessions(m_sessions, OtoAccessPatient);
                }

                return m_sessions;
            }
        }

        public IObservableCollection<IJournal> Journals
        {
            get
            {
                // Emptiness decides whether to load, so journals are fetched on first read and
                // again after Load clears them.
                if (m_journals == null || !m_journals.Any())
                {
                    OtoAccessSession.LoadJournals(m_journals, OtoAccessPatient);
                }

                return m_journals;
            }
        }

        public string Address1
        {
            get
            {
                return OtoAccessPatient.Address;
            }
            set { throw new NotImplementedException(); }
        }

        public string Address2
        {
            get
            {
                return OtoAccessPatient.Address2;
            }

            set { throw new NotImplementedException(); }
        }

        public string City
        {
            get
            {
                return OtoAccessPatient.City;
            }
            set { throw new NotImplementedException(); }
        }

        public string ZipCode
        {
            get
            {
                return OtoAccessPatient.ZipCode;
            }

            set { throw new NotImplementedException(); }
        }

        public string State
        {
            get
            {
                return OtoAccessPatient.State;
            }
            set { throw new NotImplementedException(); }
        }

        public string Country
        {
            get
            {
                return OtoAccessPatient.Country;
            }

            set { throw new NotImplementedException(); }
        }

        public int CountryId
        {
            get
            {
                return OtoAccessPatient.CountryId;
            }
            set { throw new NotImplementedException(); }
        }

        public string HomePhone
        {
            get
            {
                return OtoAccessPatient.Phone;
            }

            set { throw new NotImplementedException(); }
        }

        public string MobilePhone
        {
            get
            {
                return OtoAccessPatient.Mobile;
            }
            set { throw new NotImplementedException(); }
        }

        public string Email
        {
            get
            {
                return OtoAccessPatient.Email;
            }

            set { throw new NotImplementedException(); }
        }

        public void Add(ISession session)
        {
            // The as-cast gives null both for a null argument and for any other ISession type, so
            // both cases end in the ArgumentException.
            var otoAccessSession = session as OtoAccessSession;

            if (otoAccessSession == null)
            {
                throw new ArgumentException("Session must be of type OtoAccessSession");
            }
            // The back-reference is set before the session is added, so collection subscribers see
            // a session already tied to this client. Reading Sessions here loads any stored
            // sessions first if they have not yet been read, so the new session is appended after
            // them.
            otoAccessSession.Client = this;

            ((AsyncObservableCollection<ISession>)Sessions).Add(otoAccessSession);
        }

        public void Add(IJournal journal)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The loaded sessions and journals are emptied, and sessions are read again at once. Journals refill
        /// on their next read because they are empty. Any exception is logged and reported as false.
        /// </summary>
        public bool Load()
        {
            try
            {
                // Both Clear calls run inside SuppressCollectionNotifications scopes. The scopes
                // close when the using blocks exit, before the reload begins.
                using (new SuppressCollectionNotifications(m_sessions, true))
                using (new SuppressCollectionNotifications(m_journals, true))
                {
                    m_journals.Clear();
                    m_sessions.Clear();
                }

                // Sessions are reloaded into the same collection instance. Journals are not
                // reloaded here and wait for their next read.
                OtoAccessSession.LoadSessions(m_sessions, OtoAccessPatient);
            }
            catch (Exception ex)
            {
                // The exception text is logged under a fixed key, and the caller learns of the
                // failure only through the false return value.
                ErrorLogger.Log("OtoAccessDatabase_Client_Load", new[] { ex.ToString() });
                return false;
            }

            return true;
        }

        public void Remove(ISession session)
        {
            throw new NotImplementedException();
        }

        public void Remove(IJournal journal)
        {
            throw new NotImplementedException();
        }

        public void RemoveFromDatabase()
        {
            throw new NotImplementedException();
        }

        public bool Save()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A copy of this object</returns>
        public IClientData Clone()
        {
            // Locking on this makes concurrent Clone calls on one instance run one at a time. The
            // copy is made into a new ClientData, so the result is a ClientData rather than an
            // OtoAccessClient.
            lock (this)
                return this.Clone(new ClientData());
        }

        #endregion
    }
}
