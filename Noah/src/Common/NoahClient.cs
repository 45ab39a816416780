/*
 * Presents one patient record from the database as a client and fills its session and clinic-note
 * lists from that record's actions. The constructor stores the record and database, then calls
 * Load, which clears both lists and, depending on DatabaseManager.LoadDataPolicy, loads nothing,
 * the first session created today, or every session. LoadSession sends each action to NoahFactory,
 * which turns it into a note or a measurement session. Add and Remove keep each item's Client
 * back-reference in step with the lists. The profile getters read straight from the patient
 * record, and most setters throw.
 */
using System;
using System.Linq;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Helpers.Implementations;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections.Interfaces;
using Action = Himsa.Noah.Modules.Action;
using Noah.Converters;
using Noah.Enums;
using SuppressCollectionNotifications = Seldavex.MvvmTools.Collections.SuppressCollectionNotifications;

namespace Noah.Common
{
	/// <summary>
	/// Read-only view of a database patient: most setters throw, and Save always returns false.
	/// </summary>
	internal class NoahClient : PropertyChangeHelper, IClient
	{
		/// <summary>
		/// Source for the getters of the profile properties, ClientId and Guid, and for the
		/// sessions that Load reads.
		/// </summary>
		private readonly Himsa.Noah.Modules.Patient m_noahPatient;
		private readonly NoahDatabase m_noahDatabase;
		/// <summary>
		/// Filled by Load and by Add, and exposed live through Sessions.
		/// </summary>
		private readonly AsyncObservableCollection<ISession> m_sessions = new AsyncObservableCollection<ISession>();
		private readonly AsyncObservableCollection<IJournal> m_journals = new AsyncObservableCollection<IJournal>();

		public NoahClient(Himsa.Noah.Modules.Patient noahPatient, NoahDatabase noahDatabase)
		{
			m_noahPatient = noahPatient;
			m_noahDatabase = noahDatabase;
			// Sessions are loaded eagerly in the constructor, subject to the load policy.
			Load();
		}

		// IClientData

		#region IClientData

		public string Comment
		{
			get => m_noahPatient.Salutation;
			set => throw new NotImplementedException();
		}

		#endregion

		// IClient

		#region IClient

		#region Sessions and Journals

		public void Add(ISession session)
		{
			// Only NoahSession is accepted, and its Client is set before it joins the list so it
			// can reach back to this client.
			if(!(session is NoahSession noahSession))
				throw new ArgumentException("Session must be of type NoahSession");

			noahSession.Client = this;
			m_sessions.Add(noahSession);
		}

		public void Remove(ISession session)
		{
			if(!(session is NoahSession noahSession))
				throw new ArgumentException("Session must be of type NoahSession");

			// A session that is not in the list is left alone, so its Client reference is not
			// cleared by mistake.
			if (m_sessions.IndexOf(noahSession) < 0)
				return;

			m_sessions.Remove(noahSession);
			noahSession.Client = null;
		}

		/// <summary>
		/// Unlike sessions, any IJournal is accepted here; its Client is pointed at this instance
		/// first.
		/// </summary>
		public void Add(IJournal journal)
		{
			journal.Client = this;
			m_journals.Add(journal);
		}

		public void Remove(IJournal journal)
		{
			journal.Client = null;
			m_journals.Remove(journal);
		}

		#endregion
		
		#region Save & Load

		/// <summary>
		/// Nothing is written back, so callers always get false.
		/// </summary>
		public bool Save()
		{
			return false;
		}

		public bool Load()
		{
			// Any exception during loading is logged and gives false; because the lists were
			// cleared first, they then hold only the items added before the failure.
			try
			{
				// Notifications stay suppressed while the lists are rebuilt, so observers see one
				// change instead of one per item.
				using (new SuppressCollectionNotifications(m_sessions))
				using (new SuppressCollectionNotifications(m_journals))
				{
					// Clearing first makes a repeated Load replace the lists rather than append to
					// them.
					m_journals.Clear();
					m_sessions.Clear();

					// Lazy policy leaves both lists empty and reports false.
					if (DatabaseManager.LoadDataPolicy == DatabaseManager.LoadDataPolicyType.Lazy)
					{
						return false;
					}

					if (DatabaseManager.LoadDataPolicy == DatabaseManager.LoadDataPolicyType.LoadToday)
					{
						// Database access is serialized on the helper's shared lock.
						lock (m_noahDatabase.Helper.m_noahLockObject)
						{
							// Only the first session created today is loaded, even when there are
							// several.
							var session = NOAHPatient.Sessions.FirstOrDefault(s => s.CreateDate.Date == DateTime.Today);
							if (session != null)
							{
								LoadSession(session);
							}

							// True means a session from today was found, even if all its actions
							// were filtered out and nothing was added.
							return session != null;
						}
					}

					// Every policy other than Lazy and LoadToday loads all sessions of the
					// patient.
					lock (m_noahDatabase.Helper.m_noahLockObject)
					{
						foreach (var session in NOAHPatient.Sessions)
						{
							LoadSession(session);
						}
					}
				}
			}
			catch (Exception ex)
			{
				ErrorLogger.Log("NoahDatabase_Client_Load", ex.ToString());
				return false;
			}

			// Reached only when the full load finished without an exception.
			return true;
		}

