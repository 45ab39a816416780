/*
 * Stores real-ear measurement curves in per-ear REM sessions of the database's selected client and
 * saves them, and reads or creates tone audiometry curves. Add builds a curve from the REM core's
 * result for an ear, or from points passed in, adds signal and calibration conditions, and puts it
 * in a data set keyed by the data-set form of the test id. GetSession finds the session for an ear
 * or creates one, so HaveData, Clear and Store can also add empty sessions to the client. Store
 * stamps each non-empty session with the core's last stop time and saves it.
 */
using System;
using System.Linq;
using Seldavex.MvvmTools.Collections.Interfaces;
using Common.Data.Aud.Audiometry;
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Rem.Common;
using Common.Data.Rem.ReXr;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Common.SuiteTools;

namespace Common.Imc
{
	/// <summary>Handles data print/save data</summary>
	internal class ImcData
	{
		private readonly IModuleController m_moduleController;
		private readonly IRemCore m_remCore;

		#region Constructor

		/// <summary>Constructor</summary>
		public ImcData(IModuleController moduleController, IRemCore remCore)
		{
			m_moduleController = moduleController;
			m_remCore = remCore;
		}
		#endregion

		#region public properties

		/// <summary>Returns true if there is data to send</summary>
		public bool HaveData
		{
			get
			{
				// The left session is checked first, and data there returns true without looking
				// at the right session.
				var session = GetSession(Earside.Left);
				if (!(session?.Any() ?? false))
				{
					session = GetSession(Earside.Right);
					return session?.Any() ?? false;
				}
				return true;
			}
		}
		#endregion

		#region public methods

		/// <summary>Adds the data sets to the database</summary>
		/// <param name="testId">The test Id</param>
		/// <param name="earside">The earside</param>
		/// <param name="index">The index</param>
		/// <param name="points">Optional data points</param>
		/// <param name="refLevel">The reference level</param>
		/// <returns>Returns true if data stored</returns>
		public bool Add(TestId testId, Earside earside, int index = -1, ProbePoint[] points = null, double? refLevel = null)
		{
			try
			{
				// An Undefined id is rejected before GetSession runs, so no session is created for
				// it.
				if (testId == TestId.Undefined)
				{
					return false;
				}

				var session = GetSession(earside);
				if (session == null)
				{
					return false;
				}

				// A null curve means no points, and false is returned before any data set is
				// created, though GetSession may already have added the session.
				var curveData = CreateReXrCurveData(earside, points, refLevel);
				if (curveData == null)
				{
					return false;
				}

				// Test ids that map to the same data-set id share one data set.
				testId = testId.ToDataSetId();
				var dataSet = session.FirstOrDefault(n => n.TestId == testId) as ReXrDataSet;
				if (dataSet == null)
				{
					dataSet = new ReXrDataSet(testId);
					session.Add(dataSet);
				}

				// A negative index, or any index on an empty data set, appends. On an empty set,
				// index 3 still lands at position 0.
				if (index < 0 || dataSet.Count == 0)
				{
					dataSet.Add(curveData);
				}
				else
				{
					// Padding uses empty curves. With Count 1 and index 3, the loop adds three
					// curves (i = 1, 2, 3), so Count is 4 and slot 3 is then overwritten, leaving
					// slots 1 and 2 empty.
					if (index >= dataSet.Count)
					{
						for (int i = dataSet.Count; i < index + 1; i++)
						{
							dataSet.Add(new RemCurveData());
						}
					}

					dataSet[index] = curveData;
				}

				return true;
			}
			catch (Exception ex)
			{
				// Any exception is logged and ends as false, the same result a caller sees when no
				// data is available.
				SuiteProps.LogWindow?.WriteLine(ex.ToString());
			}

			return false;
		}

