/*
 * Shared base for impedance sources that raises tympanogram, reflex and error events on the UI
 * dispatcher thread. Results are raised at once through the Send methods, or queued with the
 * BeginSend methods and flushed by TransferEnded. The flush filters the queue by SaveDataType
 * against the last record time kept in a per-source INI file, then writes that time back. It also
 * checks per-device license key files and can create them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Threading;
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using ToolsClr;
using System.Windows;

namespace Hardware.Impedance.ImpCommon
{
	public abstract class BaseImpSource : IImpSource
	{
		#region Private Members

		private const string c_keySignature = "(c) SelviTix, Inc., All Right Reserved.";
		/// <summary>
		/// Serials that already passed CheckLicense, so later checks skip the file reads and the
		/// decryption.
		/// </summary>
		private List<string> m_validatedKeys;
		/// <summary>
		/// Queued records grouped by record time; the comparer sorts newest first, so the first
		/// entry is always the latest time.
		/// </summary>
		private SortedDictionary<DateTime, List<(Earside earside, ImpType type, object data)>> m_delayedData;

		#endregion Private Members

		#region Constructors

		public BaseImpSource() : this((Dispatcher)null)
		{
		}

		public BaseImpSource(Dispatcher dispatcher)
		{
			// Falls back to the application's dispatcher, then to a dispatcher for the
			// constructing thread, so events are raised on a UI thread whenever one exists.
			Dispatcher = dispatcher ?? System.Windows.Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
		}

		#endregion Constructors

		#region Protected Properties

		protected Dispatcher Dispatcher { get; }
		protected bool IsSynchronized => Dispatcher?.CheckAccess() ?? true;

		#endregion Protected Properties

		#region IImpSource

		public string Serial { get; set; }

		public abstract string Id { get; }
		public abstract string Name { get; }

		public virtual void Start() { }

		public virtual void Stop() { }

		public virtual bool IsStarted { get; }

		public virtual void Transfer() { }
		public virtual bool DoesAutoTransfer { get; protected set; }

		public virtual bool CanLoadFiles => DataPath != null;
		public virtual void LoadFile(string path) { }

		public virtual string DataPath { get; protected set; }
		public virtual string DataFilter { get; protected set; }

#pragma warning disable 67
		public event Action<Earside, object, DateTime?> NewTympCurveReady;
		public event Action<Earside, object, DateTime?> NewReflexLineReady;
		public event Action<string> Error;


		public SaveDataType SaveDataType { get; set; }
		public virtual ISettings Settings { get; protected set; }

		#endregion IImpSource

		#region Protected Methods

		protected Common.Interfaces.Configuration.IConfiguration Configuration => ImpHardwareManager.Current?.Configuration;

		protected void SendNewTympCurveReady(Earside earside, object data, DateTime? recordTime)
		{
			// Raised directly when already on the dispatcher thread; otherwise Invoke blocks the
			// caller until every handler has run.
			if (Dispatcher?.CheckAccess() ?? true)
				NewTympCurveReady?.Invoke(earside, data, recordTime);
			else
				Dispatcher.Invoke(() => NewTympCurveReady?.Invoke(earside, data, recordTime));
		}

		protected void SendNewReflexCurveReady(Earside earside, object data, DateTime? recordTime)
		{
			if (Dispatcher?.CheckAccess() ?? true)
				NewReflexLineReady?.Invoke(earside, data, recordTime);
			else
				Dispatcher.Invoke(()=> NewReflexLineReady?.Invoke(earside, data, recordTime));
		}

		protected void BeginSendNewTympCurveReady(Earside earside, object data, DateTime dataTime)
		{
			// Created lazily. Records with the same time share one list, so a left and a right
			// curve taken together stay in one group.
			if (m_delayedData == null)
				m_delayedData = new SortedDictionary<DateTime, List<(Earside, ImpType, object)>>(Comparer<DateTime>.Create((x, y) => y.CompareTo(x)));
			if (!m_delayedData.ContainsKey(dataTime))
				m_delayedData[dataTime] = new List<(Earside, ImpType, object)>();
			m_delayedData[dataTime].Add((earside, ImpType.Tymp, data));
		}

		protected void BeginSendNewReflexCurveReady(Earside earside, object data, DateTime dataTime)
		{
			if (m_delayedData == null)
				m_delayedData = new SortedDictionary<DateTime, List<(Earside, ImpType, object)>>(Comparer<DateTime>.Create((x, y) => y.CompareTo(x)));
			if (!m_delayedData.ContainsKey(dataTime))
				m_delayedData[dataTime] = new List<(Earside, ImpType, object)>();
			m_delayedData[dataTime].Add((earside, ImpType.Reflex, data));
		}

		/// <summary>
		/// Ends a transfer: sends the queued records that pass the SaveDataType filter and empties
		/// the queue.
		/// </summary>
		protected void TransferEnded()
		{
			if(m_delayedData!=null)
				SendDelayedData();
		}

		protected void ReadLastSavedRecordTime(out DateTime lastTime, out DateTime prevTime)
		{
			// The file is under the configuration data path at Impedance\Var\<Name>.dat, so each
			// source keeps its own last and previous record times.
			IniFile file = new IniFile(Path.Combine(Configuration.DataPath, "Impedance\\Var", Name + ".dat"));
			DateTime.TryParse(file.ReadString("LastRecord", "TimeStamp"), out lastTime);
			DateTime.TryParse(file.ReadString("PreviousRecord", "TimeStamp"), out prevTime);
			// A missing or unparsable TimeStamp leaves the default value; in that case an older
			// binary Time entry is read through DateTime.FromBinary.
			if (lastTime == default)
				lastTime = DateTime.FromBinary(file.ReadLong("LastRecord", "Time"));
			if (prevTime == default)
				prevTime = DateTime.FromBinary(file.ReadLong("PreviousRecord", "Time"));
		}

		protected void WriteLastSavedRecordTime(DateTime lastTime, DateTime prevTime)
		{
			IniFile file = new IniFile(Path.Combine(Configuration.DataPath, "Impedance\\Var", Name + ".dat"));
			// Written in the round-trip "O" format so that ReadLastSavedRecordTime can parse it
			// back.
			file.WriteString("LastRecord", "TimeStamp", lastTime.ToString("O"));
			file.WriteString("PreviousRecord", "TimeStamp", prevTime.ToString("O"));
		}

		private void SendDelayedData((Earside earside, ImpType type) key, List<(DateTime time, object data)> data)
		{
			DateTime latestDataTime = default;
			ReadLastSavedRecordTime(out var lastSavedTime, out var prevSavedTime);

			void DoIt((DateTime time, object data) item)
			{
				if (latestDataTime == default || item.time > latestDataTime)
					latestDataTime = item.time;
				if (key.type == ImpType.Tymp)
					SendNewTympCurveReady(key.earside, item.data, item.time);
				else
					SendNewReflexCurveReady(key.earside, item.data, item.time);
			}

			if (SaveDataType == SaveDataType.Last)
			{
				// Send only the item(s) with the latest time
				var dataDesc = data.OrderByDescending(d => d.time);
				latestDataTime = dataDesc.FirstOrDefault().time;
				foreach (var d in dataDesc)
				{
					// If time is less than latest time break (will only be less if there are multiple data for the same time).
					if (d.time != latestDataTime)
						break;
					DoIt(d);
				}
			}
			else if (SaveDataType == SaveDataType.Unsaved)
			{
				// Send all data that is unsaved.
				if (lastSavedTime != default(DateTime) && !data.Any(d => d.time > lastSavedTime))
					lastSavedTime = prevSavedTime;
				foreach (var d in data)
					if (lastSavedTime == default || d.time > lastSavedTime)
						DoIt(d);
			}
			else
			{
				// Send all data.
				foreach (var d in data)
					DoIt(d);
			}

			if (latestDataTime != default)
				WriteLastSavedRecordTime(latestDataTime, lastSavedTime);
		}

		private void SendDelayedData()
		{
			DateTime? latestDataTime = null;

			void DoIt(DateTime time, List<(Earside earside, ImpType type, object data)> list)
			{
				foreach (var (earside, type, data) in list)
				{
					if (latestDataTime == null || time > latestDataTime)
						latestDataTime = time;
					if (type == ImpType.Tymp)
						SendNewTympCurveReady(earside, data, time);
					else
						SendNewReflexCurveReady(earside, data, time);
				}
			}

			if (m_delayedData == null || !m_delayedData.Any())
				return;

			ReadLastSavedRecordTime(out var lastSavedTime, out var prevSavedTime);

			if (SaveDataType == SaveDataType.Last)
			{
				// Send only the item(s) from the latest time
				var pair = m_delayedData.FirstOrDefault();
				DoIt(pair.Key, pair.Value);
			}
			else if (SaveDataType == SaveDataType.Unsaved)
			{
				// Send all data that is unsaved.
				if (lastSavedTime != default(DateTime) && !m_delayedData.Any(d => d.Key > lastSavedTime))
					lastSavedTime = prevSavedTime;
				foreach (var d in m_delayedData)
					if (lastSavedTime == default || d.Key > lastSavedTime)
						DoIt(d.Key, d.Value);
			}
			else
			{
				// Send all data.
				foreach (var d in m_delayedData)
					DoIt(d.Key, d.Value);
			}

			// The newest sent time becomes the last record and the cutoff actually used becomes
			// the previous one; in the 11:00 example that stores 11:00 and 10:00. Nothing is
			// written when nothing was sent.
			if (latestDataTime != default)
				WriteLastSavedRecordTime(latestDataTime.Value, lastSavedTime);
			// Cleared in every mode, so records that were filtered out are dropped and not kept
			// for the next transfer.
			m_delayedData.Clear();
		}

		protected void SendError(string message)
		{
			if (Dispatcher?.CheckAccess() ?? true)
				Error?.Invoke(message);
			else
				Dispatcher.Invoke(() => Error?.Invoke(message));
		}

		/// <summary>
		/// Looks for &lt;tympTag&gt;.&lt;serial&gt;.key in the source's own company data folder,
		/// then the company data folder, then the application folder and its parent. The file must
		/// start with the plain signature text. The rest is decrypted with the password followed by
		/// the serial and must hold the serial at a fixed offset. Any exception returns false.
		/// </summary>
		protected bool CheckLicense(string tympTag, string deviceSerial, string password, uint? altDeviceSerial = null)
		{
			if (altDeviceSerial != null)
				deviceSerial = altDeviceSerial.Value.ToString();

			if (m_validatedKeys != null && m_validatedKeys.Contains(deviceSerial))
				return true;

			Stream mem = null;
			try
			{
				var fileName = tympTag + "." + deviceSerial + ".key";
				var keyFile = Path.Combine(Configuration.CompanyDataPath, Id, fileName);
				if (!File.Exists(keyFile))
				{
					keyFile = Path.Combine(Configuration.CompanyDataPath, fileName);
					if (!File.Exists(keyFile))
					{
						keyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
						if (!File.Exists(keyFile))
						{
							keyFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", fileName);
							if (!File.Exists(keyFile))
							{
								return false;
							}
						}
					}
				}

				using (var file = File.OpenRead(keyFile))
				{
					mem = new MemoryStream((int)file.Length);
					file.CopyTo(mem);
					file.Close();
				}

				mem.Position = 0;
				// leaveOpen is true so the memory stream survives the reader and can be decrypted
				// next.
				using (var r = new StreamReader(mem, Encoding.GetEncoding("Windows-1252"), false, 1024, true))
				{
					char[] block = new char[c_keySignature.Length];
					r.ReadBlock(block, 0, c_keySignature.Length);
					if (string.Compare(c_keySignature, new string(block), StringComparison.Ordinal) != 0)
						return false;
				}
				// Decryption starts right after the signature, the same offset MakeLicense passes
				// to Encrypt.
				mem.Seek(c_keySignature.Length, SeekOrigin.Begin);

				string key = password + (altDeviceSerial != null ? string.Format("{0:X}", altDeviceSerial.Value) : deviceSerial);

				new CryptoWrapper().Decrypt(key, mem);

				if(altDeviceSerial != null)
				{
					using (var r = new BinaryReader(mem))
					{
						mem.Position = 516;
						if (r.ReadUInt32() != altDeviceSerial.Value)
							return false;
					}
				}
				else
				{
					using (var r = new StreamReader(mem, Encoding.GetEncoding("Windows-1252"), false, 1024, true))
					{
						char[] block = new char[deviceSerial.Length];
						mem.Position = 129;
						r.ReadBlock(block, 0, deviceSerial.Length);
						if (string.Compare(new string(block), deviceSerial, StringComparison.Ordinal) != 0)
							return false;
					}
				}
				if (m_validatedKeys == null)
					m_validatedKeys = new List<string>();
				// Only successful checks are cached; a failed serial is checked again on every
				// call.
				m_validatedKeys.Add(deviceSerial);
				return true;
			}
			catch (Exception)
			{
			}
			finally
			{
				mem?.Dispose();
			}

			return false;
		}

		/// <summary>
		/// Builds a 1024-byte key of random filler with the signature text at offset 0 and the
		/// serial at offset 129. An alternate serial is stored as the four bytes from BitConverter,
		/// any other serial as text. Everything after the signature is then encrypted. The file
		/// goes into the directory part of keyDir, not into keyDir itself.
		/// </summary>
		public static bool MakeLicense(string keyDir, string tympTag, string deviceSerial, string password, uint? altDeviceSerial = null)
		{
			if (altDeviceSerial != null)
				deviceSerial = altDeviceSerial.Value.ToString();
			try
			{
				using (var file = File.OpenWrite(Path.Combine(Path.GetDirectoryName(keyDir), tympTag + "." + deviceSerial +
					".key")))
				{
					byte[] data = new byte[1024];
					Random rand = new Random();
					for (int i = 0; i < data.Length; ++i)
						data[i] = (byte)rand.Next(255);
					// Copy the signature
					Encoding.GetEncoding("Windows-1252").GetBytes(c_keySignature, 0, c_keySignature.Length, data, 0);
					if(altDeviceSerial != null)
						BitConverter.GetBytes(altDeviceSerial.Value).CopyTo(data, 129);
					else
						Encoding.GetEncoding("Windows-1252").GetBytes(deviceSerial, 0, deviceSerial.Length, data, 129);

					// The key is the password + the device serial number
					string key = password + (altDeviceSerial != null ? string.Format("{0:X}", altDeviceSerial.Value) : deviceSerial);

					new CryptoWrapper().Encrypt(key, data, c_keySignature.Length);
					file.Write(data, 0, data.Length);

					file.Close();
				}
				return true;
			}
			catch (Exception)
			{
				throw;
			}
		}
		#endregion Protected Methods
		/// <summary>
		/// Tags each queued record so that the flush raises the matching event.
		/// </summary>
		protected enum ImpType { Tymp, Reflex }
	}
}
