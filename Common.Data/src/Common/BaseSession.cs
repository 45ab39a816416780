/*
 * Holds a session's data sets and turns their property changes into session-level change
 * notifications. The list is filled lazily: until it is marked loaded, each read of DataSets calls
 * the subclass's Load. HasData, HasNewData and IsModified are computed from the sets, and setting
 * HasNewData or IsModified pushes the value into every set. Add, Remove and Clear keep
 * CollectionChanged events and PropertyChanged subscriptions in step with the list. SaveBackup
 * writes the whole session as typed JSON, and LoadBackup checks the type names before filling this
 * same instance from it.
 */
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Data.Helpers;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Common.SuiteTools;
using Seldavex.MvvmTools.Converters;
using System.Runtime.Serialization;

namespace Common.Data.Common
{
	[JsonObject]
	public abstract class BaseSession : PropertyChangeHelper, ISession
	{
		protected IClient m_client = null;
		protected Version m_version = null;
		protected string m_deviceName = null;
		protected string m_deviceSerial = null;
		protected bool m_isLoaded = false;
		protected IList<IDataSet> m_dataSets = new List<IDataSet>();
		/// <summary>
		/// Defaults to the moment of construction; IsReadOnly compares its date with today.
		/// </summary>
		DateTime m_creationTime = DateTime.Now;

		public BaseSession() { }

		public BaseSession(ModuleId moduleId, Earside earside, IClient? client = null)
		{
			ModuleId = moduleId;
			Earside = earside;
			m_client = client;
		}

		#region Enumerator
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<IDataSet> GetEnumerator()
		{
			return DataSets.GetEnumerator();
		}
		#endregion

		#region Properties
		[JsonIgnore]
		[CloneIgnore]
		public virtual object DatabaseId { get { return null; } }

		[JsonIgnore]
		public virtual bool IsInDatabase { get { return DatabaseId != null; } }

		public event NotifyCollectionChangedEventHandler CollectionChanged = (a, c) => { };

		[JsonProperty]
		public virtual DateTime CreationDate
		{
			get
			{
				return m_creationTime;
			}
			set
			{
				// A value of Unspecified kind, such as one parsed from text without an offset, is
				// marked Local so that it matches DateTime.Now and DateTime.Today.
				m_creationTime = value.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(value, DateTimeKind.Local) : value;
			}
		}

