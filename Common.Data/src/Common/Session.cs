/*
 * Keeps a session in the "sessions" table, keyed by m_sqlId once it has a row. Save inserts or
 * updates that row and then stores each data set that has data. Load reads the session's test rows
 * once, on demand, and builds data sets through DatasetFactory. RemoveFromDatabase deletes the row
 * and clears m_sqlId, so a later Save inserts again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using Common.Data.Common;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Common
{
	[JsonObject]
	class Session : BaseSession
	{
		private Guid m_guid;
		private long? m_sqlId = null;

		public Session() : base()
		{
			m_guid = Guid.NewGuid();
		}

		/// <summary>
		/// Without a row this is a new session with a fresh guid and the current time; with one,
		/// id, guid and createdate come from the stored columns.
		/// </summary>
		public Session(ModuleId moduleId, Earside earside, IClient? client = null, DataRow dataRow = null) : base(moduleId, earside, client)
		{
			if (dataRow == null)
			{
				m_guid = Guid.NewGuid();
				CreationDate = DateTime.Now;
				return;
			}
			m_sqlId = (long)dataRow["id"];
			m_guid = new Guid((string)dataRow["guid"]);
			CreationDate = DateTime.Parse((string)dataRow["createdate"], CultureInfo.InvariantCulture);
		}

		#region Properties
		public override Guid Guid
		{
			get
			{
				return m_guid;
			}
			protected set
			{
				m_guid = value;
			}
		}
		[JsonIgnore]
		public override object DatabaseId { get { return m_sqlId; } }

		[JsonIgnore]
		private IDatabase Database { get { return DatabaseManager.Database; } }
		#endregion

		#region Public Methods
		public override bool Save(bool asNew = false)
		{
			// Dropping the id and guid makes the insert branch below write a separate row.
			if (asNew)
			{
				m_sqlId = null;
				m_guid = Guid.NewGuid();
				CreationDate = DateTime.Now;
			}
			if (Database.IsReadOnly)
				return false;
			// Marking the session loaded keeps a later Load from clearing the in-memory data sets
			// and rereading them.
			m_isLoaded = true;
			if (m_sqlId == null)
				m_sqlId = Database.SqlDb.Insert("sessions", GetData());
			else
				Database.SqlDb.Update("sessions", GetData(), "id=" + m_sqlId);

			foreach (var dataSet in DataSets)
				if (dataSet.HasData)
					dataSet.Store(Database);

			IsModified = false;
			OnPropertyChanged(nameof(Description));
			return true;
		}
		#endregion

		#region Protected Methods
		protected override bool Load()
		{
			lock (this)
			{
				// An unsaved session, or one already loaded or saved, returns false and keeps its
				// data sets.
				if (m_isLoaded || m_sqlId == null)
					return false;
				m_isLoaded = true;
				m_dataSets.Clear();
				var dataTable = Database.SqlDb.GetDataTable($"select * from tests where sessionid = '{m_sqlId}'");
				foreach (DataRow dataRow in dataTable.Rows)
				{
					IDataSet dataSet = DatasetFactory.CreateDataSet((TestId)Convert.ToInt32(dataRow["testtype"]), this, dataRow);
					m_dataSets.Add(dataSet);
					dataSet.PropertyChanged += OnDataSetPropertyChanged;
				}
				OnPropertyChanged(nameof(HasData));
				OnPropertyChanged(nameof(HasNewData));
				HasNewData = false;
				IsModified = false;
				return true;
			}
		}
		#endregion

		public override object Clone()
		{
			var clone = new Session(ModuleId, Earside, m_client);
			CloneTo(clone);
			return clone;
		}

		public void RemoveFromDatabase()
		{
			if (m_sqlId != null)
			{
				Database.SqlDb.Delete("sessions", "id = " + m_sqlId);
				// Where the database cascades deletes, the test rows go with the session row.
				if (!Database.SqlDb.IsCascadingSupported)
				{
					foreach (var dataSet in DataSets)
					{
						if (dataSet.DatabaseId != null)
						{
							dataSet.Remove(Database);
						}
					}
				}
				m_sqlId = null;
			}
		}

		#region Private Methods
		/// <summary>
		/// The createdate format is what the row constructor parses back with the invariant
		/// culture.
		/// </summary>
		private IDictionary<string, object> GetData()
		{
			return new Dictionary<string, object>
			{
				{ "guid", m_guid.ToString() },
				{ "clientid", ((Client)Client).SqlId.ToString() },
				{ "createdate", CreationDate.ToString("yyyy-MM-dd HH:mm:ss") },
				{ "moduleid", ModuleId.ToString() },
				{ "earside", Earside.ToString() },
			};
		}
		#endregion
	}
}