		/// <summary>Adds the data sets to the database</summary>
		/// <param name="testId">The test Id</param>
		/// <param name="earside">The earside</param>
		/// <param name="index">The index</param>
		/// <returns>Returns true if data stored</returns>
		public bool Add(TestId testId, Earside earside, int index = -1)
		{
			SuiteProps.LogWindow?.WriteLineEx(null, "Add");
			if (testId == TestId.Undefined)
			{
				return false;
			}

			bool retValue = false;
			// Indices 0 and 1 are turned into single ears, and the five-argument overload runs for
			// each ear included in earside. The result is true if at least one ear stored a curve.
			for (int i = 0; i < 2; i++)
			{
				var headside = i.ToEarside();

				if (earside.Includes(headside))
				{
					if (Add(testId, headside, index, null, null))
					{
						retValue = true;
					}
				}
			}

			return retValue;
		}

		/// <summary>Clears the current session</summary>
		public void ClearAll()
		{
			// Every REM session is cleared, whatever its ear.
			var sessions = Sessions?.Where(s => s.ModuleId == ModuleId.Rem).ToList();
			// ToList takes a snapshot of the filtered sessions before any of them is cleared.
			sessions?.ForEach(s => s.Clear());
		}

		/// <summary>Clears the current session</summary>
		public void Clear(TestId testId, Earside earside, int index = -1)
		{
			for (int i = 0; i < 2; i++)
			{
				var headside = i.ToEarside();

				if (earside.Includes(headside))
				{
					var session = GetSession(headside);
					if (session != null)
					{
						// An Undefined test id clears every data set of that ear's session.
						if (testId == TestId.Undefined)
						{
							session.Clear();
						}
						else
						{
							var dataSetId = testId.ToDataSetId();
							var dataSet = session.FirstOrDefault(n => n.TestId == dataSetId) as ReXrDataSet;
							if (dataSet != null)
							{
								// A negative index empties the data set. An index in range removes
								// only that curve and shifts later curves down. An index past the
								// end changes nothing.
								if (index < 0)
								{
									dataSet.Clear();
								}
								else if (index < dataSet.Count)
								{
									dataSet.RemoveAt(index);
								}
							}
						}
					}
				}
			}
		}

		#endregion

		#region private properties

		private IRemCore RemCore
		{
			get { return m_remCore; }
		}

		private IDatabase Database
		{
			get { return m_moduleController.Database; }
		}

		private IClient Client
		{
			get { return Database?.SelectedClient; }
		}

		private IObservableEnumerable<ISession> Sessions
		{
			get { return Client?.Sessions; }
		}
		#endregion

		#region private methods

		/// <summary>
		/// Returns null only when no client is selected. Otherwise it returns the session matching
		/// both module and ear, or creates one through the database and adds it to the client.
		/// </summary>
		internal ISession GetSession(Earside earside, ModuleId moduleId = ModuleId.Rem)
		{
			if (Client == null)
			{
				return null;
			}

			ISession session = Sessions?.FirstOrDefault(s => s.ModuleId == moduleId && s.Earside == earside);
			if (session != null)
			{
				return session;
			}

			session = Database.CreateSession(moduleId, earside);
			Client.Add(session);
			return session;
		}

		/// <summary>Create a data set from the result curves</summary>
		/// <param name="earside">The earside to create</param>
		/// <param name="extPoints">Optional points to use instead of results</param>
		/// <param name="refLevel">The reference level</param>
		/// <returns>The curve data, or null if there are no points</returns>
		private RemCurveData CreateReXrCurveData(Earside earside, ProbePoint[] extPoints = null, double? refLevel = null)
		{
			// Points passed in take priority over the core's result. The result is fetched again
			// below for its levels, even when external points were used.
			var points = extPoints ?? RemCore.GetResult(earside)?.Points;
			if (points == null)
			{
				return null;
			}

			var result = RemCore.GetResult(earside);
			var curveData = new RemCurveData
			{
				Points = points
			};

			// SignalLevel uses refLevel first, then the result's target level, then its reference
			// level. Microphone signal types report SPL output, and all other types report
			// speakers.
			curveData.Conditions = new RemCurveConditions
			{
				SignalType = RemCore.TestSignal.SignalType,
				OutputType = RemCore.TestSignal.SignalType.IsMicrophone() ? RemOutputType.Spl : RemOutputType.Speakers,
				SignalLevel = refLevel ?? result?.TargetLevel ?? result?.ReferenceLevel
			};

			SetCalConditions(curveData, earside);
			return curveData;
		}