		[JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
		public virtual DateTime? Group { get; set; }

		[JsonProperty]
		public ModuleId ModuleId { get; protected set; }

		[JsonProperty]
		public Earside Earside { get; protected set; }

		public virtual string DeviceName
		{
			get
			{
				return m_deviceName;
			}
			set
			{
				SetProperty(value, ref m_deviceName, nameof(DeviceName));
			}
		}

		public virtual string DeviceSerial
		{
			get
			{
				return m_deviceSerial;
			}
			set
			{
				SetProperty(value, ref m_deviceSerial, nameof(DeviceSerial));
			}
		}

		[JsonProperty(Order = -1000, NullValueHandling = NullValueHandling.Ignore)]
		public virtual Version Version
		{
			get
			{
				return m_version;
			}
			set
			{
				SetProperty(value, ref m_version, nameof(Version));
			}
		}

		[JsonIgnore]
		public DateTime? CalibrationDate => DataSets.Where(n => n.CalibrationDate.HasValue).OrderBy(n => n.CalibrationDate)?.FirstOrDefault()?.CalibrationDate;

		[JsonProperty]
		public abstract Guid Guid { get; protected set; }

		[JsonIgnore]
		public virtual string Description
		{
			get
			{
				string description = EnumLocalizationConverter.Convert(ModuleId, "short")!;
				// Modules that allow one session per earside leave the earside out, giving just
				// the short module name.
				if (!ModuleId.IsSingleSessionPerEarside())
				{
					description += ", " + EnumLocalizationConverter.Convert(Earside)!;
				}
				return description;
			}
		}

		[JsonIgnore]
		[CloneIgnore]
		public bool HasData => DataSets?.Any(d => d.HasData) == true;

		[JsonIgnore]
		[CloneIgnore]
		public bool HasNewData { get => DataSets?.Any(d => d.HasData && d.HasNewData) == true; set { var old = HasNewData; foreach (var d in DataSets) d.HasNewData = value; if (HasNewData != old) OnPropertyChanged(); } }
		[JsonIgnore]
		public bool IsModified { get => DataSets?.Any(d => d.IsModified) == true; set { var old = IsModified; foreach (var d in DataSets) d.IsModified = value; if (IsModified != old) OnPropertyChanged(); } }

		[JsonIgnore]
		[CloneIgnore]
		public virtual IClient Client
		{
			get
			{
				return m_client;
			}
			set
			{
				SetProperty(value, ref m_client, nameof(Client));
			}
		}

		[JsonIgnore]
		[CloneIgnore]
		public virtual IJournal Journal { get; set; }

		[JsonIgnore]
		public virtual bool IsReadOnly { get { return CreationDate.Date != DateTime.Today; } }

		[JsonProperty]
		public IList<IDataSet> DataSets
		{
			get
			{
				// Nothing here sets m_isLoaded, so reads keep calling Load until the private
				// setter or LoadBackup sets it.
				if (!m_isLoaded)
					Load();
				return m_dataSets;
			}
			// The JSON deserializer assigns the list here, which marks the session loaded so Load
			// is not run over deserialized data.
			private set { m_isLoaded = true; m_dataSets = value; }
		}
		#endregion

		#region Public Methods
		public virtual void Add(IDataSet dataSet)
		{
			// The back-reference is set before the set is added and subscribed.
			dataSet.Session = this;
			bool hasData = HasData, hasNewData = HasNewData, modified = IsModified;
			DataSets.Add(dataSet);
			dataSet.PropertyChanged += OnDataSetPropertyChanged;
			// The new item is reported at the last index, the position an appending list gives it.
			CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, dataSet, DataSets.Count - 1));
			if (hasData != dataSet.HasData)
				OnPropertyChanged(nameof(HasData));
			if (hasNewData != HasNewData)
				OnPropertyChanged(nameof(HasNewData));
			if (modified != IsModified)
				OnPropertyChanged(nameof(IsModified));
		}

