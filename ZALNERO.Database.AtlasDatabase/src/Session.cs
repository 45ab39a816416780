using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using SELDAVEX.Common.DatabaseInterface;

using SessionTable = ZALNERO.Atlas.Adapter.DataService.Session;
using Crud = ZALNERO.Atlas.Interface.Crud;
using Gp = ZALNERO.Atlas.Interface.PermissionObject;
using GeneralDatabaseException = SELDAVEX.Common.DatabaseInterface.GeneralDatabaseException;
using DatabasePermissionException = SELDAVEX.Common.DatabaseInterface.DatabasePermissionException;
using ZALNERO.Database.AtlasDatabase.Properties;
using static ZALNERO.Database.AtlasDatabase.AtlasDatabase;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// Session model contains ISession and session properties.
    /// </summary>
    public class Session : EternalMarshalByRefObject, ISession, IPropertyCollection, INotifyPropertyChanged
    {
        /*********************************************************************/
        #region --- Attributes ---
        /// <summary>
        /// session table object
        /// </summary>
		private readonly SessionTable session;
        /// <summary>
        /// tests collection
        /// </summary>
        private ObservableCollection<ITest> tests;
        /// <summary>
        /// session protocol
        /// </summary>
        private IProtocol protocol;
        /// <summary>
        /// is session saved in db
        /// </summary>
        private bool isSaved;
        /// <summary>
        /// is session is compressed or not
        /// </summary>
		private bool isCompressed;

        #endregion

        /*********************************************************************/

        /// <summary>
		/// Gets or sets a value indicating whether this instance is saved.
		/// </summary>
        /// <value><c>true</c> if this instance is saved; otherwise, <c>false</c>.</value>
		public bool IsSaved
		{
            get
			{
				return isSaved;
			}
            set
			{
				isSaved = value;
				OnPropertyChanged("IsSaved");
			}
		}
		/// <summary>
        /// Gets the session.
        /// </summary>
        /// <value>The session.</value>
		public SessionTable GetSession
		{
			get
			{
                return session;
			}
		}
        /// <summary>
        /// Property Changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handles OnPropertyChanged
        /// </summary>
        /// <param name="propertyName">Property name</param>
		[JetBrains.Annotations.NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> with the specified property name.
        /// </summary>
        /// <value><see cref="System.Object"/>.</value>
        /// <param name="propertyName">Name of the property.</param>
        public object this[string propertyName]
        {

            get
            {
                // IsCompressed is the only supported name; any other throws
                // NotImplementedException.
                switch (propertyName)
                {
                    case "IsCompressed":
                        return isCompressed;

                    default:
                        throw new NotImplementedException();

                }
            }
            set
            {
                switch (propertyName)
                {
                    case "IsCompressed":
                        // The value must be a boxed bool: another type throws InvalidCastException
                        // and null throws NullReferenceException.
                        isCompressed = (bool)value;
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified property name property exists.
        /// </summary>
        /// <returns><c>true</c> if the specified property name property exists; otherwise, <c>false</c>.</returns>
        /// <param name="propertyName">Name of the property.</param>
		public bool PropertyExists(string propertyName)
        {
            // Matches names exactly, so the check is case-sensitive.
            return PropertyNames.Contains(propertyName);
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        /// <returns>The property type.</returns>
        /// <param name="propertyName">Name of the property.</param>
		public Type GetPropertyType(string propertyName)
        {
            switch (propertyName)
            {
                case "IsCompressed":
                    return typeof(bool);

                default:
                    throw new NotImplementedException();
            }
        }
		/// <summary>
        /// Gets asession identifier.
        /// </summary>
        /// <value>session identifier</value>
		public int Id
		{
            get { return session.Id; }
		}
        /// <summary>
        /// Gets or sets session name.
        /// </summary>
        /// <value>session name</value>
		public string Name
		{
			get 
			{ 
                return session.Name;
			}
			set 
			{ 
                session.Name = value;
				OnPropertyChanged("Name");
			}
		}
        /// <summary>
        /// Gets or sets session description.
        /// </summary>
        /// <value>session description</value>
		public string Description
		{
			get { return session.Description; }
			set
			{ 
                session.Description = value;
				OnPropertyChanged("Description"); 
			}
		}

        /// <summary>
        /// Gets or sets session report as string.
        /// </summary>
        /// <value>session report as string</value>
		public string Report
		{
			get { return session.Report; }
			set
			{
                session.Report = value;
				OnPropertyChanged("Report");
			}

		}

        /// <summary>
        /// Gets or sets the session report path.
        /// </summary>
        /// <value>session report path</value>
		public string ReportPath
		{
			get { return session.ReportPath; }
            set
            {
                session.ReportPath = value;
                OnPropertyChanged("ReportPath");
            }
		}
        /// <summary>
        /// Gets or sets the session facility.
        /// </summary>
        /// <value>The session facility.</value>
		public string Facility
		{
            get { return session.Facility; }
			set
			{
                session.Facility = value;
				OnPropertyChanged("Facility");
			}
		}
		/// <summary>
		/// Gets or sets the screener name.
		/// </summary>
		/// <value>The screener name.</value>
		public string ScreenerName
		{
            get 
            { 
                return session.ScreenerName; 
            }
			set 
            {
                session.ScreenerName = value; 
            }
		}
        /// <summary>
        /// Gets or sets session module id.
        /// </summary>
        /// <value>session module id</value>
        public Guid ModuleId
        {
            // A null module id reads as Guid.Empty; setting Guid.Empty stores an empty GUID, not
            // null.
            get { return session.ModuleId ?? Guid.Empty; }
			set
			{
                session.ModuleId = value;
				OnPropertyChanged("ModuleId");
			}
        }

        /// <summary>
        /// Gets or sets session application id.
        /// </summary>
        /// <value>session application id</value>
        public Guid ApplicationId
        {
            get { return session.ApplicationId ?? Guid.Empty; }
			set
			{
                session.ApplicationId = value;
				OnPropertyChanged("ApplicationId");
			}
        }

        /// <summary>
        /// Gets or sets session create date.
        /// </summary>
        /// <value>The session create date.</value>
		public DateTime CreateDate
		{
			get
			{
				// Dates are kept in the row as ISO 8601 strings and parsed on every read.
				return Extensions.FromISO8601String(session.CreateDate);
			}
			set
			{
                session.CreateDate = Extensions.ToISO8601String(value);
				OnPropertyChanged("CreateDate");
			}
		}

        /// <summary>
        /// Gets or sets session update date.
        /// </summary>
        /// <value>The session update date.</value>
		public DateTime UpdateDate
		{
			get
			{
				return Extensions.FromISO8601String(session.UpdateDate);
			}
			set
			{
                session.UpdateDate = Extensions.ToISO8601String(value);
				OnPropertyChanged("UpdateDate");
			}
		}
        /// <summary>
        /// Gets or sets session image.
        /// </summary>
        /// <value>session image path</value>
        public string Image
		{
			get
            {
                return session.Image;
            }
			set 
            { 
                session.Image = value; 
            }

        }
        /// <summary>
        /// Gets or sets the major version.
        /// </summary>
        /// <value>The major version.</value>
        public int MajorVersion
        {
            // A null version reads as 0.
            get { return session.MajorVersion ?? 0; }
            set
            {
                session.MajorVersion = value;
                OnPropertyChanged("MajorVersion");
            }
        }
        /// <summary>
        /// Gets or sets the minor version.
        /// </summary>
        /// <value>The minor version.</value>
        public int MinorVersion
        {
            get { return session.MinorVersion ?? 0; }
            set
            {
                session.MinorVersion = value;
                OnPropertyChanged("MinorVersion");
            }
        }
        /// <summary>
        /// Gets or sets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
		public byte[] MetaData
		{
			get { return session.MetaData.ToByteArrayUTF8(); }
			set
			{
                session.MetaData = value.ToStringFromUTF8();
				OnPropertyChanged("MetaData");
			}
		}
        /// <summary>
        /// Gets or sets the protocol.
        /// </summary>
        /// <value>The protocol.</value>
		public IProtocol Protocol
		{
			get { return protocol; }

			set
            {
                // Setting a protocol overwrites the row's application id, module id, name and
                // settings with the protocol's values, so a Name set earlier is replaced.
                protocol = value;
                session.ApplicationId = value.ApplicationId;
                session.ModuleId = value.ModuleId;
                session.Name = value.Name;
                session.Settings = value.Settings.ToStringFromUTF8();
				OnPropertyChanged("Protocol");
			}

		}
        /// <summary>
        /// Gets the examiner.
        /// </summary>
        /// <value>The examiner.</value>
		public IExaminer Examiner
		{
			// A new wrapper is built on each read, so two reads never return the same object.
			get { return new Examiner(session.Examiner); }
		}
        /// <summary>
        /// Gets the patient.
        /// </summary>
        /// <value>The patient.</value>
		public IPatient Patient
		{
            get { return new Patient(session.Patient); }
		}
        /// <summary>
        /// Gets the test.
        /// </summary>
        /// <value>The test.</value>
        public IEnumerable<ITest> Tests
        {
            get
            {
                // An empty cached collection is not reused. A saved session with no tests queries
                // the service again on every read, and an unsaved one gets a fresh empty
                // collection each time until a test is added.
                if (tests != null && tests.Count > 0)
                {
                    return tests;
                }
                if (IsSaved)
                {
                    // Only the listed columns are copied into the new Test rows; any other column
                    // keeps its default. ToList runs the query before each row is wrapped in a
                    // Test.
                    var newtests = (from t in Adapter.Entities.Test
                        where t.SessionId == Id
                        select new global::ZALNERO.Atlas.Adapter.DataService.Test
                        {
                            Id = t.Id,
                            EarSideId = t.EarSideId,
                            Image = t.Image,
                            PathologyInfo = t.PathologyInfo,
                            SessionId = t.SessionId,
                            TestDataPublic = t.TestDataPublic,
                            TestEar = t.TestEar,
                            TestName = t.TestName,
                            TestSettings = t.TestSettings,
                            TestStatusId = t.TestStatusId
                        }).ToList().Select(nt => new Test(nt)).Cast<ITest>().ToList();
                    tests = new ObservableCollection<ITest>(newtests);
                }
                else
                {
                    tests = new ObservableCollection<ITest>();
                }
                return tests;
            }
        }
        /// <summary>
        /// Deletes session.
        /// </summary>
        public void Delete()
        {
            if (!Permissions.HasDelete(Gp.Session))
            {
                throw new DatabasePermissionException("No permissions to delete session.");
            }

            // DeleteObject only marks the row in the context; it reaches the service on the
            // context's next SaveChanges.
            Adapter.Entities.DeleteObject(session);
            Log.Info(Crud.Delete, Gp.Session, Id, Resources.Info_SessionDeleted);
        }
        /// <summary>
        /// Saves this instance.
        /// </summary>
        public void Save(bool isLogging = true)
        {
            if (IsSaved)
            {
                AssertUpdatePermissions();
                SaveExistingSession(isLogging);
            }
            else
            {
                AssertCreatePermissions();
                SaveNewSession(isLogging);
            }
            // The patient's update date is touched after both the create and the update path, so
            // both permission checks also demand update rights on patients.
            UpdatePatient();
        }

        /// <summary>
        /// Saves the session if already exists in the db.
        /// </summary>
        private void SaveExistingSession(bool isLogging)
        {
            // Stamped before UpdateObject so the new date goes out with the update.
            session.UpdateDate = DateTime.Now.ToISO8601String();

            Adapter.Entities.UpdateObject(session);

            // Tests is read before SaveTests because SaveTests walks the tests field directly, and
            // this getter is what fills that field from the service.
            if (Tests.Any())
            {
                SaveTests();
            }

            if (isLogging)
            {
                Log.Info(Crud.Update, Gp.Session, Id, Resources.Info_SessionUpdated);
            }
            else
            {
            Adapter.Entities.SaveChanges();
            }
        }
        /// <summary>
        /// Saves the session if its a new session
        /// </summary>
        private void SaveNewSession(bool isLogging)
        {
            // An ExaminerId of 0 is taken as unset and filled from the current examiner.
            if (session.ExaminerId == 0)
            {
                session.ExaminerId = Adapter.CurrentExaminer.Id;
            }
            // A missing patient is rejected before the session is added to the context, so the
            // context is left unchanged.
            if (session.PatientId == 0)
            {
                throw new GeneralDatabaseException("Unable to save session, Patient Id has not been set.");
            }

            Adapter.Entities.AddToSession(session);
            if (isLogging)
            {
                Log.Info(Crud.Create, Gp.Session, Id, Resources.Info_SessionSaved);
            }
            else
            {
                Adapter.Entities.SaveChanges();
            }
            // IsSaved must be true before SaveTests runs, because SaveTests only queues tests
            // while the session counts as saved. Moving this line below SaveTests would leave the
            // new session's tests unsaved.
            IsSaved = true;

            if (Tests.Any())
            {
                SaveTests();
            }
        }
        /// <summary>
        /// Asserts update permission flags for sessions and patient
        /// </summary>
        private static void AssertUpdatePermissions()
        {
            if (!Permissions.HasUpdate(Gp.Session))
            {
                throw new DatabasePermissionException("No permissions to update session.");
            }
            if (!Permissions.HasUpdate(Gp.Patient))
            {
                throw new DatabasePermissionException("No permissions to update patient.");
            }
        }
        /// <summary>
        /// Asserts create session and update patient flags.
        /// </summary>
        private static void AssertCreatePermissions()
        {
            if (!Permissions.HasCreate(Gp.Session))
            {
                throw new DatabasePermissionException("No permissions to save session.");
            }
            if (!Permissions.HasUpdate(Gp.Patient))
            {
                throw new DatabasePermissionException("No permissions to update patient.");
            }
        }
        /// <summary>
        /// Updates the patient. 
        /// </summary>
        /// <exception cref="GeneralDatabaseException">Throws database exception if exception occured while updating patient</exception>
        private void UpdatePatient()
		{
            var patient = (from p in Adapter.Entities.Patient
                where p.Id == session.PatientId
                select p).FirstOrDefault();
            // With no matching patient, nothing is stamped and SaveChanges is not called from
            // here.
            if (patient == null)
            {
                return;
            }
            try
            {
                patient.UpdateDate = DateTime.Now.ToISO8601String();
                Adapter.Entities.UpdateObject(patient);
                // SaveChanges sends every change pending in the shared context, including the
                // session and tests queued by the save paths, not just the patient.
                Adapter.Entities.SaveChanges();
            }
            catch (Exception ex)
            {
                // Only the inner exception is kept as the cause of the wrapped error.
                throw new GeneralDatabaseException("Failed to save session", ex.InnerException);
            }
		}
        /// <summary>
        /// Saves the session tests
        /// </summary>
        private void SaveTests()
        {
            foreach (var test in tests)
            {
                var testRow = ((Test)test).GetTest;
                // A test is queued only once: it is added when it has no Id yet, otherwise
                // updated, and then marked saved so a later Save skips it.
                if (IsSaved && !((Test)test).IsSaved)
                {
                    if (testRow.Id == 0)
                    {
                        // Links the new test row to this session before it is added.
                        testRow.SessionId = Id;
                        Adapter.Entities.AddToTest(testRow);
                    }
                    else
                    {
                        Adapter.Entities.UpdateObject(testRow);
                    }

                    ((Test)test).IsSaved = true;
                }
            }

        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <exception cref="NotSupportedException">If object type is not supported</exception>
        public T GetInstance<T>() where T : class
        {
            if (typeof(T) == typeof(ISession))
                throw new NotSupportedException("Getting a session on this level is not supported.");

            if (typeof(T) == typeof(ITest))
            {
                T test = (T)(object)new Test();
                Test sessionTest = test as Test;
                sessionTest.GetTest.SessionId = Id;
                // Each new test inherits the session's current compression flag, so IsCompressed
                // must be set before tests are created; existing tests keep their own flag.
                sessionTest["IsCompressed"] = isCompressed;
                // Calling the Tests getter first makes sure the tests field holds a collection
                // before Add; on an unsaved session the field is null until that getter runs.
                Tests.Count();
                tests.Add(test as Test);
                return test;
            }

            if (typeof(T) == typeof(IProtocol))
                throw new NotSupportedException("Getting a protocol at this level not supported.");

            if (typeof(T) == typeof(IImage))
                throw new NotSupportedException("Getting images is not supported.");
            // Types not listed above yield null.
            return null;
        }

        /// <summary>
        /// Gets the property names.
        /// </summary>
        /// <value>The property names.</value>
		public IEnumerable<string> PropertyNames
		{
            get;
            private set;
        } = new [] { "IsCompressed" };

        /// <summary>
        /// Initializes a new instance of the <see cref="Session"/> class.
        /// session
        /// </summary>
		public Session()
        {
            IsSaved = false;
            session = new SessionTable
            {
                ApplicationId =  Guid.Parse(Adapter.Application.Guid),
                ExaminerId = Adapter.Service.CurrentExaminerId,
                Examiner = Adapter.CurrentExaminer,
                CreateDate = DateTime.Now.ToISO8601String(),
                UpdateDate = DateTime.Now.ToISO8601String()
            };
            // Runs after the row is built because the Protocol setter copies the row's ids, name
            // and settings back into it.
            Protocol = new Protocol(session);
            PropertyNames = new[] { "IsCompressed" };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Session"/> class.
        /// session wrapper for Database
        /// </summary>
        /// <param name="session">The session from database.</param>
		public Session(SessionTable session)
        {
            // Rows passed in here already exist in the database, so Save takes the update path.
            IsSaved = true;

			// Set examiner if needed
			if (session.Examiner == null && session.ExaminerId != 0)
				Adapter.Entities.LoadProperty(session, "Examiner");

			this.session = session;
            Protocol = new Protocol(session);
        }
        
    }
}