		/// <summary>
		/// An existing calibration-conditions object is reused and overwritten. Without a valid
		/// calibration the conditions are set to null, so the curve keeps no earlier calibration
		/// values.
		/// </summary>
		private void SetCalConditions(BaseRemCurveData curve, Earside earside)
		{
			var cal = RemCore.Hardware.Device.GetInterface<IRemHitCalibration>();
			if (cal != null && cal.IsValid(Earside.Both))// no need for valid earside, because tper probe calibration has only one sensor 
			{
				var calConditions = curve.CalConditions ?? new RemCalibrationConditions();
				calConditions.DeviceName = RemCore.Hardware.Name;
				calConditions.DeviceSerial = cal.GetDeviceSerial(earside);
				calConditions.MicrophoneSerial = cal.GetSerial(earside, RemHitCalibrationType.Probe);
				calConditions.CalibrationTime = cal.GetCalibrationTime(earside, RemHitCalibrationType.Probe);
				curve.CalConditions = calConditions;
			}
			else
			{
				curve.CalConditions = null;
			}
		}
		#endregion

		#region public methods

		/// <summary>Stores the data to the database</summary>
		/// <returns>Returns true if data stored</returns>
		public bool Store()
		{
			// Returns false only for a read-only database or no selected client. Otherwise it
			// returns true even when neither ear had data to save.
			if (Database.IsReadOnly || Database.SelectedClient == null)
			{
				return false;
			}

			for (int i = 0; i < 2; i++)
			{
				var earside = i.ToEarside();
				var session = GetSession(earside);
				if (session.Any())
				{
					// Both ear sessions get the same group value, the core's last stop time,
					// before each is saved.
					session.Group = RemCore.LastStopTime;
					session.Save(true);
				}
			}

			return true;
		}
		#endregion

		#region audiometry

		#region Properties

		public IJournal Journal
		{
			get { return DatabaseManager.Journal; }
		}

		private ITransducerManager TransducerManager
		{
			get { return SuiteProps.Resolve<IAudCore>().TransducerManager; }
		}
		#endregion

		/// <summary>
		/// Returns null when there is no audiometry session or it has no tone audiometry data set.
		/// Sessions here come from DatabaseManager, not the module controller.
		/// </summary>
		internal AudiometryDataSet GetAudiometryDataSet()
		{
			var session = DatabaseManager.Sessions?.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
			return (AudiometryDataSet)session?.FirstOrDefault(d => d.TestId == TestId.ToneAudiometry);
		}

		internal AudiometryCurveData GetCurrentAudiometryCurve(Earside earside, ThresholdType thresholdType, TransducerType transducerType)
		{
			var session = DatabaseManager.Sessions?.FirstOrDefault(n => n.ModuleId == ModuleId.Aud);
			// A missing tone audiometry data set is created and added to the audiometry session.
			var dataSet = (AudiometryDataSet)session?.FirstOrDefault(d => d.TestId == TestId.ToneAudiometry);
			if (dataSet == null)
			{
				dataSet = new AudiometryDataSet();
				session.Add(dataSet);
			}

			// A curve must match the ear and threshold type. A request for Unknown or Headphone
			// accepts any stored transducer, and any other type must match the curve's transducer
			// type.
			var curve = dataSet?.FirstOrDefault(c =>
				c.Earside == earside &&
				c.ThresholdType == thresholdType &&
				(transducerType == TransducerType.Unknown || c.TransducerData?.Transducer.Type == transducerType || transducerType == TransducerType.Headphone));

			if (curve == null)
			{
				// A new curve gets its transducer from the transducer manager for the requested
				// type and is added to the data set before it is returned.
				curve = dataSet.CreateCurve();
				curve.Earside = earside;
				curve.ThresholdType = thresholdType;
				curve.TransducerData = new TransducerData(TransducerManager.GetTransducer(transducerType));
				dataSet.Add(curve);
			}

			return curve;
		}
		#endregion
	}
}