		private void LoadSession(Himsa.Noah.Modules.Session session)
		{
			foreach (var noahAction in session.Actions)
			{
				// Clinic-note actions become journals; every other data type is handed to the
				// session factory.
				if (noahAction.DataType.Code == (short)NoahDataTypeCode.Journal)
				{
					var journal = NoahFactory.CreateNoahJournal(this, noahAction);
					// The factory never returns null here, since the code is already checked to be
					// a clinic note.
					if (journal.HasData)
					{
						// Notes without data are dropped and are never listed.
						m_journals.Add(journal);
					}
				}
				else
				{
					var noahSession = NoahFactory.CreateNoahSession(noahAction);
					// Unknown, filtered or empty actions produce no session.
					if (noahSession?.HasData == true)
					{
						// The back-reference is set here just as Add would set it, since the item
						// is added to the list directly.
						noahSession.Client = this;
						m_sessions.Add(noahSession);
					}
				}
			}
		}

        #endregion

		/// <summary>
		/// Callers get the live collections, so each Load shows up in them after the suppression
		/// scope ends.
		/// </summary>
		public IObservableCollection<ISession> Sessions => m_sessions;
		public IObservableCollection<IJournal> Journals => m_journals;

		public void RemoveFromDatabase()
		{
			throw new NotImplementedException();
		}

		#endregion


		#region IClientData

		#region Client meta data

		public Guid Guid
		{
			get => m_noahPatient.Guid;
			set => throw new NotImplementedException();
		}

		public string FirstName
		{
			get => m_noahPatient.FirstName;
			set => throw new NotImplementedException();
		}

		public string MiddleName
		{
			get => m_noahPatient.MiddleName;
			set => throw new NotImplementedException();
		}

		public string LastName
		{
			get => m_noahPatient.LastName;
			set => new NotImplementedException();
		}

		public Gender Gender
		{
			// The record's numeric gender value is cast directly, so the two enums must share
			// numbering.
			get => (Gender) m_noahPatient.Gender;
			set => throw new NotImplementedException();
		}

		public DateTime? DateOfBirth
		{
			get => m_noahPatient.BirthDate;
			set => throw new NotImplementedException();
		}

		public string SSN
		{
			get => m_noahPatient.SSNumber;
			set => throw new NotImplementedException();
		}

		public string Address1
		{
			get => m_noahPatient.Address1;
			set => throw new NotImplementedException();
		}

		public string Address2
		{
			get => m_noahPatient.Address2;
			set => throw new NotImplementedException();
		}

		public string City
		{
			get => m_noahPatient.City;
			set => throw new NotImplementedException();
		}

		public string ZipCode
		{
			get => m_noahPatient.PostalCode;
			set => throw new NotImplementedException();
		}

		public string State
		{
			get => m_noahPatient.Province;
			set => new NotImplementedException();
		}

		public string Country
		{
			get => m_noahPatient.Country;
			set => throw new NotImplementedException();
		}

		/// <summary>
		/// Unlike the other fields, this is stored locally and not in the patient record.
		/// </summary>
		public int CountryId
		{
			get; set;
		}

		public string Number
		{
			get => m_noahPatient.Number;
			set => throw new NotImplementedException();
		}

		public string CreatedBy
		{
			get => m_noahPatient.CreatedBy;
			set => throw new NotImplementedException();
		}

		public DateTime CreatedDate
		{
			get => m_noahPatient.CreateDate;
			set => throw new NotImplementedException();
		}

		public bool IsActive
		{
			// Any non-zero value counts as active; for example, both 1 and 2 give true.
			get => m_noahPatient.Active != 0;
			set => throw new NotImplementedException();
		}

		public string HomePhone
		{
			get => m_noahPatient.HomeTelephone;
			set => throw new NotImplementedException();
		}

		public string MobilePhone
		{
			get => m_noahPatient.MobileTelephone;
			set => throw new NotImplementedException();
		}

		public string Email
		{
			get => m_noahPatient.Email;
			set => throw new NotImplementedException();
		}

		public string Physician
		{
			get => m_noahPatient.Physician;
			set => throw new NotImplementedException();
		}

		#endregion

		#endregion
		
		// local useful stuff

		#region Not The Interface

		[Newtonsoft.Json.JsonIgnore]
		[CloneIgnore]
		public Himsa.Noah.Modules.Patient NOAHPatient => m_noahPatient;

		[Newtonsoft.Json.JsonIgnore]
		[CloneIgnore]
		public NoahDatabase NOAHDatabase => m_noahDatabase;

		/// <summary>
		/// Nullable on the interface, but here it always reads the record's Id.
		/// </summary>
		public int? ClientId
		{
			get => m_noahPatient.Id;
			set => throw new NotImplementedException();
		}

		#endregion

		public IClientData Clone()
		{
			// The copy into a new ClientData runs while holding a lock on this instance.
			lock (this)
				return this.Clone(new ClientData());
		}
	}
}
