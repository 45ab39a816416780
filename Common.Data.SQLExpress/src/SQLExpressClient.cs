/*
 * Represents one client record with change notification, sessions and journals loaded on demand,
 * and persistence to Patient entities through a new entity context per operation. Setting the
 * first or last name rebuilds a lowercase search string. Save inserts when ClientId is null and
 * takes the generated id, otherwise updates the stored row; both paths copy fields through
 * MapClientToEntity. Sessions and journals come from the static loaders of the session and journal
 * types, either on first access or through Load, which refills the existing collections.
 */
using Common.Config.Suite;
using Common.Data.Common;
using Common.Data.SQLExpress.EF;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Data.SQLExpress
{
    /// <summary>
    /// The name setters rebuild the search string only when SetProperty reports a change.
    /// </summary>
    class SQLExpressClient : PropertyChangeHelper, IClient
    {
        /// <summary>
        /// New instances get a fresh Guid; Connect overwrites it with the stored uniqueid, and
        /// MapClientToEntity writes it back into the row on every save.
        /// </summary>
        public Guid Guid { get; set; } = Guid.NewGuid();
        public SQLExpressClient() { }
        private int? m_clientId = null;
        /// <summary>
        /// Null means not yet saved: Save uses this to choose insert or update, and Load and the
        /// session loader read its value.
        /// </summary>
        public int? ClientId { get => m_clientId; set => SetProperty(value, ref m_clientId); }
        private string m_firstName = null;
        public string FirstName
        {
            get => m_firstName;
            set
            {
                // Only first and last name feed SearchString; MiddleName's setter does not call
                // UpdateSearchString.
                if (SetProperty(value, ref m_firstName))
                    UpdateSearchString();
            }
        }
        private string m_lastName = null;
        public string LastName
        {
            get => m_lastName;
            set
            {
                if (SetProperty(value, ref m_lastName))
                    UpdateSearchString();
            }
        }
        private string m_middleName = null;
        public string MiddleName
        {
            get => m_middleName;
            set => SetProperty(value, ref m_middleName);
        }
        private Gender m_gender = Gender.Unknown;
        public Gender Gender { get => m_gender; set => SetProperty(value, ref m_gender); }
        private DateTime? m_dateOfBirth = null;
        public DateTime? DateOfBirth { get => m_dateOfBirth; set => SetProperty(value, ref m_dateOfBirth); }
        /// <summary>
        /// Computed on each read, so it is excluded from JSON and cloning.
        /// </summary>
        [JsonIgnore]
        [CloneIgnore]
        public int? Age
        {
            get
            {
                if (DateOfBirth == null)
                    return null;
                DateTime today = DateTime.Today;
                // Start from the difference in years and subtract one if this year's birthday is
                // still ahead, e.g. born 30 years ago in a later month than the current one gives
                // 30 - 1 = 29.
                int age = today.Year - DateOfBirth.Value.Year;
                // Shifting today back by age and comparing dates decides whether the birthday has
                // been reached this year.
                if (DateOfBirth.Value.Date > today.AddYears(-age))
                    age--;
                return age;
            }
        }
        private string m_SSN = null;
        public string SSN { get => m_SSN; set => SetProperty(value, ref m_SSN); }
        private string m_createdBy = null;
        public string CreatedBy { get => m_createdBy; set => SetProperty(value, ref m_createdBy); }
        /// <summary>
        /// Set by Save just before an insert, and written to the row only when it is new.
        /// </summary>
        private DateTime createdDate;
        public DateTime CreatedDate
        {
            get => createdDate;
            set => SetProperty(value, ref createdDate);
        }
        private bool m_isActive = true;
        public bool IsActive
        {
            get => m_isActive;
            set => SetProperty(value, ref m_isActive);
        }
        private string m_number = null;
        public string Number
        {
            get => m_number;
            set => SetProperty(value, ref m_number);
        }
        private string m_physician = null;
        public string Physician
        {
            get => m_physician;
            set => SetProperty(value, ref m_physician);
        }
        private string m_comment = null;
        public string Comment
        {
            get => m_comment;
            set => SetProperty(value, ref m_comment);
        }
        /// <summary>
        /// Created on first read of Sessions and kept; Load clears and refills it rather than
        /// replacing it.
        /// </summary>
        private AsyncObservableCollection<ISession> m_sessions = null;
        [JsonIgnore]
        [CloneIgnore]
        public IObservableCollection<ISession> Sessions
        {
            get
            {
                if (m_sessions == null)
                {
                    m_sessions = new AsyncObservableCollection<ISession>();
                    // An unsaved client has no id to query by, so it starts with an empty session
                    // list.
                    if (ClientId != null)
                        SQLExpressSession.LoadSessions(this, ClientId.Value, m_sessions);
                }
                return m_sessions;
            }
        }
        private AsyncObservableCollection<IJournal> m_journals = null;
        [JsonIgnore]
        [CloneIgnore]
        public IObservableCollection<IJournal> Journals
        {
            get
            {
                if (m_journals == null)
                {
                    m_journals = new AsyncObservableCollection<IJournal>();
                    // Unlike Sessions, the journal loader runs even while ClientId is still null.
                    SQLExpressJournal.LoadJournals(this, m_journals);
                }
                return m_journals;
            }
        }
        private string m_searchString = null;
        [JsonIgnore]
        [CloneIgnore]
        public string SearchString
        {
            get => m_searchString;
            // Private setter: only UpdateSearchString assigns it.
            private set => SetProperty(value, ref m_searchString);
        }
        private string m_address1;
        public string Address1
        {
            get { return m_address1; }
            set => SetProperty(value, ref m_address1);
        }
        private string m_address2;
        public string Address2
        {
            get { return m_address2; }
            set => SetProperty(value, ref m_address2);
        }
        private string m_city;
        public string City
        {
            get { return m_city; }
            set => SetProperty(value, ref m_city);
        }
        private string m_zipCode;
        public string ZipCode
        {
            get { return m_zipCode; }
            set => SetProperty(value, ref m_zipCode);
        }
        private string m_state;
        public string State
        {
            get { return m_state; }
            set => SetProperty(value, ref m_state);
        }
        private string m_country;
        public string Country
        {
            get { return m_country; }
            set => SetProperty(value, ref m_country);
        }
        private int m_countryId;
        public int CountryId
        {
            get { return m_countryId; }
            set => SetProperty(value, ref m_countryId);
        }
        private string m_homePhone;
        public string HomePhone
        {
            get { return m_homePhone; }
            set => SetProperty(value, ref m_homePhone);
        }
        private string m_mobilePhone;
        public string MobilePhone
        {
            get { return m_mobilePhone; }
            set => SetProperty(value, ref m_mobilePhone);
        }
        private string m_email;
        public string Email
        {
            get { return m_email; }
            set => SetProperty(value, ref m_email);
        }
        public void Add(ISession session)
        {
            // The back-reference is set before adding; reading Sessions here may first load the
            // stored sessions if the collection was not created yet.
            session.Client = this;
            Sessions.Add(session);
        }
        public void Add(IJournal journal)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Refills both collections in place, so holders of the existing collection objects see the
        /// refresh. Requires a non-null ClientId, because ClientId.Value throws otherwise.
        /// </summary>
        public bool Load()
        {
            if (m_sessions == null)
                m_sessions = new AsyncObservableCollection<ISession>();
            else
                m_sessions.Clear();

            SQLExpressSession.LoadSessions(this, ClientId.Value, m_sessions);

            if (m_journals == null)
                m_journals = new AsyncObservableCollection<IJournal>();
            else
                m_journals.Clear();

            SQLExpressJournal.LoadJournals(this, m_journals);

            return true;
        }
        public void Remove(ISession session)
        {
            try
            {
                using (SelviTixDBEntities db = new SelviTixDBEntities())
                {
                    // Only SQLExpressSession instances are handled; any other ISession is left in
                    // both the database and the list.
                    if (session is SQLExpressSession sqlSession)
                    {
                        Session sessionEntity = db.Sessions.Where(x => x.id == sqlSession.SessionID).FirstOrDefault();
                        // The row is deleted only if one with that SessionID exists, but the
                        // in-memory session is removed either way.
                        if (sessionEntity != null)
                        {
                            db.Sessions.Remove(sessionEntity);
                            db.SaveChanges();
                        }

                        m_sessions.Remove(session);
                    }
                }
            }
            catch (Exception ex) { throw ex; }
        }
        public void Remove(IJournal journal) { }
        /// <summary>
        /// Deletes only the Patient row with this ClientId; the caller updates any in-memory lists,
        /// as SQLExpressDB.Remove does.
        /// </summary>
        public void RemoveFromDatabase()
        {
            try
            {
                using (SelviTixDBEntities db = new SelviTixDBEntities())
                {
                    Patient data = db.Patients.Where(x => x.id == ClientId).FirstOrDefault();
                    db.Patients.Remove(data);
                    db.SaveChanges();
                }
            }
            catch (Exception ex) { throw ex; }
        }
        public bool Save()
        {
            using (SelviTixDBEntities db = new SelviTixDBEntities())
            {
                Patient entity = new Patient();
                if (ClientId == null) //insert new
                {
                    // CreatedDate is set before mapping, so MapClientToEntity writes it to
                    // createdate while the new entity's id is still 0.
                    CreatedDate = DateTime.Now;
                    MapClientToEntity(entity);
                    db.Patients.Add(entity);
                    db.SaveChanges();
                    // The database-generated id becomes available after SaveChanges; from now on
                    // Save takes the update path.
                    ClientId = entity.id;
                }
                else
                {

                    Patient data = db.Patients.Where(x => x.id == ClientId).First();
                    if (data != null)
                    {
                        try
                        {
                            // Mapping onto the tracked entity makes SaveChanges issue an update of
                            // that row.
                            MapClientToEntity(data);
                            db.SaveChanges();
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                    }
                }

                // True whenever the client has an id after the insert or update.
                if (ClientId != null)
                {
                    entity.id = ClientId.Value;
                    return true;
                }
                else return false;
            }
        }
        private void MapClientToEntity(Patient data)
        {
            data.uniqueid = Guid;
            data.firstname = m_firstName;
            data.lastname = m_lastName;
            // Gender is stored as its integer enum value; Connect converts it back with
            // Enum.ToObject.
            data.gender = (int)Gender;
            // Birth date is stored as a 14-character yyyyMMddHHmmss string, or empty when unknown;
            // Connect parses the same format and treats empty as null.
            data.birthdate = DateOfBirth != null ? DateOfBirth.Value.ToString("yyyyMMddHHmmss") : "";
            data.address = Address1;
            data.address2 = Address2;
            data.zipcode = ZipCode;
            data.city = City;
            data.state = State;
            data.country_id = CountryId;
            data.telephone = HomePhone;
            data.mobile = MobilePhone;
            data.email = Email;
            data.pid = SSN;

            // A new entity has id 0 and gets the creation stamp; an existing row gets updatedate
            // set to the current time instead.
            if (data.id == 0)
                data.createdate = CreatedDate.ToString("yyyyMMddHHmmss");
            else
                data.updatedate = DateTime.Now.ToString("yyyyMMddHHmmss");

            data.physician = Physician;
            data.active = IsActive;
            data.remarks = Comment;
        }
        private void UpdateSearchString()
        {
            // Joins the names with a single space only when both exist, e.g. "Ann" and "Lee" give
            // "ann lee", only "Lee" gives "lee", and both null gives null.
            string searchtext = m_firstName;
            if (m_lastName != null)
            {
                if (searchtext != null)
                    searchtext += " ";
                searchtext += m_lastName;
            }
            SearchString = searchtext?.ToLower();
        }
        #region IClient
        public IClientData Clone()
        {
            // The copy is made while holding the lock on this instance, so it is serialized with
            // any other code that locks on the same client.
            lock (this)
            {
                return ClientExtensions.Clone(this, new ClientData());
            }
        }
        #endregion
    }
}
