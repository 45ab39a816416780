/*
 * Holds the maintenance check settings: the timeout, the enabled outputs, the AC and BC test
 * frequencies, the level pairs, and the transducers chosen for each output. Each pair of level
 * setters keeps the low and high values from both being below -100 at once. UsedOutputs mirrors
 * the transducer outputs in AudSettings and is emptied whenever that collection changes, so it is
 * rebuilt on the next read. After JSON loading, Cleanup normalizes SelectedTransducers through the
 * OnDeserialized callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common.Config.Attributes;
using Common.Config.TestSettings.Aud;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Newtonsoft.Json;
using Common.Interfaces.JsonConverters;
using Common.Config.TestSettings.Aud.Common;
using System.Runtime.Serialization;

namespace Common.Config.Suite
{
	[SettingFlags(SettingFlags.Common)]
	public class MaintenanceSettings : RootSettings, ITransducerSettings
	{
		private int m_bcLevelLow;
		private int m_bcLevelHigh;
		private int m_ACLevelLow;
		private int m_ACLevelHigh;
		private double m_waitSeconds;
		private JsonConverter[] m_converters;
		private AsyncObservableCollection<int> m_enabledACFrequencies;
		private AsyncObservableCollection<int> m_enabledBCFrequencies;
		private AsyncObservableCollection<OutputType> m_enabledOutputs;
		/// <summary>
		/// Maps each transducer output to its chosen transducers; Cleanup guarantees a non-null
		/// collection for every transducer output.
		/// </summary>
		private IDictionary<OutputType, IObservableCollection<ITransducer>> m_selectedTransducers;
		private bool m_enableMaintenanceCheck;
		private IObservableCollection<OutputType> m_usedOutputs;

		[Group("Maintenance_Group")]
		[Label("Enable")]
		[AccessLevel(AccessLevel.Technician, false)]
		public bool EnableMaintenanceCheck
		{
			get { return m_enableMaintenanceCheck; }
			set { SetProperty(value, ref m_enableMaintenanceCheck); }
		}

		[Group("Maintenance_Group")]
		[View(ViewType.Slider, 3, 10, 0.5, true)]
		[Label("ResponseTimeoutSeconds_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public double WaitSeconds
		{
			get { return m_waitSeconds; }
			set { SetProperty(value, ref m_waitSeconds); }
		}

		[Group("Maintenance_Group")]
		[AvailableValuesProperty(nameof(AvailableUsedOutputs))]
		[RequiredValues(OutputType.AC1)]
		[View(ViewType.ListCheckbox)]
		[Label("Outputs_Group")]
		public AsyncObservableCollection<OutputType> EnabledOutputs
		{
			get { return m_enabledOutputs; }
			set { SetProperty(value, ref m_enabledOutputs); }
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
		[RequiredValues(1000)]
		[View(ViewType.ListCheckbox)]
		[Label("EnabledACFrequencies_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public AsyncObservableCollection<int> EnabledACFrequencies
		{
			get { return m_enabledACFrequencies; }
			set { SetProperty(value, ref m_enabledACFrequencies); }
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(-120, 0, 5, 10, 15, 20, 25, 30)]
		[AvailableValueNames("NA")]
		[View(ViewType.ListRadioButton)]
		[Label("ACLevelLow_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public int ACLevelLow
		{
			get
			{
				return m_ACLevelLow;
			}
			set
			{
				if (SetProperty(value, ref m_ACLevelLow))
				{
					// The check runs only when SetProperty reports a change. Example: with
					// ACLevelHigh at -120, setting ACLevelLow to -120 forces ACLevelHigh to 60.
					// That nested set does not cascade back, because 60 fails the condition.
					if (ACLevelLow < -100 && ACLevelHigh < -100)
					{
						ACLevelHigh = 60;
					}
				}
			}
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(-120, 40, 45, 50, 55, 60, 65, 70, 80)]
		[AvailableValueNames("NA")]
		[View(ViewType.ListRadioButton)]
		[Label("ACLevelHigh_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public int ACLevelHigh
		{
			get
			{
				return m_ACLevelHigh;
			}
			set
			{
				if (SetProperty(value, ref m_ACLevelHigh))
				{
					// Mirrors the ACLevelLow rule: if both levels end up below -100, the low level
					// is reset to 15.
					if (ACLevelLow < -100 && ACLevelHigh < -100)
					{
						ACLevelLow = 15;
					}
				}
			}
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000)]
		[RequiredValues(1000)]
		[View(ViewType.ListCheckbox)]
		[Label("EnabledBCFrequencies_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public AsyncObservableCollection<int> EnabledBCFrequencies
		{
			get { return m_enabledBCFrequencies; }
			set { SetProperty(value, ref m_enabledBCFrequencies); }
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(-120, 0, 5, 10, 15, 20)]
		[AvailableValueNames("NA")]
		[View(ViewType.ListRadioButton)]
		[Label("BCLevelLow_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public int BCLevelLow
		{
			get
			{
				return m_bcLevelLow;
			}
			set
			{
				if (SetProperty(value, ref m_bcLevelLow))
				{
					// If both BC levels would be below -100, the high level is reset to 40, so the
					// pair is never both -120.
					if (BCLevelLow < -100 && BCLevelHigh < -100)
					{
						BCLevelHigh = 40;
					}
				}
			}
		}

		[Group("Maintenance_Group")]
		[AvailableValuesList(-120, 25, 30, 35, 40)]
		[AvailableValueNames("NA")]
		[View(ViewType.ListRadioButton)]
		[Label("BCLevelHigh_Desc")]
		[AccessLevel(AccessLevel.Technician, false)]
		public int BCLevelHigh
		{
			get
			{
				return m_bcLevelHigh;
			}
			set
			{
				if (SetProperty(value, ref m_bcLevelHigh))
				{
					// If both levels end up below -100, the low level is reset to 10, which
					// differs from the constructor default of 15.
					if (BCLevelLow < -100 && BCLevelHigh < -100)
					{
						BCLevelLow = 10;
					}
				}
			}
		}

		[DoNotShow]
		[JsonIgnore]
		public IList<object> AvailableUsedOutputs => UsedOutputs.Cast<object>().ToList();

		[JsonIgnore]
		[DoNotShow]
		public IObservableCollection<OutputType> UsedOutputs
		{
			get
			{
				// The handler is attached only once, when the cache is first created. It clears
				// the cache and raises change notices for both output properties, so readers
				// rebuild the list.
				if (m_usedOutputs == null)
				{
					m_usedOutputs = new ObservableCollection<OutputType>();
					var usedOutputs = SuiteProps.GetSetting<AudSettings>().GeneralAudSettings.TransducerSettings.UsedOutputs;
					usedOutputs.CollectionChanged += (s, e) =>
					{
						m_usedOutputs.Clear();
						OnPropertyChanged(nameof(UsedOutputs));
						OnPropertyChanged(nameof(AvailableUsedOutputs));
					};
				}

				// An empty cache is rebuilt from the AudSettings outputs that are also transducer
				// outputs, sorted by enum value. If that intersection is empty, the rebuild
				// repeats on every read.
				if (!m_usedOutputs.Any())
				{
					var usedOutputs = SuiteProps.GetSetting<AudSettings>().GeneralAudSettings.TransducerSettings.UsedOutputs;
					var availableTransducers = usedOutputs.Intersect(AvailableOutputsHelper.TransducerOutputs.Cast<OutputType>()).OrderBy(o => o).ToList();
					foreach (OutputType ot in availableTransducers)
					{
						m_usedOutputs.Add(ot);
					}
				}
				return m_usedOutputs;
			}
		}

		[DoNotShow]
		public IDictionary<OutputType, IObservableCollection<ITransducer>> SelectedTransducers
		{
			get { return m_selectedTransducers; }
			set { SetProperty(value, ref m_selectedTransducers); }
		}

		public override JsonConverter[] GetConverters()
		{
			// The converter array is created on the first call and the same instance is returned
			// afterwards.
			if (m_converters == null)
			{
				m_converters = new JsonConverter[]
				{
					new TransducerIdConverter()
				};
			}
			return m_converters;
		}

		public void Cleanup()
		{
			//Create Transducer lists
			if (SelectedTransducers == null)
			{
				var transDict = new Dictionary<OutputType, IObservableCollection<ITransducer>>();
				SelectedTransducers = transDict;
			}
			var outputs = OutputTypeExtensions.GetTransducerOutputs();
			foreach (var output in outputs)
			{
				if (!SelectedTransducers.Keys.Contains(output))
				{
					SelectedTransducers[output] = new ObservableCollection<ITransducer>();
				}
			}

			foreach (var transCol in SelectedTransducers.Values)
			{
				// Nulls must go before RemoveDuplicates, because the duplicate check reads t.Id
				// and would fail on a null entry.
				transCol.RemoveAll(t => t == null); //Remove any null ITransducers
				transCol.RemoveDuplicates(t => t.Id); //Remove any duplicate ITransducers
			}

			//a transducer cannot be in both the TDH and the closed ear canal groups
			SelectedTransducers[OutputType.CanalCL].RemoveAll(ts => SelectedTransducers[OutputType.AC1].Contains(ts));
		}

		/// <summary>
		/// Newtonsoft.Json calls this after populating the object, so loaded settings get the same
		/// normalization as a manual Cleanup call.
		/// </summary>
		[OnDeserialized]
		internal void OnDeserialized(StreamingContext context)
		{
			Cleanup();
		}

		public MaintenanceSettings()
		{
			// These defaults fall inside each property's AvailableValuesList, and the default
			// frequency and output lists contain the RequiredValues entries 1000 and AC1.
			m_bcLevelLow = 15;
			m_bcLevelHigh = 40;
			m_ACLevelLow = 15;
			m_ACLevelHigh = 60;
			m_waitSeconds = 7;
			m_enabledACFrequencies = new AsyncObservableCollection<int>
			{
				500,
				1000,
				2000,
				4000
			};
			m_enabledBCFrequencies = new AsyncObservableCollection<int>
			{
				500,
				1000,
				2000,
				4000
			};
			m_enabledOutputs = new AsyncObservableCollection<OutputType>
			{
				OutputType.AC1,
				OutputType.CanalCL,
				OutputType.CanalOP,
			};
		}
	}
}