		public virtual void Remove(IDataSet dataSet)
		{
			Load();
			bool hadNewData = HasNewData;
			// The index is taken before removal so the Remove event carries the item's old
			// position.
			var index = DataSets.IndexOf(dataSet);
			DataSets.Remove(dataSet);
			dataSet.PropertyChanged -= OnDataSetPropertyChanged;
			CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, dataSet, index));

			if (DataSets.Count == 0)
				OnPropertyChanged(nameof(HasData));
			if (hadNewData != HasNewData)
				OnPropertyChanged(nameof(HasNewData));
			// Raised on every removal, whether or not the aggregate changed.
			OnPropertyChanged(nameof(IsModified));
		}

		public virtual void Clear()
		{
			Load();
			if (DataSets.Count == 0)
				return;
			// Unsubscribing first stops cleared sets from forwarding changes to this session.
			foreach (var ds in DataSets)
				ds.PropertyChanged -= OnDataSetPropertyChanged;
			DataSets.Clear();
			CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
			OnPropertyChanged(nameof(HasData));
			HasNewData = false;
			IsModified = false;
		}

		public void Reload()
		{
			// Only marks the list stale; listeners reacting to the Reset will read DataSets, and
			// that read calls Load.
			m_isLoaded = false;
			CollectionChanged.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		public bool SaveBackup(Stream stream, bool leaveOpen = false)
		{
			try
			{
				using StreamWriter s = new StreamWriter(stream, Encoding.UTF8, 4096, leaveOpen);
				JsonSerializer serializer = new JsonSerializer
				{
					Formatting = Formatting.Indented,
					TypeNameHandling = TypeNameHandling.All,
					TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple
				};
				foreach (var converter in SessionSerializerHelper.Converters)
					serializer.Converters.Add(converter);
				serializer.Serialize(s, this);
				s.Flush();
				return true;
			}
			catch(Exception e)
			{
				// Failures are logged and reported only through the false return.
				ErrorLogger.Log("SessionBackup", e.ToString());
			}
			return false;
		}

        public bool LoadBackup(Stream stream)
		{
			return LoadBackup(stream, false);
        }

		protected bool LoadBackup(Stream stream, bool ignoreErrors = false)
		{
			// Existing sets are dropped first, so a failed load leaves the session empty.
			m_dataSets.Clear();
			try
			{
				// NOTE: Officially, the data is loaded here!
				m_isLoaded = true;
				using var s = new StreamReader(stream, Encoding.UTF8);
				var content = s.ReadToEnd();
				// Every "$type" passes the data sets' allowlist before any type named in it is created.
				BaseDataSet.CheckTypeNames(content);
				// PopulateObject fills this existing instance instead of creating a new session.
				JsonConvert.PopulateObject(content, this, new JsonSerializerSettings
				{
					TypeNameHandling = TypeNameHandling.All,
					TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
					Converters = SessionSerializerHelper.Converters
				});
				// Sets created by the deserializer get their back-reference and subscription here.
				foreach (var ds in m_dataSets)
				{
					ds.Session = this;
					ds.PropertyChanged += OnDataSetPropertyChanged;
				}
				OnPropertyChanged(nameof(HasData));
				OnPropertyChanged(nameof(HasNewData));
				// Setting false through the property clears the flag on every loaded set, so a
				// restored backup starts unmodified.
				IsModified = false;
				return true;
			}
			catch (Exception e)
			{
                // Cleared again so a partly populated list does not remain after an error.
                m_dataSets.Clear();
                ErrorLogger.Log("SessionBackup", e);
				// The public overload always passes false, so only subclasses can suppress the
				// message box.
				if (!ignoreErrors)
				{
					SuiteProps.ErrorMessageBox(e.Message);
				}
			}
			return false;
		}
		#endregion

		#region Protected Methods
		public abstract bool Save(bool asNew = false);

		protected abstract bool Load();

		/// <summary>
		/// Relays set changes as session changes; a set that becomes modified also resets
		/// CreationDate to now, which makes a past session editable again.
		/// </summary>
		protected void OnDataSetPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(IDataSet.HasData):
					OnPropertyChanged(nameof(HasData));
					break;
				case nameof(IDataSet.HasNewData):
					OnPropertyChanged(nameof(HasNewData));
					break;
				case nameof(IDataSet.IsModified):
					var ds = sender as IDataSet;
					if (ds != null && ds.IsModified)
						CreationDate = DateTime.Now;
                    OnPropertyChanged(nameof(IsModified));
					break;
			}
		}

		protected virtual void CloneTo(ISession toSession)
		{
			lock (this)
			{
				CloneHelper.Clone(this, toSession);
				foreach (IDataSet dataSet in m_dataSets)
				{
					// Each set is cloned and added through toSession.Add, so the copy gets its own
					// back-reference and subscription.
					toSession.Add((IDataSet)dataSet.Clone());
				}
				toSession.Client = m_client;
				if (toSession is BaseSession os)
					os.Journal = this.Journal;
				toSession.CreationDate = CreationDate;
			}
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			if (m_dataSets != null)
			{
				foreach (IDataSet ds in m_dataSets)
				{
					ds.Session = this;
				}
			}
		}

		public override string ToString()
		{
			// The date is formatted with the current culture, so the text varies by locale.
			return $"{ModuleId}, {Earside}, {CreationDate.ToString(System.Globalization.CultureInfo.CurrentCulture)}";
		}

		public abstract object Clone();
		#endregion
	}
}
